// Stand-in for Microsoft SQL Server: a TDS 7.4 server on 127.0.0.1 that keeps each database in a SQLite file.
// Usage: SqlServerStandIn.exe --port N --data DIR [--schema DBNAME=FILE.sql]...
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 0;
            string data = null;
            Dictionary<string, string> schemas = new Dictionary<string, string>();
            for(int i = 0; i + 1 < args.Length; i += 2)
            {
                switch(args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--schema":
                        {
                            int eq = args[i + 1].IndexOf('=');
                            if(eq <= 0) { Console.Error.WriteLine("--schema needs DBNAME=FILE.sql"); return 2; }
                            schemas[args[i + 1].Substring(0, eq)] = args[i + 1].Substring(eq + 1);
                            break;
                        }
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if(port <= 0 || data == null)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe --port N --data DIR [--schema DBNAME=FILE.sql]...");
                return 2;
            }
            Server server = new Server(data, schemas);
            // Listens on the loopback address only, so clients on other hosts cannot connect,
            // whereas SQL Server accepts TCP connections on the addresses its network
            // configuration enables.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("ready");
            Console.Out.Flush();
            while(true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                Thread t = new Thread(() => new Session(server, client).Run());
                t.IsBackground = true;
                t.Start();
            }
        }
    }
}
