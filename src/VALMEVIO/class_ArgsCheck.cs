/*
 * Checks values before use (objects, strings, string arrays, byte arrays, file and folder paths,
 * DataTables and ints). Each method returns false at the first problem it finds and true
 * otherwise. A caller makes one instance, passing its own method name or MethodBase, and that
 * stored name prefixes every message. Messages go through class_Developer_LorviDor.Console_Write
 * only while class_Developer_LorviDor.bol_ArgsCheck_Console is true. The returned result is the
 * same whether or not that flag is set.
 */
using System.ComponentModel; // reference add is need
using System.Windows.Forms; // reference add is need
using System.Globalization; // reference add is need
using System.Data; // reference add is need
using System.Reflection; // reference add is need
using System.IO; // reference add is need
using System.DirectoryServices; // reference add is need : microsoft website is here https://msdn.microsoft.com/ja-jp/library/b97sac34.aspx
using System.Data.SqlClient; // reference add is need
using System.Drawing; // reference add is need
using System.Media; // reference add is need
using System.Diagnostics; // reference add is need
using System.Text.RegularExpressions; // reference add is need
using System.Xml; // reference add is need
using System.Web; // reference add is need (need .NET Framework 4)
using System.Threading; // reference add is need

namespace VALMEVIO
{
    #region // (ログ用クラス) string は null 又は 空欄?

    /// <summary>
    /// 引数が null 又は 空欄 等でないかを確認する処理
    /// 問題があれば、メソッド名を付けてコンソールに出力します
    /// (bol_ArgsCheck_Console が真の時)
    /// </summary>
    public class class_ArgsCheck
    {

        /// <summary>
        /// Prefix for every message. It is public and settable, so it can be replaced after
        /// construction and the next message uses the new value.
        /// </summary>
        public string str_fnName;
        /// <summary>
        /// 引数の値がおかしくなった際に
        /// どのメソッドから送られてきた処理なのかを分かりやすくする為に
        /// メソッド名を保持します
        /// </summary>
        public class_ArgsCheck(string _str_fnName)
        {
            str_fnName = _str_fnName;
        }
        public class_ArgsCheck(MethodBase TryName)
        {
            // Lets a caller pass its own MethodBase instead of typing a name. The stored text is
            // whatever fnInfo returns for it.
            str_fnName = class_Developer_LorviDor.fnInfo(TryName);
        }

