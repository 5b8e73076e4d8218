// Part of the SQL Server stand-in (see Program.cs): one client connection, from PRELOGIN to its last request.
using System.Buffers.Binary;
using System.Data;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

sealed class Session
{
    readonly Server server;
    readonly TcpClient client;
    readonly TdsConnection tds;
    public readonly int Id;

    string login;
    bool isAdmin;
    string loginDatabase;
    public volatile string Database;
    NpgsqlConnection pg;
    NpgsqlTransaction transaction;
    long transactionDescriptor;
    bool fmtOnly, browse, noCount;
    readonly Dictionary<int, (string sql, Dictionary<string, RpcParameter> types)> prepared = new();
    static int nextHandle, nextDescriptor;
    volatile bool closed;

    public Session(Server server, TcpClient client, int id)
    {
        this.server = server;
        this.client = client;
        tds = new TdsConnection(client.GetStream());
        Id = id;
    }

    public void Close()
    {
        if (closed) return;
        closed = true;
        try { client.Close(); } catch { }
        try { pg?.Dispose(); } catch { }
    }

    public void Run()
    {
        while (!closed)
        {
            var message = tds.ReadMessage();
            if (message == null) return;
            var output = new TdsWriter();
            try
            {
                switch (message.Type)
                {
                    case PacketType.PreLogin: PreLogin(output); break;
                    case PacketType.Login7:
                        if (!Login(message.Data, output)) { tds.Send(PacketType.Reply, output.ToArray()); return; }
                        break;
                    // An Attention is read only after the reply to the previous request has been
                    // sent, so here it interrupts nothing. SQL Server cancels the running batch.
                    case PacketType.Attention:
                        output.Done(DoneStatus.Done, DoneStatus.Attention, 0, 0);
                        break;
                    default:
                        if ((message.FirstStatus & 0x08) != 0) Reset(output, (message.FirstStatus & 0x10) == 0);
                        // SQL batches, RPC and transaction manager requests are served here. Other
                        // message types, such as bulk load, get error 4002, whereas SQL Server
                        // accepts them.
                        if (message.Type == PacketType.SqlBatch) SqlBatch(message.Data, output);
                        else if (message.Type == PacketType.Rpc) Rpc(message.Data, output);
                        else if (message.Type == PacketType.TransactionManager) TransactionManager(message.Data, output);
                        else throw new TdsException(4002, $"The incoming tabular data stream (TDS) message type {message.Type} is not supported.");
                        break;
                }
            }
            catch (Exception e) when (!closed)
            {
                WriteError(output, e);
                output.Done(DoneStatus.Done, DoneStatus.Error, 0, 0);
            }
            if (closed) return;
            tds.Send(PacketType.Reply, output.ToArray());
            if (message.Type == PacketType.Login7) tds.PacketSize = requestedPacketSize;
        }
    }

    // ------------------------------------------------------------------------------ login

