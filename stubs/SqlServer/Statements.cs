// Part of the SQL Server stand-in (see Program.cs): the T-SQL statements that have no PostgreSQL twin
// (databases, logins, users, triggers, table-valued functions, EXEC) and the system procedures.
using System.Diagnostics;
using Npgsql;

namespace SqlServerStandIn;

static class Statements
{
    /// <summary>Runs a statement of its own kind; false when the statement is plain SQL.</summary>
    public static bool Run(Session session, List<Tok> s, TdsWriter w)
    {
        string first = s[0].Text.ToUpperInvariant(), second = s.Count > 1 && s[1].Kind == TokKind.Word ? s[1].Text.ToUpperInvariant() : "";
        if (first == "USE") { session.Use(s[1].Text, w); return true; }
        if (first is "EXEC" or "EXECUTE") { Exec(session, s, w); return true; }
        switch (first + " " + second)
        {
            default:
                return false;
            case "CREATE DATABASE": CreateDatabase(session, s); return true;
            case "DROP DATABASE": DropDatabase(session, s[2].Text); return true;
            case "ALTER DATABASE":
                // Only SET SINGLE_USER has an effect here, and it ends the other sessions at once
                // whatever termination clause follows; any other ALTER DATABASE option is accepted
                // and ignored, unlike SQL Server, which applies it.
                if (s.Count > 4 && s[3].Is("SET") && s[4].Is("SINGLE_USER")) EndSessions(session, s[2].Text);
                return true;
            // Only the login name is used: a password and any other options are ignored, whereas
            // SQL Server applies them.
            case "CREATE LOGIN": CreateLogin(session, s[2].Text); return true;
            case "ALTER LOGIN": AlterLogin(session, s); return true;
            case "DROP LOGIN":
                RoleMustExist(session, s[2].Text, $"Cannot drop the login '{s[2].Text}', because it does not exist or you do not have permission.");
                if (session.Server.Sessions.Values.Any(other => other != session && other.HeldBy(s[2].Text)))
                    throw new TdsException(15434, $"Could not drop login '{s[2].Text}' as the user is currently logged in.");
                Execute(session, "DROP ROLE " + Role(s[2].Text));
                return true;
            case "CREATE USER": CreateUser(session, s); return true;
            case "DROP USER":
                if (Execute(session, "DELETE FROM sys.tds_users WHERE name = $1", s[2].Text) == 0)
                    throw new TdsException(15151, $"Cannot drop the user '{s[2].Text}', because it does not exist or you do not have permission.");
                return true;
            case "CREATE TRIGGER":
                foreach (var sql in Translator.CreateTrigger(s)) Execute(session, sql);
                return true;
            case "CREATE FUNCTION":
                Execute(session, Translator.CreateTableFunction(s));
                return true;
        }
    }

    static string Role(string login) => Translator.ExactName(login.ToLowerInvariant());

    public static int Execute(Session session, string sql, params object[] values)
    {
        using var command = new NpgsqlCommand(sql, session.Pg, session.Transaction);
        foreach (var v in values) command.Parameters.Add(new NpgsqlParameter { Value = v ?? DBNull.Value });
        return command.ExecuteNonQuery();
    }

    static bool RoleExists(Session session, string login) =>
        Server.Query(session.Pg, "SELECT 1 FROM pg_roles WHERE rolname = $1", login.ToLowerInvariant()).Count > 0;

    static void RoleMustExist(Session session, string login, string message)
    {
        if (!RoleExists(session, login)) throw new TdsException(15151, message);
    }

    // -------------------------------------------------------------------------- databases

