/*
 * Gathers general helpers in a partial static class: multi-column DataTable sorting, splitting an
 * array into fixed-size chunks, reading an event's delegates through reflection, a one-call
 * BackgroundWorker runner, appended text logging with retries, an elapsed-time printer and a table
 * of settings-screen command lines. Sorting flows from dttb_Sort to ConcatenationSortForDataTable,
 * which chains OrderBy and ThenBy, and then to CopyToDataTable, which builds a new table and
 * leaves the source rows in place. GetEventHandler combines GetEvents and GetEventKey, and both
 * walk up the type hierarchy with a self-passing delegate and the All binding flags. A separate
 * instance class wraps StringBuilder to add prepending and byte-width lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.DirectoryServices;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Microsoft.Win32;
using System.Web;
using System.ComponentModel;
using System.Threading;
using System.Net.Mail;

using VALMEVIO;

namespace VALMEVIO
{
    public static partial class class_GalveVia_Aggregate
    {
        #region // (独自メソッド) LINQソートメソッド +++

        /// <summary>
        /// Builds a multi-key ordering. The first element becomes OrderBy or OrderByDescending and
        /// each later one becomes ThenBy or ThenByDescending, so list order is key priority. Any
        /// SortOrder other than Ascending sorts descending. An empty list returns null. The
        /// ordering is lazy, so rows are compared only when the result is enumerated.
        /// </summary>
        internal static OrderedEnumerableRowCollection<DataRow>
            ConcatenationSortForDataTable(this EnumerableRowCollection<DataRow> query, List<class_SortElement> sortItemList)
        {
            OrderedEnumerableRowCollection<DataRow> orderRows = null;
            int int_Count = 0;

            foreach (class_SortElement sortItem in sortItemList)
            {
                // Keys are the strings from ToStr, so ordering is by text: if a column holds
                // numbers as their digits, 10 sorts before 9. The lambda runs later, during
                // enumeration. It captures the foreach variable, which C# 5 and later makes fresh
                // for each iteration, so each key keeps its own column.
                Func<DataRow, string> orderByFnc = x => class_GalveVia_Aggregate.ToStr(x[sortItem.ColumnName]);

                if (0 == int_Count) // 初回はOrderByを使用
                    {
                    if (sortItem.e == SortOrder.Ascending) // 昇順
                    {
                        orderRows = query.OrderBy(orderByFnc);
                    }
                    else // 降順
                    {
                        orderRows = query.OrderByDescending(orderByFnc);
                    }
                }
                else // 2回目以降はThenByを使用
                    {
                    if (sortItem.e == SortOrder.Ascending) // 昇順
                    {
                        orderRows = orderRows.ThenBy(orderByFnc);
                    }
                    else // 降順
                    {
                        orderRows = orderRows.ThenByDescending(orderByFnc);
                    }
                }

                int_Count++;
            }

            return orderRows;
        }

        /// <summary>
        /// Same chaining as the overload above, but every key sorts ascending, for a plain list of
        /// column names.
        /// </summary>
        internal static OrderedEnumerableRowCollection<DataRow>
            ConcatenationSortForDataTable(this EnumerableRowCollection<DataRow> query, List<string> sortItemList)
        {
            OrderedEnumerableRowCollection<DataRow> orderRows = null;
            int int_Count = 0;

            foreach (string sortItem in sortItemList)
            {
                Func<DataRow, string> orderByFnc = x => class_GalveVia_Aggregate.ToStr(x[sortItem]);

                if (0 == int_Count) // 初回はOrderByを使用
                    orderRows = query.OrderBy(orderByFnc);
                else // 2回目以降はThenByを使用
                    orderRows = orderRows.ThenBy(orderByFnc);

                int_Count++;
            }

            return orderRows;
        }

        /// <summary>
        /// 第一引数 : ソート対象のDataTable
        /// 昇順のソートです
        /// </summary>
        public static DataTable dttb_Sort(this DataTable dttb_Target, List<string> sortElement)
        {
            // sortElement must hold at least one column name, because an empty list yields null
            // and CopyToDataTable then throws. CopyToDataTable also throws
            // InvalidOperationException when the table has no rows, so an empty table cannot be
            // sorted this way.
            return dttb_Target.AsEnumerable().ConcatenationSortForDataTable(sortElement).CopyToDataTable();
        }

        /// <summary>
        /// 第一引数 : ソート対象のDataTable
        /// </summary>
        public static DataTable dttb_Sort(this DataTable dttb_Target, List<class_SortElement> sortElement)
        {
            // Direction is set per column through class_SortElement; the preconditions match the
            // other overload.
            return dttb_Target.AsEnumerable().ConcatenationSortForDataTable(sortElement).CopyToDataTable();
        }

        #endregion


        #region // (独自拡張メソッド) 配列の分岐メソッド +++

        /// <summary>
        /// [拡張メソッド]
        /// 配列を分岐させる
        /// 
        /// 第一引数 : 配列
        /// 第二引数 : 分岐数
        /// </summary>
        public static T[][] Branch<T>(this T[] Target, int Branch)
            where T : new()
        {
            // A null array gives null, not an empty set of chunks.
            if (Target == null)
                return null;

            int t_alen;
            int t_lens;
            bool t_if = false;

            // Branch is the size of each chunk, not the number of chunks. Length / Branch + 1
            // chunks are made; all but the last hold Branch items and the last holds the
            // remainder. For example, 10 items with Branch 3 give t_alen 4 and t_lens 1, so sizes
            // 3,3,3,1. With 9 items the last chunk is empty (3,3,3,0). Branch 0 throws
            // DivideByZeroException.
            t_alen = Target.Length / Branch + 1; // 分岐させる数 + 1 の配列数
            t_lens = Target.Length % Branch; // 最後の配列のサイズ : あまりからLengthを出す

            T[][] _Branch = new T[t_alen][];

            for (int i = 0; i < t_alen; i++)
            {
                if (i == t_alen - 1) // 最後の配列
                {
                    if (t_alen > 1) // 分岐が発生するとき
                    {
                        t_if = true; // 最後の配列はあまりの数 (あまりが無ければ空)
                    }
                    else // 分岐が発生しないとき
                    {
                        // Reached only when Length < Branch (including an empty array), which
                        // makes a single chunk. The same array instance is stored, not a copy, so
                        // changes to it show through the result.
                        _Branch[i] = Target;
                        break;
                    }
                }

                // Each pass copies the whole array into a List before taking the range, so cost
                // grows with chunk count times length. t_if is set only in the last pass, where it
                // switches the count from Branch to the remainder.
                _Branch[i] = Target.ToList().GetRange(i * Branch, (t_if == true ? t_lens : Branch)).ToArray();
            }

            return _Branch;
        }

        #endregion


        #region // (独自拡張メソッド) ターゲットのイベントに登録されているデリゲートの一覧を取得する +++

        /// <summary>
        /// コントロールに登録されているデリゲートの一覧を取得する
        /// </summary>
        public static Delegate GetEventHandler(object obj, string eventName)
        {
            // Looks up the event's key, then returns the delegate stored under it in the object's
            // EventHandlerList. That delegate holds the combined handlers registered for the
            // event.
            EventHandlerList eventList = GetEvents(obj);
            object key = GetEventKey(obj, eventName);
            return eventList[key];
        }

        private static EventHandlerList GetEvents(object obj)
        {
            delGetEventsMethod localDelegate = null;
            // The delegate receives itself as callback so it can recurse. It asks each type for a
            // get_Events method, the getter of an Events property, and moves to BaseType until one
            // is found or the hierarchy ends, yielding null if none exists.
            localDelegate = (objType, callback) => {
                var method = objType.GetMethod("get_Events", All);
                if (method == null && objType.BaseType != null)
                {
                    method = callback(objType.BaseType, callback);
                }
                return method;
            };
            MethodInfo miFunc = localDelegate(obj.GetType(), localDelegate);

            if (miFunc == null)
                return null;

            // Calls the getter on obj with no arguments and returns the list it holds.
            return (EventHandlerList)miFunc.Invoke(obj, null);            
        }

        private static object GetEventKey(object obj, string eventName)
        {
            var localDelegate = new delGetKeyField((objType, eventname, callback) => {
                // The field searched is "Event" + eventName, so "Click" looks for EventClick.
                // IgnoreCase in All makes the match case-insensitive. Static and instance fields
                // are both searched, and GetValue(obj) works for either.
                var field = objType.GetField("Event" + eventName, All);
                if (field == null && objType.BaseType != null)
                {
                    field = callback(objType.BaseType, eventName, callback);
                }
                return field;
            });
            var fi = localDelegate(obj.GetType(), eventName, localDelegate);

            if (fi == null)
                return null;

            return fi.GetValue(obj);
        }

        private static BindingFlags All
        {
            get
            {
                // Covers public and non-public, static and instance members. GetMethod and
                // GetField still do not return private members declared on base types, which is
                // why the lookups walk BaseType themselves.
                return BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase;
            }
        }

        /// <summary>
        /// Self-referencing delegate types let the local lambdas above call themselves.
        /// </summary>
        private delegate MethodInfo delGetEventsMethod(Type objType, delGetEventsMethod callback);

        private delegate FieldInfo delGetKeyField(Type objType, string eventName, delGetKeyField callback);

        #endregion


        #region // (独自メソッド) 非同期の構造が記述可能 +++

        /// <summary>
        /// BackgroundWorkerの処理をシンプルにコーディング出来るようにしたメソッド。
        /// 引数に直接処理を記入できます。
        /// 
        /// [bool RunWorkerCompleted_try = true]
        /// 真なら、RunWorkerCompletedの処理をtry-catchで囲み、
        /// 例外はコンソールに出力します。
        /// 
        /// 例)
        ///         class_GalveVia_Aggregate.bgw_Run((ss_bgw, ee_bgw) =>
        ///         {
        ///             for (int i = 0; i <= int_MaxPercent; i++)
        ///             {
        ///                 // 20msec待ち
        ///                 System.Threading.Thread.Sleep(20);
        ///
        ///                 // bgw.ReportProgress(%値XP);
        ///                 ((BackgroundWorker)ss_bgw).ReportProgress(i);
        ///             }
        ///         },
        ///         ((ss_bgw, ee_bgw) =>
        ///         {
        ///             pgbx_A.Value = 0;
        ///         }));
        /// </summary>
        public static void bgw_Run(DoWorkEventHandler DoWork, RunWorkerCompletedEventHandler RunWorkerCompleted = null, bool RunWorkerCompleted_try = true)
        {
            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised through the
            // SynchronizationContext current when RunWorkerAsync is called, so a completion
            // handler started from a UI thread can touch controls.
            BackgroundWorker bgw = new System.ComponentModel.BackgroundWorker();
            bgw.DoWork += DoWork;
            if (RunWorkerCompleted != null)
            {
                // With the wrapper, an exception thrown by the completion handler is written to
                // the console log and swallowed instead of propagating. Exceptions from DoWork are
                // not caught here; BackgroundWorker passes them to the completion handler as
                // ee.Error.
                if (RunWorkerCompleted_try)
                    bgw.RunWorkerCompleted += (ss, ee) => { try { RunWorkerCompleted(ss, ee); } catch (Exception ex) { class_Developer_LorviDor.Console_Write(ex); } return; };
                else
                    bgw.RunWorkerCompleted += RunWorkerCompleted;
            }
            bgw.RunWorkerAsync();
        }
        public delegate T T_Action<T>();

        #endregion

        #region // (独自メソッド) テキストファイルに出力(Append方式) +++

        /// <summary>
        /// 指定したファイル名 (文字列_FileName) で、テキスト出力をします。
        /// 
        /// 第一引数 : 出力したい文字列
        /// 第二引数 : 出力したいファイル名
        /// </summary>
        public static void LogTextOutput(string str_OutputText, string str_FileName = "log.log")
        {
            // Placeholder only. Each failed attempt overwrites it, and the final log call is
            // reached only after all three attempts fail, so the last failure is what gets
            // reported.
            Exception ex = new Exception();

            // 最大3回繰り返す
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    // true appends to an existing file or creates a new one. A relative
                    // str_FileName is resolved against the process's current directory. Text is
                    // written in Shift_JIS, so characters that encoding lacks are replaced. The
                    // using block closes the file on each attempt so a retry can reopen it.
                    using (StreamWriter sr = new StreamWriter(str_FileName, true, System.Text.Encoding.GetEncoding("shift_jis")))
                    {
                        // Each entry starts with a header line carrying the local time. The ddd
                        // day-of-week name follows the current culture.
                        sr.WriteLine("/////// " + DateTime.Now.ToString("yyyy.MM.dd(ddd) HH:mm:ss") + " ////////////////////////////////////////");
                        sr.WriteLine(str_OutputText);
                    }
                    return; // 成功したら終了
                }
                catch (Exception ex2)
                {
                    ex = ex2;
                    // A brief pause before retrying gives a file lock held by another writer a
                    // moment to clear.
                    System.Threading.Thread.Sleep(1); // 失敗したら1 msec待つ (一瞬待つ)
                }
            }

            class_Developer_LorviDor.Console_Write("LogTextOutput", ex);
        }

        #endregion

        #region // 年度

        /// <summary>
        /// 年度の開始月
        /// </summary>
        private static readonly int int_FiscalYearStartingMonth = 4;

        #endregion

        #region // (独自メソッド) イベント実行計測メソッド  +++

        #region // (内部クラス) イベント計測用クラス +++

        /// <summary>
        /// 処理の経過時間を計測し、
        /// 呼び出し回数・開始からの経過時間・前回からの経過時間を
        /// コンソールに出力するクラス
        /// </summary>
        public class class_ResponseCheck
        {
            /// <summary>
            /// Time of the last fn_Reset; the total figure is measured from this point.
            /// </summary>
            private DateTime dtt_InstanceTime;
            /// <summary>
            /// Time of the previous fn_Console call, or of the reset if there was none; the "this
            /// time" figure is measured from this point.
            /// </summary>
            private DateTime dtt_KeepTime;
            /// <summary>
            /// Number of fn_Console calls since the reset. It is printed before being incremented,
            /// so the first call shows 0.
            /// </summary>
            private Decimal dec_Count;

            public class_ResponseCheck()
            {
                // Construction starts a measurement at once, so the first interval includes any
                // time between creation and the first fn_Console.
                fn_Reset();
            }

            public void fn_Reset()
            {
                dtt_InstanceTime = DateTime.Now; // 計測開始
                dtt_KeepTime = DateTime.Now;// 現在地点を取得
                dec_Count = 0; // カウント数を初期化
            }

            public void fn_Console(string str_Message = "")
            {
                // The clock is read once so both intervals and the new checkpoint use the same
                // instant.
                DateTime dtt_Now = DateTime.Now;

                // The separators in hh\:mm\:ss\.ffff must be escaped for TimeSpan formatting. hh
                // is only the hours part, so days are not shown.
                class_Developer_LorviDor.Console_Write(
                    (str_Message == "" ? "" : "Message   : " + str_Message + "\r\n") +
                    "Count     : " + dec_Count.ToString() + "\r\n" +
                    "total     : " + (dtt_InstanceTime - dtt_Now).ToString("hh\\:mm\\:ss\\.ffff") + "\r\n" +
                    "this time : " + (dtt_KeepTime - dtt_Now).ToString("hh\\:mm\\:ss\\.ffff")
                );

                // Moving the checkpoint after printing makes each "this time" the gap between two
                // consecutive calls.
                dtt_KeepTime = dtt_Now; // 次の地点を取得
                dec_Count++; // 地点をカウント
            }
        }

        #endregion

        #endregion

        #region // (独自クラス) ソート依存クラス

        /// <summary>
        /// Pairs a column name with a direction for dttb_Sort. Only SortOrder.Ascending sorts
        /// ascending; every other value sorts descending.
        /// </summary>
        public class class_SortElement
        {
            public class_SortElement(string ColumnName, SortOrder e)
            {
                this.ColumnName = ColumnName;
                this.e = e;
            }

            public string ColumnName { set; get; }
            public SortOrder e { set; get; }
        }

        #endregion

        #region // 列挙型

        private enum e_CalendarType
        {
            /// <summary>
            /// OS決定のカレンダー
            /// </summary>
            OS,
            /// <summary>
            /// 和暦
            /// </summary>
            JP,
            /// <summary>
            /// アメリカ基準
            /// </summary>
            USA,
        }

        public enum e_Narrow
        {
            NumericOnly,
            AlphabetOnly,
            NumericAndAlphabet,
        }

        public enum e_str_GetDateTimeNowType
        {
            Japanese,
            Standard,
            EasyWrite,
        }

        #endregion

        #region // (独自クラス) プロセス名の一つ一つを書くクラス？

        /// <summary>
        /// コントロールパネル等の設定画面を開くコマンド文字列
        /// </summary>
        public struct struct_ProcessNames
        {
            /// <summary>
            /// Each value is a full command line, a program followed by its arguments, rather than
            /// a single file path. Whatever runs it must split the program from the arguments or
            /// hand the whole line to a shell.
            /// </summary>
            public const string strC_ControlPanel_Main = "explorer shell:::{26EE0668-A00A-44D7-9371-BEB064C98683}";

            // Windows 8 と Windows 8.1 と windows 10 の時しか存在しない
            public const string strC_ControlPanel = "explorer shell:::{5399E694-6CE5-4D6C-8FCE-1D8870FDCBA0}";

            // すべてのタスク
            public const string strC_AllTask = "explorer shell:::{ED7BA470-8E54-465E-825C-99712043E01C}";

            // 通知
            public const string strC_ActionCenter = "explorer shell:::{BB64F8A7-BEE7-4E1A-AB8D-7D8273F7FDB6}";

            // 自動再生
            public const string strC_AutoPlay = "explorer shell:::{9C60DE1E-E5FC-40f4-A487-460851A8D915}";

            // ドライブの暗号化
            public const string strC_BitLockerDriveEncryption = "explorer shell:::{D9EF8727-CAC2-4e60-809E-86F80A666C91}";

            // ディスプレイのカラー管理
            public const string strC_ColorManagement = "explorer shell:::{B2C761C6-29BC-4f19-9251-E6195265BAF1}";

            // 資格情報マネージャー
            public const string strC_CredentialManager = "explorer shell:::{1206F5F1-0569-412C-8FEC-3204630DFB70}";

            // 日付と時刻
            public const string strC_DateAndTime = "explorer shell:::{E2E7934B-DCE5-43C4-9576-7FE4F75E7480}";

            // 既定のプログラム
            public const string strC_DefaultPrograms = "explorer shell:::{17CD9488-1228-4B2F-88CE-4298E93E0966}";

            // デバイスマネージャー
            public const string strC_DeviceManager = "explorer shell:::{74246BFC-4C96-11D0-ABEF-0020AF6B0B7A}";

            // デバイスとプリンター
            public const string strC_DevicesAndPrinters = "explorer shell:::{A8A91A66-3A7D-4424-8D24-04E180695C7A}";

            // ディスプレイ
            public const string strC_Display = "explorer shell:::{C555438B-3C23-4769-A71F-B6D3D9B6053A}";

            // ディスプレイ関連の設定
            public const string strC_Display_Settings = "control /name Microsoft.Display /page Settings";

            // デスクトップアイコンの設定
            public const string strC_DeskTopIconSetting = "rundll32.exe shell32.dll,Control_RunDLL desk.cpl,,0";

            // コンピューターの簡単操作センター
            public const string strC_EaseOfAccessCenter = "explorer shell:::{D555645E-D4F8-4c29-A827-D93C859C4F2A}";

            public const string strC_PPP = "explorer shell:::{F6B6E965-E9B2-444B-9286-10C9152EDBC5}";

            // フォルダーオプション
            public const string strC_FolderOptions = "explorer shell:::{6DFD7C5C-2451-11d3-A299-00C04F8EF6AF}";

            // フォント
            public const string strC_Fonts = "explorer shell:::{93412589-74D4-4E4E-AD0E-E0CB621440FD}";

            // 地域と言語
            public const string strC_RegionAndLanguage = "explorer shell:::{62D8ED13-C9D0-4CE8-A914-47DD628FB1B0}";

            // サウンド
            public const string strC_Sound = "explorer shell:::{F2DDFC82-8F12-4CDD-B7DC-D4FE1425AA4D}";

            // 音声認識
            public const string strC_SpeechRecognition = "explorer shell:::{58E3C745-D971-4081-9034-86E34B30836A}";

            // 記憶域
            public const string strC_StorageSpaces = "explorer shell:::{F942C606-0914-47AB-BE56-1321B8035096}";

            // システム
            public const string strC_System = "explorer shell:::{BB06C0E4-D293-4f75-8A90-CB05B6477EEE}";

            // Windowsのバージョン情報
            public const string strC_OS_Version = "winver";

            // ユーザーアカウント
            public const string strC_UserAccounts = "explorer shell:::{60632754-C523-4B62-B45C-4172DA012619}";

            // Windows Defender
            public const string strC_WindowsDefender = "explorer shell:::{D8559EB9-20C0-410E-BEDA-7ED416AECC2A}";

            // Windows Firewall
            public const string strC_WindowsFirewall = "explorer shell:::{4026492F-2F69-46B8-B9BF-5654FC07E423}";

            // WindowsUpdate
            public const string strC_WindowsUpdate = "control /name Microsoft.WindowsUpdate";

            // 個人設定
            public const string strC_Personalization = "explorer shell:::{ED834ED6-4B5A-4bfe-8F11-A626DCB6A921}";
            // 個人設定でのデスクトップの背景
            public const string strC_Personalization_Desktop_BackColor = "control /name Microsoft.Personalization /page pageWallpaper";
            // 個人設定での色とアクセント設定
            public const string strC_Personalization_Colorization = "control /name Microsoft.Personalization /page pageColorization";

            // 電源オプション
            public const string strC_PowerOptions = "explorer shell:::{025A5937-A6BE-4686-A844-36FE4BEC8B6D}";

            // 回復オプション
            public const string strC_Recovery = "explorer shell:::{9FE63AFD-59CF-4419-9775-ABCC3849F861}";

            // プログラムと機能
            public const string strC_ProgramsAndFeatures = "explorer shell:::{7B81BE6A-CE2B-4676-A29E-EB907A5126C5}";
            // インストールされた更新プログラム
            public const string strC_ProgramsAndFeatures_Important = "control /name Microsoft.ProgramsAndFeatures /page ::{D450A8A1-9568-45C7-9C0E-B4F9FB4537BD}";

            // 通知領域のアイコン
            public const string strC_NotificationAreaIcons = "explorer shell:::{05D7B0F4-2121-4EFF-BF6B-ED3F69B894D9}";

            // ネットワークと共有センター
            public const string strC_NetworkAndSharingCenter = "explorer shell:::{8E908FC9-BECC-40f6-915B-F4CA0E70D03D}";

            // ネットワーク
            public const string strC_Network = "explorer shell:::{992CFFA0-F557-101A-88EC-00DD010CCC48}";

            // マウス
            public const string strC_Mouse = "explorer shell:::{6C8EEC18-8D75-41B2-A177-8831D59D2D50}";

            // キーボード
            public const string strC_Keyboard = "explorer shell:::{725BE8F7-668E-4C7B-8F90-46BDB0936430}";

            // インターネット
            public const string strC_InternetOptions = "explorer shell:::{A3DD4F92-658A-410F-84FD-6FBBBEF2FFFE}";
            // インターネット(セキュリティ
            public const string strC_InternetOptions_Security = "control /name Microsoft.InternetOptions /page 1";
            // インターネット(プライバシー
            public const string strC_InternetOptions_Privacy = "control /name Microsoft.InternetOptions /page 2";
            // インターネット(コンテンツ
            public const string strC_InternetOptions_Contents = "control /name Microsoft.InternetOptions /page 3";
            // インターネット(接続
            public const string strC_InternetOptions_Connect = "control /name Microsoft.InternetOptions /page 4";
            // インターネット(プログラム
            public const string strC_InternetOptions_Program = "control /name Microsoft.InternetOptions /page 5";
            // インターネット(詳細設定
            public const string strC_InternetOptions_Settings = "control /name Microsoft.InternetOptions /page 6";

            // ホームグループ
            public const string strC_HomeGroup = "explorer shell:::{67CA7650-96E6-4FDD-BB43-A8E774F73A57}";

            // インデックスのオプション
            public const string strC_IndexingOptions = "explorer shell:::{87D66A43-7B11-4A28-9811-C86EE395ACF7}";
        }

        #endregion
    }

    /// <summary>
    /// Holder for instance-style helper classes; its constructor does nothing.
    /// </summary>
    public class class_Standard_Instance
    {
        public class_Standard_Instance()
        {
        }

        /// <summary>
        /// StringBuilder のラッパー
        /// 先頭への追記と、1バイト文字・2バイト文字の長さを取得できる
        /// </summary>
        public class StringBuilder_MR
        {
            /// <summary>
            /// The wrapped builder. AppendTopLine replaces it with a new instance, so it does not
            /// stay the same for the object's whole life.
            /// </summary>
            private System.Text.StringBuilder S;

            [System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
            public StringBuilder_MR()
            {
                S = new System.Text.StringBuilder();
            }

            [System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
            public StringBuilder_MR(int capacity)
            {
                S = new System.Text.StringBuilder(capacity);
            }

            public StringBuilder_MR(string value)
            {
                S = new System.Text.StringBuilder(value);
            }

            [System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
            public StringBuilder_MR(string value, int capacity)
            {
                S = new System.Text.StringBuilder(value, capacity);
            }

            public StringBuilder_MR(int capacity, int maxCapacity)
            {
                S = new System.Text.StringBuilder(capacity, maxCapacity);
            }

            ~StringBuilder_MR()
            {
                S.Clear();
            }

            public void Append(string value)
            {
                S.Append(value);
            }

            public void Append(object value)
            {
                // StringBuilder.Append(object) appends nothing for null. AppendLine(object) below
                // calls ToString instead and throws NullReferenceException on null.
                S.Append(value);
            }

            public void Append(string value, params object[] args)
            {
                // value is a composite format string, so literal braces must be doubled. A
                // placeholder with no matching argument throws FormatException.
                S.Append(string.Format(value, args));
            }

            public void AppendLine()
            {
                S.AppendLine();
            }

            public void AppendLine(string value)
            {
                S.AppendLine(value);
            }

            public void AppendLine(object value)
            {
                S.AppendLine(value.ToString());
            }

            public void AppendLine(string value, params object[] args)
            {
                S.AppendLine(string.Format(value, args));
            }

            // 先頭に改行を追加
            public void AppendTopLine()
            {
                // Prepending rebuilds the builder from the full text each time, so cost grows with
                // length. Any capacity or maxCapacity given to the constructor is dropped in
                // favour of the default.
                S = new System.Text.StringBuilder("\r\n" + S.ToString());
            }

            // 先頭に文字列と改行を追加
            public void AppendTopLine(string value)
            {
                S = new System.Text.StringBuilder(value + "\r\n" + S.ToString());
            }

            public void AppendTopLine(object value)
            {
                S = new System.Text.StringBuilder(value.ToString() + "\r\n" + S.ToString());
            }

            public void AppendTopLine(string value, params object[] args)
            {
                // The line break is added to the format string before formatting. Only value is
                // formatted; the existing content is never treated as a format.
                S = new System.Text.StringBuilder(string.Format(value + "\r\n", args) + S.ToString());
            }

            public int Length
            {
                get
                {
                    return S.Length;
                }
            }

            // 1バイト文字のみの長さ
            public int Length_1byte
            {
                get
                {
                    // Gives the length of what str_1Byte_Only returns for the current text; the
                    // text is rebuilt from the builder on every read.
                    return class_GalveVia_Aggregate.str_1Byte_Only(S.ToString()).Length;
                }
            }

            // 2バイト文字のみの長さ
            public int Length_2byte
            {
                get
                {
                    // Gives the length of what str_2Byte_Only returns for the current text,
                    // rebuilt on every read.
                    return class_GalveVia_Aggregate.str_2Byte_Only(S.ToString()).Length;
                }
            }

            public override string ToString()
            {
                return S.ToString();
            }

            public string ToString(int startIndex, int length)
            {
                return S.ToString(startIndex, length);
            }

            public System.Text.StringBuilder strb
            {
                get
                {
                    // Exposes the live inner builder. A reference taken before any AppendTopLine
                    // still points to the old builder and does not reflect later changes.
                    return S;
                }
            }
        }
    }
}
