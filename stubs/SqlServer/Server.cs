// Stand-in for SQL Server holding the AS-8X enterprise and wages databases: a TDS endpoint on 127.0.0.1
// in front of one SQLite database per database name, built fresh at start from schema.sql and that
// database's seed script. Only the login in sqlserver.json gets in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

namespace SqlServerStub
{
    public class Server
    {
        private readonly Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private TcpListener listener;
        private string folder;

        public string User { get; private set; }
        public string Password { get; private set; }
        public int Port { get; private set; }

        public string DatabaseFile(string name) => files.TryGetValue(name ?? "", out string file) ? file : null;

        public static SqliteConnection Open(string file)
        {
            var connection = new SqliteConnection($"Data Source={file};Pooling=False;Default Timeout=30");
            connection.Open();
            Functions.Register(connection);
            using var command = connection.CreateCommand();
            command.CommandText = "PRAGMA busy_timeout = 30000;";
            command.ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// Builds the databases and listens on 127.0.0.1:port (0 takes a free port).
        /// </summary>
        public static Server Start(int? port = null)
        {
            var settings = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "sqlserver.json"))
                .Build();
            var server = new Server { User = settings["user"], Password = settings["password"] };
            server.folder = Path.Combine(Path.GetTempPath(), "quatavik-sql-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(server.folder);
            string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));
            foreach (var database in settings.GetSection("databases").GetChildren())
            {
                string file = Path.Combine(server.folder, database.Key + ".db");
                using (var connection = Open(file))
                using (var command = connection.CreateCommand())
                {
                    // Each database is built anew from schema.sql and its seed script at every
                    // start, and Stop deletes the folder. Nothing survives a restart, as it would
                    // on SQL Server.
                    command.CommandText = "PRAGMA journal_mode = WAL;\n" + schema + "\n" + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, database.Value));
                    command.ExecuteNonQuery();
                }
                server.files[database.Key] = file;
            }
            // Only the loopback address is bound, so unlike a SQL Server instance this endpoint
            // cannot be reached from other machines.
            server.listener = new TcpListener(IPAddress.Loopback, port ?? int.Parse(settings["port"]));
            server.listener.Start();
            server.Port = ((IPEndPoint)server.listener.LocalEndpoint).Port;
            _ = server.AcceptAsync();
            return server;
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        await new Session(this, client).RunAsync();
                    }
                });
            }
        }

        public void Stop()
        {
            listener.Stop();
            SqliteConnection.ClearAllPools();
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }

        public static void Main(string[] args)
        {
            var server = Start(args.Length > 0 ? int.Parse(args[0]) : (int?)null);
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}");
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Stop();
            Task.Delay(-1).Wait();
        }
    }
}