    static void CreateDatabase(Session session, List<Tok> s)
    {
        if (session.InTransaction) throw new TdsException(226, "CREATE DATABASE statement not allowed within multi-statement transaction.");
        string name = s[2].Text;
        if (session.Server.DatabaseExists(name))
            throw new TdsException(1801, $"Database '{name}' already exists. Choose a different database name.");
        // Only the first string literal is used, as the file to restore; further file names are
        // ignored, whereas SQL Server attaches every listed file.
        var files = s.Where(t => t.Kind == TokKind.String).Select(t => t.Text).ToList();
        bool attach = s.Count > 2 && s[s.Count - 1].Is("ATTACH");
        using (var postgres = session.Server.Open("postgres"))
        using (var command = new NpgsqlCommand("CREATE DATABASE " + Translator.ExactName(name) + (attach ? " TEMPLATE template0" : ""), postgres))
            command.ExecuteNonQuery();
        if (!attach) return;
        // the data file of this stand-in is a pg_dump archive of a database
        try
        {
            if (files.Count == 0 || !File.Exists(files[0]))
                throw new TdsException(5120, $"Unable to open the physical file \"{(files.Count > 0 ? files[0] : "")}\". Operating system error 2: \"2(The system cannot find the file specified.)\".");
            var pg = new NpgsqlConnectionStringBuilder(session.Server.PgBase);
            var start = new ProcessStartInfo(Path.Combine(session.Server.PgBin, "pg_restore"))
            {
                RedirectStandardError = true, RedirectStandardOutput = true, UseShellExecute = false
            };
            foreach (var a in new[] { "--no-owner", "--exit-on-error", "-h", pg.Host, "-p", pg.Port.ToString(), "-U", pg.Username, "-d", name, files[0] })
                start.ArgumentList.Add(a);
            using var process = Process.Start(start);
            string errors = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0) throw new TdsException(1813, $"Could not open new database '{name}'. CREATE DATABASE is aborted. {errors.Trim()}");
            using var restored = session.Server.Open(name);
            Server.RunCatalog(restored);
        }
        catch
        {
            using var postgres = session.Server.Open("postgres");
            using var drop = new NpgsqlCommand("DROP DATABASE " + Translator.ExactName(name) + " WITH (FORCE)", postgres);
            drop.ExecuteNonQuery();
            throw;
        }
    }

    static void DropDatabase(Session session, string name)
    {
        if (session.InTransaction) throw new TdsException(226, "DROP DATABASE statement not allowed within multi-statement transaction.");
        if (!session.Server.DatabaseExists(name))
            throw new TdsException(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission.");
        if (session.Database == name)
            throw new TdsException(3702, $"Cannot drop database \"{name}\" because it is currently in use.");
        EndSessions(session, name);
        using var postgres = session.Server.Open("postgres");
        using var command = new NpgsqlCommand("DROP DATABASE " + Translator.ExactName(name) + " WITH (FORCE)", postgres);
        command.ExecuteNonQuery();
    }

    /// <summary>SINGLE_USER WITH ROLLBACK IMMEDIATE: the other sessions on the database end.</summary>
    static void EndSessions(Session session, string name)
    {
        if (!session.Server.DatabaseExists(name))
            throw new TdsException(5011, $"User does not have permission to alter database '{name}', the database does not exist, or the database is not in a state that allows access checks.");
        session.Server.EndSessionsIn(name, session);
    }

    // -------------------------------------------------------------------------- logins and users

    static void CreateLogin(Session session, string login)
    {
        if (RoleExists(session, login)) throw new TdsException(15025, $"The server principal '{login}' already exists.");
        Execute(session, "CREATE ROLE " + Role(login) + " LOGIN");
    }

    static void AlterLogin(Session session, List<Tok> s)
    {
        string login = s[2].Text;
        RoleMustExist(session, login, $"Cannot alter the login '{login}', because it does not exist or you do not have permission.");
        // Only DISABLE and ENABLE are acted on; other ALTER LOGIN clauses, such as a new password,
        // succeed without effect here, unlike SQL Server.
        if (s.Count > 3 && s[3].Is("DISABLE")) Execute(session, "ALTER ROLE " + Role(login) + " NOLOGIN");
        else if (s.Count > 3 && s[3].Is("ENABLE")) Execute(session, "ALTER ROLE " + Role(login) + " LOGIN");
    }

    static void CreateUser(Session session, List<Tok> s)
    {
        string user = s[2].Text, login = user, schema = null;
        for (int i = 3; i < s.Count; i++)
        {
            if (s[i].Is("LOGIN") && i + 1 < s.Count) login = s[i + 1].Text;
            if (s[i].Is("DEFAULT_SCHEMA") && i + 2 < s.Count) schema = s[i + 2].Text;
        }
        if (!RoleExists(session, login)) throw new TdsException(15007, $"'{login}' is not a valid login or you do not have permission.");
        if (Server.Query(session.Pg, "SELECT 1 FROM sys.tds_users WHERE name = $1::citext", user).Count > 0)
            throw new TdsException(15023, $"User, group, or role '{user}' already exists in the current database.");
        Execute(session, "INSERT INTO sys.tds_users (name, login_name, default_schema) VALUES ($1, $2, $3)",
            user, login.ToLowerInvariant(), schema ?? "dbo");
    }

    // -------------------------------------------------------------------------- EXEC and the system procedures

    static void Exec(Session session, List<Tok> s, TdsWriter w)
    {
        int i = 1;
        string name = s[i++].Text;
        while (i + 1 < s.Count && s[i].IsPunct(".")) { name += "." + s[i + 1].Text; i += 2; }
        var args = new List<object>();
        if (i < s.Count)
            foreach (var arg in Translator.SplitTopLevel(s.GetRange(i, s.Count - i)))
            {
                var value = arg.Count >= 3 && arg[0].Kind == TokKind.Variable && arg[1].IsPunct("=") ? arg[2] : arg[0];
                args.Add(value.Is("NULL") ? null : value.Kind == TokKind.Number ? int.Parse(value.Text) : value.Text);
            }
        name = name.ToLowerInvariant();
        if (name.StartsWith("sys.") || name.StartsWith("dbo.")) name = name.Substring(4);
        Procedures.Run(session, name, args, w);
    }
}

