/*
 * Checks the DataTable helpers: CSV, TSV, MSV and XML text and files, XML-to-CSV conversion,
 * text-key sorting, table and row equality, IsReady, and conversion of a TreeView to rows and
 * back. Each test builds its own small table or tree, and files go to a folder from SysIo.TempDir.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using SortOrder = System.Data.SqlClient.SortOrder;
using System.Windows.Forms;
using VALMEVIO;
using Xunit;
using G = VALMEVIO.class_GalveVia_Aggregate;

namespace Tests
{
    /// <summary>V23 DataTable text formats, DataTable / TreeView utilities, sort.</summary>
    public class LibraryDataTests
    {
        /// <summary>
        /// Expected strings are joined with the platform newline, which is what the writers emit.
        /// </summary>
        static readonly string NL = Environment.NewLine;

        /// <summary>
        /// The first value holds a double quote so that CSV escaping shows, and 名前 is wider in
        /// bytes than in characters.
        /// </summary>
        static DataTable Table()
        {
            var t = new DataTable("T");
            t.Columns.Add("名前", typeof(string));
            t.Columns.Add("N", typeof(int));
            t.Rows.Add("a\"b", 5);
            t.Rows.Add("abc", 123);
            return t;
        }

        [Fact]
        public void CsvTsvMsvXml_TextAndFiles()
        {
            var t = Table();
            // the last line keeps its last character (the cut is one NewLine, "\n" on Mono)
            Assert.Equal("\"名前\",\"N\"" + NL + "\"a\"\"b\",\"5\"" + NL + "\"abc\",\"123\"", t.GetCsv());
            Assert.Equal("a\"b\t5" + NL + "abc\t123", t.GetTsv(false, false));
            // MSV: widths in Shift_JIS bytes (名前 = 4), numbers right, text left
            var line = "+------+-----+";
            // 名前 is 4 bytes wide, plus a space on each side, which gives 6 dashes. N takes its
            // width of 3 from "123", which gives 5 dashes, and 5 is right-aligned as "  5".
            Assert.Equal(string.Join(NL, line, "| 名前 | N   |", line, "| a\"b  |   5 |", "| abc  | 123 |", line), t.GetMsv());
            Assert.Contains("<N>123</N>", t.GetXml());

            var dir = SysIo.TempDir();
            Assert.True(t.WriteCsv(Path.Combine(dir, "t.csv")));
            Assert.Equal(t.GetCsv(), File.ReadAllText(Path.Combine(dir, "t.csv"), Encoding.UTF8));
            Assert.True(t.WriteMsv(Path.Combine(dir, "t.msv")));
            Assert.Equal(t.GetMsv(), File.ReadAllText(Path.Combine(dir, "t.msv")));
            // A missing folder makes WriteCsv return false rather than throw.
            Assert.False(t.WriteCsv(Path.Combine(dir, "none", "t.csv")));

            t.WriteXml(Path.Combine(dir, "x.xml"), XmlWriteMode.WriteSchema);
            // x.csv is written beside x.xml; the overload with null, false, false drops the header
            // and the quotes.
            Assert.True(G.bol_XML_To_CSV(Path.Combine(dir, "x.xml")));
            Assert.Equal(t.GetCsv(), File.ReadAllText(Path.Combine(dir, "x.csv")));
            Assert.True(G.bol_XML_To_CSV(Path.Combine(dir, "x.xml"), null, false, false));
            Assert.Equal("a\"b,5" + NL + "abc,123", File.ReadAllText(Path.Combine(dir, "x.csv")));
            Assert.False(G.bol_XML_To_CSV(Path.Combine(dir, "none.xml")));
            Assert.Equal(2, new DataTable().ReadXml_FromString(t.GetXml()).Rows.Count);
        }

        [Fact]
        public void Sort_ByTextKeys_AndItsLimits()
        {
            var t = new DataTable();
            t.Columns.Add("K", typeof(int));
            t.Columns.Add("M", typeof(string));
            foreach (var r in new object[][] { new object[] { 9, "b" }, new object[] { 10, "a" }, new object[] { 9, "a" } })
                t.Rows.Add(r);
            // keys compare as text: "10" < "9"
            Assert.Equal(new[] { "10a", "9b", "9a" }, G.dttb_Sort(t, new List<string> { "K" }).AsEnumerable().Select(r => r[0] + "" + r[1]));
            // As text, descending K puts "9" before "10", and then M sorts the two 9 rows a before
            // b.
            var keys = new List<G.class_SortElement> { new G.class_SortElement("K", SortOrder.Descending), new G.class_SortElement("M", SortOrder.Ascending) };
            Assert.Equal(new[] { "9a", "9b", "10a" }, G.dttb_Sort(t, keys).AsEnumerable().Select(r => r[0] + "" + r[1]));
            // An empty key list throws, and so does a table that has columns but no rows.
            Assert.ThrowsAny<Exception>(() => G.dttb_Sort(t, new List<string>()));
            Assert.Throws<InvalidOperationException>(() => G.dttb_Sort(t.Clone(), new List<string> { "K" }));
        }

        [Fact]
        public void TableUtilities_EqualReadyAndTreeViewRoundTrip()
        {
            var t = Table();
            var u = t.Copy();
            Assert.True(G.bol_TableEqual(t, u));
            Assert.True(G.bol_DataRowEqual(t.Rows[1], u.Rows[1]));
            // Copy keeps the row states, and these rows are still Added, so Delete removes the row
            // outright and the re-added row lands last.
            u.Rows[0].Delete();
            u.Rows.Add("a\"b", 5);
            Assert.False(G.bol_TableEqual(t, u));   // same rows, another order
            // With two rows, IsReady(2) passes and IsReady(3) fails; an empty clone and a null
            // table both fail, the null one without throwing.
            Assert.True(t.IsReady(2));
            Assert.False(t.IsReady(3));
            Assert.False(t.Clone().IsReady());
            Assert.False(((DataTable)null).IsReady());

            var tv = new TreeView();
            var r = tv.Nodes.Add("r", "R");
            r.Nodes.Add("c1", "C1").Nodes.Add("g", "G");
            r.Nodes.Add("c2", "C2");
            var rows = G.dttb_FromTreeView(tv);
            // Rows come in depth-first order as Level, key, ParentName and ChildCount: root r has
            // no parent and two children, and g sits under c1 at level 2.
            Assert.Equal(new[] { "0r2", "1c1r1", "2gc10", "1c2r0" }, rows.Select(x => x.Level + x.key_Name + x["ParentName"] + x.ChildCount));
            Assert.Equal(new[] { 0, 1, 2, 3 }, rows.Select(x => x.No));
            Assert.Equal(@"R\C1\G", rows[2].FullPath);

            var tv2 = new TreeView();
            // Rebuilding a tree needs every row's parent; removing the row for c1 leaves g without
            // one, so the second call fails.
            Assert.True(G.bol_TreeView_SetDataTable(tv2, rows));
            Assert.Equal(@"R\C1\G", tv2.Nodes.Find("g", true).Single().FullPath);
            rows.Rows.RemoveAt(1);   // a child whose parent is missing
            Assert.False(G.bol_TreeView_SetDataTable(tv2, rows));
        }
    }
}
