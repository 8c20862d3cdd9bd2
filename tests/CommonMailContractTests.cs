// LitesNaviCommon C13 completion mail and LitesNaviContract K2 clear-signed export on the sample installation
// (SampleFixture; mail through the loopback postfix + dovecot).
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using LitesNaviCommon;
using VALMEVIO;
using Xunit;
using S = LitesNaviCommon.class_Share;
using SI = SampleInstall.Program;

namespace Tests
{
    /// <summary>
    /// Every test in the shared "Sample" collection works on the same fixture and mailbox, so each
    /// test must put back any database row it changes before it ends.
    /// </summary>
    [Collection("Sample")]
    public class CommonMailContractTests : IDisposable
    {
        /// <summary>
        /// These are fragments of the console output that Send captures. When the company send
        /// fails and the fallback sender succeeds, the output still has to contain Sent and must
        /// not contain Failed.
        /// </summary>
        const string Sent = "完了報告をサンプル社宛に送信しました。", Failed = "完了報告の送信に失敗しました。";
        readonly SampleFixture f;
        readonly string cwd = Directory.GetCurrentDirectory();

        public CommonMailContractTests(SampleFixture fixture)
        {
            // Use() runs before anything else. Mails(true) then empties the mailbox, so the
            // Single() checks in each test see only the mail that test sent.
            f = fixture;
            f.Use();
            class_Developer_LorviDor.bol_Debug = true;   // message boxes only print
            SampleFixture.Mails(true);
        }

        /// <summary>
        /// Puts back the working directory captured when the instance was built, because the code
        /// under test may change it.
        /// </summary>
        public void Dispose() { Directory.SetCurrentDirectory(cwd); }

        /// <summary>
        /// Builds a new class_SQL on the fixture's local database for each statement. The arguments
        /// fill {0}-style placeholders, as in the finally block that restores the port.
        /// </summary>
        bool Sql(string q, params object[] a) { return new class_SQL(f.Local).bol_SQL(q, a); }

        /// <summary>The delivered mails, once the first has arrived; clears the mailbox.</summary>
        static System.Collections.Generic.List<MimeKit.MimeMessage> Mails()
        {
            // The mails are read first and the mailbox cleared afterwards, so each call returns
            // only the mails that arrived since the previous call.
            var l = SampleFixture.Mails();
            SampleFixture.Mails(true);
            return l;
        }

        /// <summary>
        /// With message false the completion message is not printed, which is why Send(false)
        /// returns "" when sending works.
        /// </summary>
        static string Send(bool message = true) { return SysIo.Out(() => S.fn_SendCompleteMail("完了報告", "更新しました。", "support@vendor.example", message)); }

        [Fact]
        public void C13_CompanyAccount_PopBeforeSmtpThenAuthOrPlain_FallbackWhenItFails()
        {
            Assert.Contains(Sent, Send());
            var m = Mails().Single();
            Assert.Equal(new[] { "完了報告", SI.MailAccount }, new[] { m.Subject, m.From.Mailboxes.Single().Address });
            // 本文: CensNo / 自社CD / 自社名、本文、POP before SMTP で見た件数(受信箱は空)
            Assert.Equal("差出人 : " + SI.CensNo + " / 1 / " + SI.OwnName + "\n\n更新しました。\n\n0", m.TextBody.Replace("\r\n", "\n").TrimEnd());
            // The three updates build on each other: SMTP authentication is off, then the port is
            // also broken, then the company code is also changed. The finally block puts all three
            // columns back at once, so later tests in the collection see the original row.
            try
            {
                Sql("update 自社M set SMTP認証 = '0'");                                  // 認証無しの送信
                Assert.Equal("", Send(false));
                Assert.Single(Mails());
                Sql("update 自社M set 送信ポート = 1");                                   // 自社の送信が失敗 → 固定の送信者(mail.example:587)
                string o = Send();
                Assert.True(o.Contains(Sent) && !o.Contains(Failed), o);
                // The From address is the fixed sender rather than the company account, which
                // shows the mail went through the fallback path.
                Assert.Equal("sender@mail.example", Mails().Single().From.Mailboxes.Single().Address);
                Sql("update 自社M set 自社CD = '0'");                                     // 自社M が無い → 固定の送信者
                Assert.DoesNotContain(Failed, Send(false));
                // Without a company row the body is only the text passed to Send; the sender
                // header line and the count are not added.
                Assert.Equal("更新しました。", Mails().Single().TextBody.Trim());
            }
            finally { Sql("update 自社M set SMTP認証 = '1', 送信ポート = {0}, 自社CD = '1'", MailServerFixture.Smtp); }
        }

        [Fact]
        public void K2_ClearSignatureImagesExportedPerOriginal_RowsWithoutImageSkipped()
        {
            var sql = new class_SQL(f.Local);
            // The current XDG_DESKTOP_DIR is saved in desk so that the finally block can restore
            // it.
            string dir = Directory.CreateDirectory(Path.Combine(f.Dir, "k2")).FullName, desk = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            try
            {
                // The two Insert_Update calls collect the column values, and Insert_Update_from
                // writes them as one row into 原本: ID 7 with the signature bytes. Row 8 is then
                // inserted with no image, so the export must skip it.
                sql.Insert_Update("原本ＩＤ", 7, SqlDbType.Int);
                sql.Insert_Update("クリア署名部ファイルイメージ", Encoding.ASCII.GetBytes("SIGNED"), SqlDbType.Image);
                Assert.True(sql.Insert_Update_from("原本"));
                Sql("insert into 原本 (原本ＩＤ) values (8)");
                LitesNaviContract.class_CLContract.GENPON_ClearFile_ALL_Export(dir);
                // Each export run creates one folder whose name starts with
                // GENPON_ClearFile_ALL_Export_; Single fails if this call produced more than one.
                string made = Directory.GetDirectories(dir, "GENPON_ClearFile_ALL_Export_*").Single();
                Assert.Equal(new[] { "7.txt" }, Directory.GetFiles(made).Select(Path.GetFileName));
                Assert.Equal("SIGNED", File.ReadAllText(Path.Combine(made, "7.txt")));
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(dir, "desk"));   // 既定はデスクトップ
                // The overload without arguments writes under the desktop taken from
                // XDG_DESKTOP_DIR. That variable now points inside dir, so the finally block
                // removes the output along with the folder.
                LitesNaviContract.class_CLContract.GENPON_ClearFile_ALL_Export();
                Assert.True(File.Exists(Path.Combine(Directory.GetDirectories(Path.Combine(dir, "desk")).Single(), "7.txt")));
            }
            finally { Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desk); Sql("delete from 原本"); Directory.Delete(dir, true); }
        }
    }
}
