using System;
using System.Data.SqlClient;
using System.IO;

namespace TMDatabasePCLib.Tests
{
    /// <summary>
    /// The tests' own access to the server (the SQL Server stand-in that stubs/start.sh starts), as its
    /// administrator, and a clean TmwIPTerm made by the library from the shipped scripts.
    /// </summary>
    public static class Server
    {
        public static readonly string CreateScript = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "CreateTmwIPTermDatabase.sql"));
        public static readonly string ProceduresScript = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "CreateTmwIPTermDatabaseProcedures.sql"));

        public static object Scalar(string sql, string database = "master")
        {
            using (SqlConnection connection = new SqlConnection("Data Source=localhost; Integrated Security=True; Initial Catalog=" + database))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>No TmwIPTerm and no login timemaster.</summary>
        public static void DropTmwIPTerm()
        {
            SqlConnection.ClearAllPools();
            Scalar("IF EXISTS (SELECT name FROM sys.databases WHERE name = 'TmwIPTerm') DROP DATABASE TmwIPTerm");
            Scalar("IF EXISTS (SELECT name FROM sys.server_principals WHERE name = 'timemaster') DROP LOGIN timemaster");
        }

        /// <summary>Puts the two scripts into a new working folder, as an installation does, and makes it current.</summary>
        public static string ScriptsInWorkingFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "tmdb-scripts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "CreateTmwIPTermDatabase.sql"), CreateScript);
            File.WriteAllText(Path.Combine(folder, "CreateTmwIPTermDatabaseProcedures.sql"), ProceduresScript);
            Directory.SetCurrentDirectory(folder);
            return folder;
        }

        /// <summary>A new, empty TmwIPTerm made by DatabasePCUtils.CreateDatabase().</summary>
        public static void NewTmwIPTerm()
        {
            DropTmwIPTerm();
            ScriptsInWorkingFolder();
            if (!DatabasePCUtils.CreateDatabase())
            {
                throw new InvalidOperationException("CreateDatabase failed; see IXSALIA.log");
            }
        }
    }
}
