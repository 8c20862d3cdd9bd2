// P2 LitesNavi_AuthIniUpdate through its form on the sample LitesNavi installation (SampleFixture), its fallback
// mail account, and IniUpdater's error and new-section paths. Needs an X display (xvfb-run).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using LitesNavi_AuthIniUpdate;
using MimeKit;
using VALMEVIO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Sample collection makes xUnit run these tests one at a time with the other test classes
    /// that share SampleFixture, never in parallel with them.
    /// </summary>
    [Collection("Sample")]
    public class AuthIniUpdateTests : IDisposable
    {
        readonly SampleFixture f;
        /// <summary>
        /// This is the working directory when the test starts. Dispose puts it back, so a directory
        /// change made during one test does not carry into the next.
        /// </summary>
        readonly string cwd = Directory.GetCurrentDirectory();

        /// <summary>
        /// xUnit builds a new instance for every test, so this setup runs before each one.
        /// </summary>
        public AuthIniUpdateTests(SampleFixture fixture)
        {
            f = fixture;
            f.Use();
            class_Developer_LorviDor.bol_Debug = true;   // message boxes only print
        }

        /// <summary>
        /// xUnit calls this after each test, even when the test fails.
        /// </summary>
        public void Dispose() { Directory.SetCurrentDirectory(cwd); }

        /// <summary>
        /// Finds a control on the form by its name, as "txt_Password" or "btn_OK".
        /// </summary>
        static T Control<T>(Form form, string name) { return SysIo.Control<T>(form, name); }

        /// <summary>Shows the form, types the password and clicks OK; returns what was printed.</summary>
        static string Ok(frm_IniUpdate form, string password)
        {
            // SysIo.Out returns what the action printed. With bol_Debug set, that includes the
            // texts of the message boxes.
            return SysIo.Out(() =>
            {
                // The form is shown only once, so the same instance can be driven again after a
                // rejected password. DoEvents lets the show messages be handled before the
                // controls are used.
                if (!form.Visible) { form.Show(); Application.DoEvents(); }
                Control<TextBox>(form, "txt_Password").Text = password;
                // PerformClick runs the OK handler synchronously. The output, the file writes and
                // any disposal of the form have all happened when Out returns.
                Control<Button>(form, "btn_OK").PerformClick();
            });
        }

        /// <summary>
        /// Reads the report's one MIME attachment, the run log, as text. Single throws if the mail
        /// has no attachment or more than one.
        /// </summary>
        static string Log(MimeMessage m) { using (var s = new StreamReader(m.Attachments.OfType<MimePart>().Single().Content.Open())) return s.ReadToEnd(); }

        /// <summary>
        /// Takes file names only and sorts them, so the assertions do not depend on the order the
        /// directory lists its files in.
        /// </summary>
        string[] Backups() { return Directory.GetFiles(f.Dir, "*.ini.old").Select(Path.GetFileName).OrderBy(s => s).ToArray(); }

        [Fact]
        public void P2_WrongPasswordRetried_IniFilesSwitchedBackedUpReported_SecondRunChangesNothing()
        {
            // Install puts the sample ini files back to their installed values, which are the ones
            // the update changes.
            f.Install();
            // Called with true before each run, so the later Mails().Single() sees only the report
            // from that run.
            SampleFixture.Mails(true);
            var form = new frm_IniUpdate();
            string o = Ok(form, "wrong");
            Assert.Contains("パスワードが異なります。", o);
            // A wrong password leaves the form open with the box cleared and OK enabled. Nothing
            // has been written yet, so no backup file exists.
            Assert.True(Control<TextBox>(form, "txt_Password").Text == "" && Control<Button>(form, "btn_OK").Enabled && !form.IsDisposed);
            Assert.Empty(Backups());

            // The retry goes to the same form that is still open.
            o = Ok(form, "<PASSWORD>");
            Assert.True(form.IsDisposed);
            Assert.Contains("RSMail.iniを更新しました。\r\nMailCheck.iniを更新しました。", o);
            Assert.Contains("報告メールを送信しました。", o);
            // Two keys in each file are switched to non-APOP, PLAIN authentication.
            Assert.Equal("0/PLAIN/0/PLAIN", string.Join("/", f.Ini("RSMail.ini", "network", "UseAPOP"), f.Ini("RSMail.ini", "network", "VerifyAlgorithm"),
                f.Ini("MailCheck.ini", "Auth", "APOP"), f.Ini("MailCheck.ini", "Auth", "VerifyAlgorithm")));
            string[] backups = Backups();
            // Backup names are a prefix, a 14-digit stamp and ".ini.old". "MailCheck" has 9
            // characters, so Substring(9, 14) of the first sorted name gives the stamp. For
            // example, "MailCheck20260101000000.ini.old" gives "20260101000000".
            string stamp = backups[0].Substring(9, 14);
            // Both backups carry the same stamp, and RSMail.ini is saved under the lower-case
            // prefix "rsmail".
            Assert.Equal(new[] { "MailCheck" + stamp + ".ini.old", "rsmail" + stamp + ".ini.old" }, backups);
            // The rsmail backup still holds CRAM-MD5, which shows it was copied before the file
            // was rewritten.
            Assert.Contains("VerifyAlgorithm=CRAM-MD5", File.ReadAllText(Path.Combine(f.Dir, backups[1])));

            MimeMessage m = SampleFixture.Mails().Single();
            Assert.Equal("【LitesNavi_Biglobe用iniファイル修正】完了報告", m.Subject);
            Assert.Equal("support@maker.example/company@litesnavi.example", m.To.Mailboxes.Single().Address + "/" + m.From.Mailboxes.Single().Address);
            Assert.Contains("サンプル建設株式会社", m.TextBody);
            // Four items were updated, two in each ini file.
            Assert.Contains("更新 : 4 件 / 変更なし : 0 件 / エラー : 0 件", m.TextBody);
            // The log attachment carries the same stamp as the backup files.
            Assert.Equal("LitesNavi_AuthIniUpdate_" + stamp + ".log", m.Attachments.Single().ContentDisposition.FileName);
            Assert.Contains("[更新] [network] UseAPOP : 1 → 0", Log(m));

            SampleFixture.Mails(true);
            // A second run on a new form finds every value already set. It reports them as
            // unchanged, makes no new backups and writes no backup line to the log.
            o = Ok(new frm_IniUpdate(), "<PASSWORD>");
            Assert.Contains("RSMail.iniは更新済みです。\r\nMailCheck.iniは更新済みです。", o);
            Assert.Equal(backups, Backups());
            m = SampleFixture.Mails().Single();
            Assert.Contains("更新 : 0 件 / 変更なし : 4 件 / エラー : 0 件", m.TextBody);
            Assert.DoesNotContain("バックアップ", Log(m));
        }

        /// <summary>In a domain of its own config: Execute, unless the fallback account would leave this machine.</summary>
        static void ExecuteInDomain()
        {
            // Static fields belong to each AppDomain, so the debug switch set in the test's own
            // domain does not reach this one.
            class_Developer_LorviDor.bol_Debug = true;
            // Runs only when this domain loaded the test config, whose fallback host is the
            // loopback address. The result goes to the parent through SetData. If the config was
            // not loaded, "done" stays null and the later assertion fails.
            if (AppSettings.RalsarenSmtpHost == "127.0.0.1") AppDomain.CurrentDomain.SetData("done", new MainProcess().Execute("<PASSWORD>"));
        }

        [Fact]
        public void P2_CompanySmtpFails_AppConfigAccountSends_FailureLogged()
        {
            // the program with its own config: the app.config fallback account pointed at this machine
            string config = Path.Combine(f.Dir, "Temp", "fallback.config");
            // The fallback account points at the local test SMTP server on its port, with SSL off.
            File.WriteAllText(config, "<configuration><appSettings><add key='RalsarenSmtpHost' value='127.0.0.1'/><add key='RalsarenSmtpSsl' value='0'/>" +
                "<add key='RalsarenSmtpPort' value='" + MailServerFixture.Smtp + "'/><add key='RalsarenAccount' value='user@vendor.example'/>" +
                "<add key='RalsarenPassword' value='password'/><add key='RalsarenMailFrom' value='user@vendor.example'/></appSettings></configuration>");
            var sql = new class_SQL(f.Local);
            // With the company's SMTP port set to 1, the first send fails with a SocketException,
            // so the program has to use the fallback account.
            sql.bol_SQL("update 自社M set 送信ポート = 1");   // nothing listens there
            SampleFixture.Mails(true);
            // A separate AppDomain is what lets the program read a different configuration file.
            // The same ApplicationBase lets it load the test's assemblies.
            AppDomain domain = AppDomain.CreateDomain("fallback", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // ExecuteInDomain is static, so the callback runs in the new domain without
                // carrying this test instance across.
                domain.DoCallBack(ExecuteInDomain);
                Assert.Equal(true, domain.GetData("done"));
            }
            finally
            {
                // Unloading the domain and putting the port back happen in finally, so later tests
                // get a working company SMTP even when an assertion fails.
                AppDomain.Unload(domain);
                sql.bol_SQL("update 自社M set 送信ポート = " + MailServerFixture.Smtp);
            }
            MimeMessage m = SampleFixture.Mails().Single();
            // The sender is the fallback account, not the company's address.
            Assert.Equal("user@vendor.example", m.From.Mailboxes.Single().Address);
            string log = Log(m);
            // The log records both the failed company send and the switch to the fallback server.
            Assert.Contains("[送信失敗] 自社M の設定: SocketException", log);
            Assert.Contains("ralsaren アカウントで送信します: 127.0.0.1:", log);
        }

        [Fact]
        public void IniUpdater_MissingFileCountsEachItem_NewSectionAfterBlankLine()
        {
            // This folder holds only MailCheck.ini, so the updater meets a missing rsmail.ini and
            // an existing file that lacks the section.
            string dir = Path.Combine(f.Dir, "Temp", "iniupdater");
            Directory.CreateDirectory(dir);
            // Code page 932 is used both to write and to read back, so the Japanese value survives
            // as the updater stores it.
            Encoding sjis = Encoding.GetEncoding(932);
            // The file has no final line break and no [Auth] section.
            File.WriteAllText(Path.Combine(dir, "MailCheck.ini"), "[MailCheck]\r\nName=サンプル", sjis);
            var log = new UpdateLog(Path.Combine(dir, "run.log"));

            // The stamp is passed in, so the backup name can be predicted.
            IniUpdateResult r = IniUpdater.Run(dir, "20260101000000", log);

            Assert.False(r.Success);
            // The missing rsmail.ini counts its two items as errors. MailCheck.ini counts APOP and
            // VerifyAlgorithm as updated.
            Assert.Equal("2/2/0", r.Errors + "/" + r.Updated + "/" + r.Unchanged);
            Assert.Equal(new[] { "rsmail.ini更新に失敗しました。", "MailCheck.iniを更新しました。" }, r.Messages);
            // The updater ends the last line, adds a blank line, then appends [Auth] with both
            // keys, each ending in CRLF.
            Assert.Equal("[MailCheck]\r\nName=サンプル\r\n\r\n[Auth]\r\nAPOP=0\r\nVerifyAlgorithm=PLAIN\r\n", File.ReadAllText(Path.Combine(dir, "MailCheck.ini"), sjis));
            // Only MailCheck.ini gets a backup. In ordinal order "MailCheck.ini" comes before
            // "MailCheck2026…" because '.' sorts before '2'.
            Assert.Equal(new[] { "MailCheck.ini", "MailCheck20260101000000.ini.old", "run.log" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal));
            string text = File.ReadAllText(log.FilePath);
            Assert.Contains("[エラー] ファイルが存在しません", text);
            Assert.Contains("※セクション [Auth] を新規追加", text);
        }
    }
}
