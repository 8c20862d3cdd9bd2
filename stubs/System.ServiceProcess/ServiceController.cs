// Stand-in for System.ServiceProcess (the Windows service control manager): Mono's own copy throws
// NotImplementedException. Same assembly name, version 4.0.0.0 and framework public key (delay-signed),
// loaded from bin/fx/ on MONO_PATH. Only what the project's code uses.
// Services are, as on Windows, the keys HKLM\SYSTEM\CurrentControlSet\Services\<name> (values DisplayName,
// ImagePath) of Mono's emulated registry (which keeps key names in lower case). Start runs ImagePath as a
// shell command line, detached (it outlives the caller); its pid goes to <name>.pid in a state folder
// ($MONO_REGISTRY_PATH/service-state, else $TMPDIR/mono-service-state) so every process sees it. A service
// is Running while that process lives (/proc/<pid>), Stop sends it SIGTERM.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.ServiceProcess
{
    /// <summary>
    /// The stub only ever reports Stopped or Running, depending on whether the pid-file process
    /// lives. It never reports the pending or paused members, unlike Windows, where a service can
    /// be seen in StartPending or StopPending.
    /// </summary>
    public enum ServiceControllerStatus { Stopped = 1, StartPending = 2, StopPending = 3, Running = 4, ContinuePending = 5, PausePending = 6, Paused = 7 }

    public class TimeoutException : SystemException
    {
        public TimeoutException() { }
        public TimeoutException(string message) : base(message) { }
        public TimeoutException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ServiceController : Component
    {
        const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";
        readonly string name, machineName = ".";
        string keyName; // 見つけた Services 配下のキー名
        ServiceControllerStatus? status; // .NET と同じく Refresh まで保つ

        public ServiceController() { }
        public ServiceController(string name) : this(name, ".") { }
        public ServiceController(string name, string machineName) { this.name = name; this.machineName = machineName; }

        public static ServiceController[] GetServices() { return GetServices("."); }
        public static ServiceController[] GetServices(string machineName)
        {
            if (machineName != "." && !string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Cannot open Service Control Manager on computer '" + machineName + "'. This operation might require other privileges.");
            // Every subkey of Services is listed, drivers included, whereas .NET's GetServices
            // leaves out device-driver services.
            using (var services = Registry.LocalMachine.OpenSubKey(ServicesKey))
                return (services == null ? new string[0] : services.GetSubKeyNames()).Select(n => new ServiceController(n, machineName) { keyName = n }).ToArray();
        }

        public string ServiceName { get { return name != null && string.Equals(name, Key(), StringComparison.OrdinalIgnoreCase) ? name : Key(); } }
        public string DisplayName { get { using (var k = Open()) return k.GetValue("DisplayName") as string ?? Key(); } }
        public ServiceControllerStatus Status { get { if (status == null) status = Pid() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; return status.Value; } }
        public void Refresh() { status = null; }

        public void Start()
        {
            if (Pid() > 0) throw new InvalidOperationException("Cannot start service " + Key() + " on computer '" + machineName + "'.", new Win32Exception(1056, "An instance of the service is already running."));
            string image;
            using (var k = Open()) image = k.GetValue("ImagePath") as string;
            Directory.CreateDirectory(StateDir);
            // sh が新しいセッションで背景起動して pid を返す (sh が終われば init の子になる)
            var psi = new ProcessStartInfo("/bin/sh", "-s") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var sh = Process.Start(psi))
            {
                sh.StandardInput.WriteLine("setsid " + image + " </dev/null >>'" + Path.Combine(StateDir, Key() + ".log") + "' 2>&1 &");
                sh.StandardInput.WriteLine("echo $!");
                sh.StandardInput.Close();
                File.WriteAllText(PidFile, sh.StandardOutput.ReadToEnd().Trim());
                sh.WaitForExit();
            }
        }

        public void Stop()
        {
            int pid = Pid();
            if (pid <= 0) throw new InvalidOperationException("Cannot stop " + Key() + " service on computer '" + machineName + "'.", new Win32Exception(1062, "The service has not been started."));
            // Stop only signals SIGTERM and returns. Unlike .NET's Stop, it does not first stop
            // dependent services.
            if (kill(-pid, 15) != 0) kill(pid, 15); // setsid でプロセスグループの長になっていればグループごと
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus) { WaitForStatus(desiredStatus, TimeSpan.MaxValue); }
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime start = DateTime.UtcNow;
            Refresh();
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow - start > timeout) throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
                Refresh();
            }
        }

        [DllImport("libc", SetLastError = true)]
        static extern int kill(int pid, int sig);

        static string StateDir
        {
            get
            {
                string reg = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
                return reg != null ? Path.Combine(reg, "service-state") : Path.Combine(Path.GetTempPath(), "mono-service-state");
            }
        }
        string PidFile { get { return Path.Combine(StateDir, Key() + ".pid"); } }

        // 動いているサービスのプロセスの pid、無ければ 0 (終わってゾンビになったものも止まったとする)
        int Pid()
        {
            int pid;
            if (!File.Exists(PidFile) || !int.TryParse(File.ReadAllText(PidFile).Trim(), out pid)) return 0;
            try { string stat = File.ReadAllText("/proc/" + pid + "/stat"); return stat[stat.LastIndexOf(')') + 2] == 'Z' ? 0 : pid; }
            catch (IOException) { return 0; }
        }

        // 名前 (サービス名または表示名) に当たるキー名。無ければ .NET と同じく InvalidOperationException
        string Key()
        {
            if (keyName != null) return keyName;
            using (var services = Registry.LocalMachine.OpenSubKey(ServicesKey))
                foreach (string n in services == null ? new string[0] : services.GetSubKeyNames())
                    using (var k = services.OpenSubKey(n))
                        if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase) || string.Equals(k.GetValue("DisplayName") as string, name, StringComparison.OrdinalIgnoreCase))
                            return keyName = n;
            throw new InvalidOperationException("Service " + name + " was not found on computer '" + machineName + "'.");
        }
        RegistryKey Open() { return Registry.LocalMachine.OpenSubKey(ServicesKey + @"\" + Key()); }
    }
}
