using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using LitesNaviCommon;
using Microsoft.Win32;
using VALMEVIO;
using Xunit;
using N = LitesNaviCommon.class_LitesNavi_DLL_Declare;
using R = LitesNaviCommon.class_RSMail_DLL_Declare;

namespace Tests
{
    /// <summary>Changes the registry InstallPath and the current directory, so runs alone.</summary>
    [CollectionDefinition("Process state", DisableParallelization = true)]
    public class ProcessStateCollection { }

    /// <summary>V8 class_ini and C18 CCCom / RSMail on the native stand-ins (stubs/native, bin/libLitesNaviNative.so).
    /// Run with a private MONO_REGISTRY_PATH; needs openssl.</summary>
    [Collection("Process state")]
    public class NativeStandInTests : IDisposable
    {
        /// <summary>
        /// LN is the full key path that Registry.GetValue and SetValue take; Key is the same key
        /// relative to LocalMachine, for CreateSubKey in Dispose.
        /// </summary>
        const string LN = @"HKEY_LOCAL_MACHINE\SOFTWARE\GarroBex Corp.\LitesNavi", Key = @"SOFTWARE\GarroBex Corp.\LitesNavi";
        static readonly Encoding Sjis = Encoding.GetEncoding(932);
        /// <summary>
        /// The folder name is unique per test instance; cwd is read at construction, before any
        /// test changes it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "native_" + Guid.NewGuid().ToString("N")), cwd = Directory.GetCurrentDirectory();
        /// <summary>
        /// This is null when InstallPath is absent, and Dispose then deletes the value instead of
        /// writing one.
        /// </summary>
        readonly object install = Registry.GetValue(LN, "InstallPath", null);

        public NativeStandInTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(cwd);
            // CreateSubKey opens the key or creates it; DeleteValue with false does not throw when
            // the value is already missing.
            using (var k = Registry.LocalMachine.CreateSubKey(Key))
                if (install != null) k.SetValue("InstallPath", install); else k.DeleteValue("InstallPath", false);
        }