static class Procedures
{
    public static bool Run(Session session, string name, List<object> args, TdsWriter w)
    {
        object Arg(int i) => i < args.Count ? args[i] : null;
        switch (name)
        {
            case "sp_addrolemember":
            {
                string role = (Arg(0) as string), member = (Arg(1) as string);
                // Only db_owner is accepted; other fixed database roles such as db_datareader
                // exist in SQL Server but raise error 15014 here.
                if (!"db_owner".Equals(role, StringComparison.OrdinalIgnoreCase))
                    throw new TdsException(15014, $"The role '{role}' does not exist in the current database.");
                if (Statements.Execute(session, "UPDATE sys.tds_users SET is_db_owner = true WHERE name = $1::citext", member) == 0)
                    throw new TdsException(15410, $"User or role '{member}' does not exist in this database.");
                return true;
            }
            case "sp_change_users_login":
            {
                string action = (Arg(0) as string)?.Trim(), user = (Arg(1) as string);
                string login = ((Arg(2) as string) ?? user)?.ToLowerInvariant();
                bool autoFix = "Auto_Fix".Equals(action, StringComparison.OrdinalIgnoreCase);
                // Only Auto_Fix and Update_One are handled; SQL Server also accepts Report, which
                // this stub rejects with error 15286.
                if (!autoFix && !"Update_One".Equals(action, StringComparison.OrdinalIgnoreCase))
                    throw new TdsException(15286, $"Terminating this procedure. The Action '{action}' is incorrect.");
                if (Server.Query(session.Pg, "SELECT 1 FROM sys.tds_users WHERE name = $1::citext", user).Count == 0)
                    throw new TdsException(15291, $"Terminating this procedure. The User name '{user}' is absent or invalid.");
                if (Server.Query(session.Pg, "SELECT 1 FROM pg_roles WHERE rolname = $1", login).Count == 0)
                {
                    // The fourth argument is only checked for null: the new role gets no password,
                    // whereas SQL Server's Auto_Fix creates the login with that password.
                    if (!autoFix || Arg(3) == null)
                        throw new TdsException(15291, $"Terminating this procedure. The Login name '{login}' is absent or invalid.");
                    Statements.Execute(session, "CREATE ROLE " + Translator.ExactName(login) + " LOGIN");
                    w.Info(15332, $"The row for user '{user}' will be fixed by updating its login link to a new login.", session.Server.Name);
                }
                Statements.Execute(session, "UPDATE sys.tds_users SET login_name = $1 WHERE name = $2::citext", login, user);
                return true;
            }
            case "sp_helpfile":
                session.Result("SELECT * FROM sys.sp_helpfile($1)", new List<object> { session.Server.DataFolder }, w, DoneStatus.DoneInProc);
                return true;
            // Any other procedure, including system procedures that SQL Server has, raises error
            // 2812 here.
            default:
                throw new TdsException(2812, $"Could not find stored procedure '{name}'.");
        }
    }
}
