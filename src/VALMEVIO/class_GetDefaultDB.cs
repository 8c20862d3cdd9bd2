/*
 * Builds DataTables in memory without a database: one is parsed from an XML string, and the other
 * is a fixed table for turning HTML tags and character references into plain text.
 */
using System;
using System.Data;
using System.IO;

namespace VALMEVIO
{
    /// <summary>
    /// 既定のデータテーブル
    /// </summary>
    public static class class_GetDefaultDB
    {
        /// <summary>
        /// XML 文字列（スキーマ付き・無しとも）の最初の表を DataTable にする
        /// </summary>
        public static DataTable convertStringToDataTable(string xml)
        {
            // ReadXml uses an inline schema when one is present and otherwise infers one. Only
            // Tables[0] is returned, and XML that yields no table throws at the index.
            var dts = new DataSet();
            using (var sr = new StringReader(xml))
                dts.ReadXml(sr);
            return dts.Tables[0];
        }

        /// <summary>
        /// HTML タグ・文字参照の置換表 (tag → text)。行の順に置換する
        /// </summary>
        public static DataTable GetData_m_tags()
        {
            var dttb = new DataTable("m_tags");
            dttb.Columns.Add("tag", typeof(string));
            dttb.Columns.Add("text", typeof(string));
            // Rows are meant to be applied in order. "&amp;" is added last so that "&amp;quot;"
            // becomes the literal "&quot;" and not a quote character.
            foreach (string tag in new[] { "<br/>", "</p>", "</div>", "</tr>", "</li>", "</h1>", "</h2>", "</h3>" })
                dttb.Rows.Add(tag, Environment.NewLine);
            dttb.Rows.Add("&quot;", "\"");
            dttb.Rows.Add("&#39;", "'");
            dttb.Rows.Add("&amp;", "&");
            return dttb;
        }
    }
}
