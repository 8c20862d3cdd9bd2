/*
 * Typed DataSet for db_lines, one row per analysed source line with seven columns. Adddb_linesRow
 * appends a row from values given in column order, and db_linesRow declares properties for the
 * last three columns.
 */
using System.Data;
using VALMEVIO.db;

namespace LitesNaviCommon.DB
{
    /// <summary>
    /// VB6 ソース分析(class_VB6_Liquidation)の 1 行 1 レコード
    /// </summary>
    public partial class VB6_Liquidation : DataSet
    {
        public class db_linesDataTable : TypedTable<db_linesRow>
        {
            public db_linesDataTable() : base("db_lines", b => new db_linesRow(b),
                "ファイル名", typeof(string), "行番号", typeof(int), "ソース", typeof(string), "分類", typeof(string),
                "キーワード", typeof(string), "有効参照数", typeof(int), "ラインタイプ", typeof(string))
            { }

            public db_linesRow Adddb_linesRow(string ファイル名, int 行番号, string ソース, string 分類, string キーワード, int 有効参照数, string ラインタイプ)
            {
                // Rows.Add fills columns by position, so the argument order must stay the same as
                // the column list in the constructor, and the cast needs the table to produce
                // db_linesRow rows.
                return (db_linesRow)this.Rows.Add(ファイル名, 行番号, ソース, 分類, キーワード, 有効参照数, ラインタイプ);
            }
        }

        public class db_linesRow : TypedRow
        {
            internal db_linesRow(DataRowBuilder rb) : base(rb) { }

            public string キーワード { get { return Get<string>(); } set { Set(value); } }
            public int 有効参照数 { get { return Get<int>(); } set { Set(value); } }
            public string ラインタイプ { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
