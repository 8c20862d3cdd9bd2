// P1 LitesNavi_CertUpdate_201801 through its form, C3 ini maintenance, C4 CertMID_Refresh, C5 class_CINET_Cert and
// C19 class_HardEDI on the sample LitesNavi installation (SampleFixture). Needs an X display (xvfb-run).
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LitesNaviCommon;
using LitesNavi_CertUpdate_201801;
using MimeKit;
using VALMEVIO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Sample collection makes these tests run one at a time with the other classes that share
    /// SampleFixture.
    /// </summary>
    [Collection("Sample")]
    public class CertUpdateTests : IDisposable
    {
        /// <summary>
        /// The partner's company name and its certificate serials as the key store reports them,
        /// before and after the update.
        /// </summary>
        const string Pelmera = "株式会社ペルメラ", OldSerial = "3230303031323334", NewSerial = "3230303032363833";
        readonly SampleFixture f;
        /// <summary>
        /// Dispose restores this working directory after each test.
        /// </summary>
        readonly string cwd = Directory.GetCurrentDirectory();

        public CertUpdateTests(SampleFixture fixture)
        {
            f = fixture;
            f.Use();
            class_Developer_LorviDor.bol_Debug = true;   // message boxes only print
        }

        public void Dispose() { Directory.SetCurrentDirectory(cwd); }

        static T Control<T>(Form form, string name) { return SysIo.Control<T>(form, name); }

        /// <summary>Shows the form, types the password and presses Enter in the password box; returns what was printed.</summary>
        static string Enter(frm_CertUpdate form, string password)
        {
            // If the form throws, it is disposed before the exception is rethrown, so a failed
            // test leaves no window open for the next one.
            try
            {
                return SysIo.Out(() =>
                {
                    if (!form.Visible) { form.Show(); Application.DoEvents(); }
                    var box = Control<TextBox>(form, "txt_Password");
                    box.Text = password;
                    // The private KeyDown handler is called through reflection with Return. It
                    // runs at once inside Out, so everything it prints is captured.
                    typeof(frm_CertUpdate).GetMethod("txt_Password_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { box, new KeyEventArgs(Keys.Return) });
                });
            }
            catch { form.Dispose(); throw; }
        }

        /// <summary>
        /// Reads a MIME part's content as text.
        /// </summary>
        static string Text(MimePart part) { using (var s = new StreamReader(part.Content.Open())) return s.ReadToEnd(); }

        /// <summary>
        /// Returns the serial of the certificate the key store holds for the company. The later
        /// tests expect "" when none is stored.
        /// </summary>
        string Serial(string company) { return class_RSMail_DLL_Declare.GetKeySerialNumber(company, true); }

        [Fact]
        public void P1_WrongPasswordRetried_CertificateUpdatedEverywhere_SecondRunAlreadyLatest()
        {
            f.Install();
            SampleFixture.Mails(true);
            // The installed key store starts with the old certificate for the partner.
            Assert.Equal(OldSerial, Serial(Pelmera));

            var form = new frm_CertUpdate();
            string o = Enter(form, "wrong");
            var box = Control<TextBox>(form, "txt_Password");
            Assert.Contains("パスワードが異なります。", o);
            // After a wrong password, the box is cleared and the box, OK and the form all stay
            // usable.
            Assert.True(box.Text == "" && box.Enabled && Control<Button>(form, "btn_OK").Enabled && !form.IsDisposed);

            // The retry goes to the same open form.
            o = Enter(form, "<PASSWORD>");
            Assert.True(form.IsDisposed);
            Assert.Contains("「ペルメラ」の証明書を更新しました。", o);
            Assert.Contains("完了報告をサンプル社宛に送信しました。", o);

            // key store: the bundled certificate replaced the old one; Certs holds this run's file
            Assert.Equal(NewSerial, Serial(Pelmera));
            // The new certificate's .der is in KEYMANAGE and the old one is gone.
            Assert.True(File.Exists(Path.Combine(f.Dir, "KEYMANAGE", NewSerial + ".der")));
            Assert.False(File.Exists(Path.Combine(f.Dir, "KEYMANAGE", OldSerial + ".der")));
            // The Certs folder holds only this run's .p7b file.
            Assert.Equal(new[] { NewSerial + ".p7b" }, Directory.GetFiles(Path.Combine(f.Dir, "Cloud", "Certs")).Select(Path.GetFileName));

            // database: 証明書M re-registered from KEYMANAGE (MID 0 own, partners after), masters pointed at it
            var certs = f.Select("select 証明書MID, 証明書タイプ, シリアルナンバー, 更新操作者 from 証明書M order by 証明書MID").AsEnumerable()
                .Select(r => r[0] + "/" + r[1] + "/" + r[2] + "/" + r[3]).ToArray();
            // Each row reads MID/type/serial/operator. MID 0 is the own certificate (type 0). MID
            // 1 is the updated partner with the new serial. MID 2 is the other partner. Every row
            // was rewritten by CertMID_Refresh.
            Assert.Equal(new[] { "0/0/3130303031303031/CertMID_Refresh", "1/1/" + NewSerial + "/CertMID_Refresh", "2/1/3230303033303031/CertMID_Refresh" }, certs);
            DataRow jisha = f.Select("select 証明書MID, 更新カウンタ, 備考 from 自社M").Rows[0];
            // The own-company row points at MID 0, and its update counter went from 0 to 1.
            Assert.Equal("0/1/sha256RSA", jisha[0] + "/" + jisha[1] + "/" + jisha[2]);
            Assert.Equal("1/1/CertMID_Refresh", string.Join("/", f.Select("select 証明書MID, 更新カウンタ, 更新操作者 from 他社M where 他社CD = '0001'").Rows[0].ItemArray));
            // The ID counter equals the highest MID, which is 2.
            Assert.Equal("2/CertMID_Refresh", string.Join("/", f.Select("select IDカウンタ, 更新操作者 from ID管理").Rows[0].ItemArray));

            // MailCheck.ini made anew from the database
            Assert.Equal("mail.vendor.example", f.Ini("MailCheck.ini", "MComp1", "PopServer"));
            Assert.Equal("東西工業株式会社", f.Ini("MailCheck.ini", "OComp2", "Name"));
            // MailCheck.ini was rebuilt with both partners counted.
            Assert.Equal("2", f.Ini("MailCheck.ini", "MailCheck", "OCompCount"));

            // report mail with the newest CertMID_Refresh log
            MimeMessage m = SampleFixture.Mails().Single();
            Assert.Equal("【LitesNavi_CertUpdate_201801/WEBCON証明書更新】完了報告", m.Subject);
            Assert.Equal("company@litesnavi.example", m.From.Mailboxes.Single().Address);
            Assert.Contains("「ペルメラ」の証明書を更新しました。", m.TextBody);
            MimePart log = m.Attachments.OfType<MimePart>().Single();
            // The greatest matching path is taken as the newest log. This relies on the stamped
            // names sorting in time order.
            string newest = Directory.GetFiles(Path.Combine(f.Dir, "HardEDI"), "CertMID_Refresh_*.log", SearchOption.AllDirectories).Max();
            Assert.Equal(Path.GetFileName(newest), log.FileName);
            Assert.Contains("OK MID=1", Text(log));

            // second run: already current, reported again
            SampleFixture.Mails(true);
            // A second run on a new form finds the certificate already current. It still sends a
            // report and leaves the serial as it is.
            o = Enter(new frm_CertUpdate(), "<PASSWORD>");
            Assert.Contains("「ペルメラ」の証明書は既に最新です。", o);
            Assert.Contains("既に最新です", SampleFixture.Mails().Single().TextBody);
            Assert.Equal(NewSerial, Serial(Pelmera));
        }

        [Fact]
        public void P1_DoubleClickShowsPassword5s_EscRefusedWhileBusy_ThenCloses()
        {
            var form = new frm_CertUpdate();
            // The existing comment on this line covers it.
            form.Show(); Application.DoEvents();                 // also takes a quit left by an earlier run's Application.Exit
            var box = Control<TextBox>(form, "txt_Password");
            // OnMouseDoubleClick and OnKeyPress are protected members of Control. Reflection
            // raises them directly, without real input.
            MethodInfo dbl = typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance),
                key = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
            // ask double-clicks the label and answers Yes. As the next assertions check, it
            // returns "MessageBoxForm;" when a question box opened and "" when none did.
            Func<string> ask = () => LibraryFormsTests.Answer(b => b.AcceptButton.PerformClick(),    // Yes
                () => dbl.Invoke(Control<Label>(form, "lbl_Main"), new object[] { new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0) }));
            // Character 27 is Esc, sent as a KeyPress to the form.
            Action esc = () => key.Invoke(form, new object[] { new KeyPressEventArgs((char)27) });
            try
            {
                // The first double-click asks a question. Answering Yes unmasks the password, so
                // PasswordChar becomes '\0'.
                Assert.Equal("MessageBoxForm;", ask());
                DateTime shown = DateTime.Now;
                Assert.Equal('\0', box.PasswordChar);
                Assert.Equal("", ask());                         // while shown: no question, nothing stacked
                // Pumps messages, so the form's timer can fire, until the mask returns or 10
                // seconds pass.
                while (box.PasswordChar != '*' && (DateTime.Now - shown).TotalSeconds < 10) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                Assert.Equal('*', box.PasswordChar);
                // The mask came back between 4.5 and 9 seconds after it was shown. The slack
                // allows for the message pumping.
                Assert.InRange((DateTime.Now - shown).TotalSeconds, 4.5, 9);

                box.Enabled = false;                             // busy: the refusal keeps the (still empty) log folder
                // Esc while the box is disabled only prints the busy message and keeps the form
                // open.
                Assert.Contains("処理中です。", SysIo.Out(esc));
                Assert.False(form.IsDisposed);
                box.Enabled = true;
                // With the box enabled again, Esc closes and disposes the form.
                esc();
                Assert.True(form.IsDisposed);
            }
            finally { if (!form.IsDisposed) { box.Enabled = true; form.Close(); } }
        }

        [Fact]
        public void P1_CriticalError_FailureReportWithOwnLogThroughVendorServer()
        {
            // (no registry key: every path is relative and Mono maps relative paths with '\' inconsistently)
            SampleFixture.Mails(true);
            string ini = Path.Combine(f.Dir, "EuUcw.ini");
            // Moving EuUcw.ini away causes the critical error. The finally puts the file back
            // whatever happens.
            File.Move(ini, ini + ".bak");
            frm_CertUpdate form;
            string o;
            // form is assigned inside the try, so its state can be checked after the file is
            // restored.
            try { o = Enter(form = new frm_CertUpdate(), "<PASSWORD>"); }
            finally { File.Move(ini + ".bak", ini); }
            Assert.Contains("LitesNavi設定ファイルが存在しません。", o);
            Assert.True(form.IsDisposed);
            // no company settings read yet: sent through the vendor's server (mail.vendor.example:587)
            MimeMessage m = SampleFixture.Mails().Single();
            Assert.Equal("【LitesNavi_CertUpdate_201801/WEBCON証明書更新】×失敗報告", m.Subject);
            // The failure report goes out from the vendor's address.
            Assert.Equal("report@vendor.example", m.From.Mailboxes.Single().Address);
            Assert.Contains("LitesNavi設定ファイルが存在しません。", m.TextBody);
            MimePart log = m.Attachments.OfType<MimePart>().Single();
            // The program's own log is attached under a fixed name without a stamp.
            Assert.Equal("LitesNavi_CertUpdate_201801.log", log.FileName);
            Assert.Contains("LitesNavi設定ファイルが存在しません。", Text(log));
        }

        [Fact]
        public void C4_CertMIDRefresh_ReRegistersFromKeyStore_DropsStrayFilesAndKeys()
        {
            string keys = Path.Combine(f.Dir, "KEYMANAGE");
            // A .der file that no company owns is put into the key store.
            File.Copy(Path.Combine(f.Certs, "root.der"), Path.Combine(keys, "STRAY.der"));
            // Imports a certificate under a company name the database does not know. "" means the
            // import succeeded.
            Assert.Equal("", class_RSMail_DLL_Declare.RSMailImportPKCS7(Path.Combine(f.Certs, "3230303033303031.der"), "旧取引先"));
            var sql = new class_SQL(f.Local);
            // Partners and the own company now point at MIDs that have no row, and row 2 is
            // deleted.
            sql.bol_SQL("update 他社M set 証明書MID = 9");
            sql.bol_SQL("update 自社M set 証明書MID = 7");
            sql.bol_SQL("delete from 証明書M where 証明書MID = 2");

            class_Share.CertMID_Refresh();

            // The refresh removed the stray file and the unknown company's key.
            Assert.False(File.Exists(Path.Combine(keys, "STRAY.der")));
            Assert.Equal("", Serial("旧取引先"));
            Assert.Equal("0/0", string.Join("/", f.Select("select a.証明書MID, b.証明書タイプ from 自社M a join 証明書M b on a.証明書MID = b.証明書MID").Rows[0].ItemArray));
            // Each partner's certificate row has the serial the key store holds for it, with type
            // 1.
            foreach (DataRow r in f.Select("select a.他社名, b.シリアルナンバー, b.証明書タイプ from 他社M a join 証明書M b on a.証明書MID = b.証明書MID").Rows)
                Assert.Equal(Serial(r[0].ToString().Trim()) + "/1", r[1] + "/" + r[2]);
            Assert.Equal(3, f.Select("select * from 証明書M").Rows.Count);
            // Three rows were registered, and the ID counter stands at 2.
            Assert.Equal(2, f.Select("select IDカウンタ from ID管理 where テーブル名称 = '証明書Ｍ'").Rows[0][0]);
            string log = Directory.GetFiles(Path.Combine(f.Dir, "HardEDI"), "CertMID_Refresh_*.log", SearchOption.AllDirectories).Max();
            Assert.Contains("OK MID=0", File.ReadAllText(log));

            class_Share.CertMID_Refresh_BaseKEYMANAGE();                  // 他社の証明書MID まで ID管理 に
            // After this call the counter equals the highest MID, and two partner rows (type 1)
            // exist.
            Assert.Equal(f.Select("select max(証明書MID) from 証明書M").Rows[0][0] + " 2", f.Select("select IDカウンタ from ID管理 where テーブル名称 = '証明書Ｍ'").Rows[0][0] + " " + f.Select("select count(*) from 証明書M where 証明書タイプ = 1").Rows[0][0]);
        }

        [Fact]
        public void C3_SetIni_RestoresPathsKeepsValues_SetIniMail_RebuildsFromDatabase()
        {
            // The keymanage section of RSMail.ini.
            var rs = new class_ini(class_Path_And_Name.Ini.RSMail, "keymanage");
            // Damages one path, deletes another key and changes a plain value, so the test can see
            // which of these fn_set_ini puts back.
            rs.fn_setValue("KeyRoot", @"C:\Old\KEYMANAGE");
            rs.fn_Key_Delete("folder", "SendFolder");
            new class_ini(class_Path_And_Name.Ini.RSMail, "network").fn_setValue("UseAPOP", "1");
            class_Share.fn_set_ini();
            // Paths are rewritten under the install path, and the deleted SendFolder key is added
            // again.
            Assert.Equal(f.InstallPath + "KEYMANAGE", f.Ini("RSMail.ini", "keymanage", "KeyRoot"));
            Assert.Equal(f.InstallPath + @"Temp\SendMail", f.Ini("RSMail.ini", "folder", "SendFolder"));
            Assert.Equal("1", f.Ini("RSMail.ini", "network", "UseAPOP"));                 // existing values stay
            Assert.Equal(f.InstallPath + @"CONTRACT\ETRADE", f.Ini(@"CONTRACT\EDITRL.ini", "DIRECTORY", "OWN"));   // quotes stripped on read
            // The LitesNavi path in EuUcw.ini is the installation folder.
            Assert.Equal(f.Dir, f.Ini("EuUcw.ini", "LITESNAVI", "PATH"));

            var sql = new class_SQL(f.Local);
            // Partner 0001 is marked deleted, so the rebuild sees one partner. The finally
            // restores the flag.
            sql.bol_SQL("update 他社M set 削除区分 = '1' where 他社CD = '0001'");
            try { class_Share.fn_set_ini_mail(); }
            finally { sql.bol_SQL("update 他社M set 削除区分 = '0' where 他社CD = '0001'"); }
            // The count is 1, the remaining partner moves to OComp1, and OComp2 has no name.
            Assert.Equal("1", f.Ini("MailCheck.ini", "MailCheck", "OCompCount"));
            Assert.Equal("東西工業株式会社", f.Ini("MailCheck.ini", "OComp1", "Name"));
            Assert.Equal("", f.Ini("MailCheck.ini", "OComp2", "Name"));
            Assert.Equal("mail.vendor.example", f.Ini("MailCheck.ini", "MComp1", "PopServer"));
            // The password is stored encrypted and decrypts to the company's mail password.
            Assert.Equal("company-pass", class_LitesNavi_DLL_Declare.str_Decryption_S(f.Ini("MailCheck.ini", "MComp1", "Password")));
            Assert.Equal("0", f.Ini("MailCheck.ini", "Auth", "APOP"));
        }

        [Fact]
        public void C5_CinetCert_Pkcs12TagsAndCloudCodes_DerWithRootChain()
        {
            // Opens the own PKCS#12 file with its password.
            var own = new class_CINET_Cert(Path.Combine(f.Certs, "own.p12"), f.OwnP12Password, false);
            Assert.True(own.bol_Standby);
            // Company code, name, address, corporate number, title, issuer and serial are all read
            // from the certificate.
            Assert.Equal("117330000001/サンプル建設株式会社/company@litesnavi.example/1173300000019/代表取締役/Sample Certification Authority/3130303031303031",
                string.Join("/", own.str_company_code, own.str_company_name, own.str_mail_address, own.str_houjin_bangou, own.str_duties_authority, own.str_issuer, own.str_serial_number));
            var cloud = new class_SQL(f.Cloud);
            // int_cert_code is the cloud m_cert row for this serial.
            Assert.Equal(cloud.dttb_SQL_Select("select cert_code from m_cert where cert_serial_number = '3130303031303031'").Rows[0][0], own.int_cert_code);
            Assert.True(own.int_cert_private_code > 0);
            // A wrong password leaves the object not ready.
            Assert.False(new class_CINET_Cert(Path.Combine(f.Certs, "own.p12"), "wrong", false).bol_Standby);

            // A plain DER file is opened without a password.
            var der = new class_CINET_Cert(Path.Combine(f.Certs, "3230303033303031.der"));
            Assert.Equal("117330000002/東西工業株式会社/edi@tozai.example", string.Join("/", der.str_company_code, der.str_company_name, der.str_mail_address));
            // The root group code comes from the cloud m_root_group table.
            Assert.Equal(cloud.dttb_SQL_Select("select root_group_code from m_root_group").Rows[0][0], der.int_root_group_code);
            // The collection holds, in order, the certificate, two root certificates, and the
            // certificate again.
            Assert.Equal(new[] { "3230303033303031", "01", "02", "3230303033303031" }, der.x509_cert.Cast<System.Security.Cryptography.X509Certificates.X509Certificate2>().Select(x => x.SerialNumber));
            string file = Path.Combine(f.Dir, "Temp", "tozai");
            // The export writes the path with ".der" added, byte for byte the same as the source
            // file.
            Assert.True(der.bol_cert_Multi_Export(file, class_CINET_Cert.enum_CertExtensionType.der));
            Assert.Equal(File.ReadAllBytes(Path.Combine(f.Certs, "3230303033303031.der")), File.ReadAllBytes(file + ".der"));

            // ルート 2 枚付きで秘密鍵のある証明書: m_cert_private には秘密鍵ごと(PKCS#12)
            cloud.bol_SQL("delete from m_cert_private where cert_code = {0}", own.int_cert_code);
            // Exportable lets the private key be exported when the chain is stored as PKCS#12.
            var X = System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable;
            // The collection holds a root, a sub certificate and the own certificate with its key.
            var chain = new class_CINET_Cert(new System.Security.Cryptography.X509Certificates.X509Certificate2Collection(new[] { new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(f.Certs, "root.der")),
                new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(f.Certs, "sub.der")), new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(f.Certs, "own.p12"), f.OwnP12Password, X) }), f.OwnP12Password);
            try
            {
                // Inserting returns the existing cert code for this serial, not a new one.
                Assert.Equal(own.int_cert_code, chain.int_Cert_Insert());
                byte[] key = (byte[])cloud.SQL_Result_OneCell("select cert_private_data from m_cert_private where cert_code = {0}", own.int_cert_code);
                // The stored data opens as PKCS#12 with the same password and still has a private
                // key.
                Assert.True(new System.Security.Cryptography.X509Certificates.X509Certificate2(key, f.OwnP12Password).HasPrivateKey);
            }
            finally { cloud.bol_SQL("delete from m_cert_root where root_group_code <> {0}; delete from m_root_group where root_group_code <> {0}", der.int_root_group_code); }
        }

        [Fact]
        public void C19_HardEDI_EachLogInItsOwnFolderUnderHardEDI()
        {
            // One log uses the default name and one uses a given name.
            var a = new class_HardEDI();
            var b = new class_HardEDI("named.log");
            a.Write("line a");
            Assert.StartsWith(f.Dir + "/HardEDI/", a.DirName);                                     // Mono gives '/' back
            // The default name is "HardEDI_" followed by a 14-digit stamp.
            Assert.Matches(@"^HardEDI_\d{14}\.log$", a.FileName);
            Assert.Contains("line a", File.ReadAllText(a.FullPath));
            Assert.Equal("named.log", b.FileName);
            // The two logs are in different folders, and the named one's folder already exists.
            Assert.NotEqual(a.DirName, b.DirName);
            Assert.True(Directory.Exists(b.DirName));
        }
    }
}
