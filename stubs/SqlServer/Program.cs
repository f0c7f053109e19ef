// Stand-in for SQL Server: command line, listener and the server-wide state (databases, logins, sessions).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class Server
    {
        public int Port = 1433;
        public string DataDir = "sqlserver-data";
        public string Name = Environment.MachineName.ToUpperInvariant();
        public readonly Dictionary<string, string> SqlLogins = new(StringComparer.OrdinalIgnoreCase);
        public List<(string domain, string user)> NtlmUsers = new();
        /// <summary>Server roles per login: the logins given at start are sysadmin; ALTER SERVER ROLE adds and drops members.</summary>
        public readonly Dictionary<string, HashSet<string>> ServerRoles = new(StringComparer.OrdinalIgnoreCase);
        public readonly object ExecLock = new();
        public readonly ConcurrentDictionary<TdsConnection, Session> Sessions = new();
        public readonly DateTime StartTime = DateTime.Now;
        public readonly Dictionary<string, string> Config = new(StringComparer.OrdinalIgnoreCase);
        int _nextSpid = 51;
        public int NextSpid() => Interlocked.Increment(ref _nextSpid);

        public const string Version = "Microsoft SQL Server 2008 (SP1) - 10.0.2531.0 (X64) \n\tMar 29 2009 10:11:52 \n\tCopyright (c) Microsoft Corporation\n\tDeveloper Edition (64-bit) on Windows NT 6.1 <X64> (Build 7601: Service Pack 1) (stand-in)\n";
        public const string ProductVersion = "10.0.2531.0";

        public bool CheckSqlLogin(string user, string password) => SqlLogins.TryGetValue(user ?? "", out var pw) && pw == password;

        public bool IsSrvRoleMember(string login, string role) => role.Equals("public", StringComparison.OrdinalIgnoreCase) || ServerRoles.TryGetValue(login ?? "", out var r) && r.Contains(role);

        public void SetSrvRole(string login, string role, bool member)
        {
            if (!ServerRoles.TryGetValue(login, out var r)) ServerRoles[login] = r = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (member) r.Add(role); else r.Remove(role);
        }

        /// <summary>
        /// Each database lives in one SQLite file named after it in DataDir, in place of SQL
        /// Server's data and log files.
        /// </summary>
        public string DbPath(string name) => Path.Combine(DataDir, name + ".sqlite");

        /// <summary>Databases: (database_id, name, create_date), from the registry kept in master.</summary>
        public List<(int id, string name, string created)> Databases()
        {
            using var c = Open("master");
            var list = new List<(int, string, string)>();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT database_id, name, create_date FROM __databases ORDER BY database_id";
            using var r = cmd.ExecuteReader();
            while (r.Read()) list.Add((r.GetInt32(0), r.GetString(1), r.GetString(2)));
            return list;
        }

        public bool DatabaseExists(string name) => Databases().Any(d => string.Equals(d.name, name, StringComparison.OrdinalIgnoreCase));

        public string CanonicalDbName(string name) => Databases().FirstOrDefault(d => string.Equals(d.name, name, StringComparison.OrdinalIgnoreCase)).name;

        public SqliteConnection Open(string db)
        {
            var c = new SqliteConnection($"Data Source={DbPath(db)};Pooling=False");
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "PRAGMA busy_timeout=10000;";
            cmd.ExecuteNonQuery();
            return c;
        }

        /// <summary>Creates the database file with its catalog tables and registers it in master.</summary>
        public void CreateDatabase(string name)
        {
            Directory.CreateDirectory(DataDir);
            bool isMaster = name.Equals("master", StringComparison.OrdinalIgnoreCase);
            if (!isMaster && DatabaseExists(name)) throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
            int id = 0;
            if (!isMaster)
            {
                using var m = Open("master");
                using var cmd = m.CreateCommand();
                cmd.CommandText = "SELECT COALESCE(MAX(database_id),0)+1 FROM __databases";
                id = Convert.ToInt32(cmd.ExecuteScalar());
                if (name.Equals("msdb", StringComparison.OrdinalIgnoreCase)) id = 4; else if (id < 5) id = 5;
            }
            using (var c = Open(name))
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = Session.CreateCatalogSql(id == 0 ? 1 : id);
                cmd.ExecuteNonQuery();
            }
            if (isMaster) return;
            using (var m = Open("master"))
            using (var cmd = m.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO __databases(database_id, name, create_date) VALUES ($id, $n, $d)";
                cmd.Parameters.AddWithValue("$id", id); cmd.Parameters.AddWithValue("$n", name); cmd.Parameters.AddWithValue("$d", SqlType.FormatDate(DateTime.Now));
                cmd.ExecuteNonQuery();
            }
        }

        void Init()
        {
            Directory.CreateDirectory(DataDir);
            if (!File.Exists(DbPath("master")))
            {
                CreateDatabase("master");
                using var m = Open("master");
                using var cmd = m.CreateCommand();
                string now = SqlType.FormatDate(DateTime.Now);
                cmd.CommandText = $@"CREATE TABLE __databases(database_id INT PRIMARY KEY, name NVARCHAR(128) COLLATE NOCASE UNIQUE, create_date DATETIME);
                    INSERT INTO __databases VALUES (1,'master','{now}'),(2,'tempdb','{now}'),(3,'model','{now}');
                    CREATE TABLE __config(name NVARCHAR(128) COLLATE NOCASE PRIMARY KEY, value INT);";
                cmd.ExecuteNonQuery();
            }
            if (!File.Exists(DbPath("model")))
            {
                using var c = Open("model");
                using var cmd = c.CreateCommand();
                cmd.CommandText = Session.CreateCatalogSql(3);
                cmd.ExecuteNonQuery();
            }
            if (!DatabaseExists("msdb"))
            {
                CreateDatabase("msdb");
                using var s = new Session(this, null, "sa", "", "setup");
                s.ExecuteScript(Session.MsdbSql, "msdb", "msdb setup");
            }
        }

        public static int Main(string[] args)
        {
            var server = new Server();
            var scripts = new List<string>();
            string user = null, password = null;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i], v = i + 1 < args.Length ? args[i + 1] : null;
                switch (a)
                {
                    case "--port": server.Port = int.Parse(v); i++; break;
                    case "--data": server.DataDir = v; i++; break;
                    case "--script": scripts.Add(v); i++; break;
                    case "--user": user = v; i++; break;
                    case "--password": password = v; i++; break;
                    case "--name": server.Name = v; i++; break;
                    case "--ntlm-users": Environment.SetEnvironmentVariable("NTLM_USER_FILE", v); i++; break;
                    default:
                        Console.Error.WriteLine("usage: SqlServerStandIn [--port 1433] [--data DIR] [--script FILE]... [--user sa --password PW] [--name SERVERNAME] [--ntlm-users FILE]");
                        return 2;
                }
            }
            if (user != null) { server.SqlLogins[user] = password ?? ""; server.SetSrvRole(user, "sysadmin", true); }
            string ntlmFile = Environment.GetEnvironmentVariable("NTLM_USER_FILE");
            if (string.IsNullOrEmpty(ntlmFile)) ntlmFile = Path.Combine(AppContext.BaseDirectory, "ntlm_users");
            if (!File.Exists(ntlmFile)) ntlmFile = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location) ?? ".", "..", "..", "..", "ntlm_users");
            server.NtlmUsers = NtlmAcceptor.LoadUsers(ntlmFile);
            foreach (var u in server.NtlmUsers) server.SetSrvRole(u.domain == "" ? u.user : u.domain + "\\" + u.user, "sysadmin", true);
            server.Init();
            foreach (var f in scripts)
            {
                using var s = new Session(server, null, "sa", "", "script");
                var errors = s.ExecuteScript(File.ReadAllText(f), "master", f);
                if (errors > 0) { Console.Error.WriteLine($"{f}: {errors} error(s)"); return 1; }
                Console.WriteLine($"ran {f}");
            }
            // Listens on the loopback address only, whereas SQL Server's TCP listener by default
            // accepts connections on all of the machine's addresses.
            var listener = new TcpListener(IPAddress.Loopback, server.Port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}, data in {Path.GetFullPath(server.DataDir)}, {server.NtlmUsers.Count} Windows login(s)");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var conn = new TdsConnection(server, client);
                new Thread(conn.Run) { IsBackground = true }.Start();
            }
        }
    }
}
