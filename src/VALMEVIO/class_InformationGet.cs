/*
 * Reads system facts on demand: OS, hardware and memory values from WMI, drive data from WMI and
 * DriveInfo, environment variables, the current Windows identity and its roles, DNS names and
 * addresses, the public IP, and a flattened list of nested WinForms controls. Most WMI values go
 * through obj_Win32_ManagementClass, which returns one property of the first instance of a class,
 * and typed wrappers unbox that object. Per-drive WMI values go through
 * str_Win32_ManagementObject, which binds one object by path. No result is cached, so each read
 * queries again. Caught failures are logged through class_Developer_LorviDor.Console_Write and
 * come back as null, "-1" or -1, depending on the helper.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

using System.Management;
using System.DirectoryServices;
using System.Collections;
using System.Security.Principal;


namespace VALMEVIO
{
    /// <summary>
    /// Every member is static, so the class holds no state between calls and is used through its
    /// name.
    /// </summary>
    public class class_InformationGet
    {
        #region # OS & EnvironmentVariables & WindowsPrincipal #

        /// <summary>
        /// Opens the WMI class and returns the named property of the first instance enumerated,
        /// ignoring any others, so multi-instance classes such as Win32_Processor describe only one
        /// instance. Returns null when there are no instances or the query throws; the exception is
        /// logged and not rethrown.
        /// </summary>
        static object obj_Win32_ManagementClass(string str_ManagementPath, string str_PropertyName)
        {
            try
            {
                using (ManagementClass managementClass = new ManagementClass(str_ManagementPath))
                {
                    using (ManagementObjectCollection instances = managementClass.GetInstances())
                    {
                        foreach (ManagementObject instance in instances)
                        {
                            // Returning inside the loop ends after the first instance; the using
                            // blocks still dispose the collection and the class on that early
                            // exit.
                            return instance[str_PropertyName];
                        }
                    }
                }
            }
            catch (Exception ERR)
            {
                class_Developer_LorviDor.Console_Write("# ERROR # str_Win32_ManagementClass" + "\r\n" + "str_ManagementPath : " + str_ManagementPath + "\r\n" + "str_PropertyName : " + str_PropertyName, ERR);
            }
            return null;
        }
        /// <summary>
        /// This applies ToString to the shared lookup result; a null result, after a failed query or
        /// for an unset property, is returned as null.
        /// </summary>
        static string str_Win32_ManagementClass(string str_ManagementPath, string str_PropertyName) { return obj_Win32_ManagementClass(str_ManagementPath, str_PropertyName)?.ToString(); }
        /// <summary>
        /// These casts unbox the raw object, so they succeed only when WMI reports exactly that CIM
        /// type: a uint32 property read through the ulong wrapper throws InvalidCastException, and
        /// a null lookup result throws NullReferenceException.
        /// </summary>
        static ushort usht_Win32_ManagementClass(string str_ManagementPath, string str_PropertyName) { return (ushort)obj_Win32_ManagementClass(str_ManagementPath, str_PropertyName); }
        static uint uint_Win32_ManagementClass(string str_ManagementPath, string str_PropertyName) { return (uint)obj_Win32_ManagementClass(str_ManagementPath, str_PropertyName); }
        static ulong ulng_Win32_ManagementClass(string str_ManagementPath, string str_PropertyName) { return (ulong)obj_Win32_ManagementClass(str_ManagementPath, str_PropertyName); }
        /// <summary>
        /// WMI hands out a datetime as a CIM_DATETIME string, converted here to local time.
        /// </summary>
        static DateTime dtt_Win32_ManagementClass(string str_ManagementPath, string str_PropertyName) { return ManagementDateTimeConverter.ToDateTime((string)obj_Win32_ManagementClass(str_ManagementPath, str_PropertyName)); }

        /// <summary>
        /// Binds a single WMI object by its path, e.g. Win32_LogicalDisk="C:", and returns one
        /// property as text. Any failure is logged and yields the string "-1": an unknown drive, or
        /// a property whose value is null so that ToString throws.
        /// </summary>
        static string str_Win32_ManagementObject(string str_ManagementPath, string str_PropertyName)
        {
            try
            {
                using (ManagementObject vol = new ManagementObject(str_ManagementPath))
                {
                    return vol.Properties[str_PropertyName].Value.ToString();
                }
            }
            catch (Exception ERR)
            {
                class_Developer_LorviDor.Console_Write("# ERROR # str_Win32_ManagementObject" + "\r\n" + "str_ManagementPath : " + str_ManagementPath + "\r\n" + "str_PropertyName : " + str_PropertyName, ERR);
            }
            return "-1";
        }

        static string str_GetEnvironmentVariables(string str_Key)
        {
            var envParameters = Environment.GetEnvironmentVariables();
            // The Hashtable indexer returns null for a missing key rather than throwing, which is
            // what this check relies on; an unset variable is logged and gives null.
            if (envParameters[str_Key] != null)
                return envParameters[str_Key].ToString();

            class_Developer_LorviDor.Console_Write("str_GetEnvironmentVariables : null");
            return null;
        }

        static WindowsPrincipal p_winp_Get
        {
            get
            {
                // Builds a new principal from the process's current identity on every read, so
                // each role check queries the token separately.
                WindowsIdentity winI = WindowsIdentity.GetCurrent();
                return new WindowsPrincipal(winI);
            }
        }

        #endregion


        #region # Display Settings #

        /// <summary>
        /// Recursive pre-order walk: each child is added before its own descendants, giving parent,
        /// its children, then the next sibling. The root itself is not included, and a control with
        /// no children yields an empty array.
        /// </summary>
        public static Control[] ctrlA_GetAllControls(Control ctrl_this)
        {
            var ctrlList = new ArrayList();
            foreach (Control ctrl in ctrl_this.Controls)
            {
                ctrlList.Add(ctrl);
                // The recursive result is a Control[], which AddRange copies into this level's
                // list.
                ctrlList.AddRange(ctrlA_GetAllControls(ctrl));
            }

            // ToArray with typeof(Control) builds a real Control[], so the as-cast succeeds
            // instead of returning null.
            return ctrlList.ToArray(typeof(Control)) as Control[];
        }

        #endregion


        #region 　# Network #
        /// <summary>NetworkInterface.GetIsNetworkAvailable()</summary>
        public static bool p_bol_Network { get { return NetworkInterface.GetIsNetworkAvailable(); } }

        #endregion


        #region # Drives #
        /// <summary>Win32_OperatingSystem - Get - SystemDrive</summary>
        public static string p_str_Get_SystemDrive { get { return str_Win32_ManagementClass("Win32_OperatingSystem", "SystemDrive"); } }

        /// <summary>Win32_OperatingSystem - Get - WindowsDirectory</summary>
        public static string p_str_Get_OS_WindowsDirectory { get { return str_Win32_ManagementClass("Win32_OperatingSystem", "WindowsDirectory"); } }

        //driveType 
        //※ refer to Win32_LogicalDisk.DriveType Property 
        //※ https://learn.microsoft.com/ja-jp/windows/win32/cimwin32prov/win32-logicaldisk 
        //
        //0: 不明 
        //1: ルート・ディレクトリの欠如 
        //2: リムーバブル ストレージ デバイス 
        //3: 固定ディスク 
        //4: ネットワーク ドライブ 
        //5: 光ディスク ドライブ 
        //6: RAM ディスク 
        public static string str_Get_Drive_Type(string str_Drive)
        {
            // Null or empty input returns null; otherwise the value from Left(1) becomes the drive
            // letter in the WMI path.
            if (str_Drive == null || str_Drive == "") return null;

            str_Drive = str_Drive.Left(1);
            // A failed query returns "-1", which parses to -1 and falls into the missing-drive
            // label, together with any value not listed.
            int driveType = str_Win32_ManagementObject($@"Win32_LogicalDisk=""{str_Drive}:""", "DriveType").int_Parse();
            switch (driveType)
            {
                case 5: return "光ディスクドライブ"; //BD やら CD やら
                case 3: return "固定ディスク";
                case 4: return "ネットワークドライブ";
                case 1: return "ルートディレクトリ無し";
                case 6: return "RAMディスク";
                case 2: return "リムーバブルストレージデバイス";
                case 0: return "不明";
                case -1:
                default: return "存在しないドライブ";
            }
        }

        //Cドライブの、VolumeName や VolumeSerialNumber を取得する。
        public static string str_Get_Drive_VolumeName(string str_Drive)
        {
            if (str_Drive == null || str_Drive == "") return null;

            str_Drive = str_Drive.Left(1);
            // Returns "-1" rather than null when the drive cannot be bound or the property is
            // null, so callers must check for that string.
            return str_Win32_ManagementObject($@"Win32_LogicalDisk=""{str_Drive}:""", "VolumeName");

        }
        /// <summary>
        /// Same pattern as the volume name: null or empty input gives null, and a failed query
        /// gives "-1".
        /// </summary>
        public static string str_Get_Drive_VolumeSerialNumber(string str_Drive) { if (str_Drive == null || str_Drive == "") return null; str_Drive = str_Drive.Left(1); return str_Win32_ManagementObject($@"Win32_LogicalDisk=""{str_Drive}:""", "VolumeSerialNumber"); }
        public static string str_Get_Drive_FileSystem(string str_Drive) { if (str_Drive == null || str_Drive == "") return null; str_Drive = str_Drive.Left(1); return str_Win32_ManagementObject($@"Win32_LogicalDisk=""{str_Drive}:""", "FileSystem"); }
        public static string str_Get_Drive_Description(string str_Drive) { if (str_Drive == null || str_Drive == "") return null; str_Drive = str_Drive.Left(1); return str_Win32_ManagementObject($@"Win32_LogicalDisk=""{str_Drive}:""", "Description"); }
        /// <summary>
        /// Unlike the WMI string lookups, the size methods use DriveInfo and return -1 for missing
        /// input or a drive that is not ready. This one also rejects whitespace-only input, while
        /// its siblings reject only null and empty.
        /// </summary>
        public static long lng_Get_Drive_TotalSize(string str_Drive) // null → -1
        {
            if (string.IsNullOrWhiteSpace(str_Drive)) return -1;
            str_Drive = str_Drive.Left(1);

            // The DriveInfo constructor throws ArgumentException when the drive name is not a
            // valid letter, and that is not caught here.
            DriveInfo drive = new DriveInfo(str_Drive);
            // IsReady is false for a drive that exists but has no media or is disconnected, such
            // as an empty optical drive; reading the size properties then would throw IOException,
            // hence the early -1.
            if (!drive.IsReady) return -1; // ドライブ非接続等は -1

            return drive.TotalSize;
        }
        public static long lng_Get_Drive_TotalFreeSpace(string str_Drive) // null → -1
        {
            if (str_Drive == null || str_Drive == "") return -1;
            str_Drive = str_Drive.Left(1);

            DriveInfo drive = new DriveInfo(str_Drive);
            if (!drive.IsReady) return -1; // ドライブ非接続等は -1

            // TotalFreeSpace counts all free bytes on the volume, whether or not the current
            // user's quota lets them be used.
            return drive.TotalFreeSpace;
        }
        public static long lng_Get_Drive_AvailableFreeSpace(string str_Drive) //  null → -1
        {
            if (str_Drive == null || str_Drive == "") return -1;
            str_Drive = str_Drive.Left(1);

            DriveInfo drive = new DriveInfo(str_Drive);
            if (!drive.IsReady) return -1; // ドライブ非接続等は -1

            // AvailableFreeSpace accounts for disk quotas, so it can be smaller than
            // TotalFreeSpace on a volume with quotas.
            return drive.AvailableFreeSpace;
        }
        public static long lng_Get_Drive_UsingSpace(string str_Drive) //  null → -1
        {
            if (str_Drive == null || str_Drive == "") return -1;
            str_Drive = str_Drive.Left(1);

            DriveInfo drive = new DriveInfo(str_Drive);
            if (!drive.IsReady) return -1; // ドライブ非接続等は -1

            // Used space is total minus total free, e.g. total 256 and free 100 (same unit) give
            // 156; quota-limited space counts as free here. Each helper call re-checks readiness
            // and opens its own DriveInfo.
            return lng_Get_Drive_TotalSize(str_Drive) - lng_Get_Drive_TotalFreeSpace(str_Drive);
        }

        #endregion


        #region # OS & Device #
        /// <summary>Win32_OperatingSystem - Get - Caption</summary>
        public static string p_str_Get_OS_Name { get { return str_Win32_ManagementClass("Win32_OperatingSystem", "Caption"); } }

        /// <summary>Win32_OperatingSystem - Get - Version</summary>
        public static string p_str_Get_OS_Version { get { return str_Win32_ManagementClass("Win32_OperatingSystem", "Version"); } }

        /// <summary>Win32_OperatingSystem - Get - BuildNumber</summary>
        public static string p_str_Get_OS_BuildNumber { get { return str_Win32_ManagementClass("Win32_OperatingSystem", "BuildNumber"); } }

        /// <summary>Environment.Is64BitOperatingSystem == 64 : 32</summary>
        public static int p_int_Get_OS_Bit { get { return Environment.Is64BitOperatingSystem ? 64 : 32; } }


        /// <summary>Win32_OperatingSystem - Get - InstallDate</summary>
        public static DateTime p_dtt_Get_OS_InstallDate { get { return dtt_Win32_ManagementClass("Win32_OperatingSystem", "InstallDate"); } }

        /// <summary>Win32_OperatingSystem - Get - LastBootUpTime</summary>
        public static DateTime p_dtt_Get_OS_LastBootUpTime { get { return dtt_Win32_ManagementClass("Win32_OperatingSystem", "LastBootUpTime"); } }

        /// <summary>Win32_OperatingSystem - Get - SerialNumber</summary>
        public static string p_str_Get_OS_ProductID { get { return str_Win32_ManagementClass("Win32_OperatingSystem", "SerialNumber"); } }

        /// <summary>Win32_ComputerSystemProduct - Get - UUID</summary>
        public static string p_str_Get_UUID { get { return str_Win32_ManagementClass("Win32_ComputerSystemProduct", "UUID"); } }


        /// <summary>Win32_ComputerSystem - Get - Manufacturer</summary>
        public static string p_str_Get_PC_Manufacturer { get { return str_Win32_ManagementClass("Win32_ComputerSystem", "Manufacturer"); } }

        /// <summary>Win32_ComputerSystem - Get - Model</summary>
        public static string p_str_Get_PC_Model { get { return str_Win32_ManagementClass("Win32_ComputerSystem", "Model"); } }

        /// <summary>Win32_BIOS - Get - SerialNumber</summary>
        public static string p_str_Get_PC_Identifyingnumber { get { return str_Win32_ManagementClass("Win32_BIOS", "SerialNumber"); } }
        #endregion


        #region # CPU #
        /// <summary>
        /// CPU values come from the first Win32_Processor instance only. Strings go through the
        /// null-tolerant wrapper, so a missing value returns null instead of throwing.
        /// </summary>
        public static string p_str_Get_CPU_Name { get { return str_Win32_ManagementClass("Win32_Processor", "Name"); } }

        /// <summary>
        /// NumberOfCores is a WMI uint32, so it is unboxed as uint and then widened to long. The
        /// same holds for the logical processor count, clock speed and cache sizes.
        /// </summary>
        public static long p_lng_Get_CPU_Core { get { return uint_Win32_ManagementClass("Win32_Processor", "NumberOfCores"); } }

        public static long p_lng_Get_CPU_LogicalProcessors { get { return uint_Win32_ManagementClass("Win32_Processor", "NumberOfLogicalProcessors"); } }

        public static string p_str_Get_CPU_ProcessorId { get { return str_Win32_ManagementClass("Win32_Processor", "ProcessorId"); } }

        /// <summary>固有名称</summary>
        public static string p_str_Get_CPU_DeviceID { get { return str_Win32_ManagementClass("Win32_Processor", "DeviceID"); } }

        /// <summary>説明</summary>
        public static string p_str_Get_CPU_Caption { get { return str_Win32_ManagementClass("Win32_Processor", "Caption"); } }

        /// <summary>説明</summary>
        public static string p_str_Get_CPU_Description { get { return str_Win32_ManagementClass("Win32_Processor", "Description"); } }

        /// <summary>CPUファミリの高レベルの識別</summary>
        public static int p_int_Get_CPU_Level { get { return usht_Win32_ManagementClass("Win32_Processor", "Level"); } }

        /// <summary>アーキテクチャの機能セットを示す値</summary>
        public static int p_int_Get_CPU_Family { get { return usht_Win32_ManagementClass("Win32_Processor", "Family"); } }

        /// <summary>マザーボードに使用するソケット タイプの識別子</summary>
        public static string p_str_Get_CPU_SocketDesignation { get { return str_Win32_ManagementClass("Win32_Processor", "SocketDesignation"); } }

        /// <summary>現在の最大クロック速度（MHz 単位）</summary>
        public static long p_lng_Get_CPU_MaxClockSpeed { get { return uint_Win32_ManagementClass("Win32_Processor", "MaxClockSpeed"); } }

        /// <summary>使用可能な Level 2 キャッシュのサイズ（KByte 単位）</summary>
        public static long p_lng_Get_CPU_L2CacheSize { get { return uint_Win32_ManagementClass("Win32_Processor", "L2CacheSize"); } }

        /// <summary>利用可能な Level 3 キャッシュのサイズ（KByte 単位）</summary>
        public static long p_lng_Get_CPU_L3CacheSize { get { return uint_Win32_ManagementClass("Win32_Processor", "L3CacheSize"); } }
        #endregion


        #region # Memory #
        #region # Physical Memory(RAM) #

        /// <summary>Win32_OperatingSystem - Get - TotalVisibleMemorySize</summary>
        public static decimal p_dec_Get_Memory_TotalVisible { get { return ulng_Win32_ManagementClass("Win32_OperatingSystem", "TotalVisibleMemorySize"); } }

        /// <summary>Win32_OperatingSystem - Get - FreePhysicalMemory</summary>
        public static decimal p_dec_Get_Memory_FreePhysical { get { return ulng_Win32_ManagementClass("Win32_OperatingSystem", "FreePhysicalMemory"); } }
        #endregion
        #region # Virtual Memory(Realtime,Commit) #
        /// <summary>Win32_OperatingSystem - Get - TotalVirtualMemorySize</summary>
        public static decimal p_dec_Get_Memory_TotalVirtual { get { return ulng_Win32_ManagementClass("Win32_OperatingSystem", "TotalVirtualMemorySize"); } }

        /// <summary>Win32_OperatingSystem - Get - FreeSpaceInPagingFiles</summary>
        public static decimal p_dec_Get_Memory_FreeSpaceInPagingFiles { get { return ulng_Win32_ManagementClass("Win32_OperatingSystem", "FreeSpaceInPagingFiles"); } }

        /// <summary>Win32_OperatingSystem - Get - SizeStoredInPagingFiles</summary>
        public static decimal p_dec_Get_Memory_SizeStoredInPagingFiles { get { return ulng_Win32_ManagementClass("Win32_OperatingSystem", "SizeStoredInPagingFiles"); } }


        /// <summary>Win32_OperatingSystem - Get - TotalSwapSpaceSize</summary>
        public static decimal p_dec_Get_Memory_TotalSwapSpaceSize { get { return ulng_Win32_ManagementClass("Win32_OperatingSystem", "TotalSwapSpaceSize"); } }
        #endregion
        #endregion


        #region # HostName & FullName #

        /// <summary>Environment.MachineName</summary>
        public static string p_str_Get_ComputerName_NetBIOSName { get { return Environment.MachineName; } }

        /// <summary>Dns.GetHostName()
        /// <para>Dns.GetHostEntry(Dns.GetHostName()).Hostname</para>
        /// <para>str_nslookup_IP_HostName(p_str_Get_WAN_IP)</para>
        /// </summary>
        public static string p_str_Get_LocalHostName_DNSName { get { return Dns.GetHostName(); } }

        /// <summary>Dns.GetHostEntry("localhost").Hostname</summary>
        public static string  p_str_Get_LocalHostFullName { get { return Dns.GetHostEntry("localhost").HostName; } }

        #region # UserName & FullName #

        /// <summary>Environment.UserName</summary>
        public static string p_str_Get_UserName { get { return Environment.UserName; } }

        /// <summary>
        /// Same construction as p_winp_Get: a fresh principal per call from the token this process
        /// runs with. Role checks therefore reflect that token, e.g. a non-elevated process under
        /// UAC reports false for Administrator even for an administrator account.
        /// </summary>
        static WindowsPrincipal WindowsPrincipal_GetCurrent_Loacl()
        {
            var windowsIdentity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(windowsIdentity);
        }

        /// <summary>WindowsPrincipal_GetCurrent_Loacl().Identity.Name</summary>
        public static string p_str_Get_Win_UserName { get { return WindowsPrincipal_GetCurrent_Loacl().Identity.Name; } }

        /// <summary>WindowsPrincipal_GetCurrent_Loacl().IsInRole(WindowsBuiltInRole.Administrator)</summary>
        public static bool p_str_Get_Win_Administrators { get { return WindowsPrincipal_GetCurrent_Loacl().IsInRole(WindowsBuiltInRole.Administrator); } }

        /// <summary>WindowsPrincipal_GetCurrent_Loacl().IsInRole(WindowsBuiltInRole.User)</summary>
        public static bool p_str_Get_Win_Users { get { return WindowsPrincipal_GetCurrent_Loacl().IsInRole(WindowsBuiltInRole.User); } }

        /// <summary>WindowsPrincipal_GetCurrent_Loacl().IsInRole(WindowsBuiltInRole.Guest)</summary>
        public static bool p_str_Get_Win_Guest { get { return WindowsPrincipal_GetCurrent_Loacl().IsInRole(WindowsBuiltInRole.Guest); } }


        /// <summary>str_GetEnvironmentVariables("USERDNSDOMAIN")</summary>
        public static string p_str_Get_UserDomainDNS { get { return str_GetEnvironmentVariables("USERDNSDOMAIN"); } }

        /// <summary>str_GetEnvironmentVariables("USERDOMAIN")</summary>
        public static string p_str_Get_UserDomainName { get { return str_GetEnvironmentVariables("USERDOMAIN"); } }

        /// <summary>str_GetEnvironmentVariables("LOGONSERVER")</summary>
        public static string p_str_Get_UserDomainLoginServer() { return str_GetEnvironmentVariables("LOGONSERVER"); }


        /// <summary>
        /// <para>DirectoryEntry - "WinNT://" + p_str_Get_UserDomainName + "/" + p_str_Get_UserName</para>
        /// <para>DirectoryEntry Properties["FullName"].Value</para>
        /// </summary>
        public static string p_str_Get_UserFullName
        {
            get
            {
                using (DirectoryEntry directoryEntry = new DirectoryEntry("WinNT://" + p_str_Get_UserDomainName + "/" + p_str_Get_UserName))
                {
                    return directoryEntry.Properties["FullName"].Value.ToString();
                }
            }
        }


        /// <summary>str_GetEnvironmentVariables("HOMEPATH")</summary>
        public static string p_str_Get_UserHomePath { get { return str_GetEnvironmentVariables("HOMEPATH"); } }

        /// <summary>str_GetEnvironmentVariables("ComSpec")</summary>
        public static string p_str_Get_CommandPath { get { return str_GetEnvironmentVariables("ComSpec"); } }
        #endregion

        #endregion


        #region # Network Device #
        /// <summary>
        /// Each property creates a new class_NetworkInformation, so reading two of them, e.g.
        /// received and sent bytes, takes values from two separate instances.
        /// </summary>
        public static string p_str_Get_Network_Name { get { return new class_NetworkInformation().str_Name; } }

        public static string p_str_Get_Network_Description { get { return new class_NetworkInformation().str_Description; } }

        public static string p_str_Get_Network_Type { get { return new class_NetworkInformation().str_Type; } }

        public static string p_str_Get_Network_MACaddress { get { return new class_NetworkInformation().str_MACaddress; } }

        public static long p_lng_Get_Network_Speed { get { return new class_NetworkInformation().lng_Speed; } }

        public static long p_lng_Get_Network_Recv { get { return new class_NetworkInformation().lng_BytesRecv; } }

        public static long p_lng_Get_Network_Send { get { return new class_NetworkInformation().lng_BytesSend; } }
        #endregion


        #region # IP Address #

        public static string p_str_Get_WAN_IP
        {
            get
            {
                try
                {
                    WebClient wc = new WebClient();
                    // Downloads the page of a public IP-echo service over HTTP and returns the
                    // first text matching four dot-separated groups of 1-3 digits. No network, an
                    // HTTP error or a page with no match is logged and gives null.
                    string resHTML = wc.DownloadString(@"http://checkip.dyndns.org/");
                    return new Regex(@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}").Matches(resHTML)[0].ToString();
                }
                catch (Exception ERR)
                {
                    class_Developer_LorviDor.Console_Write("str_Get_WAN_IP", ERR);
                }
                return null;
            }
        }
        public static string str_Get_WAN_IP_HostName
        {
            // Reverse lookup of the public address. When p_str_Get_WAN_IP returns null,
            // GetHostEntry throws, and the lookup below catches that and returns null.
            get { return str_nslookup_IP_HostName(p_str_Get_WAN_IP); }
        }
        public static string str_nslookup_IP_HostName(string str_IP)
        {
            try
            {
                // Given an IP string this does a reverse lookup; given a host name it resolves
                // forward and returns the resolved name. Any failure is logged and yields null.
                return Dns.GetHostEntry(str_IP).HostName;
            }
            catch (Exception ERR)
            {
                class_Developer_LorviDor.Console_Write("str_nslookup_IP_HostName", ERR);
                return null;
            }
        }


        #region # LocalHost - /etc/hosts - DNS & Subnet mask & Gateway #
        /// <summary>Dns.GetHostEntry(str_HostName).AddressList.Where(IP => IP.AddressFamily == AddressFamily.InterNetwork || IP.AddressFamily == AddressFamily.InterNetworkV6)</summary>
        public static string[] strA_Get_HostName_IP_ALL(string str_HostName)
        {
            // Keeps IPv4 and IPv6 entries in resolver order and drops other address families.
            // Exceptions from GetHostEntry, e.g. for an unknown host, are not caught here or in
            // the two single-family versions below.
            var ai = Dns.GetHostEntry(str_HostName).AddressList;
            var ip = new List<string>();

            foreach (var i in ai)
            {
                if (i.AddressFamily == AddressFamily.InterNetwork || i.AddressFamily == AddressFamily.InterNetworkV6)
                    ip.Add(i.ToString());
            }

            return ip.ToArray();
        }

        /// <summary>Dns.GetHostEntry(str_HostName).AddressList.Where(IP => IP.AddressFamily == AddressFamily.InterNetwork)</summary>
        public static string[] strA_Get_HostName_IPv4(string str_HostName)
        {
            IPAddress[] iPAddresses = Dns.GetHostEntry(str_HostName).AddressList;
            var iPv4List = new ArrayList();
            for (int i = 0; i < iPAddresses.Length; ++i)
            {
                if (iPAddresses[i].AddressFamily == AddressFamily.InterNetwork)
                    iPv4List.Add(iPAddresses[i].ToString());
            }
            // Typed ToArray turns the ArrayList into a string[]; when no address matches, the
            // result is an empty array, not null.
            return iPv4List.ToArray(typeof(string)) as string[];
        }

        /// <summary>Dns.GetHostEntry(str_HostName).AddressList.Where(IP => IP.AddressFamily == AddressFamily.InterNetworkV6)</summary>
        public static string[] strA_Get_HostName_IPv6(string str_HostName)
        {
            IPAddress[] iPAddresses = Dns.GetHostEntry(str_HostName).AddressList;
            var iPv6List = new ArrayList();
            for (int i = 0; i < iPAddresses.Length; ++i)
            {
                if (iPAddresses[i].AddressFamily == AddressFamily.InterNetworkV6)
                    iPv6List.Add(iPAddresses[i].ToString());
            }
            return iPv6List.ToArray(typeof(string)) as string[];
        }

        #region Value

        /// <summary>strA_Get_HostName_IP_ALL("localhost")</summary>
        public static string[] strA_Get_Local_IP_ALL { get { return strA_Get_HostName_IP_ALL("localhost"); } }

        /// <summary>IPv4 only</summary>
        public static string str_Get_Local_IPv4
        {
            get
            {
                // Resolves the machine's own host name, whereas the localhost-based lookups
                // resolve the loopback name, so this usually yields an interface address. Only the
                // first IPv4 in resolver order is returned, or null when there is none.
                var iPAddresses = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                foreach (var ipAddress in iPAddresses)
                {
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                        return ipAddress.ToString();
                }

                return null;
            }
        }

        #endregion
        #region Function

        /// <summary>strA_Get_HostName_IPv4("localhost")</summary>
        public static string[] strA_Get_Local_IPv4() { return strA_Get_HostName_IPv4("localhost"); }

        /// <summary>strA_Get_HostName_IPv6("localhost")</summary>
        public static string[] strA_Get_Local_IPv6() { return strA_Get_HostName_IPv6("localhost"); }

        #endregion
        #endregion
        #endregion


        #region # User #

        /// <summary>WindowsPrincipal.Identity.Name</summary>
        public static string p_str_LoginName { get { return p_winp_Get.Identity.Name; } }

        /// <summary>WindowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator)</summary>
        public static bool p_bol_Admin { get { return p_winp_Get.IsInRole(WindowsBuiltInRole.Administrator); } }

        /// <summary>WindowsPrincipal.IsInRole(WindowsBuiltInRole.User)</summary>
        public static bool p_bol_User { get { return p_winp_Get.IsInRole(WindowsBuiltInRole.User); } }
        #endregion
    }
}