    void PreLogin(TdsWriter w)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
        byte[][] data =
        {
            new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 }
        };
        // The ENCRYPTION option sent here says encryption is not supported, so no TLS is ever
        // negotiated. SQL Server can encrypt the login or the whole connection.
        int offset = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++)
        {
            w.Byte((byte)i);
            w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
            w.Byte((byte)(data[i].Length >> 8)); w.Byte((byte)data[i].Length);
            offset += data[i].Length;
        }
        w.Byte(0xFF);
        foreach (var d in data) w.Bytes(d);
    }

    int requestedPacketSize = 4096;

    bool Login(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        requestedPacketSize = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(8));
        bool integrated = (data[25] & 0x80) != 0;
        string Field(int at) => r.UnicodeAt(BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at)),
            BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at + 2)));
        string user = Field(40);
        string database = Field(68);
        // A login that names no database is put in master here. SQL Server would use the login's
        // configured default database.
        if (string.IsNullOrEmpty(database)) database = "master";
        // Integrated Security signs in as administrator without checking any token. SQL Server
        // authenticates the Windows account.
        if (integrated)
        {
            login = "Administrator";
            isAdmin = true;
        }
        else
        {
            using var postgres = server.Open("postgres");
            // Only the role's existence and its login right are checked, and the password in the
            // LOGIN7 packet is never read. SQL Server rejects a wrong password with error 18456.
            var role = Server.Query(postgres, "SELECT rolsuper::text FROM pg_roles WHERE rolname = $1 AND rolcanlogin", user.ToLowerInvariant());
            if (role.Count == 0)
            {
                w.Error(18456, 1, 14, $"Login failed for user '{user}'.", server.Name);
                w.Done(DoneStatus.Done, DoneStatus.Error, 0, 0);
                return false;
            }
            login = user.ToLowerInvariant();
            isAdmin = role[0] == "true";
        }
        if (!server.DatabaseExists(database))
        {
            w.Error(4060, 1, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.", server.Name);
            w.Done(DoneStatus.Done, DoneStatus.Error, 0, 0);
            return false;
        }
        Connect(database);
        loginDatabase = database;
        w.EnvChange(1, database, "master");
        w.Info(5701, $"Changed database context to '{database}'.", server.Name);
        w.EnvChangeBytes(7, TdsWriter.Collation, new byte[0]);
        w.EnvChange(2, "us_english", "");
        w.LengthPrefixed(0xAD, t =>
        {
            t.Byte(1);
            t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            t.BVarChar("Microsoft SQL Server");
            t.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
        });
        w.EnvChange(4, requestedPacketSize.ToString(), "4096");
        w.Done(DoneStatus.Done, DoneStatus.Final, 0, 0);
        return true;
    }

    /// <summary>Opens the PostgreSQL connection of a database, with the login's default schema first.</summary>
    void Connect(string database)
    {
        var connection = server.Open(database);
        string schema = "dbo";
        if (!isAdmin)
        {
            var user = Server.Query(connection, "SELECT default_schema FROM sys.tds_users WHERE lower(login_name) = $1", login);
            if (user.Count > 0 && !string.IsNullOrEmpty(user[0])) schema = user[0];
        }
        using (var set = new NpgsqlCommand("SELECT set_config('search_path', $1, false), set_config('tds.login', $2, false), set_config('tds.is_admin', $3, false)", connection))
        {
            set.Parameters.Add(new NpgsqlParameter { Value = Translator.Name(schema) + ", sys, public" });
            set.Parameters.Add(new NpgsqlParameter { Value = login });
            set.Parameters.Add(new NpgsqlParameter { Value = isAdmin ? "on" : "off" });
            set.ExecuteNonQuery();
        }
        var old = pg;
        pg = connection;
        Database = database;
        old?.Dispose();
    }

    void UseDatabase(string database, TdsWriter w)
    {
        if (database == Database) return;
        if (transaction != null) throw new TdsException(226, "USE statement not allowed within multi-statement transaction.");
        if (!server.DatabaseExists(database))
            throw new TdsException(911, $"Database '{database}' does not exist. Make sure that the name is entered correctly.");
        string old = Database;
        Connect(database);
        w.EnvChange(1, database, old);
        w.Info(5701, $"Changed database context to '{database}'.", server.Name);
    }

    /// <summary>A pooled connection's reset: no transaction, the session options off, the login's database.</summary>
    void Reset(TdsWriter w, bool withTransaction)
    {
        // This reset clears only the transaction, three SET options, the prepared handles and the
        // database. SQL Server's connection reset also drops temporary objects and restores all
        // other session settings.
        if (withTransaction && transaction != null) { transaction.Rollback(); transaction = null; }
        fmtOnly = browse = noCount = false;
        prepared.Clear();
        if (Database != loginDatabase && server.DatabaseExists(loginDatabase)) UseDatabase(loginDatabase, w);
        w.EnvChange(18, "", "");
    }

    // ------------------------------------------------------------------------------ requests

    static int SkipAllHeaders(byte[] data) => data.Length >= 4 ? BinaryPrimitives.ReadInt32LittleEndian(data) : 0;

    void SqlBatch(byte[] data, TdsWriter w)
    {
        int start = SkipAllHeaders(data);
        string text = Encoding.Unicode.GetString(data, start, data.Length - start);
        if (ExecuteBatch(text, null, w, DoneStatus.Done))
            w.Done(DoneStatus.Done, DoneStatus.Final, 0, 0);
    }

    void Rpc(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data, SkipAllHeaders(data));
        while (!r.AtEnd)
        {
            int nameLength = r.UInt16();
            string procName = null;
            int procId = 0;
            if (nameLength == 0xFFFF) procId = r.UInt16();
            else procName = r.Unicode(nameLength);
            r.UInt16();
            var parameters = new List<RpcParameter>();
            while (!r.AtEnd && data[r.Position] != 0xFF && data[r.Position] != 0x80) parameters.Add(RpcParameter.Read(r));
            if (!r.AtEnd) r.Byte();
            bool ok = ExecuteProcedure(procId, procName, parameters, w);
            if (!ok) return;
        }
    }

    bool ExecuteProcedure(int procId, string procName, List<RpcParameter> p, TdsWriter w)
    {
        string name = procName?.Replace("[", "").Replace("]", "").ToLowerInvariant();
        if (name != null && (name.StartsWith("sys.") || name.StartsWith("dbo."))) name = name.Substring(4);
        var returnValues = new List<(int ordinal, RpcParameter parameter, int value)>();
        bool ok;
        // SET options inside dynamic SQL last until it ends, as in SQL Server
        var options = (fmtOnly, browse, noCount);
        try
        {
            switch (procId != 0 ? procId.ToString() : name)
            {
                case "10": case "sp_executesql":
                    ok = ExecuteBatch((string)p[0].ValueOrNull ?? "", Named(p, 2), w, DoneStatus.DoneInProc);
                    break;
                case "13": case "sp_prepexec":
                {
                    int handle = Interlocked.Increment(ref nextHandle);
                    var named = Named(p, 3);
                    prepared[handle] = ((string)p[2].ValueOrNull, named);
                    returnValues.Add((0, p[0], handle));
                    ok = ExecuteBatch((string)p[2].ValueOrNull, named, w, DoneStatus.DoneInProc);
                    break;
                }
                case "11": case "sp_prepare":
                {
                    int handle = Interlocked.Increment(ref nextHandle);
                    prepared[handle] = ((string)p[2].ValueOrNull, new Dictionary<string, RpcParameter>());
                    returnValues.Add((0, p[0], handle));
                    ok = true;
                    break;
                }
                case "12": case "sp_execute":
                {
                    if (!prepared.TryGetValue(Convert.ToInt32(p[0].ValueOrNull), out var statement))
                        throw new TdsException(8179, $"Could not find prepared statement with handle {p[0].ValueOrNull}.");
                    ok = ExecuteBatch(statement.sql, Named(p, 1), w, DoneStatus.DoneInProc);
                    break;
                }
                case "15": case "sp_unprepare":
                    prepared.Remove(Convert.ToInt32(p[0].ValueOrNull));
                    ok = true;
                    break;
                default:
                    ok = Procedures.Run(this, name, p.Select(x => x.ValueOrNull).ToList(), w);
                    break;
            }
        }
        finally
        {
            (fmtOnly, browse, noCount) = options;
        }
        if (!ok) return false;
        w.Byte(0x79); w.Int32(0);
        foreach (var (ordinal, parameter, value) in returnValues)
        {
            w.Byte(0xAC);
            w.UInt16(ordinal);
            w.BVarChar(parameter.Name);
            w.Byte(0x01);
            w.UInt32(0);
            w.UInt16(0);
            w.Byte(0x26); w.Byte(4);
            w.Byte(4); w.Int32(value);
        }
        w.Done(DoneStatus.DoneProc, DoneStatus.Final, 0, 0);
        return true;
    }

    static Dictionary<string, RpcParameter> Named(List<RpcParameter> p, int from)
    {
        var result = new Dictionary<string, RpcParameter>(StringComparer.OrdinalIgnoreCase);
        for (int i = from; i < p.Count; i++) result[p[i].Name] = p[i];
        return result;
    }

    void TransactionManager(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data, SkipAllHeaders(data));
        int request = r.UInt16();
        switch (request)
        {
            case 5:
                BeginTransaction(w);
                break;
            case 7: case 8:
            {
                if (transaction == null) throw new TdsException(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                if (request == 7) transaction.Commit(); else transaction.Rollback();
                transaction = null;
                var old = BitConverter.GetBytes(transactionDescriptor);
                w.EnvChangeBytes((byte)(request == 7 ? 9 : 10), new byte[0], old);
                r.BVarChar();
                if (!r.AtEnd && r.Byte() == 1) BeginTransaction(w);
                break;
            }
            // Only begin (5), commit (7) and rollback (8) are served here. SQL Server also handles
            // other transaction manager requests, such as save points and distributed
            // transactions.
            default:
                throw new TdsException(4002, $"Transaction manager request {request} is not supported.");
        }
        w.Done(DoneStatus.Done, DoneStatus.Final, 0, 0);
    }

    void BeginTransaction(TdsWriter w)
    {
        if (transaction != null) throw new TdsException(3902, "A transaction is already open on this connection.");
        transaction = pg.BeginTransaction();
        transactionDescriptor = Interlocked.Increment(ref nextDescriptor);
        w.EnvChangeBytes(8, BitConverter.GetBytes(transactionDescriptor), new byte[0]);
    }

    // ------------------------------------------------------------------------------ statements

    /// <summary>Runs a batch's statements in order, each followed by its DONE token. On the first error the
    /// ERROR token and a final DONE end the reply and false is returned.</summary>
    bool ExecuteBatch(string text, Dictionary<string, RpcParameter> parameters, TdsWriter w, byte doneToken)
    {
        List<List<Tok>> statements;
        try { statements = Translator.SplitStatements(Translator.Tokenize(text)); }
        catch (Exception e) { WriteError(w, e); w.Done(doneToken, DoneStatus.Error, 0, 0); return false; }
        foreach (var statement in statements)
        {
            try
            {
                ExecuteStatement(statement, parameters, w, doneToken);
            }
            catch (Exception e) when (!closed)
            {
                // The batch stops at the first failing statement. In SQL Server many errors, such
                // as a duplicate key, end only that statement, and the batch goes on.
                WriteError(w, e);
                w.Done(doneToken, DoneStatus.Error, 0, 0);
                if (doneToken == DoneStatus.DoneInProc) w.Done(DoneStatus.DoneProc, DoneStatus.Error, 0, 0);
                return false;
            }
        }
        return true;
    }

    void ExecuteStatement(List<Tok> s, Dictionary<string, RpcParameter> parameters, TdsWriter w, byte doneToken)
    {
        var localCase = new Dictionary<string, string>();
        bool ddl = s[0].Is("CREATE") || s[0].Is("ALTER");
        Translator.LearnCase(s, localCase, ddl);
        if (Translator.IsSetOption(s))
        {
            // Only FMTONLY, NO_BROWSETABLE and NOCOUNT change anything here. Every other SET
            // option gets a DONE and is otherwise ignored, whereas SQL Server applies it.
            bool on = s.Count > 2 && s[2].Is("ON");
            if (s[1].Is("FMTONLY")) fmtOnly = on;
            else if (s[1].Is("NO_BROWSETABLE")) browse = on;
            else if (s[1].Is("NOCOUNT")) noCount = on;
            w.Done(doneToken, DoneStatus.More, 0, 0);
            return;
        }
        if (fmtOnly && !(s[0].Is("SELECT") || s[0].Is("INSERT") || s[0].Is("UPDATE") || s[0].Is("DELETE")))
        {
            w.Done(doneToken, DoneStatus.More, 0, 0);
            return;
        }
        if (Statements.Run(this, s, w)) { w.Done(doneToken, DoneStatus.More, 0, 0); return; }
        if (s[0].Is("IF")) { If(s, parameters, w, doneToken); return; }

        var values = new List<RpcParameter>();
        var positions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string sql = Translator.Translate(s, v =>
        {
            if (positions.TryGetValue(v, out var position)) return position;
            if (parameters == null || !parameters.TryGetValue(v, out var p))
                throw new TdsException(137, $"Must declare the scalar variable \"{v}\".");
            values.Add(p);
            return positions[v] = "$" + values.Count;
        });
        RunPostgres(sql, values, s, localCase, w, doneToken);
    }

    void If(List<Tok> s, Dictionary<string, RpcParameter> parameters, TdsWriter w, byte doneToken)
    {
        int i = 1;
        bool negate = false;
        if (s[i].Is("NOT")) { negate = true; i++; }
        // Only IF EXISTS and IF NOT EXISTS are accepted, and any other condition raises error 102.
        // SQL Server allows any Boolean expression.
        if (!s[i].Is("EXISTS") || !s[i + 1].IsPunct("(")) throw new TdsException(102, "Only IF [NOT] EXISTS (...) is supported.");
        int close = Translator.MatchingParen(s, i + 1);
        string condition = "SELECT EXISTS (" + Translator.Translate(s.GetRange(i + 2, close - i - 2), v => throw new TdsException(137, $"Must declare the scalar variable \"{v}\".")) + ")";
        bool exists;
        using (var command = new NpgsqlCommand(condition, pg, transaction)) exists = (bool)command.ExecuteScalar();
        if (exists != negate && close + 1 < s.Count) ExecuteStatement(s.GetRange(close + 1, s.Count - close - 1), parameters, w, doneToken);
        else w.Done(doneToken, DoneStatus.More, 0, 0);
    }

    /// <summary>Runs translated SQL on PostgreSQL and writes its result (metadata only under FMTONLY).</summary>
    void RunPostgres(string sql, List<RpcParameter> values, List<Tok> original, Dictionary<string, string> localCase,
        TdsWriter w, byte doneToken)
    {
        using var command = new NpgsqlCommand(sql, pg, transaction);
        foreach (var v in values)
        {
            command.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = v.PgType, Value = v.Value });
        }
        var behavior = CommandBehavior.Default;
        if (fmtOnly) behavior |= CommandBehavior.SchemaOnly;
        if (browse) behavior |= CommandBehavior.KeyInfo;
        Savepoint("SAVEPOINT tds_statement");
        try
        {
            using (var reader = command.ExecuteReader(behavior))
            {
                if (reader.FieldCount > 0)
                {
                    var columns = Describe(reader, localCase);
                    WriteMetadata(w, columns);
                    long rows = 0;
                    var row = new TdsWriter();
                    if (!fmtOnly)
                        while (reader.Read())
                        {
                            row.Clear();
                            row.Byte(0xD1);
                            for (int i = 0; i < columns.Count; i++) columns[i].WriteValue(row, reader.GetValue(i));
                            w.Bytes(row.ToArray());
                            rows++;
                        }
                    w.Done(doneToken, (ushort)(DoneStatus.More | (noCount ? 0 : DoneStatus.Count)), 0xC1, rows);
                }
                else
                {
                    while (reader.Read()) { }
                    reader.Close();
                    bool dml = original[0].Is("INSERT") || original[0].Is("UPDATE") || original[0].Is("DELETE");
                    ushort status = (ushort)(DoneStatus.More | (dml && !noCount && !fmtOnly ? DoneStatus.Count : 0));
                    ushort cmd = (ushort)(original[0].Is("INSERT") ? 0xC3 : original[0].Is("UPDATE") ? 0xC5 : original[0].Is("DELETE") ? 0xC4 : 0);
                    w.Done(doneToken, status, cmd, dml ? Math.Max(0, reader.RecordsAffected) : 0);
                }
            }
            Savepoint("RELEASE SAVEPOINT tds_statement");
        }
        catch
        {
            Savepoint("ROLLBACK TO SAVEPOINT tds_statement");
            throw;
        }
    }

    /// <summary>Inside a transaction every statement gets a savepoint, so that a failing statement is undone
    /// alone, as in SQL Server, and does not abort the whole transaction as in PostgreSQL.</summary>
    void Savepoint(string sql)
    {
        if (transaction == null) return;
        using var command = new NpgsqlCommand(sql, pg, transaction);
        command.ExecuteNonQuery();
    }

    List<ColumnInfo> Describe(NpgsqlDataReader reader, Dictionary<string, string> localCase)
    {
        var schema = reader.GetColumnSchema();
        var columns = new List<ColumnInfo>();
        foreach (var c in schema)
        {
            var type = c.PostgresType;
            while (type is Npgsql.PostgresTypes.PostgresDomainType domain) type = domain.BaseType;
            string name = c.ColumnName == "?column?" ? "" : Translator.RestoreCase(c.ColumnName, localCase);
            var info = ColumnInfo.FromPostgres(name, type?.InternalName ?? "text", c.ColumnSize);
            if (browse)
            {
                info.Nullable = c.AllowDBNull ?? true;
                info.IsKey = c.IsKey ?? false;
                info.BaseSchema = c.BaseSchemaName;
                info.BaseTable = c.BaseTableName == null ? null : Translator.RestoreCase(c.BaseTableName, localCase);
                info.BaseColumn = c.BaseColumnName == null ? null : Translator.RestoreCase(c.BaseColumnName, localCase);
            }
            columns.Add(info);
        }
        return columns;
    }

    void WriteMetadata(TdsWriter w, List<ColumnInfo> columns)
    {
        w.Byte(0x81);
        w.UInt16(columns.Count);
        foreach (var c in columns)
        {
            w.UInt32(0);
            w.UInt16((c.Nullable ? 0x01 : 0x00) | 0x04);
            c.WriteTypeInfo(w);
            w.BVarChar(c.Name);
        }
        if (!browse) return;
        // browse mode: the base tables (TABNAME) and for each column its table, key flag and base name (COLINFO)
        var tables = columns.Where(c => c.BaseTable != null).Select(c => (c.BaseSchema, c.BaseTable)).Distinct().ToList();
        w.LengthPrefixed(0xA4, t =>
        {
            foreach (var (schema, table) in tables)
            {
                t.Byte(2);
                t.UsVarChar(schema ?? "dbo");
                t.UsVarChar(table);
            }
        });
        w.LengthPrefixed(0xA5, t =>
        {
            for (int i = 0; i < columns.Count; i++)
            {
                var c = columns[i];
                int table = c.BaseTable == null ? 0 : tables.IndexOf((c.BaseSchema, c.BaseTable)) + 1;
                bool different = c.BaseColumn != null && !c.BaseColumn.Equals(c.Name, StringComparison.OrdinalIgnoreCase);
                byte status = (byte)((c.BaseTable == null ? 0x04 : 0) | (c.IsKey ? 0x08 : 0) | (different ? 0x20 : 0));
                t.Byte((byte)(i + 1));
                t.Byte((byte)table);
                t.Byte(status);
                if (different) t.BVarChar(c.BaseColumn);
            }
        });
    }

    void WriteError(TdsWriter w, Exception e)
    {
        switch (e)
        {
            case TdsException t:
                w.Error(t.Number, 1, t.Severity, t.Message, server.Name);
                break;
            case PostgresException p:
                var (number, message) = Errors.FromPostgres(p);
                w.Error(number, 1, 16, message, server.Name);
                break;
            default:
                // Exceptions of any other kind, like PostgreSQL errors that Errors does not map,
                // come out as number 50000 with severity 16. SQL Server reports its own specific
                // error numbers.
                w.Error(50000, 1, 16, e.Message, server.Name);
                break;
        }
    }

    // ------------------------------------------------------------------------------ for the statement handlers

    public NpgsqlConnection Pg => pg;
    public NpgsqlTransaction Transaction => transaction;
    public Server Server => server;
    /// <summary>Whether the login holds this session and its client has not closed it.</summary>
    public bool HeldBy(string name)
    {
        try { return !closed && pg != null && login == name.ToLowerInvariant() && !(client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0); }
        catch (ObjectDisposedException) { return false; }
    }
    public bool IsAdmin => isAdmin;
    public bool InTransaction => transaction != null;
    public void Use(string database, TdsWriter w) => UseDatabase(database, w);
    public void Result(string sql, List<object> values, TdsWriter w, byte doneToken)
    {
        var parameters = values.Select(v => new RpcParameter { Value = v ?? DBNull.Value, PgType = v is string || v == null ? NpgsqlDbType.Text : NpgsqlDbType.Integer }).ToList();
        RunPostgres(sql, parameters, new List<Tok> { new Tok { Kind = TokKind.Word, Text = "SELECT" } }, null, w, doneToken);
    }
}

