/*
 * Provides static helpers for dates, times and files in one partial class, and many of them are
 * DateTime or string extension methods. The GetWAREKI and ToString helpers all pass a fixed format
 * to _ToString. _ToString picks a Japanese-calendar, US or current culture and turns any error
 * into an empty string. Time can also be read from an NTP server over UDP and written to the PC
 * clock. The file helpers check, create and delete paths, change the read-only bit, save and load
 * binary data, and copy or mirror folder trees. Most helpers log exceptions through Console_Write
 * and return false, null or default, but obj_Load_From_BinaryFile and GetNTPserverTime let
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using static VALMEVIO.class_Standard_Instance;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using static VALMEVIO.class_Developer_LorviDor;

namespace VALMEVIO
{
	// 集約関数
	public static partial class class_GalveVia_Aggregate
	{
		#region 現在時刻

		#region NTP通信で時刻取得

		/// <summary>
		/// NTPサーバーから受信データを取得する
		/// </summary>
		private static byte[] fn_dtt_GetNow_GetNtpClientReceiveData()
		{
			// NTP用のリモート端末接続情報の作成
			IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);

			// 初期化
			using (UdpClient c = new UdpClient(remoteEP))
			{
				// 受信タイムアウトの設定
				fn_dtt_GetNow_SetTimeout(c.Client);

				// NTP用のデータ作成
				byte[] sendBytes = new byte[48];
				// The whole 48-byte request is zero except its first byte, and it is sent at its
				// full length.
				int bytesLength = sendBytes.Length;
				sendBytes[0] = 0x0B;        // 始めの１バイトは固定の値(Version 1 Mode 3)で、その他は全て0を指定

				// The socket is bound to any local address on a port the system picks. Receive
				// blocks until the timeout set above, and remoteEP is overwritten with the
				// sender's endpoint. Any failure, a timeout included, is swallowed and becomes
				// null, so callers must check for null before reading the reply.
				try
				{
					// 送信と受信の実行
					c.Send(sendBytes, bytesLength, str_HOST_NAME, int_PORT);
					return c.Receive(ref remoteEP);
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// 受信タイムアウトを設定
		/// </summary>
		private static void fn_dtt_GetNow_SetTimeout(Socket socket)
		{
			// A fixed 3000 ms receive timeout on this socket. Receive throws once it runs out, and
			// the caller's catch turns that into null.
			Int32 timeOutTime = 3000;   // ミリ秒
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeOutTime);
		}

		#endregion NTP通信で時刻取得

		#endregion 現在時刻

		/// <summary>
		/// 月に何日有るか
		/// </summary>
		public static int int_Days_In_Month(DateTime dtt_Target)
        { return DateTime.DaysInMonth(dtt_Target.Year, dtt_Target.Month); }

		/// 月の始め
		public static DateTime dtt_Begin_Of_Month(DateTime dtt_Target)
		{ return dtt_Target.AddDays((dtt_Target.Day - 1) * -1); }

		/// <summary>
		/// 月の終わり
		/// </summary>
		public static DateTime dtt_End_Of_Month(this DateTime dtt_Target)
        { return new DateTime(dtt_Target.Year, dtt_Target.Month, int_Days_In_Month(dtt_Target)); }

		/// <summary>
		/// 日付より時刻を削除する
		/// </summary>
		public static DateTime dtt_StripTime(DateTime dtt_Target) { return new DateTime(dtt_Target.Year, dtt_Target.Month, dtt_Target.Day); }

        /// <summary>
        /// 時刻より日付を削除する
        /// </summary>
        public static DateTime dtt_StripDate(DateTime dtt_Target, DateTime? base_date = null)
        {
            // With no base date, the time is placed on DateTime.MinValue's day. Milliseconds and
            // Kind are not carried over, so 10:20:30.500 comes back as 10:20:30 on that day.
            base_date = base_date ?? DateTime.MinValue;
            return new DateTime(base_date.Value.Year, base_date.Value.Month, base_date.Value.Day, dtt_Target.Hour, dtt_Target.Minute, dtt_Target.Second);
        }

		/// <summary>
		/// 年度を計算
		/// </summary>
		public static int int_FiscalYear(DateTime dt, int? startingMonth = null)
		{
			// If no starting month is given, int_FiscalYearStartingMonth is used. Any month before
			// the starting month belongs to the previous fiscal year. For example, with a start of
			// 4, month 2 of year Y gives Y-1, and month 4 or later gives Y.
			if (dt.Month < (startingMonth ?? int_FiscalYearStartingMonth))
			{ return dt.Year - 1; }
			return dt.Year;
		}

		/// <summary>
		/// Date型に変換
		/// </summary>
		public static DateTime dtt_Parse(this object obj_Target)
		{
			// The value goes through ToStr first, so a null or blank input returns
			// default(DateTime) without trying to parse or logging anything.
			string str_Date = ToStr(obj_Target);
			if (String.IsNullOrWhiteSpace(str_Date)) { return default; }

			// The first attempt uses DateTime.Parse with the current culture. Only when it throws
			// does the code try the 8-digit fallback below.
			try { return DateTime.Parse(str_Date); }
			catch (Exception ex)
			{
				//年月日での対応
				if (!String.IsNullOrWhiteSpace(str_Date))
				{
					// The text is passed through ToNarrow and then str_RegexNumberOnly. The
					// fallback applies only when exactly 8 characters remain; any other length
					// falls through to the log and return at the end.
					string str_yyyyMMdd = str_RegexNumberOnly(ToNarrow(str_Date));
					if (str_yyyyMMdd.Length == 8)
					{
						try
						{
							// The 8 characters are split 4/2/2 and joined with slashes, then
							// parsed again. For example, "abcdefgh" becomes "abcd/ef/gh", so the
							// first four are read as the year, then the month, then the day.
							str_yyyyMMdd = String.Format("{0}/{1}/{2}", str_yyyyMMdd.Substring(0, 4), str_yyyyMMdd.Substring(4, 2), str_yyyyMMdd.Substring(6, 2));
							return DateTime.Parse(str_yyyyMMdd);
						}
						catch (Exception ex2)
						{
							// A failed fallback logs the second exception and returns default. The
							// first exception is only logged when the fallback is not tried.
							Console_Write("dtt_Parse \r\n obj_Target.ToString() : " + str_Date, ex2);
							return default;
						}
					}
				}

				Console_Write("dtt_Parse \r\n obj_Target.ToString() : " + str_Date, ex);
				return default;
			}
		}

		/// <summary>
		/// The four adders build a TimeSpan from one field. Negative values subtract, and values
		/// above one unit roll over; for example, dtt_Add_hour(x, 25) adds 1 day and 1 hour. The +
		/// operator throws if the result leaves DateTime's range.
		/// </summary>
		public static DateTime dtt_Add_day(DateTime dtt_Target, Int32 int_Point) { return dtt_Target + new TimeSpan(int_Point, 0, 0, 0); }
		public static DateTime dtt_Add_hour(DateTime dtt_Target, Int32 int_Point) { return dtt_Target + new TimeSpan(0, int_Point, 0, 0); }
		public static DateTime dtt_Add_minute(DateTime dtt_Target, Int32 int_Point) { return dtt_Target + new TimeSpan(0, 0, int_Point, 0); }
		public static DateTime dtt_Add_second(DateTime dtt_Target, Int32 int_Point) { return dtt_Target + new TimeSpan(0, 0, 0, int_Point); }

		///<summary>
		///【現在の時刻を文字列で返す】
		///例 ＞＞2014年10月6日(火)6時46分12秒形式(e_str_GetDateTimeNowType.Standard)や、2014年10月6日(火)と入力
		///PC時刻に依存するためお気おつけを
		///</summary>
		public static string str_GetDateTimeNow(e_str_GetDateTimeNowType e)
		{
			// Each case reads DateTime.Now separately at call time, using the current culture for
			// the (ddd) weekday name. Any enum value without a case returns an empty string.
			switch (e)
			{
				case e_str_GetDateTimeNowType.Japanese:
					return DateTime.Now.ToString("yyyy年M月d日(ddd)H時mm分ss秒");
				case e_str_GetDateTimeNowType.Standard:
					// This differs from the Japanese format only in using a hyphen after the year
					// instead of the year character.
					return DateTime.Now.ToString("yyyy-M月d日(ddd)H時mm分ss秒");
				case e_str_GetDateTimeNowType.EasyWrite:
					return DateTime.Now.ToString("");
				default:
					return "";
			}
		}

		#region 現在時刻

		#region NTP通信で時刻取得

		/// <summary>
		/// NTPで日本時間を取得
		/// </summary>
		public static DateTime GetNTPserverTime(string ntpServer = "ntp.nict.jp")
		{
			//--  Send Data  -----------
			byte[] ntpData = new byte[48];
			// The code sends only this first byte; every other request byte stays zero. The same
			// buffer is reused for the reply.
			ntpData[0] = 0x1B; //Version:3 Mode:3(クライアント) 
			// Only the first address that DNS returns for the server is used. DNS failures and an
			// empty list throw to the caller, because this method has no catch.
			var address = Dns.GetHostEntry(ntpServer).AddressList[0];      //  国家的選択
			var ipEndPoint = new IPEndPoint(address, int_PORT);             //  EndPoint生成、ポートを123で開く
			using (Socket socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
			{
				// Connect on a UDP socket only fixes the default peer, so Send and Receive below
				// need no endpoint. The receive timeout is int_TimeOut_Second seconds, and a
				// timeout throws.
				socket.Connect(ipEndPoint);
				//-- Receive Timeout 3sec -----------
				socket.ReceiveTimeout = int_TimeOut_Second * 1000;
				// The request is sent and the reply is read into the same 48-byte array,
				// overwriting the request.
				socket.Send(ntpData);               //  Sending Request
				socket.Receive(ntpData);            //  Receive Request
				socket.Close();                     //  Socket closing
			}

			//-- Convert Method (original →  UInt32 → Endianness Swap → milliSec) --
			ulong intPart = BitConverter.ToUInt32(ntpData, 40);
			// Bytes 40–43 and 44–47 are read as the whole-seconds and fraction parts of a 32-bit
			// fixed-point timestamp. BitConverter reads them in machine order, so each is
			// byte-swapped before use.
			ulong fractPart = BitConverter.ToUInt32(ntpData, 44);
			intPart = SwapEndianness(intPart);
			fractPart = SwapEndianness(fractPart);
			// The fraction is scaled from units of 1/2^32 second to milliseconds. For example, a
			// fraction of 0x80000000 adds 500 ms, and 10 whole seconds adds 10000 ms.
			var milliseconds = intPart * 1000ul + (fractPart * 1000ul) / 0x100000000L;
			// The milliseconds are added to a UTC base built from int_BASE_YEAR, int_BASE_MONTH
			// and int_BASE_DAY. The result is marked Utc so the conversion below is well defined.
			var utcDateTime = new DateTime(int_BASE_YEAR, int_BASE_MONTH, int_BASE_DAY, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds((long)milliseconds);

			// The value is converted from UTC to the time zone this machine is set to.
			return utcDateTime.ToLocalTime();     //  Convert UTC to local time
		}

		/// Swap Endianness⇔Endian Converter: little ⇔ big  
		static private uint SwapEndianness(ulong x)
		{
			// The low four bytes are reversed and any higher bits are dropped. For example,
			// 0x11223344 becomes 0x44332211.
			return (uint)(((x & 0x000000ff) << 24) +
						   ((x & 0x0000ff00) << 8) +
						   ((x & 0x00ff0000) >> 8) +
						   ((x & 0xff000000) >> 24));
		}


		/// <summary>
		/// PCのシステム時刻を設定する場合
		/// </summary>
		public static bool SetSystemTime(DateTime SetTime)
		{
			// Every exception, from either step, is logged and reported as false instead of being
			// thrown.
			try
			{
				// The date is written first and the time second, each through the Visual Basic
				// DateAndTime setters. If the time step throws, the date has already been changed.
				DateAndTime.DateString = SetTime.ToString("yyyy-MM-dd");   //  Setting PC DATE
				DateAndTime.TimeString = SetTime.ToString("HH:mm:ss");     //  Setting PC TIME
				return true;
			}
			catch (Exception ex) { Console_Write(ex); return false; }
		}

		#endregion NTP通信で時刻取得

		#endregion 現在時刻


		#region 時刻を文字列で返す

		#region 西暦/和暦

		///<summary>
		///【GetString】
		///DateTimeを和暦に変換した文字列で返します
		///例 ＞＞GetWAREKI(DateTime.Now);
		///</summary>
		public static string GetWAREKI(this DateTime args) { return _ToString(args, "gg", e_CalendarType.JP); }

        #endregion 西暦/和暦

        #region 日付形式

        ///<summary>
        ///DateTimeを文字列に変換します
        ///format例 ＞＞x_WriteDateTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        ///</summary>
        private static string _ToString(this DateTime args, string format, e_CalendarType e = e_CalendarType.OS)
		{
			// Any formatting error is caught here, so every public formatter built on this returns
			// an empty string instead of throwing.
			try
			{
				CultureInfo con;
				// For JP and USA, a fresh culture is built on each call with user overrides
				// allowed, and a calendar is assigned to it. OS uses the thread's current culture
				// unchanged.
				switch (e)
				{
					case e_CalendarType.JP:
						con = new CultureInfo("ja-JP", true);
						// With JapaneseCalendar, "gg" prints the era name and "y"/"yy" print the
						// year within that era. A date outside the calendar's supported range
						// throws, and the catch below turns it into an empty string.
						con.DateTimeFormat.Calendar = new System.Globalization.JapaneseCalendar();
						return args.ToString(format, con);

					case e_CalendarType.USA:
						con = new CultureInfo("en-US", true);
						con.DateTimeFormat.Calendar = new System.Globalization.GregorianCalendar();
						return args.ToString(format, con);

					// In .NET format strings, "/" and ":" are culture separator placeholders. Here
					// they come from the current culture, so ToString1 to ToString7 may not print
					// literal slashes or colons.
					default:
						return args.ToString(format);
				}
			}
			catch (Exception ex)
			{
				// The error is logged and an empty string is returned, so callers cannot tell a
				// failure from an empty result without checking.
				Console_Write(ex);
				return "";
			}
		}

		//--------------------------------------------------

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞例 ＞＞1999/01/01 23:59:59
		///</summary>
		public static string ToString1(this DateTime args) { return _ToString(args, "yyyy/MM/dd HH:mm:ss"); }

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞1999/01/01 23:59:59.999
		///</summary>
		public static string ToString2(this DateTime args) { return _ToString(args, "yyyy/MM/dd HH:mm:ss.fff"); }

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞1999/01/01(ddd) 23:59:59.999
		///</summary>
		public static string ToString3(this DateTime args) { return _ToString(args, "yyyy/MM/dd(ddd) HH:mm:ss.fff"); }

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞19990101
		///</summary>
		public static string ToString4(this DateTime args) { return _ToString(args, "yyyyMMdd"); }

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞19990101235959
		///</summary>
		public static string ToString5(this DateTime args) { return _ToString(args, "yyyyMMddHHmmss"); }

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞19990101(ddd)235959.99999
		///</summary>
		public static string ToString6(this DateTime args) { return _ToString(args, "yyyyMMdd(ddd)HHmmss.fffff"); }

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞1999/01/01(ddd) 23:59:59
		///</summary>
		public static string ToString7(this DateTime args) { return _ToString(args, "yyyy/MM/dd(ddd) HH:mm:ss"); }

		//--------------------------------------------------

		#region 日本語

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞平成11年01月01日
		///</summary>
		public static string ToStringJP1(this DateTime args) { return _ToString(args, "ggyy年MM月dd日", e_CalendarType.JP); }

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞平成11年1月1日
		///</summary>
		public static string ToStringJP2(this DateTime args) { return _ToString(args, "ggy年M月d日", e_CalendarType.JP); }

        #endregion 日本語

        #region 米語

        ///<summary>
        ///DateTimeを文字列に変換します
        ///例 ＞＞1999/01/01
        ///</summary>
        public static string ToStringUSA1(this DateTime args) { return _ToString(args, "yyyy/MM/dd", e_CalendarType.USA); }

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞1999/1/1
		///</summary>
		public static string ToStringUSA2(this DateTime args) { return _ToString(args, "yyyy/M/d", e_CalendarType.USA); }

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞1999/01/01 23:59:59
		///</summary>
		public static string ToStringUSA3(this DateTime args) { return _ToString(args, "yyyy/MM/dd HH:mm:ss", e_CalendarType.USA); }

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞1999/01/01 23:59:59.999
		///</summary>
		public static string ToStringUSA4(this DateTime args) { return _ToString(args, "yyyy/MM/dd HH:mm:ss.fff", e_CalendarType.USA); }

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞19990101
		///</summary>
		public static string ToStringUSA5(this DateTime args) { return _ToString(args, "yyyyMMdd", e_CalendarType.USA); }

		///<summary>
		///DateTimeを文字列に変換します
		///例 ＞＞19990101235959
		///</summary>
		public static string ToStringUSA6(this DateTime args) { return _ToString(args, "yyyyMMddHHmmss", e_CalendarType.USA); }

        #endregion 米語

        #endregion 日付形式

        #endregion 時刻を文字列で返す

        #region File

        #region Check

        /// <summary>
        /// ファイルおよびフォルダの存在チェック
        /// </summary>
        /// <param name="str_FullPath"></param>
        /// <returns></returns>
        public static bool bol_File_And_Directory_Check(string str_FullPath)
        {
            // A path that bol_string_check rejects counts as "does not exist". Otherwise the
            // result is true for either an existing file or an existing folder.
            if (!bol_string_check("bol_File_And_Directory_Check", str_FullPath)) { return false; }

            return File.Exists(str_FullPath) || Directory.Exists(str_FullPath);
        }

        /// <summary>
        /// フォルダ作成
        /// </summary>
        /// <param name="str_FullPath"></param>
        /// <param name="bol_CreateSubDirectory">不足分のパスを生成</param>
        /// <returns></returns>
        public static bool bol_CreateDirectory(this string str_FullPath, bool bol_CreateSubDirectory = true)
        {
            // The name is passed to class_ArgsCheck and to the error log so that failures name
            // this method.
            string str_PMD_Name = "bol_CreateDirectory";
            class_ArgsCheck cls_ArgsCheck = new class_ArgsCheck(str_PMD_Name);

            if (!cls_ArgsCheck.bol_string_check(str_FullPath)) { return false; }   //  エラーチェック

            // Trailing backslashes are removed before the existence checks and the parent lookup,
            // so "C:\a\b\" is handled as "C:\a\b".
            str_FullPath = str_FullPath.TrimEnd('\\');  // 余分な文字を切り詰める

            try
            {
                if (!Directory.Exists(str_FullPath))
                {
                    // When creating missing parents is turned off, the parent is resolved to a
                    // full path first, so relative paths are checked against the current
                    // directory. The method gives up with false if that parent is missing.
                    if (!bol_CreateSubDirectory && !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(str_FullPath)))) { return false; }   //  不足分のパスは生成しない
                    // Directory.CreateDirectory creates any missing folders along the path.
                    // Afterwards the code checks the parent again and, if it is still missing,
                    // creates it by calling this method recursively.
                    Directory.CreateDirectory(str_FullPath);
                    if (!bol_CreateSubDirectory) { return true; }      //  サブフォルダ作成はしない

                    //不足分のパスを生成
                    string str_RecursiveDir = Path.GetDirectoryName(str_FullPath);
                    if (!Directory.Exists(str_RecursiveDir)) { bol_CreateDirectory(str_RecursiveDir); }     //  再帰処理
                }
                // An existing folder also returns true, so true means "exists now" and not "was
                // created".
                return true;
            }
            catch (Exception ex) { Console_Write(str_PMD_Name, ex); return false; }
        }

        #endregion Check

        #region Delete

        /// <summary>
        /// ファイルおよびディレクトリの削除
        /// </summary>
        /// <param name="str_Target_FullPath"></param>
        /// <param name="bol_PerfectDelete">ディレクトリを完全に削除（ゴミ箱に送らない）</param>
        /// <returns></returns>
        public static bool bol_File_And_Directory_Delete(this string str_Target_FullPath, bool bol_BeforeQuestion = false, bool bol_PerfectDelete = true, bool bol_FailureMessage = false)
        {
            string str_PMD_Name = "CreateDirectory";
            if (!bol_string_check(str_PMD_Name, str_Target_FullPath)) { return false; }

            // A path that is already gone counts as success (true). The failure message is only
            // shown when bol_FailureMessage is set.
            if (!bol_File_And_Directory_Check(str_Target_FullPath))
            {
                if (bol_FailureMessage) { MsgBox_E("削除できませんでした。\n変更されたか、既に削除された可能性があります。"); }
                return true;
            }

            // With no confirmation requested, the answer is preset to Yes. A No from the dialog
            // skips deletion and ends in return false.
            DialogResult dlg_MsgBoxResult = DialogResult.Yes;
            if (bol_BeforeQuestion)
            {
                string str_Message = null;
                if (bol_PerfectDelete) { str_Message = "このファイルを完全に削除しますか？"; }
                else { str_Message = "このファイルをごみ箱に移動しますか？"; }
                str_Message = str_Message + ("\r\n\r\n" + Path.GetFileName(str_Target_FullPath) + "");
                dlg_MsgBoxResult = MessageBox.Show(str_Message, APP_Title, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2); //  はいを既定にすると、読込中のファイルが削除できてしまう
            }

            if (dlg_MsgBoxResult == DialogResult.Yes)
            {
                try
                {
                    // The file branch and the folder branch are both checked, so whichever kind
                    // exists at the path is removed.
                    if (bol_PerfectDelete)
                    {
                        if (File.Exists(str_Target_FullPath))
                        {
                            #region File

                            // The read-only bit is cleared here, and again through FileInfo just
                            // below, before deleting. A read-only file cannot be deleted
                            // otherwise.
                            Set_FileNotReadOnly(str_Target_FullPath);

                            FileInfo fl = new FileInfo(str_Target_FullPath);
                            FileAttributes attrb = FileAttributes.ReadOnly;
                            if ((fl.Attributes & attrb) == attrb) { fl.Attributes = FileAttributes.Normal; }
                            fl.Delete();
                            // File.Delete does not throw if the file is already gone, so this
                            // second delete only matters if FileInfo.Delete left the file in
                            // place.
                            File.Delete(str_Target_FullPath); //  リードオンリーだと消せない

                            //残った場合
                            if (File.Exists(str_Target_FullPath))
                            {
                                // If the file still exists, a hidden "del /q" command is run on
                                // the quoted path. If that also leaves it, Visual Basic Kill is
                                // tried last; an exception there goes to the catch below.
                                str_CommandExecute("del /q " + str_DoubleQuart(str_Target_FullPath), true, ProcessWindowStyle.Hidden);    //  DOSで削除
                                if (File.Exists(str_Target_FullPath)) { FileSystem.Kill(str_Target_FullPath); }
                            }

                            #endregion                        
                        }

                        if (Directory.Exists(str_Target_FullPath))
                        {
                            #region Folder

                            // First the folder tree is deleted recursively. If that throws,
                            // read-only is cleared on every file in every subfolder, each file is
                            // deleted, and the recursive delete is tried once more. A second
                            // failure goes to the outer catch.
                            try { Directory.Delete(str_Target_FullPath, true); } //  ディレクトリを再帰的に削除する
                            catch
                            {
                                foreach (string str_Loopfilename in Directory.EnumerateFiles(str_Target_FullPath, "*.*", SearchOption.AllDirectories))
                                {
                                    Set_FileNotReadOnly(str_Loopfilename);
                                    File.Delete(str_Loopfilename); //  リードオンリーだと消せない
                                }
                                Directory.Delete(str_Target_FullPath, true); //  ディレクトリを再帰的に削除する
                            }

                            #endregion
                        }
                    }
                    else
                    {
                        if (File.Exists(str_Target_FullPath))
                        {
                            // Here the file is sent to the recycle bin instead of being removed
                            // for good, and Windows shows a dialog only if an error occurs.
                            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(str_Target_FullPath, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                        }

                        if (Directory.Exists(str_Target_FullPath))
                        {
                            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(str_Target_FullPath, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Console_Write(str_PMD_Name, ex);
                    if (bol_FailureMessage) { MsgBox_E("削除できませんでした。\n手動で削除して下さい。"); }
                    return false;
                }
            }
            // This is reached only when the user answered No in the confirmation dialog.
            return false;
        }

        #endregion Delete
        #region ReadOnly

        /// <summary>
        /// 読み取り専用にする
        /// </summary>
        public static void Set_FileReadOnly(string str_Target_FullPath)
        {
            // A blank path or a missing file is ignored silently. Only the ReadOnly bit is added,
            // and all other attributes are kept.
            if (String.IsNullOrWhiteSpace(str_Target_FullPath) || !File.Exists(str_Target_FullPath)) { return; }

            FileAttributes attributes = File.GetAttributes(str_Target_FullPath);
            if ((attributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly) //  リードオンリーでない
            {
                attributes = attributes | FileAttributes.ReadOnly;
                File.SetAttributes(str_Target_FullPath, attributes);
            }
        }

        /// <summary>
        /// 読み取り専用を解除する
        /// </summary>
        public static void Set_FileNotReadOnly(string str_Target_FullPath)
        {
            if (String.IsNullOrWhiteSpace(str_Target_FullPath) || !File.Exists(str_Target_FullPath)) { return; }

            FileAttributes attributes = File.GetAttributes(str_Target_FullPath);
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) //  リードオンリー
            {
                // Only the ReadOnly bit is cleared, and the other attributes are kept. Files that
                // are not read-only are left untouched.
                attributes = attributes & ~FileAttributes.ReadOnly;
                File.SetAttributes(str_Target_FullPath, attributes);
            }
        }

        #endregion ReadOnly
        #region SpecialFolder

        /// <summary>
        /// スタートアップ
        /// </summary>
        public static string p_str_GetPath_Startup { get { return Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\"; } }
        /// <summary>
        /// スタートアップ全ユーザー
        /// </summary>
        public static string p_str_GetPath_Startup_AllUsers { get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup) + "\\"; } }

        /// <summary>
        /// デスクトップ
        /// </summary>
        public static string p_str_GetPath_DeskTop { get { return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\"; } }
        /// <summary>
        /// デスクトップ全ユーザー
        /// </summary>
        public static string p_str_GetPath_DeskTop_AllUsers { get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) + "\\"; } }

        /// <summary>
        /// ドキュメント
        /// </summary>
        public static string p_str_GetPath_MyDocuments { get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\"; } }

        /// <summary>
        /// アセンブリのパス
        /// </summary>
        public static string p_str_GetPath_thisAssembly(bool bol_EndBackSlash = true)
        { return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + ((bol_EndBackSlash == true) ? "\\" : ""); }

        /// <summary>
        /// システム
        /// </summary>
        public static string p_str_GetPath_Windows { get { return Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\"; } }

        #endregion SpecialFolder

        #region SaveLoad

        /// <summary>
        /// バイナリーファイルの読み込み
        /// </summary>
        public static object obj_Load_From_BinaryFile(string str_Path)
        {
            // There is no catch here. A missing file, a locked file or a failed deserialize throws
            // to the caller, and the finally block still closes the stream.
            FileStream file = new FileStream(str_Path, FileMode.Open, FileAccess.Read);
            BinaryFormatter formatter = new BinaryFormatter();
            object obj_Result;
            try { obj_Result = formatter.Deserialize(file); }
            finally { file.Close(); }

            return obj_Result;
        }

        /// <summary>
        /// バイナリーファイルの保存
        /// </summary>
        public static bool Save_Object_To_BinaryFile(object obj_Target, string str_Path)
        {
            try
            {
                // FileMode.Create makes a new file or truncates an existing one. Any exception is
                // logged and turned into false.
                using (var st = new FileStream(str_Path, FileMode.Create, FileAccess.Write))
                {
                    var bin = new BinaryFormatter();
                    bin.Serialize(st, obj_Target);
                }
                return true;
            }
            catch (Exception ex) { Console_Write("Save_Object_To_BinaryFile", ex); return false; }
        }

        /// <summary>
        /// バイナリーファイルの読み込み
        /// </summary>
        public static byte[] byteA_Load_From_BinaryFile(string str_Path)
        {
            // A missing file gives null, and so does a read error. An empty file gives a
            // zero-length array.
            if (!File.Exists(str_Path)) { return null; }

            try
            {
                using (var st = new FileStream(str_Path, FileMode.Open, FileAccess.Read))
                {
                    //引数で受け取ったパスのファイルが開かれます

                    byte[] bs = new byte[st.Length];
                    //ファイルの長さ分のバイト配列を用意します

                    st.Read(bs, 0, bs.Length);
                    //ファイルを丸ごとメモリにコピー

                    return bs;
                }
            }
            catch (Exception ex) { Console_Write(ex); return null; }
        }

        /// <summary>
        /// バイナリーファイルの保存
        /// </summary>
        public static bool Save_byteA_To_BinaryFile(byte[] byteA_Target, string str_Path)
        {
            try
            {
                // The existing file is overwritten. A null array throws on Length, and the catch
                // below turns that into false.
                using (var st = new FileStream(str_Path, FileMode.Create, FileAccess.Write))
                { st.Write(byteA_Target, 0, byteA_Target.Length); }
                return true;
            }
            catch (Exception ex) { Console_Write("Save_byteA_To_BinaryFile", ex); return false; }
        }

        #endregion SaveLoad

        #region Synchronism

        public static async Task DirectorySynchronismAsync(string str_Dir_From, string str_Dir_To, bool bol_NewerOnly = false, bool bol_Sync = true)
        {
            // The whole tree copy runs on a thread-pool thread. An exception thrown by
            // CopyDirectory is passed on by the await, and in that case the "End." log line is
            // skipped.
            await Task.Run(() =>
            {
                CopyDirectory(str_Dir_From, str_Dir_To, bol_NewerOnly, bol_Sync);
                return;
            });

            Console_Write("End.");
        }

        private static void CopyDirectory(string str_Dir_From, string str_Dir_To, bool bol_NewerOnly, bool bol_Sync)
        {
            // コピー先のディレクトリがなければ作成する
            if (!Directory.Exists(str_Dir_From)) { return; }
            // A missing source folder ends the call quietly. A missing destination is created and
            // given the source folder's attributes.
            if (!Directory.Exists(str_Dir_To))
            {
                Directory.CreateDirectory(str_Dir_To);
                File.SetAttributes(str_Dir_To, File.GetAttributes(str_Dir_From));
            }

            #region コピー

            // The source loses any trailing backslash and the destination is passed to
            // str_EndBackSlash, so the destination can take a file or folder name by simple
            // concatenation.
            str_Dir_From = str_Dir_From.TrimEnd('\\');  //  「\」で終わってたら切る
            str_Dir_To = str_EndBackSlash(str_Dir_To);

            //コピー元のディレクトリにあるファイルをすべてコピーする
            foreach (string filePath in Directory.GetFiles(str_Dir_From))
            {
                // Files are copied one level at a time; subfolders are handled by the recursion
                // below. A file that fails to copy is logged and skipped, and the loop goes on
                // with the rest.
                string str_ToFile = str_Dir_To + Path.GetFileName(filePath);

                //上書きモード? || コピー先にファイルない? || コピー元が新しい?
                if (!bol_NewerOnly || !File.Exists(str_ToFile) || (File.GetLastWriteTime(str_ToFile) < File.GetLastWriteTime(filePath)))
                {
                    // The copy is made when bol_NewerOnly is off, when the destination lacks the
                    // file, or when the source was written later. The destination is overwritten.
                    try { File.Copy(filePath, str_ToFile, true); }
                    catch (Exception ex) { Console_Write("CopyDirectory : File.Copy\r\n" + filePath, ex); }
                }
            }

            // DeleteNotExistFiles is called only in sync mode. It runs after this level's files
            // are copied and before the subfolders are recursed into.
            if (bol_Sync) { DeleteNotExistFiles(str_Dir_From, str_Dir_To); }    //  同期

            #endregion コピー

            #region フォルダ

            //コピー元のディレクトリにあるディレクトリをすべてコピーする
            foreach (string directoryPath in Directory.GetDirectories(str_Dir_From))
            {
                string str_ToDir = str_Dir_To + Path.GetFileName(directoryPath);

                // Each subfolder is processed by the same method with the same flags, building the
                // matching destination path one level deeper.
                CopyDirectory(directoryPath, str_ToDir, bol_NewerOnly, bol_Sync);
            }

            #endregion フォルダ                    
        }

        /// <summary>
        /// 双方にある各ファイルのうち、古いファイルを新しいファイルに置き換える
        /// </summary>
        /// <param name="str_Dir1"></param>
        /// <param name="str_Dir2"></param>
        public static bool File_Synchronization(string str_Dir1, string str_Dir2, out string str_Log)
        {
            // The out log is always assigned. It holds the text built so far even when the method
            // returns false.
            str_Log = null;
            StringBuilder_MR msg = new StringBuilder_MR();
            msg.AppendLine(ToString3(DateTime.Now));
            msg.AppendLine("処理開始");
            msg.AppendLine("************************************************************");

            // Both folders must already exist; if either is missing the method returns false
            // without creating anything.
            if (!Directory.Exists(str_Dir1)) { msg.AppendLine("Dir1が存在しない"); str_Log = ToStr(msg); return false; }
            if (!Directory.Exists(str_Dir2)) { msg.AppendLine("Dir2が存在しない"); str_Log = ToStr(msg); return false; }

            try
            {
                // どちらかにしか無いファイルも含めてすべて列挙
                string str_OldDir1 = Path.Combine(str_Dir1, "SyncOld");
                // Each folder gets a "SyncOld" subfolder to keep replaced files. Only top-level
                // files are compared, so its contents are never synced.
                string str_OldDir2 = Path.Combine(str_Dir2, "SyncOld");

                bol_CreateDirectory(str_OldDir1);
                bol_CreateDirectory(str_OldDir2);

                #region Action

                // The action compares each top-level file of the first folder with the file of the
                // same name in the second folder and makes both copies the newest one.
                Action<string, string> action = new Action<string, string>((str_Dir_ExistsBase, str_Dir) =>
                {
                    msg.AppendLine("************************************************************");
                    msg.AppendLine("dir_ExistsBase:{0}", str_Dir_ExistsBase);
                    msg.AppendLine("dir:{0}", str_Dir);
                    msg.AppendLine("************************************************************");

                    foreach (var file1 in Directory.EnumerateFiles(str_Dir_ExistsBase, "*.*", SearchOption.TopDirectoryOnly))
                    {
                        string str_fileName = Path.GetFileName(file1);

                        //判定に使用するファイル情報
                        var file1Info = new FileInfo(file1);
                        // Files present only in the second folder are skipped here. They are
                        // picked up by the second, swapped call below.
                        var file2Info = new FileInfo(Path.Combine(str_Dir, str_fileName));

                        msg.Append("{0}:", str_fileName);

                        // A file missing from the other side is copied across without overwriting.
                        // An existing target would throw and end the whole sync through the catch.
                        if (!file2Info.Exists)
                        {
                            msg.AppendLine("Dir2に存在しません。Dir1からDir2にコピーします。");
                            file1Info.CopyTo(file2Info.FullName);
                        }
                        else if (file1Info.LastWriteTime.ToString() == file2Info.LastWriteTime.ToString())
                        {
                            // Write times are compared as text in the current culture's default
                            // format, so times that differ only below the printed precision count
                            // as equal.
                            msg.AppendLine("等しいです。");
                        }
                        else if (file1Info.LastWriteTime > file2Info.LastWriteTime)
                        {
                            #region  file1が新しいので、file1をfile2に上書きコピー

                            msg.AppendLine("Dir1が新しいです。Dir1を正とし、Dir2に上書きします。");

                            string str_CopyTo_FileName = file2Info.FullName;
                            // The older copy is moved into the other folder's SyncOld with a
                            // ToString6 timestamp placed before its name, and then the newer copy
                            // is copied into its place.
                            file2Info.MoveTo(Path.Combine(str_OldDir2, ToString6(DateTime.Now) + str_fileName));  // 古いファイルを移動
                            file1Info.CopyTo(str_CopyTo_FileName);

                            #endregion
                        }
                        else
                        {
                            #region  file2が新しいので、file2をfile1に上書きコピー

                            msg.AppendLine("Dir2が新しいです。Dir2を正とし、Dir1に上書きします。");

                            string str_CopyTo_FileName = file1Info.FullName;
                            // This mirrors the branch above: the first folder's older file is
                            // moved into its own SyncOld before the second folder's copy is copied
                            // in.
                            file1Info.MoveTo(Path.Combine(str_OldDir1, ToString6(DateTime.Now) + str_fileName));
                            file2Info.CopyTo(str_CopyTo_FileName);

                            #endregion
                        }
                    }
                });

                #endregion Action

                // The first pass brings the second folder up to date from the first.
                action.Invoke(str_Dir1, str_Dir2);
                // The second pass runs with the folders swapped. It catches files that exist only
                // in the second folder and compares again the files updated in the first pass.
                action.Invoke(str_Dir2, str_Dir1);

                str_Log = ToStr(msg);
                return true;
            }
            catch (Exception ex) { msg.AppendLine(ex.Message); msg.AppendLine(ex.StackTrace); str_Log = ToStr(msg); return false; }
        }
      
        /// <summary>
        /// 双方にある各ファイルのうち、古いファイルを新しいファイルに置き換える
        /// </summary>
        /// <param name="str_Dir1"></param>
        /// <param name="str_Dir2"></param>
        public static bool File_Synchronization(string str_Dir1, string str_Dir2)
        {
            // The log text is thrown away, and only the success flag is returned.
            return File_Synchronization(str_Dir1, str_Dir2, out _);
        }

        #endregion Synchronism

        #endregion File
    }
}
