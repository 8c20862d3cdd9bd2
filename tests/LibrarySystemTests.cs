/*
 * Exercises the library's process, command, assembly, environment variable, timing, background,
 * event, log and network helpers, and defines the SysIo helpers that the other test classes use.
 * Tests that change process-wide state (ComSpec, the synchronization context, the FunctionWatch
 * flag, the default web proxy, Console.Out) put it back afterwards, most of them in finally
 * blocks. Network tests stay on loopback: Serve runs a tiny HTTP server on a free port, and the
 * WAN-address lookups are routed to it as a proxy.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.CSharp;
using VALMEVIO;
using Xunit;
using CI = VALMEVIO.class_InformationGet;
using G = VALMEVIO.class_GalveVia_Aggregate;

namespace Tests
{
    /// <summary>Temporary folder; console output of an action.</summary>
    static class SysIo
    {
        /// <summary>
        /// The GUID in "N" format (32 hex digits) gives each call its own folder, so tests running
        /// in parallel do not collide.
        /// </summary>
        public static string TempDir() { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sec_" + Guid.NewGuid().ToString("N"))).FullName; }

        /// <summary>
        /// Console.Out is process-wide, so anything any thread writes while a runs is captured as
        /// well; the finally block puts the old writer back even when a throws.
        /// </summary>
        public static string Out(Action a)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try { a(); } finally { Console.SetOut(old); }
            return sw.ToString();
        }

        /// <summary>A form's private control.</summary>
        public static T Control<T>(System.Windows.Forms.Form form, string name) { return (T)form.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form); }
    }

    /// <summary>V25 processes and commands, V27 environment variables, V28 timing / background / events / text log, V30 network on loopback.</summary>
    public class LibrarySystemTests
    {
        [Fact]
        public void Processes_AndCommandThroughComSpec()
        {
            // A started process yields a positive id; an empty path or a missing file yields −1.
            Assert.True(G.int_ProcessStart("/bin/true") > 0);
            Assert.Equal(-1, G.int_ProcessStart(""));
            Assert.Equal(-1, G.int_ProcessStart("/nonexistent/x"));
            Assert.True(G.ProcessStart_Hidden1("/bin/true") > 0);
            Assert.True(G.ProcessStart_Hidden2("/bin/true", "a") > 0);
            Assert.True(G.bol_Program_AdminStart("/bin/true"));
            Assert.False(G.bol_Program_AdminStart("/nonexistent/x"));

            var old = Environment.GetEnvironmentVariable("ComSpec");
            try
            {
                // Without ComSpec there is no shell to run, and the helper returns "" instead of
                // throwing.
                Environment.SetEnvironmentVariable("ComSpec", null);   // no shell: empty output
                Assert.Equal("", G.str_CommandExecute("echo hi"));
                // CodeBase is a URI, so LocalPath turns it into the bin folder; the stub shell
                // lives at ../stubs/cmd/cmd from there and answers with a Unix newline.
                var bin = Path.GetDirectoryName(new Uri(typeof(LibrarySystemTests).Assembly.CodeBase).LocalPath);
                Environment.SetEnvironmentVariable("ComSpec", Path.Combine(bin, "..", "stubs", "cmd", "cmd"));
                Assert.Equal("hi\n", G.str_CommandExecute("echo hi"));
            }
            finally { Environment.SetEnvironmentVariable("ComSpec", old); }
        }

        [Fact]
        public void InProcessExeRun_AndDllLoad()
        {
            var dir = SysIo.TempDir();
            var exe = Path.Combine(dir, "run.exe");
            // Main stores its argument count in AppDomain data, which the test can only see if the
            // exe ran inside this process.
            var built = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe },
                "namespace N { public class M { public int X = 7; static void Main(string[] a) { System.AppDomain.CurrentDomain.SetData(\"sec_ran\", a.Length); } } }");
            Assert.Empty(built.Errors);
            Assert.True(G.bol_ConsoleExe_Run(exe));
            Assert.Equal(0, AppDomain.CurrentDomain.GetData("sec_ran"));   // Main got an empty argument list
            var exe0 = Path.Combine(dir, "run0.exe");   // Main without parameters
            Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe0 },
                "class M0 { static void Main() { System.AppDomain.CurrentDomain.SetData(\"sec_ran0\", 1); } }").Errors);
            // A Main that takes no parameters must also be found and invoked.
            Assert.True(G.bol_ConsoleExe_Run(exe0) && 1.Equals(AppDomain.CurrentDomain.GetData("sec_ran0")));
            var m = G.CS_DLL_Load(exe, "N", "M");
            // X = 7 shows that the loader returned a constructed instance of N.M.
            Assert.Equal(7, m.GetType().GetField("X").GetValue(m));
            // Bytes that are not an assembly, and a missing file, both give false.
            Assert.False(G.bol_ConsoleExe_Run(new byte[] { 1, 2, 3 }));
            Assert.False(G.bol_ConsoleExe_Run(Path.Combine(dir, "none.exe")));
        }

        [Fact]
        public void EnvironmentVariables_SetDeleteAndBadNames()
        {
            string err = null;
            Assert.True(G.bol_SetUserEnvironmentVariable("SEC_V27", "1"));
            Assert.True(G.bol_SetSystemEnvironmentVariable("SEC_V27", "1", ref err));
            Assert.True(G.bol_DeleteUserEnvironmentVariable("SEC_V27"));
            Assert.True(G.bol_DeleteSystemEnvironmentVariable("SEC_V27", ref err));
            // err stays null while every call succeeds.
            Assert.Null(err);
            // A name with '=' is refused with a message containing "equal", and an empty name with
            // one containing "zero length".
            Assert.False(G.bol_SetSystemEnvironmentVariable("A=B", "x", ref err));
            Assert.Contains("equal", err);
            Assert.False(G.bol_DeleteSystemEnvironmentVariable("", ref err));
            Assert.Contains("zero length", err);
            Assert.False(G.bol_SetUserEnvironmentVariable(null, "x"));
            Assert.Null(G.bol_GetUserEnvironmentVariable(null));
        }

        [Fact]
        public void Timing_FunctionWatchAndResponseCheck()
        {
            int n = 0, v = 0;
            var o = SysIo.Out(() =>
            {
                // With the flag off the action runs once and prints nothing; with it on, w3 runs 3
                // times, w1 once by default and w0 not at all, so n = 1 + 3 + 1 + 0 = 5.
                G.FunctionWatch(() => n++, "off", 5);   // watch off: once, silent
                class_Developer_LorviDor.bol_FunctionWatch = true;
                try
                {
                    G.FunctionWatch(() => n++, "w3", 3);
                    G.FunctionWatch(() => n++, "w1");
                    G.FunctionWatch(() => n++, "w0", 0);
                    v = G.T_FunctionWatch(() => 5, "tw");
                }
                finally { class_Developer_LorviDor.bol_FunctionWatch = false; }
                new G.class_ResponseCheck().fn_Console("m");
            });
            Assert.Equal(5, n);
            Assert.Equal(5, v);
            Assert.DoesNotContain("off", o);
            // The three-run watch prints its run numbers, then an average line.
            Assert.Contains("●1,2,3\n", o);
            Assert.Contains("●●w3\t平均\t", o);
            Assert.Contains("●w1\t1/1\t", o);
            Assert.Contains("●tw\t", o);
            Assert.Contains("Message   : m\r\nCount     : 0\r\n", o);
        }

        class Widget : Component
        {
            /// <summary>
            /// Handlers are kept in Component.Events under this private key rather than in a
            /// delegate field, so the lookup has to go through that list.
            /// </summary>
            static readonly object EventPing = new object();
            public event EventHandler Ping { add { Events.AddHandler(EventPing, value); } remove { Events.RemoveHandler(EventPing, value); } }
        }

        [Fact]
        public void BackgroundWork_EventLookup_AndTextLog()
        {
            var ctx = SynchronizationContext.Current;
            // BackgroundWorker captures the current context when it starts, so ctx can be restored
            // right after bgw_Run without moving the completion back onto it.
            SynchronizationContext.SetSynchronizationContext(null);   // completion on the pool, not a form loop
            var done = new ManualResetEvent(false);
            object result = null;
            G.bgw_Run((s, e) => e.Result = 42, (s, e) => { result = e.Result; done.Set(); });
            SynchronizationContext.SetSynchronizationContext(ctx);
            Assert.True(done.WaitOne(5000));
            Assert.Equal(42, result);

            var w = new Widget();
            w.Ping += (s, e) => { };
            w.Ping += (s, e) => { };
            // Both subscriptions are found; the name lookup ignores case, an unknown event gives
            // null, and a non-component object throws.
            Assert.Equal(2, G.GetEventHandler(w, "Ping").GetInvocationList().Length);
            Assert.NotNull(G.GetEventHandler(w, "ping"));
            Assert.Null(G.GetEventHandler(w, "Pong"));
            Assert.Throws<NullReferenceException>(() => G.GetEventHandler("text", "Ping"));

            var log = Path.Combine(SysIo.TempDir(), "a.log");
            G.LogTextOutput("一行目", log);
            G.LogTextOutput("二行目", log);
            var lines = File.ReadAllLines(log, Encoding.GetEncoding(932));
            Assert.Equal(4, lines.Length);
            Assert.StartsWith("/////// " + DateTime.Now.ToString("yyyy.MM.dd"), lines[2]);
            Assert.Equal("二行目", lines[3]);
            // A path beneath a file cannot be written; the failure is printed to the console with
            // the helper's name instead of thrown.
            Assert.Contains("LogTextOutput", SysIo.Out(() => G.LogTextOutput("x", Path.Combine(log, "a.log"))));
        }

        /// <summary>An HTTP server on 127.0.0.1: one answer per connection, reply gets the request line.</summary>
        static TcpListener Serve(Func<string, string> reply)
        {
            // Port 0 lets the system pick a free port; callers read it back from LocalEndpoint.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            new Thread(() =>
            {
                try
                {
                    // Loops until Stop makes AcceptTcpClient throw, which ends the thread through
                    // the empty catch.
                    for (;;)
                        using (var c = l.AcceptTcpClient())
                        {
                            var r = new StreamReader(c.GetStream());
                            var b = Encoding.ASCII.GetBytes(reply(r.ReadLine()));
                            // The headers are read up to the blank line before answering, so the
                            // client has finished sending.
                            while (r.ReadLine() != "") { }
                            c.GetStream().Write(b, 0, b.Length);
                        }
                }
                catch (Exception) { }   // stopped
            }) { IsBackground = true }.Start();
            return l;
        }

        static string Http(string body, string head = "200 OK\r\n")
        {
            // Content-Length counts characters, which equals bytes for the ASCII bodies used here;
            // Connection: close ends each response.
            return "HTTP/1.1 " + head + "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body;
        }

        [Fact]
        public void ShortUrl_AndWanIp_OnLoopback()
        {
            string page = "Current IP Address: 127.0.0.1";
            // A request for /s gets a 301 redirect; a request line carrying the absolute WAN-page
            // URI, as sent through a proxy, gets the page; anything else gets "hello".
            var srv = Serve(line => line.Contains(" /s ") ? Http("", "301 Moved\r\nLocation: http://127.0.0.1/long\r\n")
                                  : Http(line.StartsWith("GET http://checkip.dyndns.org/ ") ? page : "hello"));
            var gone = Serve(null);
            // The listener is stopped right after it gets a port, leaving an address that refuses
            // connections.
            string closed = "http://" + gone.LocalEndpoint;
            gone.Stop();
            var proxy = WebRequest.DefaultWebProxy;
            try
            {
                // With no proxy, the short-URL requests go straight to the loopback server.
                WebRequest.DefaultWebProxy = null;
                string at = "http://" + srv.LocalEndpoint;
                string u = at + "/s";
                Assert.True(G.bol_GetToURL_FromShortUrl(ref u));
                Assert.Equal("http://127.0.0.1/long", u);
                u = at + "/page";
                Assert.False(G.bol_GetToURL_FromShortUrl(ref u));
                // A response that is not a redirect gives false and replaces u with a message.
                Assert.Equal("ShortURLではありません。", u);
                u = closed + "/s";
                Assert.False(G.bol_GetToURL_FromShortUrl(ref u));

                // the WAN page is asked of a proxy on loopback, so no outside address is contacted
                WebRequest.DefaultWebProxy = new WebProxy(at);
                // The address is taken from the "Current IP Address:" page, and it resolves to
                // localhost.
                Assert.Equal("127.0.0.1", CI.p_str_Get_WAN_IP);
                Assert.Equal("localhost", CI.str_Get_WAN_IP_HostName);
                page = "no address";
                // A page without an address, or an unreachable proxy, gives null.
                Assert.Null(CI.p_str_Get_WAN_IP);
                WebRequest.DefaultWebProxy = new WebProxy(closed);
                Assert.Null(CI.p_str_Get_WAN_IP);
                Assert.Null(CI.str_Get_WAN_IP_HostName);
            }
            finally { WebRequest.DefaultWebProxy = proxy; srv.Stop(); }
        }

        [Fact]
        public void Dns_LoopbackNames_AndUnresolvable()
        {
            // The loopback address is listed, and every IPv6 entry contains a colon.
            Assert.Contains("127.0.0.1", CI.strA_Get_Local_IP_ALL);
            Assert.Contains("127.0.0.1", CI.strA_Get_Local_IPv4());
            Assert.All(CI.strA_Get_Local_IPv6(), s => Assert.Contains(":", s));
            Assert.Equal("localhost", CI.str_nslookup_IP_HostName("127.0.0.1"));
            // "a..b" is refused by the resolver itself, before any query leaves the machine
            Assert.Null(CI.str_nslookup_IP_HostName("a..b"));
            Assert.ThrowsAny<SocketException>(() => CI.strA_Get_HostName_IP_ALL("a..b"));
            Assert.ThrowsAny<SocketException>(() => CI.strA_Get_HostName_IPv6("a..b"));
        }
    }
}