        /// <summary>
        /// 引数にチェックしたい値を並べる
        /// 
        /// 実行結果
        /// 引数が null
        /// もしくは 空欄 を検知したら Falseを返します
        /// </summary>
        public bool bol_check(params object[] objA_Target)
        {
            // The loop stops at the first null or empty value, so only that one is reported. With
            // no arguments the loop never runs and the result is true. A single null literal as
            // the only argument binds to the params array itself, so objA_Target is null and the
            // foreach throws NullReferenceException.
            foreach (var obj_Target in objA_Target)
            {
                if (obj_Target == null)
                {
                    if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                    {
                        class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数の文字列 が null");
                    }
                    return false;
                }
                // Every type is judged by its ToString text. An empty string fails, but " "
                // passes, and so does a number such as 0, whose text is "0".
                if (obj_Target.ToString() == "")
                {
                    if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                    {
                        class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数の文字列 が 空欄");
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 文字列が null | 空欄 なら Falseを返します
        /// </summary>
        public bool bol_string_check(string str_Target)
        {
            // Only null and "" fail here. Whitespace such as " " or a tab returns true, unlike
            // bol_stringA_check.
            if (str_Target == null)
            {
                if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                {
                    class_Developer_LorviDor.Console_Write($"{str_fnName} : [string]null");
                }
                return false;
            }

            if (str_Target == "")
            {
                if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                {
                    class_Developer_LorviDor.Console_Write($"{str_fnName} : [string]空欄");
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// 第一引数 : string[] 配列
        /// 
        /// 文字列配列の文字列 = null | 空欄 | 空白のみ を避ける
        /// (タブ文字の要素以降はチェックしない)
        /// </summary>
        public bool bol_stringA_check(string[] strA_Target)
        {
            // An empty array fails with its own message. A null array is not tested and throws
            // NullReferenceException at Length.
            if (strA_Target.Length == 0)
            {
                if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                {
                    class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数なし");
                }
                return false;
            }

            foreach (var str_Target in strA_Target)
            {
                // An element equal to exactly one tab ends the scan with true, so later elements
                // are never checked. This test runs before the null check: {"a", "\t", null}
                // returns true, while {"a", null, "\t"} returns false.
                if (str_Target == "\t") // 予備
                    break;

                if (str_Target == null)
                {
                    if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                    {
                        class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数の文字列 が null");
                    }
                    return false;
                }
                // Tested before IsNullOrWhiteSpace so an empty string gets its own message. The
                // later test then only catches whitespace-only text such as "  ".
                if (str_Target == "")
                {
                    if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                    {
                        class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数の文字列 が 空欄");
                    }
                    return false;
                }
                if (string.IsNullOrWhiteSpace(str_Target))
                {
                    if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                    {
                        class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数の文字列 が 空白のみ");
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 第一引数 : バイト配列
        /// 配列に入ったバイト配列のNull or 空を出す
        /// </summary>
        public bool bol_byteA_check(byte[] byteA_Target)
        {
            // Only null and length 0 fail; an array whose bytes are all zero still passes.
            if (byteA_Target == null)
            {
                if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                {
                    class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数のbyte[] が null");
                }
                return false;
            }

            if (byteA_Target.Length == 0)
            {
                if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                {
                    class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数のbyte[] が 空");
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// 変数がファイル名か
        /// File.Exist にてよく使う文章
        /// </summary>
        public bool bol_File_check(string str_Path)
        {
            // File.Exists returns false rather than throwing for null, empty or malformed paths,
            // for a path naming a folder, and when access is denied. All of these therefore return
            // false with the same message, and the path is shown in brackets.
            if (!File.Exists(str_Path))
            {
                if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                {
                    class_Developer_LorviDor.Console_Write(str_fnName + " : 引数がファイルではない \r\n" +
                        "[" + str_Path + "]");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 変数がフォルダ名か
        /// Directory.Exist で良く使う文章
        /// </summary>
        public bool bol_Directory_check(string str_Path)
        {
            // Directory.Exists follows the same rules: a path naming a file, or a null, empty or
            // malformed path, returns false instead of throwing.
            if (!Directory.Exists(str_Path))
            {
                if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                {
                    class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数がフォルダではない \r\n" +
                        "[" + str_Path + "]");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 引数のDataTableが null でなく、行があるか
        /// </summary>
        public bool bol_DataTable_check(System.Data.DataTable dttb_Target)
        {
            // A table with columns but no rows fails here. Use bol_DataTable_n_check when an empty
            // table is acceptable.
            if (dttb_Target == null)
            {
                if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                {
                    class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数のDataTableがnull");
                }
                return false;
            }
            if (dttb_Target.Rows.Count == 0)
            {
                if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                {
                    class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数のDataTableの行数が 0");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 引数のDataTableが null でないか
        /// </summary>
        public bool bol_DataTable_n_check(System.Data.DataTable dttb_Target)
        {
            if (dttb_Target == null)
            {
                if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                {
                    class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数のDataTableがnull");
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// int型の値が -1 以下にならないように注意喚起
        /// </summary>
        public bool bol_int_minus_check(int int_Target)
        {
            // Zero passes; only negative values such as -1 return false.
            if (int_Target < 0)
            {
                if (class_Developer_LorviDor.bol_ArgsCheck_Console)
                {
                    class_Developer_LorviDor.Console_Write($"{str_fnName} : 引数の int が 0未満(-1以下)");
                }
                return false;
            }

            return true;
        }
    }
    #endregion
}
