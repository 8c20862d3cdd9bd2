using System;
using System.Data;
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
            File.WriteAllText(Path.Combine(Src, "Form1.frm"), string.Join("\r\n",
                "VERSION 5.00", "Begin VB.Form Form1", "   Caption = \"Dim z As Long\"", "End",
                "Attribute VB_Name = \"Form1\"", "Attribute VB_Exposed = False",
                "Option Explicit", "' 関数名：Form_Load", "Private Sub Form_Load()", "    Dim cnt  As Integer ' 件数", "    cnt = Calc(1)", "End Sub", ""), Sjis);
            File.WriteAllText(Path.Combine(Src, "sub", "Mod1.bas"), string.Join("\r\n",
                "Attribute VB_Name = \"Mod1\"", "Public Const MAX_N = 10", "Dim arr(5) As String", "'　関数名　Calc",
                "Public Function Calc(ByVal n As Integer) As Integer", "    Calc = n + MAX_N", "End Function", ""), Sjis);
            File.WriteAllText(Path.Combine(Src, "note.txt"), "' 関数名 は対象外", Sjis);
        }

        public void Dispose() { Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desk0); }

        string[] Report(string prefix) { return File.ReadAllLines(Directory.GetFiles(Desk, prefix + "*").Single(), Sjis); }

        [Fact]
        public void Dump()
        {
            V.影響範囲調査(Src);
            Console.WriteLine(Record.Exception(() => V.影響範囲調査2(Src))?.Message);
            V.関数名削除(Src);
            foreach (var f in Directory.GetFiles(Desk)) { Console.WriteLine("== " + f); Console.WriteLine(File.ReadAllText(f, Sjis)); }
            foreach (var f in Directory.GetFiles(Src, "*", SearchOption.AllDirectories)) { Console.WriteLine("== " + f); Console.WriteLine(File.ReadAllText(f, Sjis)); }
        }
    }
}
