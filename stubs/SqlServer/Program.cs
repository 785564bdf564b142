// Stand-in for Microsoft SQL Server, which machines without Windows lack. It listens on TCP and
// speaks the part of TDS 7.4 that System.Data.SqlClient uses (pre-login without encryption, login,
// SQL batches, RPC calls of sp_executesql and of stored procedures by name), and hands the work on
// to MariaDB through MySqlConnector: the login's user, password and database open the MariaDB
// connection, SQL text and parameters go to MariaDB as they are, and its rows, row counts, output
// values and errors go back to the client.
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    class Program
    {
        static void Main(string[] args)
        {
            var address = IPAddress.Parse(ConfigurationManager.AppSettings["Address"] ?? "127.0.0.1");
            var port = int.Parse(ConfigurationManager.AppSettings["Port"] ?? "1433");
            var listener = new TcpListener(address, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on " + address + ":" + port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
