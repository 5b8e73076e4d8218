/*
 * Integration tests against a live server, reached through the helper Server as administrator by
 * integrated security. The first two tests drive SqlScriptExecuter directly. A script is split
 * into batches at GO lines and the batches run in order. A failing batch throws and stops the
 * script, and batches that ran before it stay committed. The other tests go through
 * DatabasePCUtils to create TmwIPTerm from files in the working folder or from script strings, to
 * check databases and tables, and to delete the database together with its login. Each of those
 * tests first drops or recreates TmwIPTerm.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace TMDatabasePCLib.Tests
{
    public class ScriptAndDatabaseTests
    {
        [Fact]
        public void ScriptRunsItsBatchesAndCountsThem()
        {
            // A ScriptTest left over from an earlier aborted run would make the script's CREATE
            // DATABASE fail, so it is dropped first.
            Server.Scalar("IF EXISTS (SELECT name FROM sys.databases WHERE name = 'ScriptTest') DROP DATABASE ScriptTest");
            string file = Path.GetTempFileName();
            // only a line of its own, in any case, ends a batch; a GO inside a name or a string does not
            File.WriteAllText(file, "CREATE DATABASE ScriptTest\nGO\nUSE ScriptTest\nGO\nCREATE TABLE t (a int, CATEGORY nvarchar(10))\ngo\n" +
                "INSERT INTO t VALUES (1, 'GOLD');\nINSERT INTO t VALUES (2, 'GOLD')\nGO\n\nGO\n");
            try
            {
                SqlScriptExecuter executer = new SqlScriptExecuter(DatabasePCConnection.MasterDatabaseConnectionString);
                // The script has five separator lines, counting the lowercase go. They give four
                // non-empty batches: CREATE DATABASE, USE, CREATE TABLE, and the two INSERTs
                // together. The empty batches after the last two GO lines are not counted, so the
                // result is 4 and not 6.
                Assert.Equal(4, executer.Execute(file));
                // The executer connects to master, so two rows in ScriptTest.t show that the USE
                // batch took effect for the batches after it.
                Assert.Equal(2, Server.Scalar("SELECT COUNT(*) FROM t", "ScriptTest"));
            }
            finally
            {
                File.Delete(file);
                // Pooled connections can still be sitting in ScriptTest, and DROP DATABASE fails
                // while a session uses the database, so the pools are cleared first.
                SqlConnection.ClearAllPools();
                Server.Scalar("DROP DATABASE ScriptTest");
            }
        }

        [Fact]
        public void FailingBatchStopsTheScriptAndEmptyScriptFails()
        {
            Server.Scalar("IF EXISTS (SELECT name FROM sys.databases WHERE name = 'ScriptTest') DROP DATABASE ScriptTest");
            SqlScriptExecuter executer = new SqlScriptExecuter(DatabasePCConnection.MasterDatabaseConnectionString);
            try
            {
                // The fifth batch inserts into a table that does not exist. The SqlException must
                // reach the caller instead of being caught inside ExecuteSQLString.
                Assert.Throws<SqlException>(() => executer.ExecuteSQLString(
                    "CREATE DATABASE ScriptTest\nGO\nUSE ScriptTest\nGO\nCREATE TABLE t (a int)\nGO\nINSERT INTO t VALUES (1)\nGO\n" +
                    "INSERT INTO missing VALUES (1)\nGO\nINSERT INTO t VALUES (2)\nGO"));
                // One row means the first INSERT was not rolled back and the batch after the
                // failing one never ran.
                Assert.Equal(1, Server.Scalar("SELECT COUNT(*) FROM t", "ScriptTest"));
            }
            finally
            {
                SqlConnection.ClearAllPools();
                Server.Scalar("DROP DATABASE ScriptTest");
            }

            // Assert.Throws needs the exact type Exception here. Because " GO " with surrounding
            // blanks still counts as a separator, this script has no command at all.
            Exception empty = Assert.Throws<Exception>(() => executer.ExecuteSQLString(" \nGO\n GO "));
            Assert.Equal("No commands found", empty.Message);
        }

        [Fact]
        public void CreateDatabaseFromTheShippedScripts()
        {
            // DropTmwIPTerm also removes the login timemaster, so creation starts from nothing.
            Server.DropTmwIPTerm();
            // Each call makes a fresh folder and makes it current, and the parameterless
            // CreateDatabase reads both scripts from there.
            string folder = Server.ScriptsInWorkingFolder();

            Assert.True(DatabasePCUtils.CreateDatabase());

            Assert.True(DatabasePCUtils.DatabaseCreated);
            // After a successful run both script files are gone from the working folder.
            Assert.False(File.Exists(Path.Combine(folder, "CreateTmwIPTermDatabase.sql")));
            Assert.False(File.Exists(Path.Combine(folder, "CreateTmwIPTermDatabaseProcedures.sql")));
            DatabasePCConnection connection = new DatabasePCConnection();
            Assert.Equal(DatabaseConstants.PCTableNames.Length, DatabasePC.CountDatabaseTables(connection));
            // The procedures script creates six functions, so the count also shows that it ran.
            Assert.Equal(6, DatabasePC.CountDatabaseFunctions(connection));
            foreach (string table in DatabaseConstants.PCTableNames)
            {
                string message;
                Assert.True(DatabasePCUtils.CheckTableExists(table, out message), table);
            }
            // On a freshly initialised database the update counter starts at 0.
            Assert.Equal(0L, new DatabasePC().GetUpdateID());
        }

        [Fact]
        public void CreateDatabaseFromStringsInSteps()
        {
            Server.DropTmwIPTerm();
            string message;

            // This overload takes only the creation script. A null message means success.
            Assert.True(DatabasePCUtils.CreateDatabase(Server.CreateScript, out message));
            Assert.Null(message);
            // No functions yet, so this overload does not run the procedures script; that takes
            // the separate call below.
            Assert.Equal(0, DatabasePC.CountDatabaseFunctions(new DatabasePCConnection()));
            Assert.True(DatabasePCUtils.CreateDatabaseProcedures(Server.ProceduresScript, out message));
            Assert.True(DatabasePCUtils.InitializeTables());

            Assert.Equal(6, DatabasePC.CountDatabaseFunctions(new DatabasePCConnection()));
            // InitializeTables adds exactly one tSynchronization row, with UpdateKey 1.
            Assert.Equal(1, Server.Scalar("SELECT COUNT(*) FROM TimeMaster.tSynchronization WHERE UpdateKey = 1", "TmwIPTerm"));
            // a second row for the update counter breaks its key
            Assert.False(DatabasePCUtils.InitializeTables());
        }

        [Fact]
        public void CreateDatabaseLeavesAnExistingOneAlone()
        {
            Server.NewTmwIPTerm();
            Server.Scalar("INSERT INTO TimeMaster.tSettings VALUES (1, 'kept')", "TmwIPTerm");
            string message;

            // TmwIPTerm already exists, so neither script runs. The invalid second argument
            // therefore causes no error, and the row in tSettings survives.
            Assert.True(DatabasePCUtils.CreateDatabase(Server.CreateScript, "this is no SQL", out message));

            Assert.Null(message);
            Assert.Equal("kept", Server.Scalar("SELECT Value FROM TimeMaster.tSettings WHERE ValueKey = 1", "TmwIPTerm"));
        }

        [Fact]
        public void FailingScriptIsReported()
        {
            Server.DropTmwIPTerm();
            string message;

            // The first batch creates the database and the second one fails, so the call returns
            // false with a message.
            Assert.False(DatabasePCUtils.CreateDatabase("CREATE DATABASE TmwIPTerm\nGO\nCREATE TABLE (", Server.ProceduresScript, out message));

            Assert.False(string.IsNullOrEmpty(message));
            // The database made by the first batch is not removed after the later failure.
            Assert.True(DatabasePCUtils.CheckDatabaseExists("TmwIPTerm"));
            // An incomplete procedures script is reported the same way: false and a non-empty
            // message.
            Assert.False(DatabasePCUtils.CreateDatabaseProcedures("CREATE FUNCTION", out message));
            Assert.False(string.IsNullOrEmpty(message));
        }

        [Fact]
        public void ExistenceChecksSeeTheDatabase()
        {
            Server.NewTmwIPTerm();
            string message;

            Assert.True(DatabasePCUtils.CheckDatabaseExists("TmwIPTerm"));
            Assert.True(DatabasePCUtils.CheckDatabaseExists("TmwIPTerm", out message));
            using (SqlConnection connection = new SqlConnection(DatabasePCConnection.MasterDatabaseConnectionString))
            {
                connection.Open();
                // This overload works on a connection the caller has already opened to master.
                Assert.False(DatabasePCUtils.CheckDatabaseExists(connection, "Missing", out message));
            }
            Assert.Contains("TmwIPTerm", DatabasePCUtils.GetDatabaseNames());

            // With no database argument, the table check finds tables of TmwIPTerm.
            Assert.True(DatabasePCUtils.CheckTableExists("tStaffMasterData", out message));
            Assert.False(DatabasePCUtils.CheckTableExists("tMissing", out message));
        }

        [Fact]
        public void DeleteDatabaseRemovesDatabaseAndLogin()
        {
            Server.NewTmwIPTerm();
            string message;
            // a session of the login keeps the login, and so the database
            using (SqlConnection loggedIn = new SqlConnection(DatabasePCConnection.ServerConnectionString))
            {
                loggedIn.Open();
                Assert.False(DatabasePCUtils.DeleteDatabase(out message));
                Assert.True(DatabasePCUtils.CheckDatabaseExists("TmwIPTerm"));
            }
            // an open connection on the database does not keep it
            SqlConnection open = new SqlConnection(DatabasePCConnection.TmwIPTermDatabaseConnectionString);
            open.Open();

            // The database is dropped even though the connection opened above is still open on it.
            Assert.True(DatabasePCUtils.DeleteDatabase(out message));

            Assert.Null(message);
            Assert.False(DatabasePCUtils.CheckDatabaseExists("TmwIPTerm"));
            // The login timemaster is removed together with the database.
            Assert.DoesNotContain("timemaster", DatabasePCUtils.GetAllDatabaseLoginsKnownByLoggedInUser(out message));
            Assert.False(DatabasePCUtils.DatabaseLoginTimemasterExistsOrCanNotBeDetermined(out message));
            open.Dispose();

            // nothing left to delete is no failure
            Assert.True(DatabasePCUtils.DeleteDatabase(out message));
        }
    }
}
