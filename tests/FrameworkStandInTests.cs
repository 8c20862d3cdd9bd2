/*
 * Checks the machine-information getters, the local SQL service check and the service start, stop
 * and status helpers against the Linux host running the tests. Expected values are read directly
 * from /sys, /etc, /proc and lscpu. The tests register services as registry keys under Services
 * whose ImagePath is a 300-second sleep. They start and stop each service through
 * ServiceController, and the key is removed on dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using LitesNaviCommon;
using Microsoft.Win32;
using VALMEVIO;
using Xunit;

namespace Tests
{
    /// <summary>V11 machine information (WMI stand-in), C16 SQL service check and V26 services (service stand-in).
    /// Run with MONO_PATH=bin/fx and a private MONO_REGISTRY_PATH.</summary>
    public class FrameworkStandInTests
    {
        /// <summary>
        /// ReadToEnd returns only when the program closes its output, so the process has finished
        /// writing before its result is used.
        /// </summary>
        static string Run(string file)
        {
            using (var p = Process.Start(new ProcessStartInfo(file) { UseShellExecute = false, RedirectStandardOutput = true }))
                return p.StandardOutput.ReadToEnd();
        }

        // Registers a service whose ImagePath is a long sleep; the key is removed again by Dispose.
        sealed class Service : IDisposable
        {
            /// <summary>
            /// The key path is relative to LocalMachine; Dispose takes the service name from its
            /// last segment.
            /// </summary>
            readonly string key;
            public Service(string name, string displayName)
            {
                key = @"SYSTEM\CurrentControlSet\Services\" + name;
                using (var k = Registry.LocalMachine.CreateSubKey(key)) { k.SetValue("DisplayName", displayName); k.SetValue("ImagePath", "/bin/sleep 300"); }
            }
            public void Dispose()
            {
                var sc = new ServiceController(key.Substring(key.LastIndexOf('\\') + 1));
                // Stops a service that is still running, for example after an assertion failed
                // midway, so that the sleep process does not outlive the test.
                if (sc.Status == ServiceControllerStatus.Running) sc.Stop();
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void InformationGet_ReadsThisMachine_AndUnknownDriveIsReported()
        {
            string dmi = "/sys/class/dmi/id/product_uuid", uuid;
            // If product_uuid cannot be read, the 32-hex-digit machine id is formatted as a dashed
            // GUID instead; the result is compared in upper case.
            try { uuid = File.ReadAllText(dmi).Trim(); }
            catch (Exception) { uuid = Guid.ParseExact(File.ReadAllText("/etc/machine-id").Trim(), "N").ToString(); }
            Assert.Equal(uuid.ToUpperInvariant(), class_InformationGet.p_str_Get_UUID);

            // The OS name must match the quoted PRETTY_NAME value exactly.
            Assert.Contains("PRETTY_NAME=\"" + class_InformationGet.p_str_Get_OS_Name + "\"", File.ReadAllText("/etc/os-release"));
            string cpu = class_InformationGet.p_str_Get_CPU_Name;
            Assert.False(string.IsNullOrWhiteSpace(cpu));
            Assert.Contains(cpu, File.ReadAllText("/proc/cpuinfo") + Run("lscpu"));
            // Substring(6) drops "btime ", leaving the boot time in seconds since the Unix epoch,
            // which is compared as local time.
            string btime = Array.Find(File.ReadAllLines("/proc/stat"), l => l.StartsWith("btime ")).Substring(6);   // WMI の CIM_DATETIME 文字列から現地時刻
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(long.Parse(btime)).LocalDateTime, class_InformationGet.p_dtt_Get_OS_LastBootUpTime);

            // The drive letter Q must be reported with the unknown-drive text, while C must get
            // some other answer.
            Assert.Equal("存在しないドライブ", class_InformationGet.str_Get_Drive_Type("Q"));
            Assert.NotEqual("存在しないドライブ", class_InformationGet.str_Get_Drive_Type("C"));
        }

        [Fact]
        public void IsLocalSqlServiceRunning_FollowsTheRegisteredSqlService()
        {
            using (new Service("SecTestSql", "SQL Server (MSSQLSERVER)"))
            {
                var sc = new ServiceController("SecTestSql");
                sc.Start();
                // WaitForStatus throws if the state is not reached within 10 seconds.
                // IsLocalSqlServiceRunning must then follow the service's state: true while it
                // runs and false once it has stopped.
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                Assert.True(class_Share.IsLocalSqlServiceRunning());
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                Assert.False(class_Share.IsLocalSqlServiceRunning());
            }
        }

        [Fact]
        public void StartStopService_ByDisplayOrServiceName_AndStatus()
        {
            using (new Service("SecTestSvc", "Security Test Service"))
            {
                // The partial display name "Security Test" is enough to find the service, and
                // later the lower-case service name "sectestsvc" also matches.
                Assert.Equal(ServiceControllerStatus.Stopped, class_GalveVia_Aggregate.e_GetServiceStuts("Security Test", null));
                Assert.True(class_GalveVia_Aggregate.bol_StartService("Security Test Service", null, 10));
                Assert.Equal(ServiceControllerStatus.Running, class_GalveVia_Aggregate.e_GetServiceStuts(null, "sectestsvc"));
                Assert.True(class_GalveVia_Aggregate.bol_StopService(null, "sectestsvc", 10));
                Assert.Equal(ServiceControllerStatus.Stopped, class_GalveVia_Aggregate.e_GetServiceStuts("Security Test Service", null));
                Assert.False(class_GalveVia_Aggregate.bol_StartService("No Such Service", null, 10));
                // For an unknown name, start returns false and the status comes back as
                // PausePending.
                Assert.Equal(ServiceControllerStatus.PausePending, class_GalveVia_Aggregate.e_GetServiceStuts("No Such Service", null));
            }
        }
    }
}
