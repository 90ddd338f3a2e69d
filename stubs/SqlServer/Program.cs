// Stand-in for Microsoft SQL Server (no SQL Server can be had on these machines).
// Usage: SqlServer <port> <database file> <schema and seed script>
// Listens on 127.0.0.1:<port>, speaks TDS 7.4 as System.Data.SqlClient uses it and runs every
// statement on one shared SQLite connection; the database file is created from the script when absent.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

class Program
{
    static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        bool fresh = !File.Exists(args[1]);
        SqliteConnection db = new SqliteConnection("Data Source=" + args[1]);
        db.Open();
        Database database = new Database(db);
        if (fresh)
            database.RunScript(File.ReadAllText(args[2]));
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Thread thread = new Thread(() => new TdsSession(client, database).Run());
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
