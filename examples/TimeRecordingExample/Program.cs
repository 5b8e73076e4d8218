/*
 * Sets up the time-recording database when needed, then, inside one DatabasePC session, stores two
 * staff records and their display names, inserts one booking, reads back the staff and bookings
 * changed since update ID 0, and lists the staff IDs for terminal 1. After that session is
 * disposed, it exports the sync file for terminal 1 into the temp folder through a fresh
 * DatabasePCConnection. The writes come before GetUpdateID so that the read-back window can cover
 * them. The program returns 1 only when database creation fails and 0 otherwise, even if the
 * export fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using IXSALIA.Industrial.Timemaster.Common;
using TMDatabasePCLib;
using TMWinHelperLib.LeserdatenImport;

namespace TimeRecordingExample
{
    /// <summary>
    /// Creates the time-recording database, imports two staff members and a booking, asks what changed since
    /// update ID 0 and exports the sync file of terminal 1. Run it again: it works on the database it left.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // the database scripts lie beside the program, as in an installation
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Console.WriteLine("Server: " + DatabasePCConnection.ServerDBSource);

            string message;
            // The existence check runs before CreateDatabase, so the later message reports whether
            // the database was there before this run. CreateDatabase is called in both cases.
            bool existed = DatabasePCUtils.CheckDatabaseExists(DatabasePCConnection.ServerDatabaseName, out message);
            // A false result ends the program with exit code 1 before any data is touched.
            if (!DatabasePCUtils.CreateDatabase())
            {
                Console.WriteLine("The database could not be created; see IXSALIA.log.");
                return 1;
            }
            Console.WriteLine("Database TmwIPTerm: " + (existed ? "already there" : "created"));

            using (DatabasePC database = new DatabasePC())
            {
                List<TPersonalDaten> staff = new List<TPersonalDaten>
                {
                    new TPersonalDaten { StaffID = 1, MediaID = 1001, TermBerech = 0x1, Saldo = TimeSpan.FromHours(2.5), IstZeit = TimeSpan.FromHours(8), UrlAnspr = 30, UrlRest = 12 },
                    new TPersonalDaten { StaffID = 2, MediaID = 1002, TermBerech = 0x3, Saldo = TimeSpan.FromHours(-1), IstZeit = TimeSpan.FromHours(6), UrlAnspr = 28, UrlRest = 3 }
                };
                // A false result from StoreStaffMasterData is printed as "no change".
                Console.WriteLine("Staff stored: " + (database.StoreStaffMasterData(staff, true) ? "yes" : "no change"));
                database.UpdateListNames(new List<TPersonalNamen>
                {
                    new TPersonalNamen { StaffID = 1, Name = "Anna Berg" }, new TPersonalNamen { StaffID = 2, Name = "Carl Diehl" }
                });

                // The booking is stamped at 08:00 today on device 1. On a rerun the same day,
                // MediaID 1001, the default MediaType, this timestamp and device 1 all match, so
                // the booking equals the stored one under TimeBooking.Equals. On a later day it is
                // a new booking.
                TimeBooking booking = new TimeBooking { StaffID = 1, MediaID = 1001, DeviceID = 1, BookingType = 1, BookingTimestamp = DateTime.Today.AddHours(8) };
                // The conditional operator evaluates BookingExistsAlreadyInDatabase only when the
                // insert returns false, which separates a duplicate from any other failure.
                Console.WriteLine("Booking inserted: " + (DatabasePC.InsertBookingIntoDatabase(booking)
                    ? "yes" : database.BookingExistsAlreadyInDatabase(booking) ? "no, it is there already" : "no"));

                // One update ID is read once and passed as the upper bound to both queries, so the
                // staff list and the booking list cover the same window.
                long updateId = database.GetUpdateID();
                Console.WriteLine("Changes since update ID 0 (now " + updateId + "):");
                foreach (StaffMasterData member in database.GetStaffMasterDataFromDBSince(0, updateId, false))
                {
                    Console.WriteLine(string.Format("  staff {0} {1}: balance {2} h, vacation {3} days", member.StaffID, member.DisplayName, member.Balance, member.RemainingVacationDays));
                }
                // Only the first table of the returned DataSet is read, and its columns are looked
                // up by the names StaffID, BookingTimestamp and DeviceID.
                foreach (DataRow row in database.GetAllBookingsSince(0, updateId, false).Tables[0].Rows)
                {
                    Console.WriteLine(string.Format("  booking of staff {0} at {1:yyyy-MM-dd HH:mm} on terminal {2}", row["StaffID"], row["BookingTimestamp"], row["DeviceID"]));
                }
                Console.WriteLine("  staff for terminal 1: " + string.Join(", ", database.GetStaffIDsAuthorizedForTerminal(1, false)));
            }

            // The export runs after the session above has been disposed, on its own new
            // connection. It writes the tables in DatabaseConstants.ImportExportTableNames for
            // terminal 1.
            string file = DatabasePC.ExportTables(new DatabasePCConnection(), DatabaseConstants.ImportExportTableNames, 1, Path.GetTempPath());
            // An empty path signals a failed export. The FileInfo is built only when the path is
            // non-empty, because the conditional operator evaluates just one branch.
            Console.WriteLine(file.Length > 0 ? "Sync file of terminal 1: " + file + " (" + new FileInfo(file).Length + " bytes)" : "The sync file could not be written.");
            return 0;
        }
    }
}
