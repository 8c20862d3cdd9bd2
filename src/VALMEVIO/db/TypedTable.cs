/*
 * Base classes for hand-written typed tables and rows. TypedTable names the table, adds columns
 * from alternating name and type arguments, and routes row creation to a factory so that every row
 * it creates is the derived row type. TypedRow's Get and Set use the calling property's name as
 * the column name.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;

namespace VALMEVIO.db
{
    /// <summary>
    /// 型付きデータテーブルの共通部分（デザイナ生成の型付きDataSetの代わり）
    /// 列は (名前, 型) の組で並べる
    /// </summary>
    public abstract class TypedTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        /// <summary>
        /// This factory is stored here and called by NewRowFromBuilder for each row the table
        /// creates.
        /// </summary>
        private readonly Func<DataRowBuilder, TRow> newRow;

        protected TypedTable(string tableName, Func<DataRowBuilder, TRow> newRow, params object[] columns)
        {
            this.TableName = tableName;
            this.newRow = newRow;
            // The arguments are read two at a time. An odd count throws IndexOutOfRangeException
            // at columns[i + 1], and a non-string name or a non-Type type throws
            // InvalidCastException.
            for (int i = 0; i < columns.Length; i += 2)
                this.Columns.Add((string)columns[i], (Type)columns[i + 1]);
        }

        /// <summary>
        /// This casts Rows[index] to TRow, and an index out of range throws.
        /// </summary>
        public TRow this[int index] { get { return (TRow)this.Rows[index]; } }

        /// <summary>
        /// NewRow goes through NewRowFromBuilder, so the cast succeeds. The row stays detached
        /// until it is added to Rows.
        /// </summary>
        protected TRow NewTypedRow() { return (TRow)this.NewRow(); }

        /// <summary>
        /// The DataTable is told which row class this table uses.
        /// </summary>
        protected override Type GetRowType() { return typeof(TRow); }

        /// <summary>
        /// NewRow and Rows.Add(values) both create their rows through this override, so they all
        /// come back as TRow.
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return newRow(builder); }
    }

    /// <summary>
    /// 型付きデータ行の共通部分。プロパティ名＝列名
    /// </summary>
    public abstract class TypedRow : DataRow
    {
        protected TypedRow(DataRowBuilder builder) : base(builder) { }

        /// <summary>
        /// CallerMemberName fills in the property name, so a property must be named exactly like
        /// its column. A mismatch makes the indexer throw ArgumentException.
        /// </summary>
        protected T Get<T>([CallerMemberName] string column = null)
        {
            try
            {
                // Casting DBNull to T fails with InvalidCastException, and the catch below turns
                // that into a StrongTypingException naming the table and column.
                return (T)this[column];
            }
            catch (InvalidCastException e)
            {
                throw new StrongTypingException("テーブル '" + this.Table.TableName + "' にある列 '" + column + "' の値は DBNull です。", e);
            }
        }

        protected void Set(object value, [CallerMemberName] string column = null)
        {
            // The column name also comes from the calling property, as in Get.
            this[column] = value;
        }
    }
}
