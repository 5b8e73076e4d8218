// SQL Server stand-in: a small replacement for Microsoft SQL Server, which can't be had on these machines.
// It is a TDS 7.4 server on 127.0.0.1 and ::1, port 1433, that the real System.Data.SqlClient connects to.
// It does all the work on a local PostgreSQL through Npgsql: it translates the T-SQL that TMDatabasePCLib
// sends into PostgreSQL and PostgreSQL's results into TDS; no answer is canned. It covers what the
// library's SQL, SqlClient and the two database scripts need, and no more. It checks no passwords and no
// Windows sign-in: a Kerberos token (Integrated Security) is taken unchecked and makes the session the
// administrator (the PostgreSQL superuser); a SQL login maps to the PostgreSQL role of that name.
//
// Usage: SqlServer --pg "Host=...;Port=...;Username=postgres" --data FOLDER --pgbin FOLDER [--port 1433]
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Npgsql;

namespace SqlServerStandIn;

sealed class Server
{
    public string PgBase;
    public string DataFolder;
    public string PgBin;
    public readonly string Name = Environment.MachineName;
    public readonly ConcurrentDictionary<int, Session> Sessions = new();
    int nextSession = 50;
    public static string CatalogSql;

    public static void Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (int i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
        var server = new Server
        {
            PgBase = options.GetValueOrDefault("pg", "Host=/var/run/postgresql;Port=5433;Username=postgres"),
            DataFolder = options.GetValueOrDefault("data", "/var/lib/tmdb-standin/data"),
            PgBin = options.GetValueOrDefault("pgbin", "/usr/lib/postgresql/15/bin"),
        };
        int port = int.Parse(options.GetValueOrDefault("port", "1433"));
        using (var stream = typeof(Server).Assembly.GetManifestResourceStream("Catalog.sql"))
            CatalogSql = new StreamReader(stream).ReadToEnd();
        server.Prepare();
        var listeners = new List<TcpListener> { new TcpListener(IPAddress.Loopback, port) };
        if (Socket.OSSupportsIPv6) listeners.Add(new TcpListener(IPAddress.IPv6Loopback, port));
        foreach (var listener in listeners)
        {
            try { listener.Start(); }
            catch (SocketException) when (listener.LocalEndpoint.AddressFamily == AddressFamily.InterNetworkV6) { continue; }
            var l = listener;
            new Thread(() => server.Accept(l)) { IsBackground = true }.Start();
        }
        Console.WriteLine($"SQL Server stand-in listening on port {port}");
        Thread.Sleep(Timeout.Infinite);
    }

    void Accept(TcpListener listener)
    {
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            var session = new Session(this, client, Interlocked.Increment(ref nextSession));
            Sessions[session.Id] = session;
            new Thread(() =>
            {
                try { session.Run(); }
                catch (Exception e) { Console.WriteLine($"session {session.Id}: {e.Message}"); }
                finally { session.Close(); Sessions.TryRemove(session.Id, out _); }
            }) { IsBackground = true }.Start();
        }
    }

    public NpgsqlConnection Open(string database)
    {
        var builder = new NpgsqlConnectionStringBuilder(PgBase)
        {
            Database = database, Pooling = false, CommandTimeout = 0, IncludeErrorDetail = true
        };
        var connection = new NpgsqlConnection(builder.ConnectionString);
        connection.Open();
        return connection;
    }

    /// <summary>Gives template1 (and so every new database) the catalog, creates master, and brings every
    /// database's catalog up to date.</summary>
    void Prepare()
    {
        Directory.CreateDirectory(DataFolder);
        using (var template = Open("template1")) RunCatalog(template);
        List<string> databases;
        using (var postgres = Open("postgres"))
        {
            databases = Query(postgres, "SELECT datname FROM pg_database WHERE NOT datistemplate AND datname <> 'postgres'");
            if (!databases.Contains("master"))
            {
                using var create = new NpgsqlCommand("CREATE DATABASE master", postgres);
                create.ExecuteNonQuery();
            }
        }
        foreach (var database in databases)
            using (var connection = Open(database)) RunCatalog(connection);
    }

    public static void RunCatalog(NpgsqlConnection connection)
    {
        using var command = new NpgsqlCommand(CatalogSql, connection);
        command.ExecuteNonQuery();
    }

    public static List<string> Query(NpgsqlConnection connection, string sql, params object[] values)
    {
        using var command = new NpgsqlCommand(sql, connection);
        foreach (var v in values) command.Parameters.Add(new NpgsqlParameter { Value = v });
        var result = new List<string>();
        using var reader = command.ExecuteReader();
        while (reader.Read()) result.Add(reader.IsDBNull(0) ? null : Convert.ToString(reader.GetValue(0)));
        return result;
    }

    public bool DatabaseExists(string name)
    {
        using var postgres = Open("postgres");
        return Query(postgres, "SELECT 1 FROM pg_database WHERE datname = $1 AND NOT datistemplate", name).Count > 0;
    }

    /// <summary>Ends every other session whose current database is the given one.</summary>
    public void EndSessionsIn(string database, Session except)
    {
        foreach (var s in Sessions.Values)
            if (s != except && s.Database == database) s.Close();
    }
}