        static void OpenSsl(string args)
        {
            using (var p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Reading stderr to the end before WaitForExit keeps openssl from blocking on a
                // full redirected pipe.
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void Ini_ReadWriteDelete_ListsMerge_Cp932()
        {
            string f = Path.Combine(dir, "t.ini");
            // The file has a leading space and quotes around "a b"; the lookups below get it
            // trimmed and unquoted, and match "NAME" and "main" regardless of case.
            File.WriteAllBytes(f, Sjis.GetBytes("[Main]\r\n Name = \"a b\" \r\nCount=12\r\nFlag=0\r\n[Sub]\r\nx=1\r\n"));
            // The section given here is the one that the single-argument getters read.
            var ini = new class_ini(f, "main");
            Assert.Equal("a b", ini.str_getValue("NAME"));
            Assert.Equal(12, ini.int_getValue("Main", "count"));
            Assert.False(ini.bol_getValue("Flag"));
            // A missing key gives an empty string, not null.
            Assert.Equal("", ini.str_getValue("Main", "none"));

            ini.fn_setValue("Sub", "日本語", "値です");
            ini.fn_setValue("New", "k", 5);
            Assert.Equal("値です", ini.str_getValue("Sub", "日本語"));
            // The new key goes to the end of its section and the new section to the end of the
            // file, written back in code page 932.
            Assert.Contains("[Sub]\r\nx=1\r\n日本語=値です\r\n[New]\r\nk=5\r\n", Sjis.GetString(File.ReadAllBytes(f)));
            Assert.Equal(new[] { "Main", "Sub", "New" }, ini.strA_getSectionList());
            Assert.Equal(new[] { "x", "日本語" }, ini.strA_getKeyList("Sub"));

            ini.fn_Key_Delete("Sub", "x");
            ini.fn_Section_Delete("New");
            // A deleted section gives an empty key list, not null.
            Assert.Equal(new[] { "日本語" }, ini.strA_getKeyList("sub"));
            Assert.Empty(ini.strA_getKeyList("New"));

            // Merging content into the file keeps the existing Count of 12 and adds only the
            // missing key Added.
            class_ini.str_Merge("[Main]\r\nCount=99\r\nAdded=1\r\n", class_ini.e_ArgsType.Content, f, class_ini.e_ArgsType.FilePath);
            Assert.Equal(12, ini.int_getValue("Main", "Count"));
            Assert.Equal("1", ini.str_getValue("Main", "Added"));

            File.WriteAllText(f, "[B]\r\n;\r\ny=2\r\n[A]\r\nx=1\r\n");          // 1 文字の行
            // str_Sort orders the sections by name, and the ";" line does not appear in its
            // result.
            Assert.Equal(new[] { "[A]", "x=1", "[B]", "y=2" }, class_ini.str_Sort(f).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void CCCom_DecryptionGivesBackTheEncrypted_EmptyGivesNull()
        {
            // The three passwords are 8, 16 and 40 characters long.
            foreach (string pass in new[] { "Pass1234", "abcdefghijklmnop", "a-longer-password-of-forty-characters-00" })
            {
                string enc = N.str_Encryption_S(pass);
                Assert.NotEqual(pass, enc);
                // The spaces around the ciphertext show that decryption trims its input.
                Assert.Equal(pass, N.str_Decryption_S(" " + enc + " "));
                Assert.Equal(pass, N.str_Decryption_C(N.str_Encryption_C(pass)));      // EnCnt
            }
            // Empty input gives null.
            Assert.Null(N.str_Decryption_S(""));
        }

        [Fact]
        public void RSMail_ImportPkcs7_SerialAndDerFound_DeleteKeyRemoves_Pkcs12NeedsPassword()
        {
            // openssl takes the serial as hex through -set_serial 0x, and
            // X509Certificate2.SerialNumber returns the same hex string.
            const string serial = "3230303032363833";
            Registry.SetValue(LN, "InstallPath", dir);
            File.WriteAllText(Path.Combine(dir, "RSMail.ini"), "");
            // The current directory must be the install folder before fn_set_ini runs, and the
            // relative openssl output paths also land there.
            Directory.SetCurrentDirectory(dir);
            class_Share.fn_set_ini();   // RSMail.ini [keymanage] KeyRoot = <install>\KEYMANAGE
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 1 -subj /CN=partner -set_serial 0x" + serial);
            OpenSsl("crl2pkcs7 -nocrl -certfile c.pem -outform DER -out c.p7b");
            OpenSsl("pkcs12 -export -legacy -inkey k.pem -in c.pem -passout pass:secret -out own.p12");

            // Before any import the name is unknown, which gives an empty string.
            Assert.Equal("", R.GetKeySerialNumber("取引先", true));
            // An empty string return means the import succeeded.
            Assert.Equal("", R.RSMailImportPKCS7(Path.Combine(dir, "c.p7b"), "取引先", true));
            Assert.Equal(serial, R.GetKeySerialNumber("取引先", true));
            // The DER path is the KEYMANAGE folder plus the file name that is looked up by serial.
            string der = class_Path_And_Name.Dir.KEYMANAGE + class_CINET_Cert.str_der_FileName(serial);
            Assert.Equal(serial, new X509Certificate2(der).SerialNumber);
            Assert.Contains("#32:30:30:30:32:36:38:33", File.ReadAllText(class_Path_And_Name.Def.RSMailCustomer));

            R.DeleteKey("取引先");
            Assert.Equal("", R.GetKeySerialNumber("取引先", true));
            Assert.False(File.Exists(der));
            // After DeleteKey the lookup by serial gives null.
            Assert.Null(class_CINET_Cert.str_der_FileName(serial));

            // A wrong password gives a non-null result and the right one gives null; the own key
            // is then found under its subject CN with the flag false.
            Assert.NotNull(R.RSMailImportPKCS12(Path.Combine(dir, "own.p12"), "wrong"));
            Assert.Null(R.RSMailImportPKCS12(Path.Combine(dir, "own.p12"), "secret"));
            Assert.Equal(serial, R.GetKeySerialNumber("partner", false));
        }
    }
}
