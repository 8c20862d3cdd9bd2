// Stand-in for Microsoft SQL Server: the TDS 7.4 wire format (packets, tokens, typed values) as Mono's SqlClient uses it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Packets to messages and back.</summary>
    class TdsConnection
    {
        readonly Stream s;
        public int PacketSize = 4096;
        byte packetId;
        public TdsConnection(Stream stream) { s = stream; }

        void ReadFull(byte[] b, int n)
        {
            int o = 0;
            while(o < n)
            {
                int r = s.Read(b, o, n - o);
                if(r <= 0) throw new EndOfStreamException();
                o += r;
            }
        }

        /// <summary>Reads one whole message (packets up to EOM). Status holds the first packet's status bits.</summary>
        public byte[] Read(out byte type, out byte status)
        {
            MemoryStream m = new MemoryStream();
            byte[] h = new byte[8];
            type = 0; status = 0;
            bool first = true;
            while(true)
            {
                ReadFull(h, 8);
                int len = (h[2] << 8) | h[3];
                byte[] b = new byte[len - 8];
                ReadFull(b, b.Length);
                if(first) { type = h[0]; status = h[1]; first = false; }
                m.Write(b, 0, b.Length);
                if((h[1] & 0x01) != 0) break;
            }
            return m.ToArray();
        }

        public void Send(byte type, byte[] data)
        {
            int max = PacketSize - 8, o = 0;
            do
            {
                int n = Math.Min(max, data.Length - o);
                bool last = o + n >= data.Length;
                byte[] p = new byte[n + 8];
                p[0] = type; p[1] = (byte)(last ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
                // Header bytes 4 and 5 stay zero here, so no session id goes out, unlike SQL
                // Server, which puts the connection's SPID in them.
                p[6] = ++packetId;
                Buffer.BlockCopy(data, o, p, 8, n);
                s.Write(p, 0, p.Length);
                o += n;
            } while(o < data.Length);
            s.Flush();
        }
    }

    /// <summary>A result column as sent in COLMETADATA.</summary>
    class ResultColumn
    {
        public string Name;
        public SqlType Type;
        public bool Nullable = true, Identity, Key;
        public string BaseTable, BaseColumn;
    }

    static class Token
    {
        public const byte ColMetadata = 0x81, TabName = 0xA4, ColInfo = 0xA5, Error = 0xAA, Info = 0xAB, LoginAck = 0xAD,
            Row = 0xD1, EnvChange = 0xE3, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF, ReturnStatus = 0x79;
        public const ushort DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
        // Japanese_CI_AS: LCID 0x0411, ignore case | kana | width
        public static readonly byte[] Collation = { 0x11, 0x04, 0xD0, 0x00, 0x00 };
    }

    /// <summary>Builds a tabular-result message.</summary>
    class TdsWriter
    {
        readonly MemoryStream m = new MemoryStream();
        public byte[] ToArray() { return m.ToArray(); }
        public long Length { get { return m.Length; } }

        public void Byte(int b) { m.WriteByte((byte)b); }
        public void UShort(int v) { Byte(v); Byte(v >> 8); }
        public void Int(int v) { UShort(v); UShort(v >> 16); }
        public void Long(long v) { Int((int)v); Int((int)(v >> 32)); }
        public void Bytes(byte[] b) { m.Write(b, 0, b.Length); }
        public void Uni(string s) { Bytes(Encoding.Unicode.GetBytes(s)); }
        public void BVarChar(string s) { s = s ?? ""; Byte(s.Length); Uni(s); }
        public void USVarChar(string s) { s = s ?? ""; UShort(s.Length); Uni(s); }

        // a token with a US length prefix written after its body
        void WithLength(byte token, Action<TdsWriter> body)
        {
            TdsWriter t = new TdsWriter();
            body(t);
            byte[] b = t.ToArray();
            Byte(token); UShort(b.Length); Bytes(b);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            WithLength(Token.EnvChange, t => { t.Byte(type); t.BVarChar(newValue); t.BVarChar(oldValue); });
        }

        public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
        {
            WithLength(Token.EnvChange, t =>
            {
                t.Byte(type);
                t.Byte(newValue.Length); t.Bytes(newValue);
                t.Byte(oldValue.Length); t.Bytes(oldValue);
            });
        }

        public void LoginAck(string progName)
        {
            WithLength(Token.LoginAck, t =>
            {
                t.Byte(1);
                // The TDS version and server version bytes are fixed here and only progName
                // varies, whereas SQL Server reports its own versions.
                t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                t.BVarChar(progName);
                t.Bytes(new byte[] { 11, 0, 0, 0 });
            });
        }

        public void Message(bool error, int number, int state, int cls, string text, string server, string proc = "", int line = 1)
        {
            WithLength(error ? Token.Error : Token.Info, t =>
            {
                t.Int(number); t.Byte(state); t.Byte(cls);
                t.USVarChar(text); t.BVarChar(server); t.BVarChar(proc); t.Int(line);
            });
        }

        public void Done(byte token, int status, int curCmd, long count)
        {
            Byte(token); UShort(status); UShort(curCmd); Long(count);
        }

        public void ReturnStatus(int v) { Byte(Token.ReturnStatus); Int(v); }

        static int DecimalBytes(int prec) { return prec <= 9 ? 5 : prec <= 19 ? 9 : prec <= 28 ? 13 : 17; }

        public void ColMetadata(IList<ResultColumn> cols)
        {
            Byte(Token.ColMetadata);
            UShort(cols.Count);
            foreach(ResultColumn c in cols)
            {
                Int(0);
                UShort((c.Nullable ? 0x01 : 0) | (c.Identity ? 0x10 : 0x08));
                SqlType t = c.Type;
                if(!c.Nullable && Fixed(t) != 0) Byte(Fixed(t));   // NOT NULL columns come with fixed-length types, as from SQL Server
                else switch(t.Kind)
                {
                    case Kind.Int: Byte(0x26); Byte(t.Size); break;
                    case Kind.Bit: Byte(0x68); Byte(1); break;
                    case Kind.Float: Byte(0x6D); Byte(8); break;
                    case Kind.DateTime: Byte(0x6F); Byte(8); break;
                    case Kind.Decimal: Byte(0x6A); Byte(DecimalBytes(t.Prec)); Byte(t.Prec); Byte(t.Scale); break;
                    case Kind.Money: Byte(0x6E); Byte(8); break;
                    // Every character column gets the same collation bytes from Token, whereas SQL
                    // Server sends each column's own collation.
                    case Kind.NVarChar: Byte(0xE7); UShort(t.Size < 0 ? 0xFFFF : t.Size * 2); Bytes(Token.Collation); break;
                    case Kind.NChar: Byte(0xEF); UShort(t.Size * 2); Bytes(Token.Collation); break;
                    // Without a BaseTable the table name sent is the fixed "t", whereas SQL Server
                    // names the actual table of an ntext or image column.
                    case Kind.NText: Byte(0x63); Int(0x7FFFFFFE); Bytes(Token.Collation); Byte(1); USVarChar(c.BaseTable ?? "t"); break;
                    case Kind.Image: Byte(0x22); Int(0x7FFFFFFF); Byte(1); USVarChar(c.BaseTable ?? "t"); break;
                    case Kind.VarBinary: Byte(0xA5); UShort(t.Size < 0 ? 0xFFFF : t.Size); break;
                }
                BVarChar(c.Name);
            }
        }

        /// <summary>Browse-mode table names and column origins (SET NO_BROWSETABLE ON), used by FillSchema and SqlCommandBuilder.</summary>
        public void BrowseInfo(IList<ResultColumn> cols)
        {
            List<string> tables = new List<string>();
            foreach(ResultColumn c in cols)
                if(c.BaseTable != null && !tables.Contains(c.BaseTable)) tables.Add(c.BaseTable);
            WithLength(Token.TabName, t =>
            {
                foreach(string n in tables) { t.Byte(1); t.USVarChar(n); }
            });
            WithLength(Token.ColInfo, t =>
            {
                for(int i = 0; i < cols.Count; i++)
                {
                    ResultColumn c = cols[i];
                    int tn = c.BaseTable == null ? 0 : tables.IndexOf(c.BaseTable) + 1;
                    bool diff = tn > 0 && c.BaseColumn != null && c.BaseColumn != c.Name;
                    t.Byte(i + 1); t.Byte(tn);
                    t.Byte((tn == 0 ? 0x04 : 0) | (c.Key ? 0x08 : 0) | (diff ? 0x20 : 0));
                    if(diff) t.BVarChar(c.BaseColumn);
                }
            });
        }

        static int Fixed(SqlType t)
        {
            switch(t.Kind)
            {
                case Kind.Int: return t.Size == 1 ? 0x30 : t.Size == 2 ? 0x34 : t.Size == 4 ? 0x38 : 0x7F;
                case Kind.Bit: return 0x32;
                case Kind.Float: return 0x3E;
                case Kind.DateTime: return 0x3D;
                case Kind.Money: return 0x3C;
                default: return 0;
            }
        }

        public void Row(IList<ResultColumn> cols, object[] values)
        {
            Byte(Token.Row);
            for(int i = 0; i < cols.Count; i++)
            {
                if(!cols[i].Nullable && Fixed(cols[i].Type) != 0)
                {
                    // fixed-length: the value without its length byte
                    TdsWriter t = new TdsWriter();
                    t.Value(cols[i].Type, values[i]);
                    byte[] b = t.ToArray();
                    m.Write(b, 1, b.Length - 1);
                }
                else Value(cols[i].Type, values[i]);
            }
        }

        void Plp(byte[] b)
        {
            if(b == null) { Long(-1); return; }
            Long(b.Length);
            if(b.Length > 0) { Int(b.Length); Bytes(b); }
            Int(0);
        }

        void Value(SqlType t, object v)
        {
            switch(t.Kind)
            {
                case Kind.Int:
                    if(v == null) { Byte(0); break; }
                    {
                        long l = Convert.ToInt64(v);
                        Byte(t.Size);
                        if(t.Size == 1) Byte((int)l);
                        else if(t.Size == 2) UShort((int)l);
                        else if(t.Size == 4) Int((int)l);
                        else Long(l);
                    }
                    break;
                case Kind.Bit:
                    if(v == null) Byte(0); else { Byte(1); Byte((bool)v ? 1 : 0); }
                    break;
                case Kind.Float:
                    if(v == null) Byte(0); else { Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); }
                    break;
                case Kind.DateTime:
                    if(v == null) { Byte(0); break; }
                    {
                        DateTime d = (DateTime)v;
                        int days = (int)(d.Date - new DateTime(1900, 1, 1)).TotalDays;
                        long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if(ticks >= 300L * 86400) { days++; ticks = 0; }
                        Byte(8); Int(days); Int((int)ticks);
                    }
                    break;
                case Kind.Decimal:
                    if(v == null) { Byte(0); break; }
                    {
                        decimal d = (decimal)v;
                        for(int i = 0; i < t.Scale; i++) d *= 10;
                        d = decimal.Truncate(d);
                        int n = DecimalBytes(t.Prec);
                        Byte(n); Byte(d < 0 ? 0 : 1);
                        int[] bits = decimal.GetBits(Math.Abs(d));
                        byte[] mag = new byte[16];
                        for(int i = 0; i < 3; i++) BitConverter.GetBytes(bits[i]).CopyTo(mag, i * 4);
                        m.Write(mag, 0, n - 1);
                    }
                    break;
                case Kind.Money:
                    if(v == null) { Byte(0); break; }
                    {
                        long l = (long)decimal.Round((decimal)v * 10000m);
                        Byte(8); Int((int)(l >> 32)); Int((int)l);
                    }
                    break;
                case Kind.NVarChar:
                case Kind.NChar:
                    if(t.Size < 0) { Plp(v == null ? null : Encoding.Unicode.GetBytes((string)v)); break; }
                    if(v == null) { UShort(0xFFFF); break; }
                    {
                        byte[] b = Encoding.Unicode.GetBytes((string)v);
                        UShort(b.Length); Bytes(b);
                    }
                    break;
                case Kind.VarBinary:
                    if(t.Size < 0) { Plp((byte[])v); break; }
                    if(v == null) { UShort(0xFFFF); break; }
                    UShort(((byte[])v).Length); Bytes((byte[])v);
                    break;
                case Kind.NText:
                case Kind.Image:
                    if(v == null) { Byte(0); break; }
                    {
                        byte[] b = t.Kind == Kind.NText ? Encoding.Unicode.GetBytes((string)v) : (byte[])v;
                        // The text pointer and timestamp are all zeros here, whereas SQL Server
                        // sends the real text pointer and timestamp of the value.
                        Byte(16); Bytes(new byte[16]); Bytes(new byte[8]);
                        Int(b.Length); Bytes(b);
                    }
                    break;
            }
        }
    }

    /// <summary>Reads request payloads (LOGIN7, SQLBatch, RPC parameters).</summary>
    class TdsReader
    {
        readonly byte[] b;
        public int Pos;
        public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
        public bool More { get { return Pos < b.Length; } }
        public int Peek { get { return b[Pos]; } }

        public byte Byte() { return b[Pos++]; }
        public int UShort() { int v = b[Pos] | (b[Pos + 1] << 8); Pos += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
        public long Long() { long v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { byte[] r = new byte[n]; Buffer.BlockCopy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Uni(int chars) { string s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() { return Uni(Byte()); }
        public string USVarChar() { return Uni(UShort()); }
        public string Rest() { return Encoding.Unicode.GetString(b, Pos, b.Length - Pos); }

        /// <summary>Skips ALL_HEADERS (SQLBatch, RPC, Transaction Manager requests).</summary>
        public void SkipHeaders()
        {
            // The headers are skipped unread, so a transaction descriptor is ignored, unlike SQL
            // Server, which runs the request in the transaction it names.
            int total = BitConverter.ToInt32(b, Pos);
            Pos += total;
        }

        byte[] Plp()
        {
            long total = Long();
            if(total == -1) return null;
            MemoryStream m = new MemoryStream();
            while(true)
            {
                int n = Int();
                if(n == 0) break;
                m.Write(b, Pos, n); Pos += n;
            }
            return m.ToArray();
        }

        /// <summary>One RPC parameter: TYPE_INFO then its value (null, long, bool, double, decimal, DateTime, string, byte[], Guid).</summary>
        public object Param()
        {
            int type = Byte();
            switch(type)
            {
                case 0x1F: return null;
                case 0x30: return (long)Byte();
                case 0x34: return (long)(short)UShort();
                case 0x38: return (long)Int();
                case 0x7F: return Long();
                case 0x32: return Byte() != 0;
                case 0x3E: { double d = BitConverter.ToDouble(b, Pos); Pos += 8; return d; }
                case 0x3B: { float f = BitConverter.ToSingle(b, Pos); Pos += 4; return (double)f; }
                case 0x3D: return DateTime8(Bytes(8));
                case 0x3A: return DateTime4(Bytes(4));
                case 0x3C: return Money(Bytes(8));
                case 0x7A: return Int() / 10000m;
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6F:
                case 0x6E:
                case 0x24:
                    {
                        Byte();
                        int n = Byte();
                        if(n == 0) return null;
                        byte[] v = Bytes(n);
                        switch(type)
                        {
                            case 0x26: return n == 1 ? v[0] : n == 2 ? BitConverter.ToInt16(v, 0) : n == 4 ? BitConverter.ToInt32(v, 0) : BitConverter.ToInt64(v, 0);
                            case 0x68: return v[0] != 0;
                            case 0x6D: return n == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
                            case 0x6F: return n == 4 ? DateTime4(v) : DateTime8(v);
                            case 0x6E: return n == 4 ? BitConverter.ToInt32(v, 0) / 10000m : Money(v);
                            default: return new Guid(v).ToString().ToUpperInvariant();
                        }
                    }
                case 0x6A:
                case 0x6C:
                    {
                        Byte(); Byte(); int scale = Byte();
                        int n = Byte();
                        if(n == 0) return null;
                        bool pos = Byte() == 1;
                        byte[] mag = new byte[16];
                        Buffer.BlockCopy(b, Pos, mag, 0, n - 1); Pos += n - 1;
                        decimal d = new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !pos, (byte)scale);
                        return d;
                    }
                case 0x28:
                    {
                        int n = Byte();
                        if(n == 0) return null;
                        byte[] v = Bytes(3);
                        return new DateTime(1, 1, 1).AddDays(v[0] | (v[1] << 8) | (v[2] << 16));
                    }
                case 0x29:
                case 0x2A:
                case 0x2B:
                    {
                        int scale = Byte();
                        int n = Byte();
                        if(n == 0) return null;
                        byte[] v = Bytes(n);
                        int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        long units = 0;
                        for(int i = tl - 1; i >= 0; i--) units = (units << 8) | v[i];
                        for(int i = scale; i < 7; i++) units *= 10;
                        if(type == 0x29) return new DateTime(units);
                        int days = v[tl] | (v[tl + 1] << 8) | (v[tl + 2] << 16);
                        DateTime d = new DateTime(1, 1, 1).AddDays(days).AddTicks(units);
                        if(type == 0x2B) d = d.AddMinutes((short)(v[tl + 3] | (v[tl + 4] << 8)));
                        return d;
                    }
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                    {
                        int max = UShort();
                        // The five collation bytes are dropped, and non-Unicode text is then
                        // decoded with code page 932 in this stub, whereas SQL Server decodes it
                        // by the collation sent with it.
                        Bytes(5);
                        bool uni = type == 0xE7 || type == 0xEF;
                        byte[] v;
                        if(max == 0xFFFF) v = Plp();
                        else
                        {
                            int n = UShort();
                            v = n == 0xFFFF ? null : Bytes(n);
                        }
                        if(v == null) return null;
                        return uni ? Encoding.Unicode.GetString(v) : Encoding.GetEncoding(932).GetString(v);
                    }
                case 0xA5:
                case 0xAD:
                    {
                        int max = UShort();
                        if(max == 0xFFFF) return Plp();
                        int n = UShort();
                        return n == 0xFFFF ? null : Bytes(n);
                    }
                case 0x22:
                case 0x23:
                case 0x63:
                    {
                        Int();
                        if(type != 0x22) Bytes(5);
                        int n = Int();
                        if(n == -1) return null;
                        byte[] v = Bytes(n);
                        if(type == 0x22) return v;
                        return type == 0x63 ? Encoding.Unicode.GetString(v) : Encoding.GetEncoding(932).GetString(v);
                    }
                default:
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2") + " is not supported by the stand-in");
            }
        }

        static DateTime DateTime8(byte[] v)
        {
            int days = BitConverter.ToInt32(v, 0);
            uint t = BitConverter.ToUInt32(v, 4);
            return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(t * (TimeSpan.TicksPerSecond / 300.0)));
        }

        static DateTime DateTime4(byte[] v)
        {
            return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2));
        }

        static decimal Money(byte[] v)
        {
            long l = ((long)BitConverter.ToInt32(v, 0) << 32) | BitConverter.ToUInt32(v, 4);
            return l / 10000m;
        }
    }
}
