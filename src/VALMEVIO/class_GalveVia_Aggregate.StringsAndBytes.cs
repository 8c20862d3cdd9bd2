/*
 * String and byte helpers: they turn objects and byte arrays into text, trim, pad and filter text
 * by its Shift_JIS byte width, escape command-line arguments, split lines, and convert bytes to
 * and from hex or Base64. Most methods are one-line, independent wrappers over the .NET string,
 * Regex, Linq and Encoding APIs. ToStr(byte[]) hands off to str_byteA_Parse, and TRIM and the PadB
 * methods first go through ToStr(object). Code page 932 (Shift_JIS) is used wherever no Encoding
 * is passed.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using static VALMEVIO.class_Standard_Instance;

namespace VALMEVIO
{
    public static partial class class_GalveVia_Aggregate
    {
        #region 文字列変換

        /// <summary>
        /// 文字列に変換する。null と DBNull は ""。str_Format があれば書式を付ける
        /// </summary>
        public static string ToStr(this object obj_Target, string str_Format = null)
        {
            // A null target gives "" here. DBNull.Value reaches the last line, and its ToString
            // also returns "", so both end up empty.
            if (obj_Target == null) return "";
            IFormattable f = obj_Target as IFormattable;
            // The format is used only when the value implements IFormattable, and the provider is
            // null, so the current culture applies. For example 5.ToStr("000") gives "005". A
            // string target ignores str_Format because string is not IFormattable.
            return (str_Format != null && f != null) ? f.ToString(str_Format, null) : obj_Target.ToString();
        }

        /// <summary>
        /// byte配列を文字列に変換する（Shift_JIS）
        /// </summary>
        public static string ToStr(byte[] byteA_Target)
        {
            // The text is decoded with the default code page 932, because no Encoding is passed
            // on.
            return str_byteA_Parse(byteA_Target);
        }

        /// <summary>
        /// 文字列に変換して前後の空白を除く
        /// </summary>
        public static string TRIM(this object obj_Target)
        {
            // ToStr turns null into "", so TRIM(null) returns "" and never throws.
            return ToStr(obj_Target).Trim();
        }

        /// <summary>
        /// 全角の英数字・記号・空白を半角にする
        /// </summary>
        public static string ToNarrow(string str_Target)
        {
            // The full-width block U+FF01..U+FF5E maps onto ASCII U+0021..U+007E by subtracting
            // 0xFEE0. For example 'Ａ' (U+FF21) becomes 'A' (U+0041). The ideographic space U+3000
            // becomes ' ', and kana, kanji and other characters are left as they are. A null
            // argument throws.
            return new string(str_Target.Select(c => c >= '！' && c <= '～' ? (char)(c - 0xFEE0) : c == '　' ? ' ' : c).ToArray());
        }

        /// <summary>
        /// 末尾の str_Trim を無くなるまで除く
        /// </summary>
        public static string TrimEnd(this string str_Target, string str_Trim)
        {
            // The length test stops an endless loop when str_Trim is empty, since every string
            // ends with "". The comparison is ordinal. For example "a---".TrimEnd("-") gives "a",
            // and "abab".TrimEnd("ab") gives "".
            while (str_Trim.Length > 0 && str_Target.EndsWith(str_Trim, StringComparison.Ordinal))
                str_Target = str_Target.Substring(0, str_Target.Length - str_Trim.Length);
            return str_Target;
        }

        /// <summary>
        /// ダブルクォーテーションで囲む
        /// </summary>
        public static string str_DoubleQuart(string str_Target)
        {
            // Quotes inside the text are not escaped. str_ConversionToCommandLineParameter is the
            // method that escapes them.
            return "\"" + str_Target + "\"";
        }

        /// <summary>
        /// コマンドライン引数1つとして渡せる形にする（"で囲み、" と直前の \ をエスケープ）
        /// </summary>
        public static string str_ConversionToCommandLineParameter(string str_Target)
        {
            // The inner Replace doubles each run of backslashes that stands before a quote and
            // escapes the quote itself. The outer Replace doubles trailing backslashes so they do
            // not escape the closing quote. For example a\"b becomes "a\\\"b" and C:\dir\ becomes
            // "C:\dir\\". Backslashes elsewhere stay single.
            return "\"" + Regex.Replace(Regex.Replace(str_Target, "(\\\\*)\"", "$1$1\\\""), "(\\\\+)$", "$1$1") + "\"";
        }

        /// <summary>
        /// str_Old が無くなるまで str_New に置き換える
        /// </summary>
        public static string str_ReplaceLoop(string str_Target, string str_Old, string str_New)
        {
            // Replace runs again until no occurrence is left, so a new match formed by one pass is
            // also replaced. For example "aaaa" with "aa"→"a" gives "aa", then "a". The loop ends
            // only when str_Old is gone, so str_New must not contain str_Old.
            while (str_Target.Contains(str_Old))
                str_Target = str_Target.Replace(str_Old, str_New);
            return str_Target;
        }

        /// <summary>
        /// This overload works on the builder's ToString result and returns a new string.
        /// </summary>
        public static string str_ReplaceLoop(StringBuilder_MR strb_Target, string str_Old, string str_New)
        {
            return str_ReplaceLoop(strb_Target.ToString(), str_Old, str_New);
        }

        /// <summary>
        /// 文字列を n 回繰り返す
        /// </summary>
        public static string GetForString(string str_Target, int int_Count)
        {
            // A count of 0 gives "", and a negative count throws ArgumentOutOfRangeException from
            // Enumerable.Repeat. For example ("ab", 3) gives "ababab".
            return string.Concat(Enumerable.Repeat(str_Target, int_Count));
        }

        /// <summary>
        /// 先頭から int_Length 文字までに切り詰める
        /// </summary>
        public static string Less(string str_Target, int int_Length)
        {
            // The length is counted in UTF-16 chars, not bytes. For example ("abcdef", 3) gives
            // "abc". Shorter text is returned as it is, and a negative int_Length throws from
            // Substring.
            return str_Target.Length > int_Length ? str_Target.Substring(0, int_Length) : str_Target;
        }

        /// <summary>
        /// 左を空白で埋めて、バイト数(Shift_JIS)を int_TotalWidthB にする
        /// </summary>
        public static string PadLeftB(object obj_Target, int int_TotalWidthB)
        {
            // Math.Max makes a value already at or over the width come back unchanged and uncut.
            // The padding is int_TotalWidthB minus LengthB's count. For example, if LengthB counts
            // "あ" as 2, padding it to 5 adds 3 spaces.
            string str = ToStr(obj_Target);
            return new string(' ', Math.Max(0, int_TotalWidthB - LengthB(str))) + str;
        }

        /// <summary>
        /// 右を空白で埋めて、バイト数(Shift_JIS)を int_TotalWidthB にする
        /// </summary>
        public static string PadRightB(object obj_Target, int int_TotalWidthB)
        {
            // This is the same width rule as PadLeftB, with the spaces added after the text.
            string str = ToStr(obj_Target);
            return str + new string(' ', Math.Max(0, int_TotalWidthB - LengthB(str)));
        }

        /// <summary>
        /// 1バイト文字(Shift_JIS)だけを残す
        /// </summary>
        public static string str_1Byte_Only(string str_Target)
        {
            // Each char is measured on its own through LengthB, so the two halves of a surrogate
            // pair are judged separately.
            return new string(str_Target.Where(c => LengthB(c.ToString()) == 1).ToArray());
        }

        /// <summary>
        /// 2バイト文字(Shift_JIS)だけを残す
        /// </summary>
        public static string str_2Byte_Only(string str_Target)
        {
            // This keeps the chars that LengthB counts as 2, the reverse of str_1Byte_Only. A char
            // that is neither 1 nor 2 is dropped by both methods.
            return new string(str_Target.Where(c => LengthB(c.ToString()) == 2).ToArray());
        }
        #endregion

        #region 文字列検査

        /// <summary>
        /// str_Word を含むか
        /// </summary>
        public static bool bol_Including(this string str_Target, string str_Word)
        {
            // IndexOf(string) uses the current culture's comparison, not an ordinal one. An empty
            // str_Word matches at 0, so it returns true.
            return str_Target.IndexOf(str_Word) != -1;
        }

        /// <summary>
        /// どれかが null・空・空白のみなら true
        /// </summary>
        public static bool IsNullOrWhiteSpace(params string[] strA_Target)
        {
            // This returns false when called with no arguments. A null array (rather than a null
            // element) throws.
            return strA_Target.Any(string.IsNullOrWhiteSpace);
        }

        /// <summary>
        /// 半角数字だけか（空は false）
        /// </summary>
        public static bool bol_RegexIsDecimalOnly(string str_Target)
        {
            // "+" needs at least one digit, so "" is false. Full-width digits do not match [0-9].
            return Regex.IsMatch(str_Target, "^[0-9]+$");
        }

        /// <summary>
        /// 半角数字だけを残す
        /// </summary>
        public static string str_RegexNumberOnly(string str_Target)
        {
            // Everything except ASCII 0–9 is removed, including signs and decimal points. For
            // example "03-1234" becomes "031234" and "-1.5" becomes "15".
            return Regex.Replace(str_Target, "[^0-9]", "");
        }

        /// <summary>
        /// 改行(\r\n)の数
        /// </summary>
        public static int int_CountCrLf(string str_Target)
        {
            // Only the pair "\r\n" is counted, so a lone "\n" or "\r" does not count.
            return int_CountString(str_Target, "\r\n");
        }

        /// <summary>
        /// 行に分ける（\r\n, \r, \n）。bol_EmptyLine = false なら空行を除く
        /// </summary>
        public static string[] strA_GetLine(this string str_Target, bool bol_EmptyLine = true)
        {
            // "\r\n" comes first in the separators so that a CRLF splits once, not twice. For
            // example "a\r\n\r\nb" gives {"a","","b"}, or {"a","b"} when bol_EmptyLine is false.
            // Lines holding only spaces are kept either way.
            return str_Target.Split(new[] { "\r\n", "\r", "\n" }, bol_EmptyLine ? StringSplitOptions.None : StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion

        #region 数値

        /// <summary>
        /// 数値の桁数分の "0"（書式用）。9999 → "0000"
        /// </summary>
        public static string str_GetNumericDigit(int int_Target)
        {
            // The width is the length of ToString, so a minus sign counts as a digit. For example
            // -12 gives "000".
            return new string('0', int_Target.ToString().Length);
        }

        /// <summary>
        /// 16進文字列を数値にする（"" は 0）
        /// </summary>
        public static int int_Digit16_Convert(string str_Hex)
        {
            // null and "" both give 0, and "FF" gives 255. "FFFFFFFF" gives -1 because the bits
            // fill an Int32. Non-hex text throws FormatException.
            return string.IsNullOrEmpty(str_Hex) ? 0 : Convert.ToInt32(str_Hex, 16);
        }
        #endregion

        #region byte配列

        /// <summary>
        /// byte配列を文字列にする（既定は Shift_JIS）
        /// </summary>
        public static string str_byteA_Parse(byte[] byteA_Target, Encoding enc = null)
        {
            // With enc null, code page 932 is used.
            return (enc ?? Encoding.GetEncoding(932)).GetString(byteA_Target);
        }

        /// <summary>
        /// 文字列をbyte配列にする（既定は Shift_JIS）
        /// </summary>
        public static byte[] byteA_str_Parse(string str_Target, Encoding enc = null)
        {
            // This is the reverse of str_byteA_Parse, with the same default to code page 932.
            return (enc ?? Encoding.GetEncoding(932)).GetBytes(str_Target);
        }

        public static byte[] ToByteArray(string str_Target, Encoding enc)
        {
            // There is no default here, so enc must be given.
            return enc.GetBytes(str_Target);
        }

        /// <summary>
        /// 16進文字列（大文字）。"1B 24 42" のように str_Separator で区切る
        /// </summary>
        public static string ToHexString(byte[] byteA_Target, string str_Separator = "")
        {
            // BitConverter gives uppercase pairs joined by "-", such as "1B-24-42", and the "-" is
            // then swapped for the separator. An empty array gives "".
            return BitConverter.ToString(byteA_Target).Replace("-", str_Separator);
        }

        /// <summary>
        /// 16進文字列をbyte配列にする（16進以外の文字は区切りとして無視）
        /// </summary>
        public static byte[] byteA_FromHexString(string str_Hex)
        {
            // All non-hex characters are removed first, so "1B 24:42" and "1b2442" both work.
            // Pairs are then read from the left, and an odd trailing digit is dropped: "ABC" gives
            // the single byte 0xAB.
            string str = Regex.Replace(str_Hex, "[^0-9A-Fa-f]", "");
            return Enumerable.Range(0, str.Length / 2).Select(i => Convert.ToByte(str.Substring(i * 2, 2), 16)).ToArray();
        }

        /// <summary>
        /// Base64（メール用：76文字ごとに \r\n）
        /// </summary>
        public static string GetBase64_To80CrLf(this byte[] byteA_Target)
        {
            // InsertLineBreaks puts a CRLF after every 76 output characters, with no break at the
            // end.
            return Convert.ToBase64String(byteA_Target, Base64FormattingOptions.InsertLineBreaks);
        }
        #endregion
    }
}
