/*
 * Runs three VB6 source-analysis routines over a small tree built in the constructor. The tree
 * holds a .frm with its form header and Attribute lines, a .bas in a subfolder, and a .txt with
 * the same function-name marker that every routine must ignore. The tests read the reports back
 * from the temporary desktop in code page 932 and compare them row by row. The third test also
 * checks the rewritten source files themselves.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using V = LitesNaviCommon.class_Share.class_VB6_Liquidation;

namespace Tests
{
    /// <summary>LitesNaviCommon C17: VB6 source analysis on sources made here; reports go to a temp desktop.</summary>
    public class CommonVb6Tests : IDisposable
    {
        static readonly Encoding Sjis = Encoding.GetEncoding(932);
        readonly string desk0 = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
        readonly string dir = Path.Combine(Path.GetTempPath(), "vb6_" + Guid.NewGuid().ToString("N"));
        string Src { get { return Path.Combine(dir, "src"); } }
        string Desk { get { return Path.Combine(dir, "desk"); } }

        public CommonVb6Tests()
        {
            Directory.CreateDirectory(Path.Combine(Src, "sub"));
            Directory.CreateDirectory(Desk);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Desk);
            // The Caption line contains "Dim z As Long" inside the form header. No report lists z,
            // because header lines are not analysed as code.
            File.WriteAllText(Path.Combine(Src, "Form1.frm"), string.Join("\r\n",
                "VERSION 5.00", "Begin VB.Form Form1", "   Caption = \"Dim z As Long\"", "End",
                "Attribute VB_Name = \"Form1\"", "Attribute VB_Exposed = False",
                "Option Explicit", "' 関数名：Form_Load", "Private Sub Form_Load()", "    Dim cnt  As Integer ' 件数", "    cnt = Calc(1)", "End Sub", ""), Sjis);
            // The function-name comment here uses full-width spaces; the deletion report shows it
            // with those spaces removed, as '関数名Calc.
            File.WriteAllText(Path.Combine(Src, "sub", "Mod1.bas"), string.Join("\r\n",
                "Attribute VB_Name = \"Mod1\"", "Public Const MAX_N = 10", "Dim arr(5) As String", "'　関数名　Calc",
                "Public Function Calc(ByVal n As Integer) As Integer", "    Calc = n + MAX_N", "End Function", ""), Sjis);
            File.WriteAllText(Path.Combine(Src, "note.txt"), "' 関数名 は対象外", Sjis);
        }

        public void Dispose() { Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desk0); Directory.Delete(dir, true); }

        /// <summary>
        /// Exactly one .txt report with the given prefix must exist on the desktop; Single throws
        /// otherwise.
        /// </summary>
        string[] Report(string prefix) { return File.ReadAllLines(Directory.GetFiles(Desk, prefix + "*.txt").Single(), Sjis); }

        [Fact]
        public void Survey2_RowsAfterFormHeader_KeywordsAndReferenceCounts()
        {
            V.影響範囲調査2(Src);
            Assert.Single(Directory.GetFiles(Desk, "影響範囲調査ver2_*.xml"));
            // Skip(1) drops the header row, and each comparison also skips the first tab-separated
            // column.
            var rows = Report("影響範囲調査ver2_").Skip(1).Select(l => l.Split('\t')).ToList();
            // Form1.frm gives 7 rows, from Option Explicit to the trailing empty line. Mod1.bas
            // gives 8, because its Attribute line is kept as row 1, which is why Public Const is
            // numbered 2.
            Assert.Equal(15, rows.Count);                                     // .frm: header and Attribute lines skipped; .txt ignored
            Func<string, string> row = src => string.Join("|", rows.Single(r => r[2] == src).Skip(1));
            Assert.Equal("1|Option Explicit|||0|Statement", row("Option Explicit"));
            Assert.Equal("2|' 関数名：Form_Load|||0|Comment", row("' 関数名：Form_Load"));
            // The count of 2 for cnt is its declaration plus one use. In the same way MAX_N has 2
            // and Calc has 3: its declaration, the assignment to Calc, and the call in Form_Load.
            Assert.Equal("4|    Dim cnt  As Integer ' 件数|Dim|cnt|2|Statement", row("    Dim cnt  As Integer ' 件数"));
            // Rows are ordered with Form1.frm first, so the seventh row is its trailing empty
            // line.
            Assert.Equal("7||||0|Blank", string.Join("|", rows[6].Skip(1)));
            Assert.Equal("2|Public Const MAX_N = 10|Public Const|MAX_N|2|Statement", row("Public Const MAX_N = 10"));
            Assert.Equal("3|Dim arr(5) As String|Dim|arr|1|Statement", row("Dim arr(5) As String"));
            Assert.Equal("5|Public Function Calc(ByVal n As Integer) As Integer|Public Function|Calc|3|Statement", row("Public Function Calc(ByVal n As Integer) As Integer"));
        }

        [Fact]
        public void Survey1_CodeLinesAndDeclarationsWithCounts()
        {
            // Writes two reports: one with the code lines (prefix 影響範囲調査1_) and one with the
            // declarations (prefix 影響範囲調査2_).
            V.影響範囲調査(Src);
            var code = Report("影響範囲調査1_");
            // Form1.frm gives 11 lines: the 4 header lines, the 2 Attribute lines and 5 code
            // lines. Mod1.bas gives 6, for 17 in total; the comments and empty lines are dropped.
            Assert.Equal(17, code.Length);                                    // コメント・空行以外、前後空白と連続空白を詰める
            Assert.Contains("Dim cnt As Integer ' 件数", code);
            Assert.DoesNotContain(code, l => l.Contains("関数名"));
            // Each keyword keeps its trailing space, and the reference counts match the ones in
            // the ver2 report.
            Assert.Equal(new[] { "Form_Load()|Private Sub |Form_Load|1", "cnt As Integer ' 件数|Dim |cnt|2", "MAX_N = 10|Public Const |MAX_N|2",
                                 "arr(5) As String|Dim |arr|1", "Calc(ByVal n As Integer) As Integer|Public Function |Calc|3" },
                         Report("影響範囲調査2_").Select(l => string.Join("|", l.Split('\t').Skip(1))));
        }

        [Fact]
        public void FunctionNameComments_MovedOutOfSourcesIntoReport()
        {
            // Removes the marker lines from the .frm and .bas sources and writes each one to the
            // report as the path, a tab, and the comment with its spaces removed. Blank report
            // lines are filtered out before comparing.
            V.関数名削除(Src);
            Assert.Equal(new[] { Path.Combine(Src, "Form1.frm") + "\t'関数名：Form_Load", Path.Combine(Src, "sub", "Mod1.bas") + "\t'関数名Calc" },
                         Report("関数名削除").Where(l => l != ""));
            var frm = File.ReadAllLines(Path.Combine(Src, "Form1.frm"), Sjis);
            Assert.DoesNotContain(frm, l => l.Contains("関数名"));
            Assert.Contains("    Dim cnt  As Integer ' 件数", frm);                 // 他の行はそのまま
            Assert.Equal("' 関数名 は対象外", File.ReadAllText(Path.Combine(Src, "note.txt"), Sjis));
        }
    }
}
