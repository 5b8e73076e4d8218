// Part of the SQL Server stand-in (see Program.cs): the T-SQL that this project sends, translated into
// PostgreSQL. Only what the project's SQL, SqlClient and the two database scripts use is covered.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

enum TokKind { Word, Quoted, Variable, String, Number, Hex, Punct }

sealed class Tok
{
    public TokKind Kind;
    public string Text;     // Word/Punct/Number/Hex: as written; Quoted: the name; Variable: with '@'; String: the value

    public bool Is(string word) => Kind == TokKind.Word && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
    public bool IsPunct(string p) => Kind == TokKind.Punct && Text == p;
    public bool IsName => Kind == TokKind.Word || Kind == TokKind.Quoted;
    public override string ToString() => Text;
}

static class Translator
{
    // ---------------------------------------------------------------- tokens and statements

    public static List<Tok> Tokenize(string sql)
    {
        var result = new List<Tok>();
        int i = 0;
        while (i < sql.Length)
        {
            char c = sql[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                while (i < sql.Length && sql[i] != '\n') i++;
                continue;
            }
            if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
            {
                int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? sql.Length : end + 2;
                continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder();
                i++;
                while (i < sql.Length)
                {
                    if (sql[i] == '\'')
                    {
                        if (i + 1 < sql.Length && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                        i++;
                        break;
                    }
                    sb.Append(sql[i++]);
                }
                result.Add(new Tok { Kind = TokKind.String, Text = sb.ToString() });
                continue;
            }
            // Double quotes are always taken as name delimiters here, regardless of
            // QUOTED_IDENTIFIER; SQL Server reads them as string delimiters when that option is
            // OFF.
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (i < sql.Length)
                {
                    if (sql[i] == close)
                    {
                        if (i + 1 < sql.Length && sql[i + 1] == close) { sb.Append(close); i += 2; continue; }
                        i++;
                        break;
                    }
                    sb.Append(sql[i++]);
                }
                result.Add(new Tok { Kind = TokKind.Quoted, Text = sb.ToString() });
                continue;
            }
            if (c == '0' && i + 1 < sql.Length && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
            {
                int start = i;
                i += 2;
                while (i < sql.Length && Uri.IsHexDigit(sql[i])) i++;
                result.Add(new Tok { Kind = TokKind.Hex, Text = sql.Substring(start + 2, i - start - 2) });
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
            {
                int start = i;
                while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                if (i < sql.Length && (sql[i] == 'e' || sql[i] == 'E'))
                {
                    i++;
                    if (i < sql.Length && (sql[i] == '+' || sql[i] == '-')) i++;
                    while (i < sql.Length && char.IsDigit(sql[i])) i++;
                }
                result.Add(new Tok { Kind = TokKind.Number, Text = sql.Substring(start, i - start) });
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
            {
                int start = i;
                i++;
                while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                string word = sql.Substring(start, i - start);
                result.Add(new Tok { Kind = c == '@' ? TokKind.Variable : TokKind.Word, Text = word });
                continue;
            }
            string two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
            if (two is "<>" or "!=" or "<=" or ">=" or "::")
            {
                result.Add(new Tok { Kind = TokKind.Punct, Text = two });
                i += 2;
                continue;
            }
            result.Add(new Tok { Kind = TokKind.Punct, Text = c.ToString() });
            i++;
        }
        return result;
    }

    static readonly HashSet<string> SetOptions = new(StringComparer.OrdinalIgnoreCase)
    {
        "FMTONLY", "NO_BROWSETABLE", "NOCOUNT", "ANSI_NULLS", "ANSI_WARNINGS", "ANSI_PADDING", "QUOTED_IDENTIFIER",
        "ARITHABORT", "CONCAT_NULL_YIELDS_NULL", "XACT_ABORT", "TEXTSIZE", "DATEFORMAT", "LANGUAGE", "TRANSACTION",
        "IMPLICIT_TRANSACTIONS", "LOCK_TIMEOUT", "DEADLOCK_PRIORITY", "ROWCOUNT", "NUMERIC_ROUNDABORT",
        "CURSOR_CLOSE_ON_COMMIT", "ANSI_NULL_DFLT_ON", "ANSI_DEFAULTS", "STATISTICS", "DATEFIRST"
    };

    /// <summary>Whether the tokens at <paramref name="at"/> begin a SET of a session option.</summary>
    public static bool IsSetOption(List<Tok> s, int at = 0) =>
        s.Count >= at + 2 && s[at].Is("SET") && s[at + 1].Kind == TokKind.Word && SetOptions.Contains(s[at + 1].Text);

    /// <summary>Splits a batch into statements: at semicolons, and before a SET of a session option. A batch that
    /// creates a trigger, function, procedure or view is one statement.</summary>
    public static List<List<Tok>> SplitStatements(List<Tok> tokens)
    {
        var result = new List<List<Tok>>();
        if (tokens.Count >= 2 && tokens[0].Is("CREATE") &&
            (tokens[1].Is("TRIGGER") || tokens[1].Is("FUNCTION") || tokens[1].Is("PROCEDURE") || tokens[1].Is("VIEW")))
        {
            result.Add(tokens);
            return result;
        }
        var current = new List<Tok>();
        int depth = 0;
        for (int i = 0; i < tokens.Count; i++)
        {
            var t = tokens[i];
            if (t.IsPunct("(")) depth++;
            if (t.IsPunct(")")) depth--;
            if (depth == 0 && t.IsPunct(";"))
            {
                if (current.Count > 0) result.Add(current);
                current = new List<Tok>();
                continue;
            }
            // Statements are split only at semicolons and before a SET of a listed option, so two
            // other statements written without a semicolon between them stay one statement,
            // whereas SQL Server separates them without one.
            if (depth == 0 && current.Count > 0 && IsSetOption(tokens, i))
            {
                result.Add(current);
                current = new List<Tok>();
            }
            current.Add(t);
        }
        if (current.Count > 0) result.Add(current);
        return result;
    }

    public static int MatchingParen(List<Tok> s, int open)
    {
        int depth = 0;
        for (int i = open; i < s.Count; i++)
        {
            if (s[i].IsPunct("(")) depth++;
            else if (s[i].IsPunct(")") && --depth == 0) return i;
        }
        throw new TdsException(102, "Incorrect syntax: unbalanced parentheses.");
    }

    // ---------------------------------------------------------------- names

    static readonly HashSet<string> Reserved = new(StringComparer.Ordinal)
    {
        "all", "analyse", "analyze", "and", "any", "array", "as", "asc", "asymmetric", "both", "case", "cast", "check",
        "collate", "column", "constraint", "create", "current_catalog", "current_date", "current_role", "current_time",
        "current_timestamp", "current_user", "default", "deferrable", "desc", "distinct", "do", "else", "end", "except",
        "false", "fetch", "for", "foreign", "from", "grant", "group", "having", "in", "initially", "intersect", "into",
        "lateral", "leading", "limit", "localtime", "localtimestamp", "not", "null", "offset", "on", "only", "or",
        "order", "placing", "primary", "references", "returning", "select", "session_user", "some", "symmetric",
        "table", "then", "to", "trailing", "true", "union", "unique", "user", "using", "variadic", "when", "where",
        "window", "with", "authorization", "binary", "collation", "concurrently", "cross", "current_schema", "freeze",
        "full", "ilike", "inner", "is", "isnull", "join", "left", "like", "natural", "notnull", "outer", "overlaps",
        "right", "similar", "tablesample", "verbose"
    };

    /// <summary>T-SQL names ignore case: in PostgreSQL every name is kept in lower case.</summary>
    public static string Name(string name)
    {
        string lower = name.ToLowerInvariant();
        if (Regex.IsMatch(lower, "^[a-z_][a-z0-9_]*$") && !Reserved.Contains(lower)) return lower;
        return "\"" + lower.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>A name kept exactly, as database names are.</summary>
    public static string ExactName(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    public static string Literal(string value) => "'" + value.Replace("'", "''") + "'";

    // ---------------------------------------------------------------- the case of result column names

    static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> KnownCase = new();

    /// <summary>Remembers how the names of a statement are written, so that result columns keep T-SQL's case.</summary>
    public static void LearnCase(IEnumerable<Tok> tokens, Dictionary<string, string> local, bool global)
    {
        foreach (var t in tokens)
        {
            if (!t.IsName || t.Text.Length == 0) continue;
            string lower = t.Text.ToLowerInvariant();
            if (lower == t.Text && t.Kind == TokKind.Word) continue;
            local?.TryAdd(lower, t.Text);
            // keywords are written in capitals; names are not learned from them
            if (global && t.Text != t.Text.ToUpperInvariant()) KnownCase[lower] = t.Text;
        }
    }

    public static string RestoreCase(string name, Dictionary<string, string> local)
    {
        if (local != null && local.TryGetValue(name, out var v)) return v;
        // A name met neither in this statement nor in any statement learned globally comes back in
        // PostgreSQL's lower case, whereas SQL Server returns a column name in the case it was
        // created with.
        return KnownCase.TryGetValue(name, out var g) ? g : name;
    }

    // ---------------------------------------------------------------- expressions and plain statements

    static readonly Dictionary<string, string> TypeMap = new(StringComparer.OrdinalIgnoreCase)
    {
        ["nvarchar"] = "varchar", ["nchar"] = "char", ["ntext"] = "text", ["datetime"] = "timestamp",
        ["datetime2"] = "timestamp", ["smalldatetime"] = "timestamp", ["bit"] = "boolean",
        ["float"] = "double precision", ["tinyint"] = "smallint", ["image"] = "bytea",
        ["uniqueidentifier"] = "uuid", ["sysname"] = "varchar(128)"
    };

    /// <summary>Translates one statement (or expression) token by token.</summary>
    /// <param name="variable">Maps a T-SQL variable to what stands for it in PostgreSQL.</param>
    public static string Translate(List<Tok> s, Func<string, string> variable)
    {
        var sb = new StringBuilder();
        string limit = null;
        var closeCount = new Stack<int>();   // paren depths at which COUNT(...) gets its cast closed
        int depth = 0;
        bool alterColumn = false;
        for (int i = 0; i < s.Count; i++)
        {
            var t = s[i];
            Tok prev = i > 0 ? s[i - 1] : null, next = i + 1 < s.Count ? s[i + 1] : null;
            switch (t.Kind)
            {
                case TokKind.Word:
                {
                    bool qualified = (prev != null && prev.IsPunct(".")) || (next != null && next.IsPunct("."));
                    if (t.Is("TOP") && prev != null && (prev.Is("SELECT") || prev.Is("DISTINCT")))
                    {
                        if (next != null && next.IsPunct("(")) { int close = MatchingParen(s, i + 1); limit = Translate(s.GetRange(i + 2, close - i - 2), variable); i = close; }
                        else { limit = next.Text; i++; }
                        continue;
                    }
                    if (t.Is("COUNT") && next != null && next.IsPunct("("))
                    {
                        Append(sb, "CAST(COUNT");
                        closeCount.Push(depth + 1);
                        continue;
                    }
                    // The keywords are dropped, so no index is made clustered, unlike SQL Server,
                    // where a clustered index orders the table's rows.
                    if (t.Is("CLUSTERED") || t.Is("NONCLUSTERED")) continue;
                    if (t.Is("INFORMATION_SCHEMA") && next != null && next.IsPunct(".") && i + 2 < s.Count)
                    {
                        Append(sb, "sys.information_schema_" + s[i + 2].Text.ToLowerInvariant());
                        i += 2;
                        continue;
                    }
                    if (t.Is("ALTER") && next != null && next.Is("COLUMN") && i + 2 < s.Count)
                    {
                        Append(sb, "ALTER COLUMN " + Name(s[i + 2].Text) + " TYPE");
                        i += 2;
                        alterColumn = true;
                        continue;
                    }
                    // NULL and NOT NULL after ALTER COLUMN are dropped, so the column's
                    // nullability is left as it was, whereas SQL Server's ALTER COLUMN sets it.
                    if (alterColumn && (t.Is("NULL") || (t.Is("NOT") && next != null && next.Is("NULL")))) { if (t.Is("NOT")) i++; continue; }
                    if (!qualified && TypeMap.TryGetValue(t.Text, out var mapped))
                    {
                        if (next != null && next.IsPunct("(") && i + 2 < s.Count && s[i + 2].Is("MAX"))
                        {
                            Append(sb, mapped == "varchar" || mapped == "char" ? "text" : mapped);
                            i = MatchingParen(s, i + 1);
                        }
                        else Append(sb, mapped);
                        continue;
                    }
                    if (!qualified && (t.Is("varbinary") || t.Is("binary")))
                    {
                        Append(sb, "bytea");
                        // The length is dropped, so varbinary(n) and binary(n) become bytea with
                        // no size limit or padding, unlike SQL Server, which enforces the length
                        // and pads binary(n) to it.
                        if (next != null && next.IsPunct("(")) i = MatchingParen(s, i + 1);
                        continue;
                    }
                    if (!qualified && (t.Is("varchar") || t.Is("char")) && next != null && next.IsPunct("(") && i + 2 < s.Count && s[i + 2].Is("MAX"))
                    {
                        Append(sb, "text");
                        i = MatchingParen(s, i + 1);
                        continue;
                    }
                    // PostgreSQL's LOCALTIMESTAMP stays at the start of the current transaction,
                    // whereas GETDATE returns the time of the call.
                    if (t.Is("GETDATE") && next != null && next.IsPunct("(")) { Append(sb, "LOCALTIMESTAMP"); i = MatchingParen(s, i + 1); continue; }
                    if (t.Is("ISNULL") && next != null && next.IsPunct("(")) { Append(sb, "COALESCE"); continue; }
                    // LENGTH counts the trailing spaces of a varchar, whereas T-SQL's LEN leaves
                    // them out.
                    if (t.Is("LEN") && next != null && next.IsPunct("(")) { Append(sb, "LENGTH"); continue; }
                    Append(sb, t.Text);
                    break;
                }
                case TokKind.Quoted:
                    Append(sb, Name(t.Text));
                    break;
                case TokKind.Variable:
                    // System functions written with @@, such as @@ROWCOUNT or @@IDENTITY, raise
                    // error 137 here instead of returning their values as in SQL Server.
                    if (t.Text.StartsWith("@@", StringComparison.Ordinal))
                        throw new TdsException(137, $"Must declare the scalar variable \"{t.Text}\".");
                    Append(sb, variable(t.Text));
                    break;
                case TokKind.String:
                    Append(sb, Literal(t.Text));
                    break;
                case TokKind.Hex:
                    Append(sb, "'\\x" + t.Text + "'::bytea");
                    break;
                case TokKind.Number:
                    Append(sb, t.Text);
                    break;
                case TokKind.Punct:
                    if (t.Text == "(") depth++;
                    if (t.Text == ")")
                    {
                        Append(sb, ")");
                        if (closeCount.Count > 0 && closeCount.Peek() == depth) { closeCount.Pop(); Append(sb, " AS int)"); }
                        depth--;
                        continue;
                    }
                    Append(sb, t.Text);
                    break;
            }
        }
        if (limit != null) sb.Append(" LIMIT ").Append(limit);
        return sb.ToString();
    }

    static void Append(StringBuilder sb, string text)
    {
        if (sb.Length > 0)
        {
            char last = sb[sb.Length - 1];
            bool glue = last == '.' || last == '(' || text == "." || text == "," || text == ")" ||
                        (text == "(" && (char.IsLetterOrDigit(last) || last == '_'));
            if (!glue) sb.Append(' ');
        }
        sb.Append(text);
    }

    // ---------------------------------------------------------------- triggers and table-valued functions

    /// <summary>CREATE TRIGGER s.n ON s.t {AFTER|FOR} INSERT[, UPDATE][, DELETE] AS BEGIN ... END: a PL/pgSQL
    /// function and one statement-level trigger per event, with transition tables named inserted and deleted.
    /// The trigger does not fire again by its own writes, and names resolve in its schema.</summary>
    public static List<string> CreateTrigger(List<Tok> s)
    {
        int i = 2;
        var (schema, name) = TwoPartName(s, ref i, null);
        Expect(s, i++, "ON");
        var (tableSchema, table) = TwoPartName(s, ref i, schema);
        schema ??= tableSchema ?? "dbo";
        if (!s[i].Is("AFTER") && !s[i].Is("FOR")) throw new TdsException(102, "Only AFTER triggers are supported.");
        i++;
        var events = new List<string>();
        while (!s[i].Is("AS"))
        {
            if (s[i].Is("INSERT") || s[i].Is("UPDATE") || s[i].Is("DELETE")) events.Add(s[i].Text.ToUpperInvariant());
            i++;
        }
        i++;
        string function = Name(schema) + "." + Name(name);
        string flag = "tds_trigger." + (schema + "_" + name).ToLowerInvariant();
        string qualifiedTable = Name(tableSchema ?? schema) + "." + Name(table);
        var body = PlpgsqlBody(s.GetRange(i, s.Count - i), null,
            "IF current_setting(" + Literal(flag) + ", true) = 'on' THEN RETURN NULL; END IF;\n" +
            "PERFORM set_config(" + Literal(flag) + ", 'on', true);\n",
            "PERFORM set_config(" + Literal(flag) + ", 'off', true);\nRETURN NULL;\n");
        var result = new List<string>
        {
            "CREATE OR REPLACE FUNCTION " + function + "() RETURNS trigger LANGUAGE plpgsql SET search_path = " +
            Name(schema) + ", sys, public AS $tds$\n" + body + "$tds$"
        };
        foreach (var e in events)
        {
            string transitions = e switch
            {
                "INSERT" => "REFERENCING NEW TABLE AS inserted",
                "UPDATE" => "REFERENCING OLD TABLE AS deleted NEW TABLE AS inserted",
                _ => "REFERENCING OLD TABLE AS deleted"
            };
            result.Add("CREATE TRIGGER " + Name(name + "_" + e) + " AFTER " + e + " ON " + qualifiedTable + " " +
                       transitions + " FOR EACH STATEMENT EXECUTE FUNCTION " + function + "()");
        }
        return result;
    }

    /// <summary>CREATE FUNCTION s.f (@p type, ...) RETURNS @t TABLE (col type, ...) AS BEGIN INSERT INTO @t SELECT ...;
    /// RETURN; END: a PL/pgSQL function returning a table.</summary>
    public static string CreateTableFunction(List<Tok> s)
    {
        int i = 2;
        var (schema, name) = TwoPartName(s, ref i, null);
        schema ??= "dbo";
        var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var declared = new List<string>();
        if (s[i].IsPunct("("))
        {
            int close = MatchingParen(s, i);
            foreach (var part in SplitTopLevel(s.GetRange(i + 1, close - i - 1)))
            {
                if (part.Count == 0) continue;
                string pg = "tds_p_" + part[0].Text.TrimStart('@').ToLowerInvariant();
                parameters[part[0].Text] = pg;
                declared.Add(pg + " " + Translate(part.GetRange(1, part.Count - 1), v => v));
            }
            i = close + 1;
        }
        Expect(s, i++, "RETURNS");
        if (s[i].Kind != TokKind.Variable) throw new TdsException(102, "Only multi-statement table-valued functions are supported.");
        string tableVariable = s[i++].Text;
        Expect(s, i++, "TABLE");
        int end = MatchingParen(s, i);
        var columns = SplitTopLevel(s.GetRange(i + 1, end - i - 1))
            .Select(c => Name(c[0].Text) + " " + Translate(c.GetRange(1, c.Count - 1), v => v));
        i = end + 1;
        Expect(s, i++, "AS");
        string body = PlpgsqlBody(s.GetRange(i, s.Count - i), tableVariable, "", "", parameters);
        return "CREATE FUNCTION " + Name(schema) + "." + Name(name) + "(" + string.Join(", ", declared) +
               ") RETURNS TABLE (" + string.Join(", ", columns) + ") LANGUAGE plpgsql SET search_path = " + Name(schema) +
               ", sys, public AS $tds$\n#variable_conflict use_column\n" + body + "$tds$";
    }

    /// <summary>Translates BEGIN ... END of a trigger or function into a PL/pgSQL block.</summary>
    static string PlpgsqlBody(List<Tok> s, string tableVariable, string prologue, string epilogue,
        Dictionary<string, string> parameters = null)
    {
        if (s.Count >= 2 && s[0].Is("BEGIN") && s[s.Count - 1].Is("END")) s = s.GetRange(1, s.Count - 2);
        var declarations = new StringBuilder();
        var statements = new StringBuilder();
        var variables = new Dictionary<string, string>(parameters ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
        string Variable(string v)
        {
            if (variables.TryGetValue(v, out var name)) return name;
            throw new TdsException(137, $"Must declare the scalar variable \"{v}\".");
        }
        foreach (var statement in SplitStatements(s))
        {
            if (statement.Count == 0) continue;
            if (statement[0].Is("SET") && statement.Count >= 2 && statement[1].Is("NOCOUNT")) continue;
            if (statement[0].Is("DECLARE"))
            {
                foreach (var part in SplitTopLevel(statement.GetRange(1, statement.Count - 1)))
                {
                    string name = "tds_v_" + part[0].Text.TrimStart('@').ToLowerInvariant();
                    variables[part[0].Text] = name;
                    declarations.Append(name).Append(' ').Append(Translate(part.GetRange(1, part.Count - 1), Variable)).Append(";\n");
                }
                continue;
            }
            if (statement[0].Is("SET") && statement.Count >= 3 && statement[1].Kind == TokKind.Variable && statement[2].IsPunct("="))
            {
                statements.Append(Variable(statement[1].Text)).Append(" := ")
                    .Append(Translate(statement.GetRange(3, statement.Count - 3), Variable)).Append(";\n");
                continue;
            }
            if (statement[0].Is("RETURN")) { statements.Append(epilogue.Length > 0 ? epilogue : "RETURN;\n"); continue; }
            if (tableVariable != null && statement.Count >= 3 && statement[0].Is("INSERT") && statement[1].Is("INTO") &&
                statement[2].Text.Equals(tableVariable, StringComparison.OrdinalIgnoreCase))
            {
                int start = 3;
                // The INSERT's column list is skipped, so the SELECT must yield its columns in the
                // order of the RETURNS TABLE definition, whereas SQL Server matches them by the
                // list.
                if (statement[start].IsPunct("(")) start = MatchingParen(statement, start) + 1;
                statements.Append("RETURN QUERY ").Append(Translate(statement.GetRange(start, statement.Count - start), Variable)).Append(";\n");
                continue;
            }
            statements.Append(Translate(statement, Variable)).Append(";\n");
        }
        return (declarations.Length > 0 ? "DECLARE\n" + declarations : "") + "BEGIN\n" + prologue + statements +
               (epilogue.Length > 0 ? epilogue : "") + "END;\n";
    }

    static (string schema, string name) TwoPartName(List<Tok> s, ref int i, string defaultSchema)
    {
        string first = s[i++].Text;
        if (i < s.Count && s[i].IsPunct(".")) { string second = s[i + 1].Text; i += 2; return (first, second); }
        return (defaultSchema, first);
    }

    static void Expect(List<Tok> s, int i, string word)
    {
        if (i >= s.Count || !s[i].Is(word)) throw new TdsException(102, $"Incorrect syntax: {word} expected.");
    }

    public static List<List<Tok>> SplitTopLevel(List<Tok> s)
    {
        var result = new List<List<Tok>> { new List<Tok>() };
        int depth = 0;
        foreach (var t in s)
        {
            if (t.IsPunct("(")) depth++;
            if (t.IsPunct(")")) depth--;
            if (depth == 0 && t.IsPunct(",")) { result.Add(new List<Tok>()); continue; }
            result[result.Count - 1].Add(t);
        }
        return result;
    }
}
