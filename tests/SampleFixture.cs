// Shared fixture: the sample LitesNavi installation (stubs/SampleInstall) in a temp folder, its SQL Server stand-in
// (the service MSSQLSERVER, on a free port) and the loopback mail servers (stubs/mail). Tests use it with
// [Collection("Sample")] and a constructor taking SampleFixture; the run needs a private MONO_REGISTRY_PATH.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using LitesNaviCommon;
using Microsoft.Win32;
using MimeKit;
using VALMEVIO;
using Xunit;
using SI = SampleInstall.Program;

namespace Tests
{
    public sealed class SampleFixture : IDisposable
    {
        readonly List<string> made = new List<string>();
        readonly string cwd = Directory.GetCurrentDirectory();

        /// <summary>The installation folder (no trailing separator); InstallPath reads it with a trailing '\'.</summary>
        public string Dir { get; private set; }
        /// <summary>Sample certificates (own.p12 with OwnP12Password, partner .der, root.der, sub.der).</summary>
        public string Certs { get { return SI.Certs; } }
        public string OwnP12Password { get { return SI.OwnP12Password; } }
        public string InstallPath { get { return Dir + "\\"; } }
        public string Local { get { return class_Share.p_str_Local_LitesNavi_ConnectionString; } }
        public string Cloud { get { return class_Share.p_str_Cloud_LitesNavi_ConnectionString; } }

        public SampleFixture()
        {
            string mail = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "mail", "mailserver.sh");
            if (Bash(mail + " status") != 0) Assert.Equal(0, Bash(mail + " start"));
            Install();
        }

        static int Bash(string command)
        {
            using (var p = Process.Start(new ProcessStartInfo("bash", "-c \"" + command + "\"") { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>A fresh installation in a new folder (the SQL Server service is registered anew and restarted).</summary>
        public void Install()
        {
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            Dir = Path.Combine(Path.GetTempPath(), "litesnavi_" + Guid.NewGuid().ToString("N"));
            made.Add(Dir);
            SI.Install(Dir);
            Use();
        }

        /// <summary>Points the registry at this installation again and makes it the current directory (as the tools do).</summary>
        public void Use()
        {
            Registry.SetValue(SI.LitesNaviKey, "InstallPath", Dir);
            Registry.SetValue(SI.LitesNaviKey, "ProgramFolder", "LitesNavi");
            Registry.SetValue(SI.LitesNaviKey, "Version", SI.Version);
            SI.StartDb();
            Directory.SetCurrentDirectory(Dir);
        }

        public DataTable Select(string query, params object[] args) { return new class_SQL(Local).dttb_SQL_Select(query, args); }

        public string Ini(string file, string section, string key) { return new class_ini(Path.Combine(Dir, file), section).str_getValue(key); }

        static string Pop3(TcpClient c, StreamReader r, string command, bool multiline = false)
        {
            if (command != null) { var b = Encoding.ASCII.GetBytes(command + "\r\n"); c.GetStream().Write(b, 0, b.Length); }
            string line = r.ReadLine();
            Assert.StartsWith("+OK", line);
            if (!multiline) return line;
            var s = new StringBuilder();
            while ((line = r.ReadLine()) != ".") s.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
            return s.ToString();
        }

        /// <summary>The messages in the (shared) mailbox, read by POP3 as support@vendor.example; clear deletes them.</summary>
        public static List<MimeMessage> Mails(bool clear = false, int tries = 100)
        {
            var list = new List<MimeMessage>();
            using (var c = new TcpClient("127.0.0.1", MailServerFixture.Pop3))
            using (var r = new StreamReader(c.GetStream(), Encoding.GetEncoding(28591)))
            {
                Pop3(c, r, null);
                Pop3(c, r, "USER support@vendor.example");
                Pop3(c, r, "PASS support-pass");
                int n = int.Parse(Pop3(c, r, "STAT").Split(' ')[1]);
                for (int i = 1; i <= n; i++)
                {
                    if (clear) { Pop3(c, r, "DELE " + i); continue; }
                    list.Add(MimeMessage.Load(new MemoryStream(Encoding.GetEncoding(28591).GetBytes(Pop3(c, r, "RETR " + i, true)))));
                }
                Pop3(c, r, "QUIT");
            }
            // delivery is queued, so a read waits up to 10 s for the first message
            if (!clear && list.Count == 0 && tries > 0) { System.Threading.Thread.Sleep(100); return Mails(false, tries - 1); }
            return list;
        }

        public void Dispose()
        {
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            SI.StopDb();
            Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Services\MSSQLSERVER", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\GarroBex Corp.\LitesNavi", false);
            Directory.SetCurrentDirectory(cwd);
            foreach (string d in made) try { Directory.Delete(d, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Sample")]
    public class SampleCollection : ICollectionFixture<SampleFixture> { }
}
