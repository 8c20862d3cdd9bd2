// Stand-in for System.Management (WMI): Mono's own copy throws NotImplementedException for every call.
// Same assembly name, version 4.0.0.0 and framework public key (delay-signed), loaded from bin/fx/ on MONO_PATH.
// Only the types and members that the project's code uses (class_InformationGet.cs). Instances and
// properties of the Win32 classes it reads come from this machine: /sys/class/dmi/id, /etc/machine-id,
// /etc/os-release, /proc (uname, cpuinfo, meminfo, stat), /sys/devices/system/cpu, statvfs.
// Values carry WMI's types (string, UInt16, UInt32, UInt64; a datetime is a CIM_DATETIME string as in WMI).
// A class it does not know throws ManagementException "Invalid class", a missing instance or a property
// without a source "Not found", as WMI does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException() { }
        public ManagementException(string message) : base(message) { }
        public ManagementException(string message, Exception innerException) : base(message, innerException) { }
    }

    public static class ManagementDateTimeConverter
    {
        // CIM_DATETIME yyyymmddHHMMSS.mmmmmmsUUU (UUU = UTC からの分) をこのマシンの現地時刻に
        public static DateTime ToDateTime(string dmtfDate)
        {
            Match m = Regex.Match(dmtfDate ?? "", @"^(\d{14})\.(\d{6})([+-])(\d{3})$");
            if (!m.Success) throw new ArgumentOutOfRangeException("dmtfDate");
            DateTime t = DateTime.ParseExact(m.Groups[1].Value, "yyyyMMddHHmmss", Globalization.CultureInfo.InvariantCulture).AddTicks(long.Parse(m.Groups[2].Value) * 10);
            int min = int.Parse(m.Groups[4].Value) * (m.Groups[3].Value == "-" ? -1 : 1);
            return DateTime.SpecifyKind(t.AddMinutes(-min), DateTimeKind.Utc).ToLocalTime();
        }
    }

    public class ManagementBaseObject : Component
    {
        internal string ClassName, Key; // 結び付いたインスタンス (Key はそのキー値、例 "C:")
        internal ManagementBaseObject() { }
        public object this[string propertyName] { get { return Properties[propertyName].Value; } }
        public PropertyDataCollection Properties { get { Bind(); return new PropertyDataCollection(this); } }
        internal virtual void Bind() { }
    }

    public class ManagementObject : ManagementBaseObject
    {
        readonly string path;
        public ManagementObject() { }
        public ManagementObject(string path) { this.path = path; }

        // WMI と同じく最初のプロパティ参照で結び付く。パスは Class="Key" または Class.Prop="Key"
        internal override void Bind()
        {
            if (ClassName != null) return;
            int eq = path == null ? -1 : path.IndexOf('=');
            if (eq < 0) throw new ManagementException("Invalid object path ");
            string cls = path.Substring(0, eq).Split('.')[0].Trim(), key = path.Substring(eq + 1).Trim().Trim('"', '\'');
            Key = Wmi.Keys(cls).FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
            if (Key == null) throw new ManagementException("Not found ");
            ClassName = cls;
        }
    }

    public class ManagementClass : ManagementObject
    {
        readonly string className;
        public ManagementClass(string path) : base(path) { className = path; }
        public ManagementObjectCollection GetInstances() { return new ManagementObjectCollection(className); }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly string className;
        internal ManagementObjectCollection(string className) { this.className = className; }
        public ManagementObjectEnumerator GetEnumerator() { return new ManagementObjectEnumerator(className); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        /// <summary>
        /// The body is empty, whereas the library's collection releases the WMI enumerator it holds
        /// on Dispose.
        /// </summary>
        public void Dispose() { }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            readonly string className;
            string[] keys;
            int index = -1;
            internal ManagementObjectEnumerator(string className) { this.className = className; }
            public ManagementBaseObject Current { get { return new ManagementObject { ClassName = className, Key = keys[index] }; } }
            object IEnumerator.Current { get { return Current; } }
            public bool MoveNext() { if (keys == null) keys = Wmi.Keys(className); return ++index < keys.Length; }
            public void Reset() { index = -1; }
            public void Dispose() { }
        }
    }

    public class PropertyDataCollection
    {
        readonly ManagementBaseObject owner;
        internal PropertyDataCollection(ManagementBaseObject owner) { this.owner = owner; }
        public virtual PropertyData this[string propertyName] { get { return new PropertyData(propertyName, Wmi.Get(owner.ClassName, owner.Key, propertyName)); } }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    // このマシンの情報源から Win32 クラスのインスタンスとプロパティ値を作る
    static class Wmi
    {
        internal static string[] Keys(string cls)
        {
            switch (cls.ToLowerInvariant())
            {
                // Each class has exactly one instance here: Win32_LogicalDisk gives only C:, the
                // root file system, and Win32_Processor gives only CPU0. WMI lists every disk and
                // every processor socket.
                case "win32_operatingsystem": case "win32_computersystem": case "win32_computersystemproduct": case "win32_bios": return new[] { "" };
                case "win32_processor": return new[] { "CPU0" };
                case "win32_logicaldisk": return new[] { "C:" }; // MONO_IOMAP はドライブ名を落とすので C: はルート "/"
            }
            throw new ManagementException("Invalid class ");
        }

        internal static object Get(string cls, string key, string prop)
        {
            object v = null;
            // Any failure in reading a source ends as ManagementException "Not found", including a
            // missing file, a parse error or a command that cannot start. In WMI, a defined
            // property with no value gives null, but here null and missing are not told apart, so
            // both throw.
            try { v = Read((cls + "." + prop).ToLowerInvariant(), key); } catch (Exception) { } // 情報源が読めなければ無いものとする
            if (v == null) throw new ManagementException("Not found ");
            return v;
        }

        static object Read(string name, string key)
        {
            const string dmi = "/sys/class/dmi/id/";
            switch (name)
            {
                case "win32_computersystemproduct.uuid": return (Text(dmi + "product_uuid") ?? Guid.ParseExact(Text("/etc/machine-id"), "N").ToString()).ToUpperInvariant();
                case "win32_computersystem.manufacturer": return Text(dmi + "sys_vendor");
                case "win32_computersystem.model": return Text(dmi + "product_name");
                case "win32_bios.serialnumber": return Text(dmi + "product_serial");

                case "win32_operatingsystem.caption": return Field(File.ReadLines("/etc/os-release"), "PRETTY_NAME", '=').Trim('"');
                case "win32_operatingsystem.version": return Text("/proc/sys/kernel/osrelease");
                case "win32_operatingsystem.buildnumber": return Regex.Match(Text("/proc/sys/kernel/version"), @"^#(\d+)").Groups[1].Value;
                case "win32_operatingsystem.systemdrive": return "C:";
                case "win32_operatingsystem.installdate": return File.Exists("/etc/machine-id") ? Cim(File.GetLastWriteTime("/etc/machine-id")) : null;
                case "win32_operatingsystem.lastbootuptime": return Cim(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(double.Parse(Field(File.ReadLines("/proc/stat"), "btime", ' '))).ToLocalTime());
                case "win32_operatingsystem.totalvisiblememorysize": return Mem("MemTotal");
                case "win32_operatingsystem.freephysicalmemory": return Mem("MemAvailable");
                case "win32_operatingsystem.totalvirtualmemorysize": return Mem("MemTotal") + Mem("SwapTotal");
                case "win32_operatingsystem.freespaceinpagingfiles": return Mem("SwapFree");
                case "win32_operatingsystem.sizestoredinpagingfiles": case "win32_operatingsystem.totalswapspacesize": return Mem("SwapTotal");

                case "win32_processor.name": return Cpu("model name") ?? Field(Run("lscpu"), "Model name", ':');
                case "win32_processor.deviceid": return key;
                case "win32_processor.caption": case "win32_processor.description":
                    return Cpu("cpu family") != null
                        ? (Environment.Is64BitOperatingSystem ? (Cpu("vendor_id") == "AuthenticAMD" ? "AMD64" : "Intel64") : "x86") + " Family " + Cpu("cpu family") + " Model " + Cpu("model") + " Stepping " + Cpu("stepping")
                        : "ARMv" + Cpu("CPU architecture") + (Environment.Is64BitOperatingSystem ? " (64-bit)" : "") + " Family " + Cpu("CPU architecture") + " Model " + Hex(Cpu("CPU part")).ToString("X") + " Revision " + (Hex(Cpu("CPU variant")) * 256 + Hex(Cpu("CPU revision"))).ToString("X");
                case "win32_processor.level": return ushort.Parse(Cpu("cpu family") ?? Cpu("CPU architecture"));
                case "win32_processor.numberoflogicalprocessors": return (uint)Package().Length;
                case "win32_processor.numberofcores": return (uint)Package().Select(c => Text(c + "/topology/thread_siblings_list")).Distinct().Count();
                case "win32_processor.maxclockspeed":
                    string khz = Text("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq");
                    return khz != null ? uint.Parse(khz) / 1000 : (uint)double.Parse(Cpu("cpu MHz"), Globalization.CultureInfo.InvariantCulture);
                case "win32_processor.l2cachesize": return Cache("2");
                case "win32_processor.l3cachesize": return Cache("3");

                case "win32_logicaldisk.drivetype": return (uint)new DriveInfo("/").DriveType; // System.IO.DriveType は WMI の DriveType と同じ番号
                case "win32_logicaldisk.filesystem": return File.ReadLines("/proc/mounts").Select(l => l.Split(' ')).Last(f => f[1] == "/")[2];
                case "win32_logicaldisk.volumename": return Run("findmnt", "-n -o LABEL /").FirstOrDefault()?.Trim();
                case "win32_logicaldisk.volumeserialnumber":
                    var buf = new byte[256];
                    return statvfs("/", buf) == 0 ? BitConverter.ToUInt32(buf, IntPtr.Size * 8).ToString("X8") : null; // f_fsid の下位 32 bit
                case "win32_logicaldisk.description":
                    return new[] { null, null, "Removable Disk", "Local Fixed Disk", "Network Connection", "CD-ROM Disc", "RAM Disk" }[(int)new DriveInfo("/").DriveType];
            }
            // Properties that WMI defines but that have no source here, such as ProcessorId, throw
            // "Not found" from Get instead of yielding null.
            return null; // 情報源の無いクラス/プロパティ (ProcessorId, Family, SocketDesignation, SerialNumber, WindowsDirectory ...)
        }

        [DllImport("libc", SetLastError = true)]
        static extern int statvfs(string path, byte[] buf);

        static string Text(string path) { try { return File.ReadAllText(path).Trim(); } catch (Exception) { return null; } } // 無い・読めない (product_uuid は root のみ) なら null
        static string Field(IEnumerable<string> lines, string name, char sep)
        {
            return lines.Select(l => l.Split(new[] { sep }, 2)).Where(a => a.Length == 2 && a[0].Trim() == name).Select(a => a[1].Trim()).FirstOrDefault();
        }
        static string Cpu(string name) { return Field(File.ReadLines("/proc/cpuinfo"), name, ':'); } // 最初の CPU の欄
        static ulong Mem(string name) { return ulong.Parse(Field(File.ReadLines("/proc/meminfo"), name, ':').Split(' ')[0]); } // KB
        static int Hex(string s) { return Convert.ToInt32(s, 16); }
        static string Cim(DateTime t) // CIM_DATETIME: yyyymmddHHMMSS.mmmmmmsUUU (UUU = UTC からの分)
        {
            int min = (int)TimeZoneInfo.Local.GetUtcOffset(t).TotalMinutes;
            return t.ToString("yyyyMMddHHmmss.ffffff") + (min < 0 ? "-" : "+") + Math.Abs(min).ToString("000");
        }
        static string[] Run(string file, string args = "")
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["LC_ALL"] = "C"; // 欄名を英語のままにする
            using (var p = Process.Start(psi))
            {
                string s = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return s.Split('\n');
            }
        }
        // cpu0 と同じソケットの論理 CPU (/sys/devices/system/cpu/cpuN)
        static string[] Package()
        {
            const string dir = "/sys/devices/system/cpu/";
            return Directory.GetDirectories(dir, "cpu*").Where(c => Regex.IsMatch(Path.GetFileName(c), @"^cpu\d+$") && Text(c + "/topology/physical_package_id") == Text(dir + "cpu0/topology/physical_package_id")).ToArray();
        }
        // そのレベルのキャッシュ容量 (KB) の合計。複数 CPU で共有する分は 1 つに数える
        static object Cache(string level)
        {
            var seen = new HashSet<string>();
            uint kb = 0;
            foreach (string c in Package().SelectMany(p => Directory.GetDirectories(p + "/cache", "index*")))
                if (Text(c + "/level") == level && Text(c + "/type") != "Instruction" && seen.Add(Text(c + "/shared_cpu_list")))
                    kb += uint.Parse(Text(c + "/size").TrimEnd('K'));
            return seen.Count > 0 ? (object)kb : null;
        }
    }
}
