/*
 * Takes a one-time snapshot of the first network adapter, in enumeration order, that is up and is
 * not loopback. The values are read in the constructor and never refreshed.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace VALMEVIO
{
    /// <summary>
    /// 稼働中(Up)でループバック以外の最初のネットワークアダプタの情報。作成した時点の値
    /// </summary>
    public class class_NetworkInformation
    {
        public string str_Name { get; }
        public string str_Description { get; }
        public string str_Type { get; }
        public string str_MACaddress { get; }
        /// <summary>速度(bps)</summary>
        public long lng_Speed { get; }
        public long lng_BytesRecv { get; }
        public long lng_BytesSend { get; }

        public class_NetworkInformation()
        {
            NetworkInterface ni = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            // When no adapter matches, the string properties stay null and the numbers stay 0.
            if (ni == null) return;

            str_Name = ni.Name;
            str_Description = ni.Description;
            str_Type = ni.NetworkInterfaceType.ToString();
            // PhysicalAddress.ToString gives the hex digits with no separators.
            str_MACaddress = ni.GetPhysicalAddress().ToString();
            lng_Speed = ni.Speed;
            // The byte counters come from the IPv4 statistics and are read only once, here.
            IPv4InterfaceStatistics st = ni.GetIPv4Statistics();
            lng_BytesRecv = st.BytesReceived;
            lng_BytesSend = st.BytesSent;
        }
    }
}
