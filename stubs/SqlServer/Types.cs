// Stand-in for Microsoft SQL Server: SQL Server column types, and conversion of stored SQLite values to them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    enum Kind { Int, Bit, Float, DateTime, Decimal, Money, NVarChar, NChar, NText, Image, VarBinary }

    /// <summary>The SQL Server type of a result column.</summary>
    class SqlType
    {
        public Kind Kind;
        public int Size;        // Int: bytes; strings: characters; binaries: bytes; -1 = max
        public byte Prec, Scale;
        public string Name;     // type name as declared (for catalogs)

        public static SqlType Of(Kind k, int size = 0, string name = null) { return new SqlType { Kind = k, Size = size, Name = name }; }

        static readonly Regex decl = new Regex(@"^\s*([A-Za-z_0-9]+)\s*(?:\(\s*(-?\d+|max)\s*(?:,\s*(\d+)\s*)?\))?", RegexOptions.IgnoreCase);

        /// <summary>Type from a declared type text such as "nvarchar(20)"; null if unknown.</summary>
        public static SqlType FromDecl(string d)
        {
            if(string.IsNullOrEmpty(d)) return null;
            Match m = decl.Match(d);
            if(!m.Success) return null;
            string n = m.Groups[1].Value.ToLowerInvariant();
            int a = -2, b = 0;
            if(m.Groups[2].Success) a = m.Groups[2].Value.ToLowerInvariant() == "max" ? -1 : int.Parse(m.Groups[2].Value);
            if(m.Groups[3].Success) b = int.Parse(m.Groups[3].Value);
            SqlType t = new SqlType { Name = n };
            switch(n)
            {
                case "tinyint": t.Kind = Kind.Int; t.Size = 1; break;
                case "smallint": t.Kind = Kind.Int; t.Size = 2; break;
                case "int": case "integer": t.Kind = Kind.Int; t.Size = 4; break;
                case "bigint": t.Kind = Kind.Int; t.Size = 8; break;
                case "bit": t.Kind = Kind.Bit; break;
                case "float": case "real": case "double": t.Kind = Kind.Float; break;
                // date maps to the datetime kind, so a converted value keeps its time part. SQL
                // Server's date type holds no time.
                case "datetime": case "smalldatetime": case "date": case "datetime2": t.Kind = Kind.DateTime; break;
                case "decimal": case "numeric":
                    t.Kind = Kind.Decimal; t.Prec = (byte)(a > 0 ? a : 18); t.Scale = (byte)b; break;
                case "money": case "smallmoney": t.Kind = Kind.Money; break;
                case "nvarchar": case "varchar": case "sysname": case "uniqueidentifier": case "xml":
                    t.Kind = Kind.NVarChar;
                    t.Size = n == "sysname" ? 128 : n == "uniqueidentifier" ? 36 : n == "xml" ? -1 : a == -2 ? 1 : a;
                    // Declared lengths differ from SQL Server here. An nvarchar or nchar longer
                    // than 4000 becomes nvarchar(max), where SQL Server rejects that declaration
                    // as an error. varchar and char share the Unicode kinds and their 4000 limit,
                    // though SQL Server allows them up to 8000.
                    if(t.Size > 4000) t.Size = -1;
                    break;
                case "nchar": case "char":
                    t.Kind = Kind.NChar; t.Size = a == -2 ? 1 : a;
                    if(t.Size > 4000) { t.Kind = Kind.NVarChar; t.Size = -1; }
                    break;
                case "ntext": case "text": t.Kind = Kind.NText; t.Size = -1; break;
                case "image": t.Kind = Kind.Image; t.Size = -1; break;
                case "varbinary": case "binary": case "timestamp": case "rowversion":
                    t.Kind = Kind.VarBinary; t.Size = a == -2 ? (n == "varbinary" || n == "binary" ? 1 : 8) : a;
                    // binary or varbinary longer than 8000 becomes max here, while SQL Server
                    // refuses such a declaration.
                    if(t.Size > 8000) t.Size = -1;
                    break;
                default: return null;
            }
            return t;
        }

        /// <summary>Type for a computed column, from the values it holds.</summary>
        public static SqlType FromValues(List<object[]> rows, int col)
        {
            bool anyInt = false, anyFloat = false, anyText = false, anyBlob = false, allDates = true, big = false;
            int maxLen = 0;
            foreach(object[] r in rows)
            {
                object v = r[col];
                if(v == null) continue;
                if(v is long) { anyInt = true; long l = (long)v; if(l > int.MaxValue || l < int.MinValue) big = true; }
                else if(v is double) anyFloat = true;
                else if(v is byte[]) anyBlob = true;
                else
                {
                    string s = v.ToString();
                    anyText = true;
                    if(s.Length > maxLen) maxLen = s.Length;
                    if(!Values.IsDateText(s)) allDates = false;
                }
            }
            if(anyText && !anyInt && !anyFloat && !anyBlob && allDates) return Of(Kind.DateTime, 0, "datetime");
            if(anyText || (anyBlob && (anyInt || anyFloat))) return Of(Kind.NVarChar, maxLen > 4000 ? -1 : 4000, "nvarchar");
            if(anyBlob) return Of(Kind.VarBinary, -1, "varbinary");
            if(anyFloat) return Of(Kind.Float, 8, "float");
            if(big) return Of(Kind.Int, 8, "bigint");
            return Of(Kind.Int, 4, "int");
        }
    }

    /// <summary>Conversions between SQLite storage and SQL Server values.</summary>
    static class Values
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly Regex dateText = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$");
        static readonly string[] formats = {
            "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss",
            "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.fff", "yyyy/M/d H:mm:ss", "yyyy/M/d H:mm:ss.fff", "yyyy/M/d", "yyyy/M/d H:mm",
            "M/d/yyyy h:mm:ss tt", "M/d/yyyy H:mm:ss", "M/d/yyyy", "M/d/yyyy h:mm tt", "M/d/yyyy H:mm" };

        public static string DateText(DateTime d) { return d.ToString(DateFormat, CultureInfo.InvariantCulture); }
        public static bool IsDateText(string s) { return dateText.IsMatch(s); }

        /// <summary>Text to datetime as SQL Server reads date strings (us_english, ISO and yyyymmdd forms).</summary>
        public static DateTime ParseDate(string s)
        {
            DateTime d;
            string t = s.Trim();
            if(DateTime.TryParseExact(t, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
            if(DateTime.TryParse(t, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
            if(DateTime.TryParse(t, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
            throw new FormatException("Conversion failed when converting date and/or time from character string.");
        }

        static string TypeWord(SqlType t)
        {
            switch(t.Kind)
            {
                case Kind.Int: return t.Size == 8 ? "bigint" : t.Size == 2 ? "smallint" : t.Size == 1 ? "tinyint" : "int";
                case Kind.Decimal: return "numeric";
                default: return t.Name ?? t.Kind.ToString().ToLowerInvariant();
            }
        }

        static Exception Fail(object v, SqlType t)
        {
            return new FormatException("Conversion failed when converting the " + (v is string ? "nvarchar" : "value") + " value '" + v + "' to data type " + TypeWord(t) + ".");
        }

        /// <summary>A stored value (null, long, double, string, byte[]) as the .NET value of the SQL Server type.</summary>
        public static object To(object v, SqlType t)
        {
            if(v == null) return null;
            switch(t.Kind)
            {
                case Kind.Int:
                    {
                        long l;
                        if(v is long) l = (long)v;
                        else if(v is double) l = (long)(double)v;
                        else if(v is string)
                        {
                            double dd;
                            if(!long.TryParse(((string)v).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                            {
                                // A whole number written as decimal text, such as "3.0", converts
                                // to 3 here. SQL Server fails on such text for an integer type.
                                if(double.TryParse(((string)v).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out dd) && dd == Math.Floor(dd)) l = (long)dd;
                                else throw Fail(v, t);
                            }
                        }
                        else throw Fail(v, t);
                        // The declared size is not checked, so 300 for tinyint or 2^40 for int
                        // comes back unchanged. SQL Server raises an arithmetic overflow error for
                        // these.
                        return l;
                    }
                case Kind.Bit:
                    if(v is long) return (long)v != 0;
                    if(v is double) return (double)v != 0;
                    if(v is string)
                    {
                        string s = ((string)v).Trim();
                        if(s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
                        if(s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
                        long b;
                        if(long.TryParse(s, out b)) return b != 0;
                    }
                    throw Fail(v, t);
                case Kind.Float:
                    if(v is long) return (double)(long)v;
                    if(v is double) return v;
                    {
                        double d;
                        if(v is string && double.TryParse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
                    }
                    throw Fail(v, t);
                case Kind.Decimal:
                case Kind.Money:
                    {
                        decimal m;
                        if(v is long) m = (long)v;
                        else if(v is double) m = (decimal)(double)v;
                        else if(!(v is string) || !decimal.TryParse(((string)v).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out m)) throw Fail(v, t);
                        return Math.Round(m, t.Kind == Kind.Money ? 4 : t.Scale, MidpointRounding.AwayFromZero);
                    }
                case Kind.DateTime:
                    if(v is string) return ParseDate((string)v);
                    if(v is long)
                    {
                        DateTime d;
                        // An integer that reads as yyyyMMdd, such as 20240131, becomes that date
                        // here. SQL Server treats every integer as a count of days after
                        // 1900-01-01, so it would overflow on this one.
                        if(DateTime.TryParseExact(v.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
                        return new DateTime(1900, 1, 1).AddDays((long)v);
                    }
                    if(v is double) return new DateTime(1900, 1, 1).AddDays((double)v);
                    throw Fail(v, t);
                case Kind.Image:
                case Kind.VarBinary:
                    if(v is byte[]) return v;
                    if(v is string) return Encoding.Unicode.GetBytes((string)v);
                    if(v is long) { byte[] b = BitConverter.GetBytes((long)v); Array.Reverse(b); return b; }
                    throw Fail(v, t);
                default:
                    {
                        string s;
                        if(v is string) s = (string)v;
                        else if(v is double) s = ((double)v).ToString("R", CultureInfo.InvariantCulture);
                        else if(v is byte[]) s = Encoding.Unicode.GetString((byte[])v);
                        else s = Convert.ToString(v, CultureInfo.InvariantCulture);
                        if(t.Kind == Kind.NChar && t.Size > 0 && s.Length < t.Size) s = s.PadRight(t.Size);
                        return s;
                    }
            }
        }

        /// <summary>Compares text as the Japanese_CI_AS collation does: case, width and kana insensitive, trailing spaces ignored.</summary>
        public static int CompareCI(string a, string b)
        {
            return string.CompareOrdinal(Fold(a.TrimEnd(' ')), Fold(b.TrimEnd(' ')));
        }

        // Mono's Normalize is slow and the same names come again in every statement.
        static readonly Dictionary<string, string> nfkc = new Dictionary<string, string>();

        static string Nfkc(string s)
        {
            string f;
            lock(nfkc)
            {
                if(nfkc.TryGetValue(s, out f)) return f;
                if(nfkc.Count > 100000) nfkc.Clear();
                return nfkc[s] = s.Normalize(NormalizationForm.FormKC);
            }
        }

        /// <summary>NFKC, lower case, katakana as hiragana.</summary>
        public static string Fold(string s)
        {
            bool plain = true;
            foreach(char c in s) if(c > 0x7e || (c >= 'A' && c <= 'Z')) { plain = false; break; }
            if(plain) return s;
            char[] ch = Nfkc(s).ToLowerInvariant().ToCharArray();
            for(int i = 0; i < ch.Length; i++)
                if(ch[i] >= '\u30A1' && ch[i] <= '\u30F6') ch[i] = (char)(ch[i] - 0x60);
            return new string(ch);
        }

        /// <summary>Identifier as stored in SQLite (width-folded; SQLite itself ignores ASCII case).</summary>
        public static string Ident(string s)
        {
            foreach(char c in s) if(c > 0x7e) return Nfkc(s);
            return s;
        }
    }
}
