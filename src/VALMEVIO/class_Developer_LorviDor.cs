/*
 * Development helper: app title and version, global debug flags, console output with optional
 * caller file, line and member, and Try wrappers that run code and turn any exception into a
 * console entry and a false result. Every Try overload ends in Try(Func<bool>, string), which
 * holds the only catch.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace VALMEVIO
{
    /// <summary>
    /// 開発者用：アプリ情報、デバッグ用フラグ、コンソール出力、例外を捕捉する実行
    /// </summary>
    public static class class_Developer_LorviDor
    {
        #region アプリ情報
        /// <summary>起動したアセンブリ名（取れない時はVALMEVIO）。メッセージボックスのタイトル、既定のソルトに使う</summary>
        public static string APP_Title => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;

        /// <summary>バージョン</summary>
        public static string APP_Version => AssemblyInfo.Version;
        #endregion

        #region フラグ
        /// <summary>true : メッセージボックスを出さずにコンソールへ書く</summary>
        public static bool bol_Debug { get; set; }

        /// <summary>true : 引数チェックの失敗をコンソールへ書く</summary>
        public static bool bol_ArgsCheck_Console { get; set; }

        /// <summary>true : FunctionWatchで実行時間を計る</summary>
        public static bool bol_FunctionWatch { get; set; }

        /// <summary>true : 発行するＳＱＬをコンソールへ書く</summary>
        public static bool bol_SQL_Console { get; set; }
        #endregion

        #region コンソール出力
        public static void Console_Write(string str_Message)
        {
            Console.WriteLine(str_Message);
        }

        public static void Console_Write(string str_Message, Exception ex)
        {
            Console.WriteLine(str_Message + "\r\n" + ex);
        }

        /// <summary>
        /// The caller attributes record where Console_Write was called, not where the exception was
        /// thrown; ex.ToString() still carries the stack trace.
        /// </summary>
        public static void Console_Write(Exception ex, [CallerFilePath] string str_File = "", [CallerLineNumber] int int_Line = 0, [CallerMemberName] string str_Member = "")
        {
            Console.WriteLine(GetFLDM(ex.ToString(), str_File, int_Line, str_Member));
        }

        /// <summary>File(Line) Date Member : Message の1行を返す</summary>
        public static string GetFLDM(string str_Message, [CallerFilePath] string str_File = "", [CallerLineNumber] int int_Line = 0, [CallerMemberName] string str_Member = "")
        {
            return string.Format("{0}({1}) {2} {3} : {4}", str_File.Substring(str_File.LastIndexOfAny(new[] { '\\', '/' }) + 1), int_Line, DateTime.Now.ToString2(), str_Member, str_Message);
        }

        /// <summary>GetFLDMをコンソール(DOS窓)へ書く</summary>
        public static void DosFLDM(string str_Message, [CallerFilePath] string str_File = "", [CallerLineNumber] int int_Line = 0, [CallerMemberName] string str_Member = "")
        {
            Console.WriteLine(GetFLDM(str_Message, str_File, int_Line, str_Member));
        }

        /// <summary>名前空間.クラス.メソッド</summary>
        public static string fnInfo(MethodBase TryName)
        {
            // Needs a method with a DeclaringType; e.g. method Run of class Job in namespace App
            // gives "App.Job.Run".
            return TryName.DeclaringType.Namespace + "." + TryName.DeclaringType.Name + "." + TryName.Name;
        }
        #endregion

        #region Try
        /// <summary>実行して結果を返す。例外はコンソールへ書いてfalse</summary>
        public static bool Try(Func<bool> _Func, string str_Name = null)
        {
            try
            {
                return _Func();
            }
            catch (Exception ex)
            {
                // A null str_Name concatenates as empty, so only the exception text is written.
                Console_Write(str_Name, ex);
                return false;
            }
        }

        /// <summary>実行して成否を返す。例外はコンソールへ書いてfalse</summary>
        public static bool Try(Action _Action, string str_Name = null)
        {
            // Wrapping the action as a function returning true lets one catch serve both
            // overloads: true when it finished, false when it threw.
            return Try(() => { _Action(); return true; }, str_Name);
        }

        public static bool Try(Func<bool> _Func, MethodBase TryName)
        {
            return Try(_Func, fnInfo(TryName));
        }

        public static bool Try(Action _Action, MethodBase TryName)
        {
            return Try(_Action, fnInfo(TryName));
        }
        #endregion
    }
}
