/*
 * Defines the typed Mail table of dsMail for received mail. Each row keeps a mail_index, a size, a
 * date, the from, to and subject texts, the mime, header and content strings and the full_text.
 * Properties on the TypedRow base, named as the columns, read and write them. The table makes rows
 * through NewMailRow but declares no add method, so callers add rows through its Rows collection.
 */
using System;
using System.Data;

namespace VALMEVIO.db
{
    /// <summary>
    /// メール受信結果
    /// </summary>
    public partial class dsMail : DataSet
    {
        public class MailDataTable : TypedTable<MailRow>
        {
            /// <summary>
            /// The ten name/type pairs follow the order of the properties below. size is a long
            /// rather than an int, so values above 2,147,483,647 still fit.
            /// </summary>
            public MailDataTable() : base("Mail", b => new MailRow(b),
                "mail_index", typeof(int), "size", typeof(long), "date", typeof(DateTime), "from", typeof(string), "to", typeof(string),
                "subject", typeof(string), "mime", typeof(string), "header", typeof(string), "content", typeof(string), "full_text", typeof(string))
            { }

            /// <summary>
            /// The row comes from the TypedTable base and is not added to Rows here.
            /// </summary>
            public MailRow NewMailRow() { return NewTypedRow(); }
        }

        public class MailRow : TypedRow
        {
            internal MailRow(DataRowBuilder rb) : base(rb) { }

            public int mail_index { get { return Get<int>(); } set { Set(value); } }
            public long size { get { return Get<long>(); } set { Set(value); } }
            public DateTime date { get { return Get<DateTime>(); } set { Set(value); } }
            public string from { get { return Get<string>(); } set { Set(value); } }
            public string to { get { return Get<string>(); } set { Set(value); } }
            public string subject { get { return Get<string>(); } set { Set(value); } }
            public string mime { get { return Get<string>(); } set { Set(value); } }
            public string header { get { return Get<string>(); } set { Set(value); } }
            public string content { get { return Get<string>(); } set { Set(value); } }
            public string full_text { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
