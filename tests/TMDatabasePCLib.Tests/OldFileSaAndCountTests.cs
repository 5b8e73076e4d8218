/*
 * xUnit tests for DatabasePCUtils features that work through the master database. They cover
 * attaching a TmwIPTerm database file found in the server's data folder, detecting and
 * deactivating an sa login, and counting bookings without the transferred flag. DataFolder takes
 * the data folder from master's own file list, so the test can place TmwIPTerm files next to the
 * server's files. The tests that create files or logins remove them again at the end.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TMDatabasePCLib.Tests
{
    public class OldFileSaAndCountTests
    {
        /// <summary>The folder of master's files, from sys.sp_helpfile.</summary>
        private static string DataFolder()
        {
            // Connected to master, sp_helpfile lists master's own files.
            using (SqlConnection connection = new SqlConnection(DatabasePCConnection.MasterDatabaseConnectionString))
            {
                connection.Open();
                SqlCommand command = new SqlCommand("sys.sp_helpfile", connection) { CommandType = CommandType.StoredProcedure };
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read; column 2 of sp_helpfile is the physical file
                    // name, whose directory is the data folder.
                    reader.Read();
                    return Path.GetDirectoryName(reader.GetString(2));
                }
            }
        }

        [Fact]
        public void OldDatabaseFileIsAttachedWithItsBookings()
        {
            Server.NewTmwIPTerm();
            // This booking is checked for again after the file has been attached.
            Assert.True(DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, new DateTime(2026, 12, 1, 8, 1, 0))));
            string folder = DataFolder();
            // Leftover TmwIPTerm files from earlier runs would make the existence check true too
            // soon.
            foreach (string old in Directory.GetFiles(folder, "TmwIPTerm*"))
            {
                File.Delete(old);
            }
            Assert.False(DatabasePCUtils.TmwIPTermDatabaseFileExists());
            Assert.False(DatabasePCUtils.ConnectExistingTmwIPTermDatabaseFile());
            // the stand-in's database file is a pg_dump archive (PostgreSQL of stubs/start.sh)
            Process dump = Process.Start("pg_dump", "-Fc -h /var/run/postgresql -p 5433 -U postgres -f " + Path.Combine(folder, "TmwIPTerm.mdf") + " TmwIPTerm");
            // The dump must finish with exit code 0 before its file is treated as an old database
            // file.
            dump.WaitForExit();
            Assert.Equal(0, dump.ExitCode);
            File.WriteAllText(Path.Combine(folder, "TmwIPTerm_log.ldf"), "");
            string message;
            // The live database is deleted so the file can be attached under its name.
            Assert.True(DatabasePCUtils.DeleteDatabase(out message));

            Assert.True(DatabasePCUtils.TmwIPTermDatabaseFileExists());
            // After the attach the existence check is false, and exactly one file matches
            // TmwIPTerm.mdf_* and one matches TmwIPTerm_log.ldf_*.
            Assert.True(DatabasePCUtils.ConnectExistingTmwIPTermDatabaseFile());

            Assert.False(DatabasePCUtils.TmwIPTermDatabaseFileExists());
            Assert.Single(Directory.GetFiles(folder, "TmwIPTerm.mdf_*"));
            Assert.Single(Directory.GetFiles(folder, "TmwIPTerm_log.ldf_*"));
            // The attached database holds the single unflagged booking stored at the start.
            Assert.Equal(1, DatabasePCUtils.CountNonTransferredBookingsMaster(out message));
            // the attached database's user gets its login back
            Assert.True(DatabasePCUtils.AutofixDBUser());
            // The booking at 08:01 is found when searching from midnight of that day.
            Assert.Single(new DatabasePC().GetAllBookingsSince(1, new DateTime(2026, 12, 1)));
            // Removes every TmwIPTerm file so later runs start without an old database file.
            foreach (string old in Directory.GetFiles(folder, "TmwIPTerm*"))
            {
                File.Delete(old);
            }
        }

        [Fact]
        public void SaAccountIsFoundAndDeactivated()
        {
            // Any sa login is dropped first, so the check is false and the deactivation fails with
            // the server's failed-login text in message.
            Server.Scalar("IF EXISTS (SELECT name FROM sys.server_principals WHERE name = 'sa') DROP LOGIN SA");
            Assert.False(DatabasePCUtils.IsSaAccountActivated());
            string message;
            Assert.False(DatabasePCUtils.DeactivateSaAccount(out message));
            Assert.Contains("Login failed for user 'SA'", message);

            Server.Scalar("CREATE LOGIN SA WITH PASSWORD = 'test only'");
            // the pool remembers the failed sign-in for a while
            SqlConnection.ClearAllPools();
            // The finally block drops the login even when an assertion fails.
            try
            {
                Assert.True(DatabasePCUtils.IsSaAccountActivated());
                Assert.True(DatabasePCUtils.DeactivateSaAccount(out message));
                Assert.Null(message);
                // Clearing again makes the check open a new connection rather than reuse one made
                // before the deactivation.
                SqlConnection.ClearAllPools();
                Assert.False(DatabasePCUtils.IsSaAccountActivated());
            }
            finally
            {
                Server.Scalar("DROP LOGIN SA");
            }
        }

        [Fact]
        public void UntransferredBookingsAreCounted()
        {
            Server.NewTmwIPTerm();
            // Not in a using block; it is disposed explicitly before the database is dropped.
            DatabasePC database = new DatabasePC();
            Assert.True(DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, new DateTime(2026, 12, 1, 8, 1, 0))));
            Assert.True(DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, new DateTime(2026, 12, 1, 8, 2, 0))));
            Assert.True(DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, new DateTime(2026, 12, 1, 8, 3, 0))));
            // An equal record built anew flags the 08:03 booking, so 2 of the 3 bookings stay
            // unflagged.
            database.SetTransferredFlagForBooking(Records.Booking(1, new DateTime(2026, 12, 1, 8, 3, 0)));
            string message;

            Assert.Equal(2, DatabasePCUtils.CountNonTransferredBookings(out message));
            Assert.Null(message);
            Assert.Equal(2, DatabasePCUtils.CountNonTransferredBookingsMaster(out message));
            // The connection is opened on master; the overload leaves it pointed at TmwIPTerm, as
            // the next assert checks.
            using (SqlConnection connection = new SqlConnection(DatabasePCConnection.MasterDatabaseConnectionString))
            {
                connection.Open();
                Assert.Equal(2, DatabasePCUtils.CountNonTransferredBookings(connection, out message));
                Assert.Equal("TmwIPTerm", connection.Database);
            }
            Assert.Equal(2, DatabasePC.SelectCountBookingsNotTransferred(new DatabasePCConnection()));
            database.Dispose();

            // With no database every count is 0 and message stays null, so a missing database is
            // not reported as an error.
            Server.DropTmwIPTerm();
            Assert.Equal(0, DatabasePCUtils.CountNonTransferredBookings(out message));
            Assert.Null(message);
            Assert.Equal(0, DatabasePCUtils.CountNonTransferredBookingsMaster(out message));
            Assert.Null(message);
        }
    }
}
