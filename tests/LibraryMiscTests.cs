/*
 * Checks date, NTP, registry and string helpers of the library against fixed expected outputs. The
 * NTP test answers one request itself on the IPv6 loopback, so no outside server is reached. The
 * registry test writes to the private store named by MONO_REGISTRY_PATH, checks that Mono's
 * values.xml appears there, and deletes its own key tree at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Win32;
using VALMEVIO;
using Xunit;
using G = VALMEVIO.class_GalveVia_Aggregate;

namespace Tests
{
    /// <summary>V18 dates and clock, V21 registry, mended string slips.</summary>
    public class LibraryMiscTests
    {
        [Fact]
        public void Dates_MonthFiscalYearJapaneseEraAndParse()
        {
            var d = new DateTime(2024, 2, 10, 13, 4, 5);
            // 2024 is a leap year, so February has 29 days.
            Assert.Equal(29, G.int_Days_In_Month(d));
            Assert.Equal(new DateTime(2024, 2, 1, 13, 4, 5), G.dtt_Begin_Of_Month(d));
            // Begin-of-month keeps the time of day; end-of-month returns midnight.
            Assert.Equal(new DateTime(2024, 2, 29), d.dtt_End_Of_Month());
            Assert.Equal(2023, G.int_FiscalYear(new DateTime(2024, 3, 31)));   // 年度は 4 月始まり
            Assert.Equal(2024, G.int_FiscalYear(new DateTime(2024, 4, 1)));
            // With 1 passed, February 2024 counts to 2024, whereas under the default April start
            // it would count to 2023.
            Assert.Equal(2024, G.int_FiscalYear(d, 1));
            // JP1 pads month and day with zeros and JP2 does not; the era name switches on
            // 2019-05-01.
            Assert.Equal("令和06年02月10日", d.ToStringJP1());
            Assert.Equal("平成31年4月30日", new DateTime(2019, 4, 30).ToStringJP2());
            Assert.Equal("令和", new DateTime(2019, 5, 1).GetWAREKI());
            Assert.Equal("2024/02/10 13:04:05", d.ToStringUSA3());
            // Full-width digits and 年月日 separators are accepted.
            Assert.Equal(new DateTime(2024, 1, 5), "２０２４年０１月０５日".dtt_Parse());
            // Unparsable text and null both give default(DateTime) instead of throwing.
            Assert.Equal(default(DateTime), "abc".dtt_Parse());
            Assert.Equal(default(DateTime), ((object)null).dtt_Parse());
        }

        [Fact]
        public void Clock_NtpAndSystemTimeFailCleanlyOffline()
        {
            // Both a name that cannot resolve and a loopback address with no server surface as
            // SocketException rather than as a default date.
            Assert.ThrowsAny<SocketException>(() => G.GetNTPserverTime("ntp.invalid"));
            Assert.ThrowsAny<SocketException>(() => G.GetNTPserverTime("127.0.0.1"));
            using (var ntp = new UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.IPv6Loopback, 123)))   // IPv6 で答える NTP サーバー
            {
                // Receives one request and replies with a 48-byte packet whose only nonzero bytes
                // are the seconds of the transmit timestamp, big-endian at offset 40 as NTP lays
                // it out.
                Task.Run(() => { var from = new System.Net.IPEndPoint(System.Net.IPAddress.IPv6Any, 0); ntp.Receive(ref from); var r = new byte[48]; r[40] = 0xE1; r[41] = 0xB7; r[42] = 0x08; r[43] = 0x40; ntp.Send(r, 48, from); });   // 2020-01-01 12:00 UTC
                Assert.Equal(new DateTime(2020, 1, 1, 12, 0, 0, DateTimeKind.Utc), G.GetNTPserverTime("::1").ToUniversalTime());
            }
            // Setting the clock fails here and is reported as false rather than thrown.
            Assert.False(G.SetSystemTime(DateTime.Now));
        }

        [Fact]
        public void Registry_SetGetDelete_InPrivateStore()
        {
            var store = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            // The store must be a private folder, so writes to HKEY_LOCAL_MACHINE land there.
            Assert.False(string.IsNullOrEmpty(store));
            const string key = @"SOFTWARE\SecurityTests\V21";
            Assert.True(G.bol_SetRegistry__HKEY_LOCAL_MACHINE(key, "Path", @"C:\App", RegistryValueKind.String));
            Assert.True(G.bol_SetRegistry__HKEY_LOCAL_MACHINE(key, "Count", 3, RegistryValueKind.DWord));
            Assert.NotEmpty(Directory.GetFiles(store, "values.xml", SearchOption.AllDirectories));
            Assert.Equal(@"C:\App", G.str_Get_RegistryValue__HKEY_LOCAL_MACHINE(key, "Path"));
            // A DWORD value 3 reads back as the string "3", also through the 32-bit view.
            Assert.Equal("3", G.str_Get_RegistryValue__HKEY_LOCAL_MACHINE(key, "Count", RegistryView.Registry32));
            Assert.Equal(new[] { "Count", "Path" }, G.strA_GetRegistryValues(key).OrderBy(s => s));
            Assert.True(G.bol_DeleteRegistry_One__HKEY_LOCAL_MACHINE(key, "Count"));
            Assert.Null(G.str_Get_RegistryValue__HKEY_LOCAL_MACHINE(key, "Count"));
            // The delete-all helper takes the path with its hive prefix; afterwards the value list
            // is null.
            Assert.True(G.bol_DeleteRegistry_All__HKEY_LOCAL_MACHINE(@"HKEY_LOCAL_MACHINE\" + key));
            Assert.Null(G.strA_GetRegistryValues(key));
            string err = null;
            // Deleting the already removed key fails and reports a message through err.
            Assert.False(G.bol_DeleteRegistry_Key__HKEY_LOCAL_MACHINE(@"hkey_local_machine\" + key, ref err));
            Assert.NotNull(err);
            Assert.True(G.bol_DeleteRegistry_KeyTree__HKEY_LOCAL_MACHINE(@"HKEY_LOCAL_MACHINE\SOFTWARE\SecurityTests", ref err));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SecurityTests"));
        }

        [Fact]
        public void Strings_MendedSlips()
        {
            // "a,b,c" contains 2 commas.
            Assert.Equal(2, G.int_CountString(new class_Standard_Instance.StringBuilder_MR("a,b,c"), ","));
            // Runs in a task with a 5 s wait, so a helper that loops forever fails the test
            // instead of hanging it.
            var cut = Task.Run(() => new[] { "あいう".LeftB(1), "abc".LeftB(0), "あいう".RightB(1), "abcあ".LeftB(4), "abあ".RightB(3) });
            Assert.True(cut.Wait(5000), "LeftB / RightB never end below one character");
            // あ counts as two bytes: the first 4 bytes of "abcあ" hold abc and half of あ, so only
            // "abc" is returned, and the last 3 bytes of "abあ" are b and あ.
            Assert.Equal(new[] { "", "", "", "abc", "bあ" }, cut.Result);
            // The result is the text after the key; an end marker that is not found leaves the
            // rest, ";" cuts before it, and a missing key gives null.
            Assert.Equal("value;x", G.str_Pinch("key=value;x", "key="));
            Assert.Equal("value;x", G.str_Pinch("key=value;x", "key=", "#"));
            Assert.Equal("value", G.str_Pinch("key=value;x", "key=", ";"));
            Assert.Null(G.str_Pinch("key=value;x", "id="));
            // "1E+5" expands to 100000, and a dot is removed, so "a.bc" becomes "abc".
            Assert.Equal("100000", "1E+5".str_E_plus__Adjustment());
            Assert.Equal("abc", "a.bc".str_E_plus__Adjustment());
        }
    }
}
