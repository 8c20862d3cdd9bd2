// Stand-in for Microsoft SQL Server: one client connection (PRELOGIN, LOGIN7, SQLBatch, RPC, Transaction Manager, attention).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    class Session : ISink
    {
        readonly Server server;
        readonly TcpClient client;
        TdsConnection c;
        Executor ex;
        string loginDb = "master";
        TdsWriter w;
        bool inProc;
        int lastDone = -1;
        long txCounter;
        byte[] txDesc = new byte[0];

        public Session(Server s, TcpClient tcp) { server = s; client = tcp; }

        public void Run()
        {
            try
            {
                c = new TdsConnection(client.GetStream());
                while(true)
                {
                    byte type, status;
                    byte[] msg = c.Read(out type, out status);
                    // Only the transaction, FmtOnly, Browse and the database are reset, whereas
                    // SQL Server's connection reset also drops temporary tables and restores the
                    // session's SET options.
                    if((status & 0x18) != 0 && ex != null) Reset((status & 0x10) == 0);
                    w = new TdsWriter();
                    lastDone = -1;
                    inProc = false;
                    switch(type)
                    {
                        case 0x12: Prelogin(); c.Send(0x04, w.ToArray()); continue;
                        case 0x10: Login(msg); break;
                        case 0x01: SqlBatch(msg); break;
                        case 0x03: Rpc(msg); break;
                        case 0x0E: Transaction(msg); break;
                        // Requests run to the end on this thread before the next message is read,
                        // so an attention only gets its acknowledgement and cancels nothing,
                        // whereas SQL Server stops the running request.
                        case 0x06: w.Done(Token.Done, Token.DoneAttn, 0, 0); break;
                        default: throw new IOException("unexpected TDS message type 0x" + type.ToString("X2"));
                    }
                    c.Send(0x04, w.ToArray());
                }
            }
            catch(EndOfStreamException) { }
            catch(IOException) { }
            catch(Exception e) { Console.Error.WriteLine("session: " + e); }
            finally
            {
                try { if(ex != null) ex.Dispose(); } catch(Exception) { }
                client.Close();
            }
        }

        // ------------------------------------------------------------ ISink
        public void Result(List<ResultColumn> cols, List<object[]> rows, bool browse)
        {
            w.ColMetadata(cols);
            if(browse) w.BrowseInfo(cols);
            foreach(object[] r in rows) w.Row(cols, r);
        }

        public void Done(int curCmd, long count)
        {
            lastDone = (int)w.Length + 1;
            w.Done(inProc ? Token.DoneInProc : Token.Done, Token.DoneMore | (count >= 0 ? Token.DoneCount : 0), curCmd, Math.Max(0, count));
        }

        public void Info(int number, string text) { w.Message(false, number, 1, 0, text, server.Name); }

        public void EnvDatabase(string newDb, string oldDb) { w.EnvChange(1, newDb, oldDb); }

        public void EnvTran(int type)
        {
            if(type == 8)
            {
                txDesc = BitConverter.GetBytes(++txCounter + ((long)GetHashCode() << 32));
                w.EnvChangeBytes(8, txDesc, new byte[0]);
            }
            else
            {
                w.EnvChangeBytes(type, new byte[0], txDesc);
                txDesc = new byte[0];
            }
        }

        // ------------------------------------------------------------ requests
        void Prelogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS
            byte[][] data = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] ids = { 0, 1, 2, 4 };
            int offset = ids.Length * 5 + 1;
            for(int i = 0; i < ids.Length; i++)
            {
                w.Byte(ids[i]); w.Byte(offset >> 8); w.Byte(offset); w.Byte(0); w.Byte(data[i].Length);
                offset += data[i].Length;
            }
            w.Byte(0xFF);
            foreach(byte[] d in data) w.Bytes(d);
        }

        void Login(byte[] m)
        {
            // The login is accepted without checking the user name or password, unlike SQL Server,
            // which authenticates the login.
            int packet = BitConverter.ToInt32(m, 8);
            Func<int, string> field = off =>
            {
                int pos = m[off] | (m[off + 1] << 8), len = m[off + 2] | (m[off + 3] << 8);
                return Encoding.Unicode.GetString(m, pos, len * 2);
            };
            string db = field(68);
            if(db.Length == 0) db = "master";
            loginDb = db;
            ex = new Executor(server, db);
            try { ex.Open(); ex.Release(); }
            catch(Exception e)
            {
                string msg = e is TSqlError && ((TSqlError)e).Number == 4060 ? e.Message : "Cannot open database \"" + db + "\" requested by the login. The login failed.";
                w.Message(true, 4060, 1, 11, msg, server.Name, "", 1);
                w.Message(true, 18456, 1, 14, "Login failed for user '" + field(40) + "'.", server.Name, "", 1);
                w.Done(Token.Done, Token.DoneError, 0, 0);
                ex = null;
                return;
            }
            w.EnvChange(1, db, "master");
            w.Message(false, 5701, 2, 0, "Changed database context to '" + db + "'.", server.Name);
            w.EnvChangeBytes(7, Token.Collation, new byte[0]);
            w.EnvChange(2, "us_english", "");
            w.Message(false, 5703, 1, 0, "Changed language setting to us_english.", server.Name);
            w.LoginAck("Microsoft SQL Server");
            if(packet >= 512 && packet <= 32767) c.PacketSize = packet;
            w.EnvChange(4, c.PacketSize.ToString(), "4096");
            w.Done(Token.Done, 0, 0, 0);
        }

        // sp_reset_connection: back to the login database, transaction rolled back, options cleared
        void Reset(bool rollback)
        {
            if(rollback && ex.Db != null && ex.Db.InTransaction) { try { ex.Db.Exec("ROLLBACK"); } catch(SqliteException) { } txDesc = new byte[0]; }
            ex.FmtOnly = ex.Browse = false;
            if(ex.Database != loginDb && (ex.Db == null || !ex.Db.InTransaction))
            {
                ex.Dispose();
                ex = new Executor(server, loginDb);
            }
            ex.Release();
        }

        void Fail(Exception e)
        {
            TSqlError t = e as TSqlError;
            if(t == null)
            {
                if(!(e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidCastException || e is NotSupportedException))
                    Console.Error.WriteLine("statement: " + e);
                // Exceptions other than TSqlError are all reported as error 102, whereas SQL
                // Server gives an error number specific to the failure.
                t = new TSqlError(102, e is ArgumentOutOfRangeException || e is IndexOutOfRangeException ? "Incorrect syntax near the end of the statement." : e.Message);
            }
            w.Message(true, t.Number, t.State, t.Class, t.Message, server.Name, "", 1);
        }

        void Finish(bool error, byte token)
        {
            if(error || lastDone < 0) w.Done(token, error ? Token.DoneError : 0, 0, 0);
            else
            {
                byte[] b = w.ToArray();
                int status = b[lastDone] | (b[lastDone + 1] << 8);
                w = new TdsWriter();
                b[lastDone] = (byte)(status & ~Token.DoneMore);
                w.Bytes(b);
            }
        }

        void SqlBatch(byte[] m)
        {
            TdsReader r = new TdsReader(m);
            r.SkipHeaders();
            string sql = r.Rest();
            bool error = false;
            try { ex.Batch(sql, null, this); }
            catch(Exception e) { Fail(e); error = true; }
            finally { try { ex.Release(); } catch(Exception) { } }
            Finish(error, Token.Done);
        }

        void Rpc(byte[] m)
        {
            TdsReader r = new TdsReader(m);
            r.SkipHeaders();
            while(r.More)
            {
                int len = r.UShort();
                string name = null;
                int procId = 0;
                if(len == 0xFFFF) procId = r.UShort(); else name = r.Uni(len);
                r.UShort();
                List<KeyValuePair<string, object>> ps = new List<KeyValuePair<string, object>>();
                bool error = false;
                try
                {
                    while(r.More && r.Peek != 0x80 && r.Peek != 0xFF)
                    {
                        string pn = r.BVarChar();
                        r.Byte();
                        ps.Add(new KeyValuePair<string, object>(pn, r.Param()));
                    }
                }
                catch(NotSupportedException e) { Fail(e); error = true; r.Pos = m.Length; }
                bool more = r.More;
                if(more) r.Byte();
                inProc = true;
                lastDone = -1;
                if(!error)
                {
                    try
                    {
                        // Only sp_executesql is run; any other procedure, such as sp_prepare or
                        // sp_execute, gives error 2812 here, unlike SQL Server, and the parameter
                        // definition string is not read.
                        if(procId == 10 || (name != null && name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)))
                        {
                            Dictionary<string, object> prm = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                            for(int i = 2; i < ps.Count; i++) prm[ps[i].Key] = ps[i].Value;
                            ex.Batch(Convert.ToString(ps[0].Value), prm, this);
                            w.ReturnStatus(0);
                        }
                        else
                        {
                            string pn = name ?? ("procedure " + procId);
                            List<Tok> t = TSql.Lex(pn);
                            int i = 0;
                            throw new TSqlError(2812, "Could not find stored procedure '" + (t.Count > 0 ? TSql.ObjectName(t, ref i) : pn) + "'.", 62);
                        }
                    }
                    catch(Exception e) { Fail(e); error = true; }
                    finally { try { ex.Release(); } catch(Exception) { } }
                }
                w.Done(Token.DoneProc, (error ? Token.DoneError : 0) | (more ? Token.DoneMore : 0), 0, 0);
            }
        }

        void Transaction(byte[] m)
        {
            TdsReader r = new TdsReader(m);
            r.SkipHeaders();
            int type = r.UShort();
            bool error = false;
            try
            {
                ex.Open();
                switch(type)
                {
                    // The isolation level and transaction name that the begin request carries are
                    // not read, whereas SQL Server applies them.
                    case 5:
                        if(!ex.Db.InTransaction) ex.Db.Exec("BEGIN");
                        EnvTran(8);
                        break;
                    case 7:
                    case 8:
                        {
                            r.BVarChar();
                            bool again = r.More && r.Byte() != 0;
                            if(ex.Db.InTransaction) ex.Db.Exec(type == 7 ? "COMMIT" : "ROLLBACK");
                            EnvTran(type == 7 ? 9 : 10);
                            if(again) { ex.Db.Exec("BEGIN"); EnvTran(8); }
                            break;
                        }
                    case 9:
                        ex.Db.Exec("SAVEPOINT " + TSql.Quote(r.BVarChar()));
                        break;
                    // Requests other than begin, commit, rollback and save, such as the
                    // distributed-transaction ones, are refused here, while SQL Server supports
                    // them.
                    default:
                        throw new TSqlError(50000, "Transaction manager request " + type + " is not supported by the SQL Server stand-in.");
                }
            }
            catch(Exception e) { Fail(e); error = true; }
            finally { try { ex.Release(); } catch(Exception) { } }
            w.Done(Token.Done, error ? Token.DoneError : 0, 0, 0);
        }
    }
}
