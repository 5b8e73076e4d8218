/*
 * Exercises DatabasePC's terminal synchronisation on a fresh TmwIPTerm database per test: which
 * staff and attendance boards each terminal gets, and which rows changed or were deleted between
 * two update ids. Each test stores data through DatabasePC and reads GetUpdateID before and after
 * to get window bounds. Some tests delete rows directly with Server.Scalar, after which the rows
 * are read back from tombstones. The boolean passed to the getters selects deleted rows for staff
 * and boards, and narrows bookings to recent ones, as the assertions show.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IXSALIA.Industrial.Timemaster.Common;
using TMWinHelperLib.LeserdatenImport;
using Xunit;

namespace TMDatabasePCLib.Tests
{
    public class SyncTests
    {
        /// <summary>Staff 1 may use terminals 1 and 3, staff 2 terminal 2; board 7 shows on terminals 2 and 9 and
        /// holds staff 3, board 8 shows on terminal 3.</summary>
        private static DatabasePC Terminals()
        {
            Server.NewTmwIPTerm();
            DatabasePC database = new DatabasePC();
            // The masks give one bit per terminal from the lowest: 0x5 (binary 101) sets bits 0
            // and 2 for terminals 1 and 3, and 0x2 (binary 10) sets bit 1 for terminal 2; staff 3
            // gets no terminal bit.
            List<TPersonalDaten> staff = Records.StaffList(Records.Staff(1, 0x5), Records.Staff(2, 0x2), Records.Staff(3, 0));
            // With true, staff missing from a later list are deleted, which the test below relies
            // on when it stores the list again without staff 2.
            database.StoreStaffMasterData(staff, true);
            // with a permission of only four bytes the terminals past 32 are not allowed
            Server.Scalar("UPDATE TimeMaster.tPermissions SET TerminalPermission = 0x00000000 WHERE StaffID = 3", "TmwIPTerm");
            database.StoreAttendanceBoardNames(new List<TTableauNamen>
            {
                new TTableauNamen { BoardID = 7, BoardName = "Office", TerminalIDs = new List<int> { 2, 9 } },
                new TTableauNamen { BoardID = 8, BoardName = "Hall", TerminalIDs = new List<int> { 3 } }
            });
            // Staff 3 reaches terminals 2 and 9 only through this entry, since its own permission
            // is zeroed above.
            database.StoreAttendanceBoardData(new List<TTableauDaten> { new TTableauDaten { BoardID = 7, Position = 1, StaffID = 3 } }, staff);
            return database;
        }

        [Fact]
        public void TerminalsGetTheirStaffAndBoards()
        {
            using (DatabasePC database = Terminals())
            {
                Assert.Equal(new List<int> { 1 }, database.GetStaffIDsAuthorizedForTerminal(1, false));
                Assert.Equal(new List<int> { 2 }, database.GetStaffIDsAuthorizedForTerminal(2, false));
                // Terminal 4 would be bit 3, which neither mask sets, so it has no staff.
                Assert.Empty(database.GetStaffIDsAuthorizedForTerminal(4, false));
                // bytes 4 to 255 of an imported permission are all set
                Assert.Equal(new List<int> { 1, 2 }, database.GetStaffIDsAuthorizedForTerminal(40, false).OrderBy(i => i).ToList());
                // Terminal 9 has no staff permission; board 7 reaches it only through the board's
                // TerminalIDs list.
                Assert.Equal(new List<int> { 7 }, database.GetBoardIDsAuthorizedForTerminal(9, false));
                Assert.Equal(new List<int> { 8 }, database.GetBoardIDsAuthorizedForTerminal(3, false));
                // Terminal 2 combines staff 2 from its permission bit with staff 3 from board 7;
                // the result is sorted so the query's row order does not matter.
                Assert.Equal(new List<int> { 2, 3 }, database.GetAuthorizedOrDisplayedStaffIDs(2).OrderBy(i => i).ToList());
                // Board 8 is shown on terminal 3 but holds no staff, so only staff 1 from the mask
                // appears.
                Assert.Equal(new List<int> { 1 }, database.GetAuthorizedOrDisplayedStaffIDs(3));
                // With true the getters return deleted rows, and nothing has been deleted yet.
                Assert.Empty(database.GetStaffIDsAuthorizedForTerminal(2, true));
                Assert.Empty(database.GetDeletedAuthorizedOrDisplayedStaffIDs(2));

                // Storing a list without staff 2 removes it and leaves a tombstone; board 8 is
                // deleted with plain SQL, bypassing DatabasePC.
                database.StoreStaffMasterData(Records.StaffList(Records.Staff(1, 0x5), Records.Staff(3, 0)), true);
                Server.Scalar("DELETE FROM TimeMaster.tAttendanceName WHERE BoardID = 8", "TmwIPTerm");

                // Staff 2 comes back from its tombstone with its old permission for terminal 2,
                // and board 8 as deleted for terminal 3; board 7 still exists, so it is not
                // reported as deleted.
                Assert.Equal(new List<int> { 2 }, database.GetStaffIDsAuthorizedForTerminal(2, true));
                Assert.Equal(new List<int> { 8 }, database.GetBoardIDsAuthorizedForTerminal(3, true));
                Assert.Empty(database.GetBoardIDsAuthorizedForTerminal(2, true));
                // staff 2's permission is in its tombstone; staff 3 still shows on board 7
                Assert.Equal(new List<int> { 2 }, database.GetDeletedAuthorizedOrDisplayedStaffIDs(2));
                // Staff 2 has left the live result, leaving only staff 3 through board 7.
                Assert.Equal(new List<int> { 3 }, database.GetAuthorizedOrDisplayedStaffIDs(2));
            }
        }

        [Fact]
        public void ChangesSinceAnUpdateIdAreHandedOut()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                // The counter moves up with each store that changes rows, so ids read around a
                // store bound the rows it touched.
                long start = database.GetUpdateID();
                database.StoreStaffMasterData(Records.StaffList(Records.Staff(1, 1)), true);
                long first = database.GetUpdateID();
                Assert.True(first > start);
                // Staff 1 is stored again unchanged and is expected outside the first-to-second
                // window, so an unchanged row keeps its update id.
                database.StoreStaffMasterData(Records.StaffList(Records.Staff(1, 1), Records.Staff(2, 1)), true);
                database.StoreStaffInfoData(new List<TPersonalInfoDaten> { new TPersonalInfoDaten { StaffID = 2 } });
                database.StoreAttendanceBoardNames(new List<TTableauNamen> { new TTableauNamen { BoardID = 4, BoardName = "B" } });
                database.StoreAttendanceBoardData(new List<TTableauDaten> { new TTableauDaten { BoardID = 4, Position = 1, StaffID = 2 } },
                    Records.StaffList(Records.Staff(1, 1), Records.Staff(2, 1)));
                long second = database.GetUpdateID();
                Assert.True(second > first);

                // Each getter returns only rows changed inside the window: staff 2 with its
                // medium, permission and info, board 4, and its entry for staff 2 fall in the
                // second window, staff 1 in the first.
                Assert.Equal(new List<int> { 2 }, Records.Ids(database.GetStaffMasterDataFromDBSince(first, second, false), s => s.StaffID));
                Assert.Equal(new List<int> { 1 }, Records.Ids(database.GetStaffMasterDataFromDBSince(start, first, false), s => s.StaffID));
                Assert.Equal(new List<int> { 1002 }, Records.Ids(database.GetAssignedMediaFromDBSince(first, second, false), m => m.MediaID));
                Assert.Equal(new List<int> { 2 }, Records.Ids(database.GetPermissionsFromDBSince(first, second, false), p => p.StaffID));
                Assert.Equal(new List<int> { 2 }, Records.Ids(database.GetStaffInfoDataFromDBSince(first, second, false), s => s.StaffID));
                Assert.Equal(new List<int> { 4 }, Records.Ids(database.GetAttendanceBoardNamesFromDBSince(first, second, false), b => b.BoardID));
                Assert.Equal(new List<int> { 2 }, Records.Ids(database.GetAttendanceBoardsFromDBSince(first, second, false), b => b.StaffID));
                // A window above the last change yields nothing.
                Assert.Empty(database.GetStaffMasterDataFromDBSince(second, second + 100, false));

                // a deleted board name is handed out from its tombstone
                Server.Scalar("DELETE FROM TimeMaster.tAttendanceName", "TmwIPTerm");
                // GetUpdateID is read after the delete so the tombstone's id lies inside the
                // window.
                Assert.Equal(new List<int> { 4 }, Records.Ids(database.GetAttendanceBoardNamesFromDBSince(second, database.GetUpdateID(), true), b => b.BoardID));
            }
        }

        [Fact]
        public void BookingsChangedSinceAnUpdateId()
        {
            // older than the last month
            DateTime day = DateTime.Today.AddMonths(-2).AddHours(8);
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                // InsertBookingIntoDatabase is static; this booking comes before first, so it lies
                // outside the first window.
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, day));
                long first = database.GetUpdateID();
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, day.AddHours(1)));
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, day.AddHours(2)));
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(2, day.AddHours(3)));
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(2, DateTime.Now.AddMinutes(-1)));
                long second = database.GetUpdateID();

                // Four bookings follow first and five follow zero; with true only the booking a
                // minute old is left, since the other three are two months old.
                Assert.Equal(4, database.GetAllBookingsSince(first, second, false).Tables[0].Rows.Count);
                Assert.Equal(5, database.GetAllBookingsSince(0, second, false).Tables[0].Rows.Count);
                Assert.Single(database.GetAllBookingsSince(first, second, true).Tables[0].Rows.Cast<DataRow>());
                // With one row per staff, rows come ordered by StaffID, and staff 1's latest of
                // three is day plus two hours; with two per staff, staff 1 gives 2 and staff 2
                // gives both of its 2, 4 in all.
                DataTable last = database.GetLastBookingsPerStaffSince(0, second, 1).Tables[0];
                Assert.Equal(day.AddHours(2), last.Rows[0]["BookingTimestamp"]);
                Assert.Equal(new[] { 1, 2 }, last.Rows.Cast<DataRow>().Select(r => (int)r["StaffID"]));
                Assert.Equal(4, database.GetLastBookingsPerStaffSince(0, second, 2).Tables[0].Rows.Count);

                // Deleting staff 2's two bookings by SQL leaves tombstones with ids above second:
                // both are listed, true keeps only the recent one, and the window ending at second
                // holds none.
                Server.Scalar("DELETE FROM TimeMaster.tBookings WHERE StaffID = 2", "TmwIPTerm");
                Assert.Equal(2, database.GetAllDeletedBookingsSince(second, database.GetUpdateID(), false).Tables[0].Rows.Count);
                Assert.Single(database.GetAllDeletedBookingsSince(second, database.GetUpdateID(), true).Tables[0].Rows.Cast<DataRow>());
                Assert.Empty(database.GetAllDeletedBookingsSince(0, second, false).Tables[0].Rows.Cast<DataRow>());
            }
        }

        [Fact]
        public void TerminalKeepsItsOwnUpdateId()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                // The terminal row is inserted by SQL with UpdateID 0, so SetUpdateIDForTerminal
                // has an existing row to change.
                Server.Scalar("INSERT INTO TimeMaster.tTerminal (uniqueDeviceID, TerminalID, UpdateID) VALUES (499001, 5, 0)", "TmwIPTerm");
                long before = database.GetUpdateID();

                // The value goes into the terminal's own row and leaves the database counter at
                // before.
                Assert.True(database.SetUpdateIDForTerminal(5, 42));

                Assert.Equal(42, database.GetLastUpdateIDForTerminal(5));
                Assert.Equal(before, database.GetUpdateID());
                // Terminal 6 has no row: setting returns false and reading gives 0.
                Assert.False(database.SetUpdateIDForTerminal(6, 1));
                Assert.Equal(0, database.GetLastUpdateIDForTerminal(6));
            }
        }
    }
}
