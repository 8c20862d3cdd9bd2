/*
 * Static helper library, partly written as string extension methods, for a Windows Forms program:
 * VB-style substring functions with 1-based positions, byte lengths under code page 932
 * (Shift_JIS), numeric parsing and extraction, yen and comma formatting, consumption-tax rounding,
 * and message and file dialogs. On bad input, most methods log through
 * class_Developer_LorviDor.Console_Write and return "", null or -1 rather than throwing, so
 * callers must check for those values. The private bol_*_check helpers do the argument checks
 * shared by the string functions. Mid is reused by Left_Delete and str_Pinch. str_NumericGet feeds
 * dec_Parse, the int/lng extractors and the yen formatting pair, which in turn calls
 * str_ThousandsSeparator_Parse.
 */
#pragma warning disable 840
#pragma warning disable 108

using System.Linq;

namespace VALMEVIO
{
    public static partial class class_GalveVia_Aggregate
    {
        // 時刻取得用のNTPサーバー
        private const string str_HOST_NAME = "time.windows.com";
        /// <summary>
        /// Port 123 is the standard NTP port, and the base-date constants give 1900-01-01, the
        /// start of the NTP timestamp scale.
        /// </summary>
        private const int int_PORT = 123;
        private const int int_TimeOut_Second = 3;
        private const int int_BASE_YEAR = 1900;
        private const int int_BASE_MONTH = 1;
        private const int int_BASE_DAY = 1;

        /// <summary>
        /// Win32 GDI BitBlt imported through P/Invoke: copies a width-by-height block of pixels
        /// from one device context to another using the given raster operation, and returns false
        /// when the copy fails.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        private static extern bool BitBlt(System.IntPtr hdcDest, // コピー先デバイスコンテキストのハンドル
                                          int nXDest, // コピー先長方形の左上隅の x 座標
                                          int nYDest, // コピー先長方形の左上隅の y 座標
                                          int nWidth, // コピー元および コピー先長方形の幅
                                          int nHeight, // コピー元および コピー先長方形の高さ
                                          System.IntPtr hdcSrc, // コピー元デバイスコンテキストのハンドル
                                          int nXSrc, // コピー元長方形の左上隅の x 座標
                                          int nYSrc, // コピー元長方形の左上隅の y 座標
                                          int dwRop // ラスタ オペレーション コード
                                          );
        private const int SRCCOPY = 13369376; // (PCのハードウェアビットマップを転送)