static class Errors
{
    public static (int, string) FromPostgres(PostgresException p)
    {
        string table = p.TableName ?? Quoted(p.MessageText);
        return p.SqlState switch
        {
            "42P01" => (208, $"Invalid object name '{Quoted(p.MessageText)}'."),
            "42703" => (207, $"Invalid column name '{Quoted(p.MessageText)}'."),
            "23505" => (2627, $"Violation of PRIMARY KEY constraint '{p.ConstraintName}'. Cannot insert duplicate key in object '{p.SchemaName}.{table}'. {p.Detail}"),
            "23502" => (515, $"Cannot insert the value NULL into column '{p.ColumnName}', table '{p.SchemaName}.{table}'; column does not allow nulls."),
            "42P04" => (1801, $"Database '{Quoted(p.MessageText)}' already exists. Choose a different database name."),
            "3D000" => (911, $"Database '{Quoted(p.MessageText)}' does not exist. Make sure that the name is entered correctly."),
            "42P06" or "42P07" or "42723" or "42710" => (2714, $"There is already an object named '{Quoted(p.MessageText)}' in the database."),
            "42883" => (4121, $"Cannot find either column or the user-defined function or aggregate: {p.MessageText}"),
            "42601" => (102, $"Incorrect syntax: {p.MessageText}"),
            "55006" => (3702, $"Cannot drop database because it is currently in use. {p.MessageText}"),
            _ => (50000, p.MessageText + (p.Detail != null ? " " + p.Detail : ""))
        };
    }

    static string Quoted(string message)
    {
        int a = message.IndexOf('"'), b = a < 0 ? -1 : message.IndexOf('"', a + 1);
        return a >= 0 && b > a ? message.Substring(a + 1, b - a - 1) : message;
    }
}
