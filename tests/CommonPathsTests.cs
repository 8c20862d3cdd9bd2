/*
 * Exercises the path, registry, desktop-shortcut, cleanup and EXP-naming helpers against a
 * throwaway folder tree under the temp directory. Each test first calls Install, which deletes the
 * two registry keys and rewrites only the values asked for. The test then creates files through W
 * and checks the paths the helpers return and what is left on disk. The constructor points
 * XDG_DESKTOP_DIR at dir/desk, so the desktop helpers work inside the tree. Dispose clears the
 * keys first and then writes back only the values that existed before.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using PN = LitesNaviCommon.class_Path_And_Name;
using S = LitesNaviCommon.class_Share;

namespace Tests
{
    /// <summary>LitesNaviCommon C1 paths, C14 registry, C15 .url, C12 cleanup, C11 EXP names. Private MONO_REGISTRY_PATH;
    /// each test puts back the registry values, cwd and desktop it changes.</summary>
    public class CommonPathsTests : IDisposable
    {
        /// <summary>
        /// Full key paths for the two keys. Install strips the first 19 characters, which are
        /// exactly "HKEY_LOCAL_MACHINE\" (18 letters plus the backslash), so it can delete the
        /// subtree relative to Registry.LocalMachine.
        /// </summary>
        const string LN = @"HKEY_LOCAL_MACHINE\SOFTWARE\GarroBex Corp.\LitesNavi", CT = @"HKEY_LOCAL_MACHINE\SOFTWARE\NEC Soft, Ltd.\Contract";
        static readonly string[][] Vals = { new[] { LN, "InstallPath" }, new[] { LN, "ProgramFolder" }, new[] { LN, "Version" }, new[] { CT, "InstallPathName" } };
        /// <summary>
        /// Holds one entry per Vals pair, read when the instance is built; a value that was absent
        /// is stored as null and is not recreated in Dispose.
        /// </summary>
        readonly object[] saved = Vals.Select(v => Registry.GetValue(v[0], v[1], null)).ToArray();
        readonly string cwd = Directory.GetCurrentDirectory(), desk = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ln_" + Guid.NewGuid().ToString("N"));

        public CommonPathsTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "desk"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(dir, "desk"));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(cwd);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desk);
            // Install(null, null) removes both keys and writes nothing. The loop below then
            // recreates only the values that were present at construction.
            Install(null, null);
            for (int i = 0; i < saved.Length; i++) if (saved[i] != null) Registry.SetValue(Vals[i][0], Vals[i][1], saved[i]);
            Directory.Delete(dir, true);
        }

        /// <summary>LitesNavi and Contract keys; "" = a made temp installation, null leaves the value out.</summary>
        string Install(string path = "", string contract = "C")
        {
            // The false argument keeps DeleteSubKeyTree from throwing when the key is already
            // missing, for example on the first Install of a test.
            foreach (var k in new[] { LN, CT }) Registry.LocalMachine.DeleteSubKeyTree(k.Substring(19), false);
            // Only "" creates dir/inst. Any other path is used as given, even a folder that does
            // not exist, which the test for bol_SetCurrentDirectory relies on.
            var root = path == "" ? Directory.CreateDirectory(Path.Combine(dir, "inst")).FullName : path;
            if (root != null) Registry.SetValue(LN, "InstallPath", root);
            // When contract is null, ProgramFolder, Version and InstallPathName are all left out.
            // That incomplete registry is what makes IsRegistryReady return false.
            if (contract != null) { Registry.SetValue(LN, "ProgramFolder", "LitesNavi"); Registry.SetValue(LN, "Version", "9.1"); Registry.SetValue(CT, "InstallPathName", contract); }
            // Install() returns dir/inst followed by a backslash. For a null root the result is
            // just "\", which callers ignore.
            return root + "\\";
        }

        /// <summary>
        /// The path is written to disk with slashes, but the original backslash string is returned.
        /// That string can then be compared directly with the Windows-style paths the helpers
        /// return.
        /// </summary>
        static string W(string path, string text = "x")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path.Replace('\\', '/')));
            File.WriteAllText(path.Replace('\\', '/'), text);
            return path;
        }

        [Fact]
        public void Paths_FollowRegistryInstallPath_FoldersAreMadeFilesMustExist()
        {
            var root = Path.Combine(dir, "inst") + "\\";
            Directory.CreateDirectory(root);
            Install(root + "\\");                                      // 末尾の \ は一つに
            Assert.Equal(root, PN.GetRegistory.LitesNavi.InstallPath);
            Assert.Equal(root + @"Cloud\Certs\", PN.Dir.Certs);
            Assert.Equal(root + @"Setup\logs\", PN.Dir.logs);
            // The Dir properties were only read, yet both folders now exist, so reading them
            // creates the folders.
            Assert.True(Directory.Exists(root + "Cloud/Certs") && Directory.Exists(root + "Setup/logs"));
            Assert.Null(PN.Ini.EuUcw);                                   // 無いファイルは null
            // W returns the path it wrote, so this shows the Ini property returns the full path
            // once the file exists.
            Assert.Equal(W(root + "EuUcw.ini"), PN.Ini.EuUcw);
            Assert.Equal(W(root + @"CONTRACT\EDITRL.ini"), PN.Ini.CONTRACT_EDITRL);
            Assert.Equal(root + "EUUCW_M_LAUNCHER.exe", PN.Exe.EUUCW_M_LAUNCHER);   // 起動用は無くても名前を返す
            Assert.Null(PN.Exe.EUUCW_M_MAIN);
            Assert.Equal(W(root + @"KEYMANAGE\RSMailPass.def"), PN.Def.RSMailPass);

            // Returns "" while the file is missing and the file's text once it is written.
            Assert.Equal("", PN.GetMakContent.Remote);                  // Remote.mak 無し
            W(root + @"NecessaryFile\Remote.mak", "https://remote.test/ナビ");
            Assert.Equal(root + @"NecessaryFile\Remote.mak", PN.Mak.Remote);
            Assert.Equal("https://remote.test/ナビ", PN.GetMakContent.Remote);

            var hard = PN.Dir.CreateHardEDI();
            // StartsWith is used because the created folder name begins with today's yyyyMMdd but
            // may carry more after it.
            Assert.StartsWith(root + @"HardEDI\" + DateTime.Now.ToString("yyyyMMdd"), hard);
            Assert.True(Directory.Exists(hard));

            // Only InstallPath is left out here; the other values are still written.
            Install(null);
            Assert.Equal("", PN.GetRegistory.LitesNavi.InstallPath);   // キー無し
        }

        [Fact]
        public void Registry_ReadyListSetAndCurrentDirectory()
        {
            var root = Install();
            Assert.True(S.IsRegistryReady());
            // Console output is redirected to capture the listing, and the finally block restores
            // it so that later output is not lost.
            var o = Console.Out; var sw = new StringWriter(); Console.SetOut(sw);
            try { S.fn_GetRegistryList(); } finally { Console.SetOut(o); }
            Assert.Contains("LitesNavi.InstallPath:" + root + "\n", sw.ToString());
            // The contract value "C" is listed with a trailing backslash added.
            Assert.Contains("Contract.InstallPathName:C\\\n", sw.ToString());

            Assert.True(S.bol_SetCurrentDirectory());
            // TrimEnd makes the check independent of whether a trailing separator is present.
            Assert.Equal(Path.Combine(dir, "inst"), Directory.GetCurrentDirectory().TrimEnd('\\', '/'));
            Install(Path.Combine(dir, "none"));
            Assert.False(S.bol_SetCurrentDirectory());                  // 参照先無し
            Install(null);
            Assert.False(S.bol_SetCurrentDirectory());                  // レジストリ不正

            Install(contract: null);
            Assert.False(S.IsRegistryReady());
            Assert.False(S.IsEnvironmentVariableReady());               // Mono: マシン環境変数は無い

            // Creates an extra subkey that SetRegistry must remove together with its parent key,
            // as the next two asserts show. A null result means SetRegistry succeeded.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Baltimore-Technologies\X").Close();
            Assert.Null(S.SetRegistry());
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Baltimore-Technologies"));
            Assert.True(S.IsRegistryReady());
            Assert.Equal(root, PN.GetRegistory.LitesNavi.InstallPath);  // 既存値は残り、版は実行中のもの
            // Example: root "…/inst\" is trimmed to "…/inst", Path.Combine on this platform gives
            // "…/inst/Contract", and a backslash is appended.
            Assert.Equal(Path.Combine(root.TrimEnd('\\'), "Contract") + "\\", PN.GetRegistory.Contract.InstallPathName);
            Assert.Equal(VALMEVIO.class_Developer_LorviDor.APP_Version, PN.GetRegistory.LitesNavi.Version);

            Install(null, null);
            Assert.NotNull(S.SetRegistry());                            // 消す木が無い：例外文を返す（値は書いた後）
            // With no previous values, SetRegistry writes the defaults before it fails, so these
            // values are present even though it returned an error text.
            Assert.Equal(@"C:\LitesNavi\", PN.GetRegistory.LitesNavi.InstallPath);
            Assert.Equal("LitesNavi", PN.GetRegistory.LitesNavi.ProgramFolder);
        }

        [Fact]
        public void UrlShortcuts_DesktopSweepsRemoteUrlsBeforeLnkStops()
        {
            var root = Install();
            string d = Path.Combine(dir, "desk");
            // The desktop path is XDG_DESKTOP_DIR with a trailing backslash.
            Assert.Equal(d + "\\", VALMEVIO.class_GalveVia_Aggregate.p_str_GetPath_DeskTop);
            // This URL differs from the one in old.url in scheme and letter case, yet old.url is
            // removed while other.url stays.
            W(root + @"NecessaryFile\Remote.mak", "http://Remote.Test/support");
            VALMEVIO.class_GalveVia_Aggregate.bol_CreateUrlShortCut(Path.Combine(d, "old.url"), "https://remote.test/support");
            VALMEVIO.class_GalveVia_Aggregate.bol_CreateUrlShortCut(Path.Combine(d, "other.url"), "https://other.test/");
            S.fn_set_shortcut_Desktop();                                // 以降の .lnk 作成は COM 無しで止まる
            Assert.Equal(new[] { "other.url" }, Directory.GetFiles(d).Select(Path.GetFileName));

            W(root + @"NecessaryFile\Remote.mak", "no-scheme");           // "//" 無し：Substring が投げ何も消さない
            S.fn_set_shortcut_Desktop();
            // other.url is still the only file, so nothing was deleted.
            Assert.Single(Directory.GetFiles(d));
        }

        [Fact]
        public void Cleanup_EmptiesWorkFoldersAndTrimsHardEDI()
        {
            var root = Install();
            foreach (var f in new[] { @"CONTLOG\a.log", @"Cloud\Certs\sub\deep\c.der", @"Cloud\PatchFile\p.bin", @"PKIWORK\k", @"Temp\x\y.txt", @"Temp\Logfile\l.txt" }) W(root + f);
            // Five dated folders under HardEDI. With HardEDI_DeleteCount=2 only the two newest,
            // 20200104 and 20200105, remain.
            for (int i = 1; i <= 5; i++) Directory.CreateDirectory(root + "HardEDI/2020010" + i);
            W(root + "EuUcw.ini", "[EUUCW_M_LAUNCHER]\r\nHardEDI_DeleteCount=2\r\n");
            // An empty result means every entry was deleted. Once two files are locked, the result
            // has two keys instead.
            Assert.Empty(S.DeleteTemporary());
            Assert.Empty(new[] { "CONTLOG", "Cloud/Certs", "Cloud/PatchFile", "PKIWORK", "Temp/Logfile" }.SelectMany(f => Directory.GetFileSystemEntries(root + f)));
            // Temp/x is gone, Logfile is kept, and RecvMail and SendMail exist although this test
            // never created them.
            Assert.Equal(new[] { "Logfile", "RecvMail", "SendMail" }, Directory.GetDirectories(root + "Temp").Select(Path.GetFileName).OrderBy(s => s));
            Assert.Equal(new[] { "20200104", "20200105" }, Directory.GetDirectories(root + "HardEDI").Select(Path.GetFileName).OrderBy(s => s));

            W(root + "EuUcw.ini", "[EUUCW_M_LAUNCHER]\r\nHardEDI_DeleteCount=0\r\n");   // 0 以下は 30 件残す
            for (int i = 1; i <= 31; i++) Directory.CreateDirectory(root + "HardEDI/2019" + i.ToString("0000"));
            // 31 new folders plus the 2 kept earlier make 33. Keeping 30 removes the three oldest
            // by name: 20190001, 20190002 and 20190003.
            S.DeleteHardEDI();
            Assert.Equal(30, Directory.GetDirectories(root + "HardEDI").Length);
            Assert.False(Directory.Exists(root + "HardEDI/20190001") || Directory.Exists(root + "HardEDI/20190002") || Directory.Exists(root + "HardEDI/20190003"));

            string locked = W(root + @"CONTLOG\a.log").Replace('\\', '/') + " " + W(root + @"PKIWORK\sub\k").Replace('\\', '/');   // 消せないファイル 2 件
            // chattr +i makes the two files immutable, so even a privileged run cannot delete
            // them. The finally block clears the flag again so that Dispose can remove the folder.
            System.Diagnostics.Process.Start("chattr", "+i " + locked).WaitForExit();
            try { Assert.Equal(new[] { 16, 35 }, S.DeleteTemporary().Keys.OrderBy(k => k)); }
            finally { System.Diagnostics.Process.Start("chattr", "-i " + locked).WaitForExit(); }
            // SendMail still exists even though some deletions failed.
            Assert.True(Directory.Exists(root + "Temp/SendMail"));
        }

        [Fact]
        public void ExpNames_ListedBySerialIntoSortFile()
        {
            Directory.CreateDirectory(dir);
            // The file in the subfolder is included and skip.txt is not, since only .EXP files are
            // listed.
            foreach (var f in new[] { "ABC00002.EXP", "sub/XYZ00001.EXP", "ABC00003.EXP", "skip.txt" }) W(Path.Combine(dir, f));
            Directory.SetCurrentDirectory(dir);
            S.fn_EXPfileNameConv();
            var sorted = Path.Combine(dir, "●CI-NET原本Sort.txt");
            // Names are ordered by their five-digit serial, not alphabetically, so XYZ00001 comes
            // before ABC00002. The sort file is written to the current directory in code page 932.
            Assert.Equal(new[] { "XYZ00001.EXP", "ABC00002.EXP", "ABC00003.EXP" }, File.ReadAllLines(sorted, System.Text.Encoding.GetEncoding(932)));
            W(Path.Combine(dir, "ABC00009.EXP"));                         // 番号の抜け(件数を超える番号)
            S.fn_EXPfileNameConv();
            // Serial 9 is greater than the count of four files, yet it is still placed last.
            Assert.Equal(new[] { "XYZ00001.EXP", "ABC00002.EXP", "ABC00003.EXP", "ABC00009.EXP" }, File.ReadAllLines(sorted, System.Text.Encoding.GetEncoding(932)));
        }
    }
}