        #region static_
        #region 引数チェック
        /// <summary>
        /// Shared precondition check that writes a log line naming str_fnName and returns false on
        /// the first failed rule. When int_start is given, it is a 1-based position that must lie
        /// within 1..Length. For example, start 6 passes for "abcdef", but 7 fails.
        /// </summary>
        private static bool bol_Target_start_check(string str_fnName, string str_Target, System.Nullable<int> int_start = null)
        {
            if (str_Target == null)
            {
                class_Developer_LorviDor.Console_Write(str_fnName + " : 引数 " + nameof(str_Target) + " が null");

                return false;
            }
            if (str_Target == "")
            {
                class_Developer_LorviDor.Console_Write(str_fnName + " : 引数 " + nameof(str_Target) + " が 空欄");

                return false;
            }
            // A null int_start skips the position rules, so callers such as Right only check for
            // null and empty text.
            if (int_start != null)
            {
                if (int_start <= 0)
                {
                    class_Developer_LorviDor.Console_Write(str_fnName + " : 引数 " + nameof(int_start) + " が 0以下");

                    return false;
                }
                if (str_Target.Length < int_start)
                {
                    class_Developer_LorviDor.Console_Write(str_fnName + " : 開始位置が対象の文字数を超過");

                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The target is checked first, through bol_Target_start_check without a start position.
        /// The search text is checked only if the target passes, so at most one failure is logged
        /// per call.
        /// </summary>
        private static bool bol_Target_Search_check(string str_fnName, string str_Target, string str_Search)
        {
            if (bol_Target_start_check(str_fnName, str_Target))
            {
                if (str_Search == null)
                {
                    class_Developer_LorviDor.Console_Write(str_fnName + " : 引数 " + nameof(str_Search) + " が null");

                    return false;
                }
                if (str_Search == "")
                {
                    class_Developer_LorviDor.Console_Write(str_fnName + " : 引数 " + nameof(str_Search) + " が 空欄");

                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same null and empty rules as bol_Target_start_check, but the log line does not name the
        /// argument.
        /// </summary>
        private static bool bol_string_check(string str_fnName, string str_Target)
        {
            if (str_Target == null)
            {
                class_Developer_LorviDor.Console_Write(str_fnName + " : 引数の文字列 が null");

                return false;
            }
            if (str_Target == "")
            {
                class_Developer_LorviDor.Console_Write(str_fnName + " : 引数の文字列 が 空欄");

                return false;
            }
            return true;
        }
        /// <summary>
        /// Overload for a char search: the NUL character '\0' is rejected in the same way the
        /// string overload rejects an empty search.
        /// </summary>
        private static bool bol_Target_Search_check(string str_fnName, string str_Target, char chr_Search)
        {
            if (bol_Target_start_check(str_fnName, str_Target))
            {
                if (chr_Search == '\0')
                {
                    class_Developer_LorviDor.Console_Write(str_fnName + " : 引数 " + nameof(chr_Search) + " が \\0");

                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Zero counts as invalid as well as negatives, so the length-taking functions return ""
        /// for a request of zero characters.
        /// </summary>
        private static bool bol_Length_check(string str_fnName, int int_Length)
        {
            if (int_Length <= 0)
            {
                class_Developer_LorviDor.Console_Write(str_fnName + " : 引数 " + nameof(int_Length) + " が 0以下");

                return false;
            }
            return true;
        }
        #endregion
        #region メッセージボックス
        // メッセージボックスの表示
        // 文字列、タイトル、書式指示子（出力形式）
        private static void fn_MsgBox(string str_Message, string str_Title, System.Windows.Forms.MessageBoxIcon mbi_Icon)
        {
            // In debug mode nothing is shown. The icon name and message go to the console instead,
            // so any caller can run without a user clicking OK.
            if (class_Developer_LorviDor.bol_Debug)
            {
                class_Developer_LorviDor.Console_Write(nameof(fn_MsgBox) + " : " + mbi_Icon.ToString() + "\r\n\r\n" + str_Message);

                return;
            }

            System.Windows.Forms.MessageBox.Show(str_Message, str_Title, System.Windows.Forms.MessageBoxButtons.OK, mbi_Icon);
        }

        // 情報メッセージボックス
        public static void MsgBox_I(string str_Message, params object[] args)
        {
            // The message is a composite format string, so literal braces in it must be doubled or
            // string.Format throws.
            fn_MsgBox(string.Format(str_Message, args), class_Developer_LorviDor.APP_Title, System.Windows.Forms.MessageBoxIcon.Asterisk);
        }
        // 警告メッセージボックス
        public static void MsgBox_W(string str_Message, string str_Title)
        {
            fn_MsgBox(str_Message, str_Title, System.Windows.Forms.MessageBoxIcon.Exclamation);
        }
        // 警告メッセージボックス
        public static void MsgBox_W(string str_Message)
        {
            MsgBox_W(str_Message, class_Developer_LorviDor.APP_Title);
        }
        // 警告メッセージボックス
        public static void MsgBox_W(string str_Message, System.Exception exc_Msg)
        {
            // The exception's ToString() text is appended directly after the message with no
            // separator, so callers usually end str_Message with a line break.
            MsgBox_W(str_Message + exc_Msg, class_Developer_LorviDor.APP_Title);
        }
        // エラーメッセージボックス
        public static void MsgBox_E(string str_Message, string str_Title)
        {
            fn_MsgBox(str_Message, str_Title, System.Windows.Forms.MessageBoxIcon.Hand);
        }
        // エラーメッセージボックス
        public static void MsgBox_E(string str_Message)
        {
            MsgBox_E(str_Message, class_Developer_LorviDor.APP_Title);
        }
        // エラーメッセージボックス
        public static void MsgBox_E(string str_Message, System.Exception exc_Msg)
        {
            MsgBox_E(str_Message + exc_Msg, class_Developer_LorviDor.APP_Title);
        }
        // はい/いいえボックス
        public static bool bol_MsgBox_OKCancel_Q(string str_Message, string str_Title = null, System.Windows.Forms.MessageBoxIcon MsgIcon = System.Windows.Forms.MessageBoxIcon.Question)
        {
            // Unlike fn_MsgBox, the question boxes always show a dialog, even when bol_Debug is
            // set. Button2 (Cancel) is the default, so pressing Enter does not confirm. The result
            // is true only for OK.
            return System.Windows.Forms.MessageBox.Show(str_Message, str_Title ?? class_Developer_LorviDor.APP_Title,
                                                        System.Windows.Forms.MessageBoxButtons.OKCancel, MsgIcon, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.OK;
        }
        // はい/いいえボックス
        public static bool bol_MsgBox_YesNo_Q(string str_Message, string str_Title = null, System.Windows.Forms.MessageBoxIcon MsgIcon = System.Windows.Forms.MessageBoxIcon.Question)
        {
            return System.Windows.Forms.MessageBox.Show(str_Message, str_Title ?? class_Developer_LorviDor.APP_Title,
                                                        System.Windows.Forms.MessageBoxButtons.YesNo, MsgIcon, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes;
        }
        // はい/いいえ/キャンセルボックス
        public static System.Windows.Forms.DialogResult dlr_MsgBox_YesNoCancel_Q(string str_Message, string str_Title = null, System.Windows.Forms.MessageBoxIcon MsgIcon = System.Windows.Forms.MessageBoxIcon.Question)
        {
            // Returns the raw DialogResult so callers can tell Yes, No and Cancel apart. No is the
            // default button.
            return System.Windows.Forms.MessageBox.Show(str_Message, str_Title ?? class_Developer_LorviDor.APP_Title,
                                                        System.Windows.Forms.MessageBoxButtons.YesNoCancel, MsgIcon, System.Windows.Forms.MessageBoxDefaultButton.Button2);
        }
        #endregion

        #region ファイル選択ダイアログ
        // フォルダ選択ダイアログ
        public static string str_OpenFolderDialog(string str_dir = null, string str_Title = null)
        {
            // Returns the chosen folder with exactly one trailing backslash (see
            // str_EndBackSlash), or null when the user cancels. The starting folder falls back to
            // p_CurrentDirectory when str_dir is null.
            var obj = new System.Windows.Forms.FolderBrowserDialog();

            //ルートフォルダをデスクトップにする
            obj.RootFolder = System.Environment.SpecialFolder.Desktop;

            //表示するディレクトリを指定する
            obj.SelectedPath = str_dir ?? p_CurrentDirectory;

            //上部に表示する説明テキストを指定する
            obj.Description = str_Title ?? class_Developer_LorviDor.APP_Title;

            if (obj.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return str_EndBackSlash(obj.SelectedPath);
            }
            return null;
        }
        // ファイル選択
        public static string str_OpenFileDialog(string str_dir = null, string str_Filter = null, string str_Title = null)
        {
            // The filter line below appends "すべてのファイル(*.*)|*.*" straight after str_Filter. A
            // caller's filter must therefore end with "|", as in "CSV(*.csv)|*.csv|", or the two
            // filter strings run together.
            var obj = new System.Windows.Forms.OpenFileDialog();
            if (str_dir != null)
            {
                //ダイアログの最初のフォルダ
                obj.InitialDirectory = str_dir;
            }
            //str_Filter = 表示するファイルの種類
            obj.Filter = str_Filter + @"すべてのファイル(*.*)|*.*";
            if (str_Title != null)
            {
                //ダイアログのタイトルを指定する
                obj.Title = str_Title;
            }
            else
            {
                obj.Title = class_Developer_LorviDor.APP_Title;
            }
            //ダイアログが閉じる前にカレントディレクトリを復元させるか
            obj.RestoreDirectory = true;
            //ダイアログを表示する
            if (obj.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //OKボタンがクリックされたとき、選択されたファイルを返す
                return obj.FileName;
            }
            return null;
        }
        // 名前を付けて保存
        public static string str_SaveFileDialog(string str_dir = null, string str_Filter = null, string str_Title = null, string str_DefaultFileName = null, string str_DefaultExtension = null)
        {
            // Returns the full path chosen, or null on cancel. DefaultExt is cleared, so the
            // dialog adds no extension itself, and str_DefaultExtension is handled after the
            // dialog closes.
            var obj = new System.Windows.Forms.SaveFileDialog();

            //既定の拡張子は付けない
            obj.DefaultExt = null;
            if (str_DefaultFileName != null)
            {
                //デフォルトのファイル名を与える（ファイル名とフォルダのパスも含んでいる）
                obj.FileName = str_DefaultFileName;
            }
            if (str_dir != null)
            {
                //ダイアログの最初のフォルダ
                obj.InitialDirectory = str_dir;
            }
            //str_Filter = 表示するファイルの種類
            obj.Filter = str_Filter + @"すべてのファイル(*.*)|*.*";
            if (str_Title != null)
            {
                //ダイアログのタイトルを指定する
                obj.Title = str_Title;
            }
            else
            {
                obj.Title = class_Developer_LorviDor.APP_Title;
            }
            //ダイアログが閉じる前にカレントディレクトリを復元させるか
            obj.RestoreDirectory = true;
            //ダイアログを表示する
            if (obj.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // str_DefaultExtension is appended only when the chosen name has no extension, and
                // it must include its dot. For example, "report" with ".csv" becomes "report.csv",
                // while "report.txt" is returned unchanged.
                if (str_DefaultExtension != null)
                {
                    if (System.IO.Path.GetExtension(obj.FileName) == "") return obj.FileName + str_DefaultExtension; else return obj.FileName;
                }
                return obj.FileName;
            }
            return null;
        }

        #endregion
        #region 文字列操作
        //List<string>型への変換
        public static System.Collections.Generic.List<string> strList(string[] str_)
        {
            // Copies the array's elements into a new List, so later changes to the list do not
            // touch the array.
            return new System.Collections.Generic.List<string>(str_);
        }

        #region VB風な文字列操作
        // Mid(文字列,開始位置,抜き出す文字数)
        public static string Mid(this string str_Target, int int_start, int int_Length)
        {
            // str_fn is only the label used in log lines.
            string str_fn = "str_Mid";

            if (!bol_Target_start_check(str_fn, str_Target, int_start)) return "";
            if (!bol_Length_check(str_fn, int_Length)) return "";

            // Clamps the length so the slice stops at the end of the text. Mid("abcdef", 5, 10): 6
            // < 5+10-1, so the length becomes 6-5+1 = 2, and Substring(4, 2) gives "ef".
            if (str_Target.Length < (int_start + int_Length - 1)) int_Length = str_Target.Length - int_start + 1;

            // 抜き出しの開始位置を-1しないと、VBと結果が違って来る。
            return str_Target.Substring(int_start - 1, int_Length);
        }
        // Mid(文字列,開始位置)
        public static string Mid(this string str_Target, int int_start)
        {
            // Passing the whole length as the count makes the clamp in the other overload take
            // everything from int_start to the end. For example, Mid("abcdef", 3) gives "cdef".
            return Mid(str_Target, int_start, str_Target.Length);
        }

        // Left(文字列,抜き出す文字数)
        public static string Left(this string str_Target, int int_Length)
        {
            string str_fn = "str_Left";
            // class_ArgsCheck carries the function name for its log output. A non-positive length
            // returns "" without a log line.
            class_ArgsCheck ArgsCheck = new class_ArgsCheck(str_fn);
            if (!ArgsCheck.bol_string_check(str_Target) || int_Length <= 0) return "";

            // After this clamp the Substring branch below always applies. For example, Left("abc",
            // 5) returns "abc".
            if (str_Target.Length < int_Length) int_Length = str_Target.Length;

            string str_Result = null;
            try
            {
                str_Result = int_Length <= str_Target.Length ? str_Target.Substring(0, int_Length) : str_Target;
            }
            catch (System.Exception e)
            {
                class_Developer_LorviDor.Console_Write(str_fn, e);
                return str_Target;
            }
            return str_Result;
        }
        // LeftB(文字列,バイト制限)
        public static string LeftB(this string str_Target, int int_CapacityByte)
        {
            while (!string.IsNullOrEmpty(str_Target) && LengthB(str_Target) > int_CapacityByte) str_Target = str_Target.Remove(str_Target.Length - 1);
            // The loop drops characters from the end until the code-page-932 byte count fits. For
            // example, "あいう" is 6 bytes, so LeftB(…, 5) drops "う" and returns "あい" (4 bytes). If
            // LengthB returns -1, the loop stops at once.
            return str_Target;
        }

        // Left_Delete(文字列,抜く文字数)
        public static string Left_Delete(this string str_Target, int int_Length)
        {
            // Null and empty text, and a non-positive count, come back unchanged rather than as
            // "".
            if (string.IsNullOrEmpty(str_Target)) return str_Target;

            if (int_Length <= 0) return str_Target;

            // Removing as many characters as the text holds, or more, is clamped to length-1, so
            // one character always remains. Left_Delete("abc", 5) gives "c". Left_Delete("abcdef",
            // 2) calls Mid(…, 3) and gives "cdef".
            if ((str_Target.Length <= int_Length)) int_Length = str_Target.Length - 1;

            try
            {
                return int_Length <= str_Target.Length ? str_Target.Mid(int_Length + 1) : str_Target;
            }
            catch (System.Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                return str_Target;
            }
        }

        // Right(文字列,抜き出す文字数)
        public static string Right(this string str_Target, int int_Length)
        {
            string str_fn = "str_Right";

            // Null or empty text gives "" here, while Right_Delete returns such input as it is.
            if (!bol_Target_start_check(str_fn, str_Target)) return "";
            if (!bol_Length_check(str_fn, int_Length)) return "";

            if (str_Target.Length < int_Length) int_Length = str_Target.Length;

            try
            {
                // Right("abcdef", 2) takes Substring(4) and gives "ef". An oversized count has
                // already been clamped, so the whole text comes back.
                return int_Length <= str_Target.Length ? str_Target.Substring(str_Target.Length - int_Length) : str_Target;
            }
            catch (System.Exception e)
            {
                class_Developer_LorviDor.Console_Write(str_fn, e);
                return str_Target;
            }
        }
        // RightB(文字列,バイト制限)
        public static string RightB(this string str_Target, int int_CapacityByte)
        {
            while (!string.IsNullOrEmpty(str_Target) && str_Target.LengthB() > int_CapacityByte) str_Target = str_Target.Substring(1);
            // Mirrors LeftB by dropping characters from the front until the code-page-932 byte
            // count is within int_CapacityByte.
            return str_Target;
        }

        // Right_Delete(文字列,抜く文字数)
        public static string Right_Delete(this string str_Target, int int_Length)
        {
            if (string.IsNullOrEmpty(str_Target)) return str_Target;

            if (int_Length <= 0) return str_Target;

            // As in Left_Delete, the first character always survives. Right_Delete("abc", 5) keeps
            // Left("abc", 1) = "a", and Right_Delete("abcdef", 2) gives "abcd".
            if ((str_Target.Length <= int_Length)) int_Length = str_Target.Length - 1;

            try
            {
                return int_Length <= str_Target.Length ? str_Target.Left(str_Target.Length - int_Length) : str_Target;
            }
            catch (System.Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                return str_Target;
            }
        }
        #endregion

        // LengthB(文字列)
        public static int LengthB(this string str_Target)
        {
            try
            {
                // Counts bytes as code page 932 (Shift_JIS) would encode the text: 1 for ASCII and
                // half-width kana, 2 for most full-width characters. Null or empty text counts as
                // 0.
                return string.IsNullOrEmpty(str_Target) ? 0 : System.Text.Encoding.GetEncoding(932).GetByteCount(str_Target);
            }
            catch (System.Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                // -1 marks a failure to get the encoding or count bytes. LeftB and RightB treat it
                // as "fits" and stop trimming.
                return -1;
            }
        }
        // 文字列削除
        public static string Delete(this string str_Target, params string[] strA_Word)
        {
            if (string.IsNullOrEmpty(str_Target)) return str_Target;

            // Each word is removed in argument order from the already-shortened text, so earlier
            // removals can create later matches. Delete("abc", "b", "ac") first gives "ac" and
            // then "". Null and empty words are skipped.
            var sb = new System.Text.StringBuilder(str_Target);
            foreach (string str in strA_Word)
            {
                if (string.IsNullOrEmpty(str))
                {
                    continue;
                }
                sb.Replace(str, string.Empty);
            }
            return sb.ToString();
        }
        // \を付ける
        public static string str_EndBackSlash(string str_Target)
        {
            // Any number of trailing backslashes collapse to one. For example, "C:\dir\\" becomes
            // "C:\dir\", and "C:\dir" becomes "C:\dir\".
            return str_Target.TrimEnd('\\') + '\\';
        }
        // 与えた文字列が何個見つかるかを返す
        public static int int_CountString(string str_Target, params string[] str_Search)
        {
            int int_numRes, n1, n2;
            int_numRes = 0;
            foreach (string s in str_Search)
            {
                // Any null or empty search string makes the whole call return 0, discarding counts
                // already summed.
                if (string.IsNullOrEmpty(s)) return 0;
                n1 = s.Length;
                // The count comes from the length lost when every match is removed, divided by the
                // search length. For "aaaa" and "aa", 4 characters are lost, giving 4/2 = 2
                // non-overlapping matches. Each search string is counted separately on the
                // original text, so ("abab", "ab", "b") gives 2 + 2 = 4.
                n2 = str_Target.Length - (str_Target.Replace(s, "")).Length;
                int_numRes += (n2 / n1);
            }
            return int_numRes;
        }
        public static int int_CountString(System.Text.StringBuilder strb_Target, params string[] str_Search)
        {
            // Same length-difference counting as the string overload, but the search array is
            // checked up front by class_ArgsCheck.bol_stringA_check.
            if (!new class_ArgsCheck(nameof(int_CountString)).bol_stringA_check(str_Search)) return 0;

            int int_numRes, n1, n2;
            int_numRes = 0;
            foreach (string s in str_Search)
            {
                n1 = s.Length;
                n2 = strb_Target.Length - (strb_Target.ToString().Replace(s, "")).Length;
                int_numRes += (n2 / n1);
            }
            return int_numRes;
        }
        public static int int_CountString(class_Standard_Instance.StringBuilder_MR strb_Target, params string[] str_Search)
        {
            // Counts within the StringBuilder held in strb_Target.strb.
            return int_CountString(strb_Target.strb, str_Search);
        }
        // 与えた文字が何個見つかるかを返す
        public static int int_CountCharcter(string str_Target, params char[] chrA_Search)
        {
            if (!bol_string_check(nameof(int_CountCharcter), str_Target)) return 0;
            int int_numRes = 0;
            // Each char is counted over the whole text, so a char listed twice in chrA_Search is
            // counted twice.
            foreach (char chr in chrA_Search)
            {
                //'与えたchrAが何個見つかるかを返す
                int_numRes += (str_Target.Length - str_Target.Replace(chr.ToString(), "").Length);
            }
            return int_numRes;
        }

        #region インデックスカウント
        // 指定回数の指定の文字列までの長さを返す
        public static string IndexLeft(this string str_Target, string str_Search, int int_Count)
        {
            // Returns the prefix that ends with the int_Count-th non-overlapping match, or null
            // when an argument fails or there are fewer matches than int_Count.
            var ArgsCheck = new class_ArgsCheck(System.Reflection.MethodBase.GetCurrentMethod());
            if (!ArgsCheck.bol_string_check(str_Target)
                || !ArgsCheck.bol_string_check(str_Search)
                || int_Count <= 0
                || int_CountString(str_Target, str_Search) < int_Count)
            {
                return null;
            }

            int int_numRes = 0;
            for (int i = 1; i <= int_Count; i++)
            {
                // Each search starts just past the previous match, matching how int_CountString
                // counts. For ("a/b/c", "/", 2): the first pass gives 1+1 = 2, the second 3+1 = 4,
                // so Left(…, 4) returns "a/b/".
                int_numRes = str_Target.IndexOf(str_Search, int_numRes) + str_Search.Length;
                if (int_Count == i) return Left(str_Target, int_numRes); // 見つかったら返す
            }
            return null;
        }
        // 検索した文字列の最後の文字までの長さを返す
        public static int CountIndexOf(this string str_Target, string str_Search, int int_Count)
        {
            try
            {
                var ArgsCheck = new class_ArgsCheck(System.Reflection.MethodBase.GetCurrentMethod());
                if (!ArgsCheck.bol_string_check(str_Target)
                    || !ArgsCheck.bol_string_check(str_Search)
                    || int_Count <= 0
                    || int_CountString(str_Target, str_Search) < int_Count)
                {
                    return -1;
                }

                int int_numRes = 0;
                for (int i = 1; i <= int_Count; i++)
                {
                    // Same walk as IndexLeft. The result is the 0-based index of the last
                    // character of the int_Count-th match, so ("a/b/c", "/", 2) gives 4-1 = 3. -1
                    // means bad arguments, too few matches or an exception.
                    int_numRes = str_Target.IndexOf(str_Search, int_numRes) + str_Search.Length;
                    if (int_Count == i) return int_numRes - 1; // 見つかったら返す
                }
            }
            catch (System.Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
            }
            return -1;
        }
        #endregion

        //文字列から部分文字列を取り出す処理
        public static string Substring2(this string str_Target, int startindex, int endindex)
        {
            var ArgsCheck = new class_ArgsCheck(System.Reflection.MethodBase.GetCurrentMethod());
            // Uses a half-open range [startindex, endindex) of 0-based indexes. Out-of-order or
            // out-of-range indexes give null rather than an exception.
            if (!ArgsCheck.bol_string_check(str_Target)
                || startindex < 0
                || endindex <= 0
                || startindex >= endindex
                || str_Target.Length <= startindex
                || str_Target.Length < endindex)
            {
                return null;
            }

            // For example, Substring2("abcdef", 1, 4) gives "bcd".
            return str_Target.Substring(startindex, endindex - startindex);
        }

        #region SubSrting拡張
        //特定の文字列より前の文字列を抜き出すメソッド
        public static string SubstringWord_Before(this string str_Target, string str_Word)
        {
            // Cuts at the first occurrence when bol_Including accepts the pair, so ("key=value",
            // "=") gives "key". Otherwise the target comes back unchanged.
            if (bol_Including(str_Target, str_Word)) str_Target = str_Target.Substring(0, str_Target.IndexOf(str_Word));
            return str_Target;
        }
        //特定の文字列より後の文字列を抜き出すメソッド
        public static string SubstringWord_After(this string str_Target, string str_Word)
        {
            // Keeps the text after the first occurrence, so ("key=value", "=") gives "value". The
            // target comes back unchanged when bol_Including rejects the pair.
            if (bol_Including(str_Target, str_Word)) str_Target = str_Target.Substring(str_Target.IndexOf(str_Word) + str_Word.Length);
            return str_Target;
        }
        // 指定した文字列の間にある文字列を抜き出す
        public static string str_Pinch(string str_Target, string str_Left, string str_Right = null)
        {
            var ArgsCheck = new class_ArgsCheck("str_Pinch");
            if (!ArgsCheck.bol_check(str_Target, str_Left)) return null;

            // int_Right is the 0-based index just past the first left marker. The +1 in the Mid
            // calls turns it into Mid's 1-based start. For ("[abc]def", "["), int_Right = 0+1 = 1.
            int int_Right = str_Target.IndexOf(str_Left) + str_Left.Length;
            if (!ArgsCheck.bol_int_minus_check(int_Right - str_Left.Length)) return null;
            // 指定した文字よりも後の文字をすべて取り出したい
            if (str_Right == null) return str_Target.Mid(int_Right + 1);

            // 指定したところまで
            int int_Left = str_Target.IndexOf(str_Right, int_Right);
            // The right marker is searched only after the left one. For ("[abc]def", "[", "]"), it
            // is found at 4. When bol_int_minus_check rejects the result, everything after the
            // left marker is returned.
            if (!ArgsCheck.bol_int_minus_check(int_Left)) return str_Target.Mid(int_Right + 1);
            // For the example, Mid(…, 2, 4-1) gives "abc". A left marker at the very end makes
            // Mid's start exceed the length, so "" comes back.
            return str_Target.Mid(int_Right + 1, int_Left - int_Right);
        }
        #endregion

        #region 文字列の分割
        // 与えた数字の単位で指定した文字列で分割する
        public static string[] SplitAt(this string str_Target, int separator)
        {
            if (string.IsNullOrEmpty(str_Target) || separator <= 0) return null;

            var result = new System.Collections.Generic.List<string>();
            // Chunk count rounds up, so a short tail becomes its own piece. For example, "abcdefg"
            // split by 3 gives "abc", "def", "g". Empty text or a non-positive size returns null.
            var count = (int)System.Math.Ceiling((double)str_Target.Length / separator);
            for (var i = 0; i < count; i++)
            {
                var start = separator * i;
                if (str_Target.Length <= start) break;
                if (str_Target.Length < start + separator) result.Add(str_Target.Substring(start));
                else result.Add(str_Target.Substring(start, separator));
            }
            return result.ToArray();
        }
        // (int)separator で分割した文字列を str_AddString で連結する
        public static string SplitAtAdd(this string str_Target, int separator, string str_AddString)
        {
            // Example: ("abcdef", 2, "-") gives "ab-cd-ef". Input that SplitAt cannot split
            // (empty, or a non-positive size) comes back as it is.
            return string.Join(str_AddString, str_Target.SplitAt(separator) ?? new[] { str_Target });
        }
        #endregion

        #region parse メソッド
        public static short sht_Parse(string str_Target)
        {
            // -1 covers null, empty and unparsable input alike, so a parsed -1 reads the same as a
            // failure.
            if (!bol_Target_start_check(nameof(sht_Parse), str_Target)) return -1;
            short result = 0;
            // Thousands commas are removed before parsing, so "1,234" gives 1234. Values outside
            // the short range fail and give -1.
            if (short.TryParse(str_Target.Replace(",", ""), out result)) return result;
            return -1;
        }
        public static int int_Parse(this object obj_Target)
        {
            // The argument's ToString() is checked, so a null argument throws instead of returning
            // -1.
            if (!bol_Target_start_check(nameof(int_Parse), obj_Target.ToString())) return -1;

            // Everything from the first "." onward is dropped, so "1,234.56" becomes "1,234",
            // which parses to 1234 after the commas go.
            string str_result = obj_Target.ToString().SubstringWord_Before(".");

            double dbl_Number = 0.0F;

            // Double型を小数無しの整数に丸め込む
            if (obj_Target.GetType().Name == "Double") // サーバー計算速度計測で小数点以下がでるから変換必要
            {
                // A boxed double is truncated toward zero and written with no decimals, so 12.9
                // gives "12" and -3.7 gives "-3".
                dbl_Number = System.Math.Truncate((double)obj_Target);
                str_result = dbl_Number.ToString("0");
            }
            // Float型を小数無しの整数に丸め込む
            if (obj_Target.GetType().Name == "Float")
            {
                dbl_Number = System.Math.Truncate((double)obj_Target);
                str_result = dbl_Number.ToString("0");
            } 

            int result = 0;
            // Values that do not fit in int, or leftover non-digits, make TryParse fail, and -1 is
            // returned.
            if (int.TryParse(str_result.Replace(",", ""), out result)) return result;
            return -1;
        }
        public static long lng_Parse(this object obj_Target)
        {
            // ToStr returning null gives -1. Commas and backslashes (the yen mark in Japanese
            // fonts) are removed before parsing, so "\1,234" gives 1234.
            string str = obj_Target.ToStr();
            if (str == null) return -1;
            long result = 0;
            if (long.TryParse(Delete(str, ",", "\\"), out result)) return result;
            return -1;
        }
        public static double dbl_Parse(this object obj_Target)
        {
            string str = obj_Target.ToStr();
            if (str == null) return -1;
            var result = 0.0;
            // Only commas are removed. double.TryParse then uses the current culture's number
            // format.
            if (double.TryParse(str.Replace(",", ""), out result)) return result;
            return -1;
        }
        // 3桁区切りにしてくれるけど、文字列で帰って来る
        public static string str_ThousandsSeparator_Parse(this object obj_Target)
        {
            if (obj_Target == null) return "";
            string strResult = obj_Target.ToString();
            // Text that dec_Parse cannot turn into a number gives "" early.
            if (dec_Parse(strResult) == -1) return "";

            var result = 0M;
            // The custom format "#,#" groups by thousands with no decimals. It yields "" for zero,
            // which sends a zero value into the fallback below.
            if (decimal.TryParse(strResult.Replace(",", ""), out result)) strResult = string.Format("{0:#,#}", result);

            if (strResult == "")
            {
                string str_NumberOnly = str_RegexNumberOnly(obj_Target.ToString());
                if (str_NumberOnly.Length > 0)
                {
                    foreach (var _char in str_NumberOnly.Select((_char, i) => new { _char, i }))
                    {
                        // Fallback grouping puts a comma before each digit whose distance from the
                        // end is a multiple of 3. For "1234", the comma goes before "2", giving
                        // "1,234".
                        if (_char.i != 0 && (str_NumberOnly.Length - _char.i) % 3 == 0) strResult += ",";
                        strResult += _char._char;
                    }
                }
            }
            return strResult;
        }
        // 指数表記の文字列を検査する
        public static string str_E_plus__Adjustment(this string str_Target)
        {
            // All dots are removed before the exponent check. The parsed value is returned, or the
            // dot-free string when the parse fails.
            str_Target = str_Target.Replace(".", "");
            // NumberStyles.AllowExponent accepts forms like "2E+3", including the exponent's sign,
            // and the result is written as a whole number, "2000". A leading sign or a comma makes
            // the parse throw.
            try
            {
                // e が入っている場合、文字列の検査で + が引っ掛かる
                str_Target = double.Parse(str_Target, System.Globalization.NumberStyles.AllowExponent).ToString("0");
            }
            catch (System.Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                return str_Target;
            }
            return str_Target;
        }
        public static decimal dec_Parse(string str_Target)
        {
            // Reduces the text to its digits with an optional leading minus (see str_NumericGet).
            // The decimal point is stripped along with other non-digits, since bol_float stays
            // false.
            str_Target = str_NumericGet(str_Target).ToString();
            var result = 0M;
            // -1 is both a real result and the failure value. str_ThousandsSeparator_Parse relies
            // on it to reject input.
            if (decimal.TryParse(str_Target.Replace(",", ""), out result)) return result;
            return -1;
        }
        #endregion

        #region 価格計算
        // 十進数で数えて先頭の数字以外をゼロにしたものを返す
        // 値段を見やすく数えに数えて末尾を削るための計算
        public static long lng_HeadNumberRound(long lng_Target)
        {
            // Keeps only the leading decimal digit and zeroes the rest. For 4567, the loop stops
            // at i=4 (4567 < 10000), the base becomes 1000, and 4567/1000*1000 = 4000.
            int int_i = 0;
            long lng_Base = 1;
            // Powers of ten up to 10^17 are tried. Values of 10^17 or more never break, so int_i
            // stays 0 and they return unchanged.
            for (int i = 0; i < 18; i++)
            {
                lng_Base = 1;
                for (int j = 0; j < i; j++) lng_Base *= 10;
                if (lng_Target < lng_Base)
                {
                    lng_Base /= 10;
                    int_i = i;
                    break;
                }
            }

            // int_i is 0 when the first power, 1, is already larger, so zero and negative values
            // are returned as they are. Single digits take i=1 with base 1 and also come back
            // unchanged.
            if (int_i == 0) return lng_Target;

            // 末尾のゼロを数える単位まで、対象を割った商を取る
            lng_Target /= lng_Base;

            // ゼロになった個数分だけ元に戻す
            lng_Target *= lng_Base;
            return lng_Target;
        }

        // 内税計算
        // ROUND_DOWN             :1、切り捨て
        // ROUND_UP               :2、切り上げ
        // ROUND_HALF_UP          :3、四捨五入
        public static long lng_TaxIn(long lng_ExcludingTax, decimal dec_TaxPercent, ushort usht_decimalIn = 1)
        {
            // dec_TaxPercent is a fraction (0.1 for 10%). For lng_TaxIn(1000, 0.1m), 1000 × 1.1 =
            // 1100.0, and Truncate gives 1100. Any mode other than 1–3 returns 0.
            var result = lng_ExcludingTax * (1 + dec_TaxPercent);
            switch (usht_decimalIn)
            {
                case 1: result = decimal.Truncate(result); break;
                case 2: result = decimal.Ceiling(result); break;
                case 3: result = System.Math.Round(result, System.MidpointRounding.AwayFromZero); break;
                default: return 0;
            }
            return (long)result;
        }
        // 外税計算
        // ROUND_DOWN             :1、切り捨て
        // ROUND_UP               :2、切り上げ
        // ROUND_HALF_UP          :3、四捨五入
        public static long lng_TaxOut(long lng_TaxIncluded, decimal dec_TaxPercent, ushort usht_decimalIn)
        {
            // Backs the tax out of a tax-included amount. For 1050 at 0.1, 1050 / 1.1 = 954.54…,
            // so mode 1 gives 954, mode 2 gives 955 and mode 3 gives 955.
            var result = lng_TaxIncluded / (1 + dec_TaxPercent);
            switch (usht_decimalIn)
            {
                case 1: result = decimal.Truncate(result); break;
                case 2: result = decimal.Ceiling(result); break;
                case 3: result = System.Math.Round(result, System.MidpointRounding.AwayFromZero); break;
                default: return 0;
            }
            return (long)result;
        }
        // 消費税計算
        public static long lng_ThisTax(long lng_Target, decimal dec_TaxPercent, bool bol_TaxIncluded)
        {
            // For a tax-included amount, the tax is the amount minus its truncated pre-tax value.
            // For 1050 at 0.1, that is 1050 - 954 = 96.
            if (bol_TaxIncluded) return lng_Target - (lng_TaxOut(lng_Target, dec_TaxPercent, 1));
            // For a pre-tax amount, the tax is amount × rate truncated. For 1000 at 0.1, that is
            // 100.
            return (long)decimal.Truncate(lng_Target * dec_TaxPercent);
        }
        #endregion

        #region 文字列中の数値を抽出
        // 文字列から数値だけを抜き出したものを文字列として返す 
        public static string str_NumericGet(string str_Target, bool bol_EmExclusion = true, bool bol_HyphenIsMinus = true, bool bol_HyphenEasingrelief = false, bool bol_RedundancyHyphenPermit = false, bool bol_float = false)
        {
            if (!bol_Target_start_check(nameof(str_NumericGet), str_Target)) return "";
            // This pattern keeps digits and hyphens (plus "." when bol_float is true). It is used
            // only to find out whether the cleaned text starts with a minus.
            var regex = new System.Text.RegularExpressions.Regex("[^0-9-" + (bol_float ? "." : "") + "]");
            bool bol_NumBool = false;
            int int_HyphenCount;
            if (bol_HyphenIsMinus)
            {
                // マイナスの判定
                if (bol_HyphenEasingrelief)
                {
                    //全角ハイフンやダッシュを、半角ハイフンに置換
                    str_Target = str_Target.Replace('ー', '-');
                    str_Target = str_Target.Replace('―', '-');
                    str_Target = str_Target.Replace('‐', '-');
                }

                // Hyphens are counted on the text before any narrow conversion. By default only a
                // single hyphen can mark a negative. With bol_RedundancyHyphenPermit, any number
                // can.
                int_HyphenCount = int_CountString(str_Target, "-");
                if (bol_RedundancyHyphenPermit)
                {
                    if (int_HyphenCount > 0) bol_NumBool = true;//「-」が1コ以上ある場合
                }
                else
                {
                    if (int_HyphenCount == 1) bol_NumBool = true;//「-」が1コの場合
                }
            }

            // StrConv with VbStrConv.Narrow and locale 1041 (Japanese) turns full-width characters
            // into half-width ones, so full-width digits survive the ASCII-only regexes below.
            if (bol_EmExclusion) str_Target = Microsoft.VisualBasic.Strings.StrConv(str_Target, Microsoft.VisualBasic.VbStrConv.Narrow, 1041);//全角文字を半角に置換
            // For "-1,234円", this leaves "-1234". For "1-2", it leaves "1-2", whose first
            // character is not a minus.
            string str_Result = regex.Replace(str_Target, "");//数字とマイナス記号以外を置換
            string strHyphen = "";
            if (bol_NumBool)
            {
                // A minus is emitted only when the hyphen rule passed and the cleaned text begins
                // with "-". So "-1,234円" gives "-1234", and "1-2" gives "12".
                if (Left(str_Result, 1) != "-") { bol_NumBool = false; }
                else
                {
                    strHyphen = "-";
                }
            }

            // The returned digits come from a second pass on the text that removes every hyphen.
            // The sign is carried only by strHyphen, and empty input gives "".
            regex = new System.Text.RegularExpressions.Regex("[^0-9" + (bol_float ? "." : "") + "]");
            return strHyphen + regex.Replace(str_Target, "");
        }
        public static int? int_NumericGet(string str_Target, bool bol_EmExclusion = true, bool bol_HyphenIsMinus = true, bool bol_HyphenEasingrelief = false, bool bol_RedundancyHyphenPermit = false)
        {
            string str_fn = nameof(int_NumericGet);
            if (!bol_Target_start_check(str_fn, str_Target)) return null;

            // Uses integer extraction (bol_float false), so text whose digits do not fit in int,
            // or that has no digits, fails to parse. That failure is logged and returns null.
            string str_Numeric = str_NumericGet(str_Target, bol_EmExclusion, bol_HyphenIsMinus, bol_HyphenEasingrelief, bol_RedundancyHyphenPermit);

            int int_Result = 0;
            if (int.TryParse(str_Numeric, out int_Result))
            {
                return int_Result;
            }
            class_Developer_LorviDor.Console_Write(str_fn + " : 結果を得られず");

            return null;
        }
        public static long? lng_NumericGet(string str_Target, bool bol_EmExclusion = true, bool bol_HyphenIsMinus = true, bool bol_HyphenEasingrelief = false, bool bol_RedundancyHyphenPermit = false)
        {
            string str_fn = nameof(lng_NumericGet);
            if (!bol_Target_start_check(str_fn, str_Target)) return null;

            string str_Numeric = str_NumericGet(str_Target, bol_EmExclusion, bol_HyphenIsMinus, bol_HyphenEasingrelief, bol_RedundancyHyphenPermit);

            long lng_Target = 0;
            if (long.TryParse(str_Numeric, out lng_Target))
            {
                return lng_Target;
            }
            class_Developer_LorviDor.Console_Write(str_fn + " : 結果を得られず");

            return null;
        }
        #endregion
        #region 金額の先頭に桁区切り
        // 金額から円記号と桁区切りを取り除く
        public static string str_YenMark_Comma_Del(string str_Target)
        {
            if (!bol_Target_start_check(nameof(str_YenMark_Comma_Del), str_Target)) return str_Target;

            string strHyphen = "";
            // The sign is taken from the default extraction. A null result compares false with 0
            // and adds no minus.
            long? lng_NumericGet = class_GalveVia_Aggregate.lng_NumericGet(str_Target, true, true, false, false);
            if (lng_NumericGet < 0)
            {
                strHyphen = "-";
            }

            // The digits are taken again without hyphen handling or narrow conversion, so only
            // ASCII digits remain. For example, "-1,234" becomes "-" + "1234".
            str_Target = class_GalveVia_Aggregate.str_NumericGet(str_Target, false, false, false, false);
            // A bare "0" becomes "", so a zero amount clears the field instead of showing 0.
            if (str_Target == "0") //ゼロのときは空にする
            {
                str_Target = "";
            }

            return strHyphen + str_Target;
        }
        // 金額の先頭に円記号を付けて桁区切りにする
        public static string str_YenMark_Comma_Add(string str_Target)
        {
            string strHyphen = "";
            // As in str_YenMark_Comma_Del, the sign comes from a separate extraction that treats a
            // single leading hyphen as minus.
            long? lng_NumericGet = class_GalveVia_Aggregate.lng_NumericGet(str_Target, true, true, false, false);
            if (lng_NumericGet < 0)
            {
                strHyphen = "-";
            }

            // The hyphen rule is turned off here, so only digits go on to be grouped. For example,
            // "-1234" becomes "1234" and then "1,234".
            str_Target = class_GalveVia_Aggregate.str_NumericGet(str_Target, true, false, false, false);
            str_Target = class_GalveVia_Aggregate.str_ThousandsSeparator_Parse(str_Target);

            // Empty results, including those from null or digit-free input, fall back to "0".
            if (str_Target == null || str_Target == "")
            {
                str_Target = "0";
            }

            // The prefix is a backslash, shown as the yen sign under Japanese code pages, placed
            // before the sign. "-1234" ends up as backslash, "-", "1,234".
            return @"\" + strHyphen + str_Target;
        }
        #endregion
        #endregion
        #endregion
    }
}
