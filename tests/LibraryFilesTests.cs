/*
 * Covers the file-system helpers: transactional writes with rollback, the log writer and its side
 * files, directory copy, compare, size, delete and sync, file listings and grep, free-name
 * generation, two-way folder synchronization, the current-directory and special-folder properties,
 * and .url shortcuts. Each test runs in its own temp folders, and the one that moves the current
 * directory restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using VALMEVIO;
using Xunit;
using G = VALMEVIO.class_GalveVia_Aggregate;

namespace Tests
{
    /// <summary>V4 transactional files, V10 logging, V19 files and folders, V20 special folders, V22 shortcuts.</summary>
    public class LibraryFilesTests
    {
        /// <summary>
        /// Shorthand for Path.Combine.
        /// </summary>
        static string P(params string[] parts) { return Path.Combine(parts); }

        [Fact]
        public void TransactionFile_RollsBackInReverseUnlessCompleted()
        {
            var dir = SysIo.TempDir();
            string a = P(dir, "a.txt"), b = P(dir, "b.txt"), c = P(dir, "c.txt");
            File.WriteAllText(a, "old");
            File.WriteAllText(b, "keep");
            // Inside the scope, changes take effect at once, so c already reads 'newer'. Disposing
            // without Complete undoes them in reverse order, which restores a to 'old', brings
            // back b and removes c.
            using (var tx = new class_TransactionFile())
            {
                tx.WriteAllText(a, "new");
                tx.WriteAllText(a, "newer");
                tx.Delete(b);
                tx.Copy(a, c, true);
                Assert.Equal("newer", File.ReadAllText(c));
            }
            Assert.Equal("old", File.ReadAllText(a));
            Assert.True(File.Exists(b) && !File.Exists(c));

            using (var tx = new class_TransactionFile())
            {
                tx.WriteAllText(a, "new");
                tx.Delete(b);
                // Complete may be called twice; once it has been called, disposing keeps the
                // changes.
                tx.Complete(); tx.Complete();
            }
            Assert.Equal("new", File.ReadAllText(a));
            Assert.False(File.Exists(b));

            new VALMEVIO.TxFileManager.TxFileManager().WriteAllText(c, "direct");   // スコープ外はその場で実行
            Assert.Equal("direct", File.ReadAllText(c));
        }

        [Fact]
        public void LogWrite_FormatsLines_AndCopiesMovesFiles()
        {
            var dir = SysIo.TempDir();
            // CopyMoveTo_FolderName names a subfolder of the log folder, and CreateFile and
            // FileCopy write into it.
            var lw = new class_LogWrite(P(dir, "logs"), "run.log") { CopyMoveTo_FolderName = "keep" };
            lw.Write("first");
            lw.Write("ab\r\ncd");
            // The arguments after the format are the line number, the member name, the file path
            // and then the format values. Here the line shows as f.cs[00007] with member 'm', and
            // {0} becomes 5.
            lw.Write("n={0}", 7, "m", "/src/f.cs", 5);
            lw.WriteLMO("raw{0}", 1);
            var text = File.ReadAllText(P(dir, "logs", "run.log"));
            // Each Write line starts with the caller's file name and a five-digit line number,
            // names the method in quotes before the message and ends with '\n'. WriteLMO writes
            // only the formatted text and ends it with CRLF.
            Assert.Matches(@"^LibraryFilesTests\.cs\[\d{5}\].+'LogWrite_FormatsLines_AndCopiesMovesFiles':first\n", text);
            Assert.Contains("':\r\nab\r\ncd\n", text);   // 2 文字目より後に改行があれば次の行から
            Assert.Matches(@"\nf\.cs\[00007\][^\n]*'m':n=5\n", text);
            Assert.EndsWith("\nraw1\r\n", text);
            lw.p_bol_ConsoleWrite = true;   // 書式無しのコンソール出力でも波括弧はそのまま
            lw.p_bol_ConsoleFormat = false;
            lw.Write("{a}");
            // The trailing "{c}" is substituted as text for {0}, and its braces stay.
            lw.Write("b={0}", 1, "m", "f", "{c}");
            lw.WriteLMO("{d}");
            Assert.Matches(@"':\{a\}\n[^\n]*'m':b=\{c\}\n\{d\}\r\n$", File.ReadAllText(P(dir, "logs", "run.log")));

            var src = P(dir, "src.txt");
            File.WriteAllText(src, "s");
            lw.CreateFile("body", "c.txt");
            lw.FileCopy(src, "d.txt");
            Assert.Equal("body", File.ReadAllText(P(dir, "logs", "keep", "c.txt")));
            // SaveText writes into the log folder itself and appends, so 't' followed by 'u' gives
            // 'tu'.
            Assert.False(lw.SaveText("bad:name", "t"));
            Assert.True(lw.SaveText("s.txt", "t") && lw.SaveText("s.txt", "u"));
            Assert.Equal("tu", File.ReadAllText(P(dir, "logs", "s.txt")));
            // A second copy that passes false returns false once the first copy exists; MoveFile
            // then takes src away.
            Assert.True(lw.CopyFile(src));
            Assert.False(lw.CopyFile(src, false));
            Assert.True(lw.MoveFile(src));
            Assert.False(File.Exists(src));

            // A writer made without a folder must not throw here.
            new class_LogWrite().Write("パス無しは書かない");
        }

        [Fact]
        public void Files_CreateCopyCompareSizeReadOnlyDeleteAndBinary()
        {
            var dir = SysIo.TempDir();
            var src = P(dir, "src");
            Assert.True(P(src, "sub", "deep").bol_CreateDirectory());
            string a = P(src, "a.txt");
            File.WriteAllText(a, "line1\r\nLine2\r\n");
            File.WriteAllText(P(src, "sub", "b.log"), "xyz");
            // a.txt is 14 bytes ('line1', CRLF, 'Line2', CRLF) and b.log adds 3, which gives 17; a
            // file path in place of a folder gives -1.
            Assert.Equal(17, G.lng_GetDirectorySize(src));
            Assert.Equal(-1, G.lng_GetDirectorySize(a));
            Assert.True(G.CopyDirectory(src, P(dir, "dst")));
            Assert.False(G.CopyDirectory(P(dir, "none"), P(dir, "x")));
            Assert.True(G.FileCompare(a, P(dir, "dst", "a.txt")));
            Assert.False(G.FileCompare(a, P(src, "sub", "b.log")));
            Assert.False(G.FileCompare(a, P(src, "none")));   // 片方が無ければ同じでない
            using (File.Open(P(dir, "dst", "sub", "b.log"), FileMode.Open, FileAccess.Read, FileShare.None))   // サブフォルダのファイルが使用中
                Assert.False(G.CopyDirectory(src, P(dir, "dst")));

            var copy = P(dir, "dst", "a.txt");
            // A read-only file still deletes. Deleting the whole folder returns true, and so does
            // deleting a path that does not exist.
            G.Set_FileReadOnly(copy);
            Assert.True(new FileInfo(copy).IsReadOnly);
            Assert.True(copy.bol_File_And_Directory_Delete());
            Assert.False(File.Exists(copy));
            Assert.True(P(dir, "dst").bol_File_And_Directory_Delete());
            Assert.True(P(dir, "gone").bol_File_And_Directory_Delete());

            var bin = P(dir, "x.bin");
            // Saving into a folder that does not exist returns false, for bytes and objects alike.
            Assert.True(G.Save_byteA_To_BinaryFile(new byte[] { 1, 2, 3 }, bin));
            Assert.Equal(new byte[] { 1, 2, 3 }, G.byteA_Load_From_BinaryFile(bin));
            Assert.False(G.Save_byteA_To_BinaryFile(new byte[1], P(dir, "none", "x.bin")));
            Assert.True(G.Save_Object_To_BinaryFile(new List<string> { "あ" }, bin));
            Assert.Equal("あ", ((List<string>)G.obj_Load_From_BinaryFile(bin))[0]);
            Assert.False(G.Save_Object_To_BinaryFile(new List<string>(), P(dir, "none", "y.bin")));
            // Synchronizing into a new folder copies subfolders too.
            G.DirectorySynchronismAsync(src, P(dir, "sync")).Wait();
            Assert.Equal("xyz", File.ReadAllText(P(dir, "sync", "sub", "b.log")));
            Assert.ThrowsAny<IOException>(() => G.DirectorySynchronismAsync(src, a).GetAwaiter().GetResult());   // 同名のファイルがあればフォルダを作れない
        }

        [Fact]
        public void Files_ListingsGrepLineCountsAndFreeNames()
        {
            var src = SysIo.TempDir();
            Directory.CreateDirectory(P(src, "sub", "deep"));
            string a = P(src, "a.txt");
            File.WriteAllText(a, "line1\r\nLine2\r\n");
            File.WriteAllText(P(src, "sub", "b.log"), "xyz");

            // LineCount counts line breaks: a.txt has two CRLFs, and b.log, with none, counts 0.
            var counts = G.dttb_GetFileList_LineCount(src).AsEnumerable().ToDictionary(r => r.Field<string>("RelativePath"), r => r.Field<int>("LineCount"));
            Assert.Equal(2, counts["a.txt"]);
            Assert.Equal(0, counts["sub" + Path.DirectorySeparatorChar + "b.log"]);
            var top = G.dttb_GetTopDirectoryList(src).Rows[0];
            Assert.Equal(new object[] { "sub", 1, 1, 3L }, top.ItemArray.Take(4));
            Assert.Equal(new[] { "a.txt" }, G.dttb_GetFileList_Info(src, "*.txt").AsEnumerable().Select(r => r.Field<string>("Name")));
            var info = G.dttb_GetFileList_Info(src, "*.*").Select("Name='a.txt'")[0];
            Assert.Equal("a", info["WithoutExtension"]);
            Assert.Equal(2, info["CRLF"]);
            // The final true makes Grep ignore case, so 'LINE2' finds 'Line2'; with false nothing
            // matches.
            Assert.Equal(new[] { a }, G.Grep(src, "LINE2", "*.txt", true));
            Assert.Empty(G.Grep(src, "LINE2", "*.txt", false));
            Assert.Equal(4, G.strA_GetAllDirectories(src).Length);
            // Splitting on line breaks leaves an empty last item after the final CRLF.
            Assert.Equal(new[] { "line1", "Line2", "" }, G.strA_GetLineByFile(a));

            // A free name adds a four-digit counter before the extension. It starts at 0000 and
            // moves on once that file exists.
            var free = G.str_Get_NotExistName_File(a);
            Assert.EndsWith("a_0000.txt", free);
            File.WriteAllText(free, "");
            Assert.EndsWith("a_0001.txt", G.str_Get_NotExistName_File(a));
            // For a folder, the separator "-" and 10 give the first free name sub-00.
            Assert.Equal(P(src, "sub") + "-00", G.str_Get_NotExistName_Directory(P(src, "sub"), "-", 10));
        }

        [Fact]
        public void Files_SynchronizeKeepsNewerAndMovesOlderAside()
        {
            string d1 = SysIo.TempDir(), d2 = SysIo.TempDir();
            File.WriteAllText(P(d1, "x.txt"), "new");
            File.WriteAllText(P(d2, "x.txt"), "old");
            // The copy of x.txt in d2 is dated an hour back, so the copy in d1 is the newer.
            File.SetLastWriteTime(P(d2, "x.txt"), DateTime.Now.AddHours(-1));
            File.WriteAllText(P(d1, "y.txt"), "y");
            File.WriteAllText(P(d2, "z.txt"), "z");
            string log;
            // The newer x.txt overwrites the one in d2, the older one is moved into d2/SyncOld,
            // and each file found on only one side is copied to the other.
            Assert.True(G.File_Synchronization(d1, d2, out log));
            Assert.Contains("Dir1が新しいです", log);
            Assert.Equal("new", File.ReadAllText(P(d2, "x.txt")));
            Assert.Equal("old", File.ReadAllText(Directory.GetFiles(P(d2, "SyncOld")).Single()));
            Assert.True(File.Exists(P(d1, "z.txt")) && File.Exists(P(d2, "y.txt")));
            // A missing first folder makes the call return false and is reported in the log.
            Assert.False(G.File_Synchronization(P(d1, "none"), d2, out log));
            Assert.Contains("Dir1が存在しない", log);
        }

        [Fact]
        public void SpecialFolders_AndCurrentDirectory()
        {
            var dir = SysIo.TempDir();
            var before = Directory.GetCurrentDirectory();
            try
            {
                // Setting p_CurrentDirectory moves the process's current directory; a folder that
                // does not exist is ignored and the old value stays.
                G.p_CurrentDirectory = dir;
                Assert.Equal(dir, Directory.GetCurrentDirectory());
                G.p_CurrentDirectory = P(dir, "none");   // 無いフォルダは無視
                Assert.Equal(dir, G.p_CurrentDirectory);
            }
            finally { Directory.SetCurrentDirectory(before); }
            // The assembly folder comes back with a backslash appended, even where the path
            // separator is '/'.
            Assert.Equal(Path.GetDirectoryName(typeof(class_LogWrite).Assembly.Location) + "\\", G.p_str_GetPath_thisAssembly());
            Assert.Equal("\\", G.p_str_GetPath_Windows);   // Mono: Windows フォルダは ""
        }

        [Fact]
        public void UrlShortcut_CreateReplaceAndDeleteByWord()
        {
            var dir = SysIo.TempDir();
            string u = P(dir, "site.url"), other = P(dir, "other.url");
            // Creating a shortcut over an existing one replaces it. From the third line on, the
            // file holds the section header, an empty IDList and the URL.
            Assert.True(G.bol_CreateUrlShortCut(u, "http://old.test/"));
            Assert.True(G.bol_CreateUrlShortCut(u, "http://Example.test/a"));
            Assert.Equal("[InternetShortcut]|IDList=|URL=http://Example.test/a", string.Join("|", File.ReadAllLines(u).Skip(2)));
            Assert.True(G.bol_CreateUrlShortCut(other, "http://other.test/"));
            // The word is matched against the URL regardless of case. site.url holds Example, so
            // it is the only file deleted, even though its name lacks the word. A missing folder
            // returns -1.
            Assert.Equal(1, G.int_DeleteUrlShortCut(dir, "EXAMPLE"));
            Assert.False(File.Exists(u));
            Assert.Equal(-1, G.int_DeleteUrlShortCut(P(dir, "none"), "x"));

            string t, w, d;   // .lnk は WScript.Shell（COM）が要る：ここで止まる
            Assert.False(G.GetShortcutProperty(P(dir, "a.lnk"), out t, out w, out d));
        }
    }
}
