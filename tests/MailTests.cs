// V5 class_Mail against the loopback postfix + dovecot of stubs/mail/mailserver.sh (started here when not running).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VALMEVIO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shared by every test class in the "Mail" collection and constructed once; the server script
    /// is started only when its status check returns non-zero.
    /// </summary>
    public class MailServerFixture
    {
        static int Port(string name, int def)
        {
            var v = Environment.GetEnvironmentVariable("MAIL_" + name + "_PORT");
            // MAIL_<name>_PORT overrides the default port; a value that is not a number makes
            // int.Parse throw.
            return string.IsNullOrEmpty(v) ? def : int.Parse(v);
        }
        public static readonly int Smtp = Port("SMTP", 10025), SmtpLogin = Port("SMTP_LOGIN", 10026), SmtpPlain = Port("SMTP_PLAIN", 10027), Pop3 = Port("POP3", 10110);

        public MailServerFixture()
        {
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "mail", "mailserver.sh");
            if (Run(script, "status") != 0) Assert.Equal(0, Run(script, "start"));
        }

        static int Run(string script, string arg)
        {
            // The script path is quoted so it may contain spaces; without shell execution, bash
            // runs directly and its exit code can be read.
            using (var p = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\" " + arg) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }

    /// <summary>
    /// xUnit runs tests in one collection one after another, so they never share the mailbox
    /// concurrently.
    /// </summary>
    [CollectionDefinition("Mail")]
    public class MailCollection : ICollectionFixture<MailServerFixture> { }

    [Collection("Mail")]
    public class MailTests
    {
        const string From = "company@litesnavi.example", To = "support@vendor.example";

        public MailTests()
        {
            // Empties the mailbox before each test: Stat counts the messages, then they are marked
            // with DELE 1…n in one session, and POP3 removes them at QUIT; an empty box sends only
            // the login.
            Pop3Raw(Enumerable.Range(1, Stat()).Select(i => "DELE " + i).ToArray());
        }

        static class_Mail NewMail(int smtpPort, string smtpPassword = "company-pass")
        {
            // Account and Password log in to POP3 as the recipient, while Send.SMTP holds the
            // sender's SMTP login.
            var m = new class_Mail { Address = From, Account = To, Password = "support-pass", TimeOut = 10 };
            m.Send.Server = m.Recv.Server = "127.0.0.1";
            m.Send.PORT = smtpPort;
            m.Recv.PORT = MailServerFixture.Pop3;
            m.Send.SMTP.Account = From;
            m.Send.SMTP.Password = smtpPassword;
            return m;
        }

        // test-side POP3: logs in, sends the commands, QUIT; returns the reply to the last command
        static string Pop3Raw(params string[] commands)
        {
            using (var c = new TcpClient("127.0.0.1", MailServerFixture.Pop3))
            using (var r = new StreamReader(c.GetStream(), Encoding.ASCII))
            {
                var w = new StreamWriter(c.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                // Reads the greeting and then exactly one line per command, so only single-line
                // replies such as STAT, LIST n or DELE keep the stream in step.
                string last = r.ReadLine();
                foreach (var cmd in new[] { "USER " + To, "PASS support-pass" }.Concat(commands))
                {
                    w.WriteLine(cmd);
                    last = r.ReadLine();
                }
                w.WriteLine("QUIT");
                r.ReadLine();
                return last;
            }
        }

        /// <summary>
        /// A STAT reply reads "+OK count size", so the second token is the message count.
        /// </summary>
        static int Stat() { return int.Parse(Pop3Raw("STAT").Split(' ')[1]); }

        static void WaitStat(int n)
        {
            // Delivery is asynchronous: polls for up to 10 s, then asserts once more so a timeout
            // fails showing the actual count.
            var sw = Stopwatch.StartNew();
            while (Stat() != n && sw.ElapsedMilliseconds < 10000) Thread.Sleep(10);
            Assert.Equal(n, Stat());
        }

        [Theory]
        [InlineData("SMTP", "CramMd5")]
        [InlineData("SMTP_LOGIN", "Login")]
        [InlineData("SMTP_PLAIN", "Plain")]
        public void SmtpAuth_UsesOfferedMechanism_Pop3RetrReadsBackAndDeletes(string offer, string mechanism)
        {
            var m = NewMail(offer == "SMTP" ? MailServerFixture.Smtp : offer == "SMTP_LOGIN" ? MailServerFixture.SmtpLogin : MailServerFixture.SmtpPlain);
            Assert.True(m.bol_Send_SMTP_AUTH(To, "更新報告 " + mechanism, "証明書を更新しました。\r\n.NET 4.8\r\n2行目"));
            // The AUTH mechanism chosen is logged with Proc "Program".
            Assert.Contains(m.dttb_Command, r => r.Proc == "Program" && r.Command == mechanism);
            WaitStat(1);

            m.Recv.AfterDel = true;
            // RETR with AfterDel returns the 1 message read and deletes it, which is why Stat is 0
            // at the end.
            Assert.Equal(1, m.int_POP3(class_Mail.e_GetType.RETR));
            var row = m.dttb_Mail[0];
            Assert.Equal("更新報告 " + mechanism, row.subject);
            Assert.Equal(From, row.from);
            Assert.Equal(To, row.to);
            Assert.Equal("証明書を更新しました。\r\n.NET 4.8\r\n2行目\r\n", row.content);   // the sender ends the body with a blank line; a leading dot survives
            Assert.Equal(offer != "SMTP_PLAIN", m.dttb_Command.Any(r => r.Proc == "Send" && r.Command == "STARTTLS"));   // TLS before AUTH where offered
            Assert.Contains(m.dttb_Command, r => r.Proc == "Send" && r.Command == "STLS");
            Assert.Equal(0, Stat());
        }

        [Fact]
        public void SmtpClientWithoutCredentials_Attachment_Pop3ListHeaderRetr()
        {
            // A null password and account make the mail go out without credentials.
            var m = NewMail(MailServerFixture.Smtp, null);
            m.Send.SMTP.Account = null;
            Assert.True(m.bol_Send_AddAttach("CertUpdate.log", "ログ 1行目"));
            Assert.True(m.bol_Send_SMTP("support@maker.example", "Completed", "done"));
            WaitStat(1);
            // The attachment is not carried into the second message.
            Assert.True(m.bol_Send_SMTP("support@maker.example", "Second", "line A\r\nline B"));   // 添付は送信後に消える
            WaitStat(2);

            Assert.Equal(2, m.int_POP3(class_Mail.e_GetType.LIST));
            // The size in the table matches the octet count from LIST 1.
            Assert.Equal(Pop3Raw("LIST 1").Split(' ')[2], m.dttb_Mail[0].size.ToString());

            Assert.Equal(2, m.int_POP3(class_Mail.e_GetType.HEADER));
            Assert.Equal("Completed", m.dttb_Mail[0].subject);
            Assert.Equal("support@maker.example", m.dttb_Mail[0].to);
            // HEADER fills subject and to but leaves full_text DBNull, and both messages stay on
            // the server.
            Assert.True(m.dttb_Mail[0].IsNull("full_text"));
            Assert.Equal(2, Stat());

            m.Recv.AfterDel = true;
            Assert.Equal(2, m.int_POP3(class_Mail.e_GetType.RETR));
            Assert.DoesNotContain("CertUpdate.log", m.dttb_Mail[1].full_text);
            Assert.EndsWith("line A\r\nline B", m.dttb_Mail[1].content);
            var text = m.dttb_Mail[0].full_text;
            Assert.Contains("CertUpdate.log", text);
            // The attachment body is the Base64 of its UTF-8 text.
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("ログ 1行目")), text);
            Assert.DoesNotContain("A-Mailer", text); // sent by SmtpClient, not by the TcpClient fallback
            Assert.Equal(0, Stat());
        }

        [Fact]
        public void WrongPassword_SmtpAuthFails_Pop3ReturnsMinusOne()
        {
            var m = NewMail(MailServerFixture.Smtp, "wrong");
            Assert.False(m.bol_Send_SMTP_AUTH(To, "x", "y"));
            // The refused password is logged with SMTP reply code 535.
            Assert.Contains("Code=535", m.p_str_CommandLog);

            m.Password = "wrong";
            // A wrong POP3 password gives −1 and deletes nothing.
            Assert.Equal(-1, m.int_POP3(class_Mail.e_GetType.RETR));
            Assert.Equal(0, Stat());

            // a server that closes the connection after refusing the password
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Task.Run(() =>
            {
                using (var c = l.AcceptTcpClient())
                using (var r = new StreamReader(c.GetStream(), Encoding.ASCII))
                {
                    var w = new StreamWriter(c.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    // Greets, answers CAPA with -ERR and USER with +OK, then refuses PASS and
                    // closes the connection.
                    w.WriteLine("+OK ready");
                    r.ReadLine();
                    w.WriteLine("-ERR");   // CAPA: none, so no STLS
                    r.ReadLine();
                    w.WriteLine("+OK");
                    r.ReadLine();
                    w.WriteLine("-ERR [AUTH] Authentication failed.");
                }
                l.Stop();
            });
            m.Recv.PORT = ((IPEndPoint)l.LocalEndpoint).Port;
            // Runs on a task with a 5 s limit, so a client that waits forever on the closed
            // connection fails the test.
            var pop = Task.Run(() => m.int_POP3(class_Mail.e_GetType.RETR));
            Assert.True(pop.Wait(5000));
            Assert.Equal(-1, pop.Result);
        }
    }
}
