/*
 * Defines the typed Command table of dsCommand. Each row holds a Time, its TimeString text, a Proc
 * string, a Line number and the Command text, and typed properties on the TypedRow base read and
 * write those columns.
 */
using System;
using System.Data;

namespace VALMEVIO.db
{
    /// <summary>
    /// メール送受信コマンドの記録
    /// </summary>
    public partial class dsCommand : DataSet
    {
        public class CommandDataTable : TypedTable<CommandRow>
        {
            /// <summary>
            /// Columns are passed as name/type pairs in this order. The lambda lets the base wrap
            /// each new DataRowBuilder in a CommandRow, so rows come back typed.
            /// </summary>
            public CommandDataTable() : base("Command", b => new CommandRow(b),
                "Time", typeof(DateTime), "TimeString", typeof(string), "Proc", typeof(string), "Line", typeof(int), "Command", typeof(string))
            { }

            public CommandRow NewCommandRow() { return NewTypedRow(); }

            public void AddCommandRow(CommandRow row) { this.Rows.Add(row); }
        }

        public class CommandRow : TypedRow
        {
            internal CommandRow(DataRowBuilder rb) : base(rb) { }

            public DateTime Time { get { return Get<DateTime>(); } set { Set(value); } }
            public string TimeString { get { return Get<string>(); } set { Set(value); } }
            public string Proc { get { return Get<string>(); } set { Set(value); } }
            public int Line { get { return Get<int>(); } set { Set(value); } }
            public string Command { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
