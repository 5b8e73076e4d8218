/*
 * Tests how DatabasePC stores staff data in a fresh TmwIPTerm: master data, badges, permissions,
 * info, names, hours, attendance boards and terminal texts. A change to these tables raises the
 * update id returned by GetUpdateID. Each GetXFromDBSince method reads the rows changed between
 * two update ids. With its last argument true, it reads instead from the tombstone tables, which
 * keep deleted rows. In these tests, a store or update call returns false for null input or when
 * it changes nothing. Record objects come from the Records helper, and the assertions pin how
 * their values map onto the reader models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXSALIA.Industrial.Timemaster.Common;
using TMCommonLib.Data;
using TMWinHelperLib.LeserdatenImport;
using Xunit;

namespace TMDatabasePCLib.Tests
{
    public class StaffDataTests
    {
        [Fact]
        public void ConstructorAddsMissingTablesAndWidensSettings()
        {
            Server.NewTmwIPTerm();
            // Dropping these tables and narrowing tSettings.Value mimics an older database. The
            // DatabasePC constructor must bring both back.
            Server.Scalar("DROP TABLE TimeMaster.tStaffInfoData; DROP TABLE TimeMaster.tStaffInfoData_Tombstone; DROP TABLE TimeMaster.tTerminalText", "TmwIPTerm");
            Server.Scalar("ALTER TABLE TimeMaster.tSettings ALTER COLUMN Value NVARCHAR(50)", "TmwIPTerm");

            using (DatabasePC database = new DatabasePC())
            {
                string message;
                Assert.True(DatabasePCUtils.CheckTableExists("tStaffInfoData", out message));
                Assert.True(DatabasePCUtils.CheckTableExists("tStaffInfoData_Tombstone", out message));
                Assert.True(DatabasePCUtils.CheckTableExists("tTerminalText", out message));
                // The constructor widened the Value column back to 1000 characters.
                Assert.Equal(1000, Server.Scalar("SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE COLUMN_NAME = 'Value' AND TABLE_NAME = 'tSettings'", "TmwIPTerm"));

                // the new tables' triggers count changes and keep what is deleted
                database.StoreStaffInfoData(new List<TPersonalInfoDaten> { new TPersonalInfoDaten { StaffID = 5, UrlGenommen = 3 } });
                long afterInsert = database.GetUpdateID();
                // Reading from 0 up to the update id after the insert returns the new row, so the
                // insert trigger raised the counter.
                Assert.Equal(5, database.GetStaffInfoDataFromDBSince(0, afterInsert, false).Single().StaffID);
                Server.Scalar("DELETE FROM TimeMaster.tStaffInfoData", "TmwIPTerm");
                // The row was deleted with plain SQL, yet the tombstone read since afterInsert
                // returns it, with UrlGenommen 3 read back as UrlaubGenommen.
                Assert.Equal(3, database.GetStaffInfoDataFromDBSince(afterInsert, database.GetUpdateID(), true).Single().UrlaubGenommen);
                long beforeText = database.GetUpdateID();
                database.StoreTerminalTextData(new List<TTerminalText> { new TTerminalText { StaffID = 5, Text1 = "x" } }, false);
                // Terminal texts raise the update id too.
                Assert.True(database.GetUpdateID() > beforeText);
            }
        }

        [Fact]
        public void StaffImportFillsTheStaffTables()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                // The first import writes rows, so it returns true.
                Assert.True(database.StoreStaffMasterData(Records.StaffList(Records.Staff(1, 0x5), Records.Staff(2, 0x2)), true));
                long updateId = database.GetUpdateID();

                StaffMasterData staff = database.GetStaffMasterDataFromDBSince(0, updateId, false).First();
                Assert.Equal(1, staff.StaffID);
                Assert.Equal(1.5, staff.Balance);
                Assert.Equal(8, staff.SumPresence);
                Assert.Equal(30, staff.VacationEntitlement);
                Assert.Equal(12.5, staff.RemainingVacationDays);
                Assert.True(staff.ShowDailyBalancesPreviousDays);
                AssignedMedia media = database.GetAssignedMediaFromDBSince(0, updateId, false).First();
                Assert.Equal(1001, media.MediaID);
                Assert.Equal(1, media.StaffID);
                Permissions permissions = database.GetPermissionsFromDBSince(0, updateId, false).First();
                Assert.Equal(new byte[] { 5, 0, 0, 0 }, permissions.TerminalPermission.Take(4));
                Assert.Equal(256, permissions.TerminalPermission.Length);
                Assert.All(permissions.TerminalPermission.Skip(4), b => Assert.Equal(255, b));
                Assert.Equal(new byte[] { 7, 1 }, permissions.DoorOpenerPermission);
                Assert.Equal("4711", permissions.DoorOpenerCode);
                Assert.True(permissions.OfficialAbsenceAllowed);
                Assert.False(permissions.DoorOpenerAllowed);
                Assert.True(permissions.AttendanceBoardAllowed);
                // The staff member is Out on the attendance board straight after import.
                Assert.Equal((int)AttendanceBoardStatus.Out, database.GetAttendanceStatusForStaffId(2));
                // The ids come back in ascending order.
                Assert.Equal(new List<int> { 1, 2 }, database.GetStaffIds());

                // the same import changes nothing
                Assert.False(database.StoreStaffMasterData(Records.StaffList(Records.Staff(1, 0x5), Records.Staff(2, 0x2)), true));
                // The update id is unchanged, so the identical import touched no row.
                Assert.Equal(updateId, database.GetUpdateID());
                Assert.False(database.StoreStaffMasterData(null, true));

                // staff missing from the import are removed, into the tombstones
                Assert.True(database.StoreStaffMasterData(Records.StaffList(Records.Staff(1, 0x5)), true));
                Assert.Equal(new List<int> { 1 }, database.GetStaffIds());
                // Removing staff 2 puts its master row, its badge 1002 and its permissions into
                // the tombstones. All three appear after updateId.
                Assert.Equal(2, database.GetStaffMasterDataFromDBSince(updateId, database.GetUpdateID(), true).Single().StaffID);
                Assert.Equal(1002, database.GetAssignedMediaFromDBSince(updateId, database.GetUpdateID(), true).Single().MediaID);
                Assert.Equal(2, database.GetPermissionsFromDBSince(updateId, database.GetUpdateID(), true).Single().StaffID);

                // a member without a badge (MediaID -1) does not break the next import
                TPersonalDaten withoutBadge = Records.Staff(4, 0x1);
                withoutBadge.MediaID = -1;
                Assert.True(database.StoreStaffMasterData(Records.StaffList(Records.Staff(1, 0x5), withoutBadge), true));
                // The identical repeat import is asserted true as well, unlike the repeat at the
                // top of this test, and must not throw.
                Assert.True(database.StoreStaffMasterData(Records.StaffList(Records.Staff(1, 0x5), withoutBadge), true));
                Assert.Equal(new List<int> { 1, 4 }, database.GetStaffIds());
            }
        }

        [Fact]
        public void OneStaffMemberIsUpdatedAndDeleted()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                Assert.True(database.UpdateStaffMasterData(Records.Staff(3, 0x1), false));
                // Repeating the same record changes nothing. Passing a third argument of -2.25
                // does change it, and it comes back as Balance.
                Assert.False(database.UpdateStaffMasterData(Records.Staff(3, 0x1), false));
                Assert.True(database.UpdateStaffMasterData(Records.Staff(3, 0x1, -2.25), false));
                Assert.Equal(-2.25, database.GetStaffMasterDataFromDBSince(0, database.GetUpdateID(), false).Single().Balance);

                Assert.True(database.DeleteStaffMasterData(Records.Staff(3, 0x1), false));
                Assert.Empty(database.GetStaffIds());
                // After the delete, badge 1003 no longer resolves to a staff member, and the call
                // returns 0.
                Assert.Equal(0, database.GetStaffIdForMedia(1003, 0));
                // A second delete finds nothing to remove.
                Assert.False(database.DeleteStaffMasterData(Records.Staff(3, 0x1), false));
            }
        }

        [Fact]
        public void StaffValuesAreUpdated()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                List<TPersonalDaten> staff = Records.StaffList(Records.Staff(1, 0x1), Records.Staff(2, 0x1));
                database.StoreStaffMasterData(staff, true);

                Assert.True(database.UpdateUrlaubInfoInStaffMasterData(2u, 28.5f, 3f));
                Assert.False(database.UpdateUrlaubInfoInStaffMasterData(2u, 28.5f, 3f));
                // Staff id 99 is unknown, so nothing is updated.
                Assert.False(database.UpdateUrlaubInfoInStaffMasterData(99u, 1f, 1f));

                Assert.True(database.UpdateStaffShowDailyBalancePreviousDays(false));
                // All members already have false, so the second call changes nothing.
                Assert.False(database.UpdateStaffShowDailyBalancePreviousDays(false));

                // an unknown staff member is skipped
                Assert.True(database.UpdateActualHoursAndTimeAccount(new List<StaffActualHoursAndTimeAccount>
                {
                    new StaffActualHoursAndTimeAccount { StaffID = 1, ActualHours1 = TimeSpan.FromHours(7), ActualHours4 = TimeSpan.FromHours(4), ActualHours = TimeSpan.FromHours(30), TimeAccount = TimeSpan.FromHours(-1) },
                    new StaffActualHoursAndTimeAccount { StaffID = 99, ActualHours1 = TimeSpan.FromHours(1) }
                }));
                // Null input returns false.
                Assert.False(database.UpdateActualHoursAndTimeAccount(null));

                // hours of a staff member that the reader data do not know are skipped; a known new one is added
                Assert.True(database.UpdateListHours(new List<StaffActualHours>
                {
                    new StaffActualHours { StaffID = 2, ActualHours2 = TimeSpan.FromHours(6) },
                    new StaffActualHours { StaffID = 4, ActualHours3 = TimeSpan.FromHours(5) },
                    new StaffActualHours { StaffID = 98, ActualHours1 = TimeSpan.FromHours(5) }
                }, Records.StaffList(Records.Staff(1, 0), Records.Staff(2, 0), Records.Staff(4, 0))));

                // Staff 5 is not in the table yet. Storing a name adds it, as the final id list
                // shows.
                Assert.True(database.UpdateListNames(new List<TPersonalNamen>
                {
                    new TPersonalNamen { StaffID = 1, Name = "Anna" }, new TPersonalNamen { StaffID = 5, Name = "Ben" }
                }));
                // A name that is already stored changes nothing.
                Assert.False(database.UpdateListNames(new List<TPersonalNamen> { new TPersonalNamen { StaffID = 1, Name = "Anna" } }));

                List<StaffMasterData> all = database.GetStaffMasterDataFromDBSince(0, database.GetUpdateID(), false);
                StaffMasterData first = all.Single(s => s.StaffID == 1);
                Assert.Equal("Anna", first.DisplayName);
                // Time spans are stored as hours: 7 h gives PreviousDay1 7, 30 h gives SumPresence
                // 30, and -1 h gives Balance -1.
                Assert.Equal(7, first.PreviousDay1);
                Assert.Equal(4, first.PreviousDay4);
                Assert.Equal(30, first.SumPresence);
                Assert.Equal(-1, first.Balance);
                Assert.False(first.ShowDailyBalancesPreviousDays);
                StaffMasterData second = all.Single(s => s.StaffID == 2);
                Assert.Equal(28.5, second.VacationEntitlement);
                Assert.Equal(3, second.RemainingVacationDays);
                Assert.Equal(6, second.PreviousDay2);
                // Staff 4 was added by UpdateListHours because it is in the reader list. Staff 5
                // was added by UpdateListNames. Staff 98 and 99 were skipped.
                Assert.Equal(new List<int> { 1, 2, 4, 5 }, database.GetStaffIds());
            }
        }

        [Fact]
        public void StaffInfoIsStored()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                List<TPersonalInfoDaten> info = new List<TPersonalInfoDaten>
                {
                    new TPersonalInfoDaten { StaffID = 1, UrlAnsprGesamt = 30, UrlAnsprNormal = 25, UrlAnsprRestVorjahr = 2, UrlAnsprZusatz = 3, UrlAusbezahlt = 1, UrlGenommen = 10, UrlGeplant = 4.5f },
                    new TPersonalInfoDaten { StaffID = 2, UrlAnsprGesamt = 20 }
                };
                Assert.True(database.StoreStaffInfoData(info));
                // Storing the same info again changes nothing, and null is rejected.
                Assert.False(database.StoreStaffInfoData(info));
                Assert.False(database.StoreStaffInfoData(null));

                StaffInfoData first = database.GetStaffInfoDataFromDBSince(0, database.GetUpdateID(), false).First();
                // Each Url field maps to its Urlaub counterpart, and the float 4.5 keeps its
                // fraction.
                Assert.Equal(new double[] { 30, 25, 2, 3, 1, 10, 4.5 }, new double[]
                {
                    first.UrlaubAnspruchGesamt, first.UrlaubAnspruchNormal, first.UrlaubAnspruchRestVorjahr, first.UrlaubAnspruchZusatz,
                    first.UrlaubAusbezahlt, first.UrlaubGenommen, first.UrlaubGeplant
                });
            }
        }

        [Fact]
        public void AttendanceBoardsAreStored()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                List<TPersonalDaten> staff = Records.StaffList(Records.Staff(1, 0), Records.Staff(2, 0));
                database.StoreStaffMasterData(staff, true);

                // Terminal ids become bits. For {1, 10}, the bytes start 0x01, 0x02: id 1 sets the
                // lowest bit of the first byte and id 10 the second-lowest bit of the second byte.
                // Board 8 with {0} gives 0x01 in the first byte.
                Assert.True(database.StoreAttendanceBoardNames(new List<TTableauNamen>
                {
                    new TTableauNamen { BoardID = 7, BoardName = "Office", TerminalIDs = new List<int> { 1, 10 } },
                    new TTableauNamen { BoardID = 8, BoardName = "Hall", TerminalIDs = new List<int> { 0 } }
                }));
                // The order of terminal ids does not matter, and board 8 missing from this call is
                // not removed, so the result is false.
                Assert.False(database.StoreAttendanceBoardNames(new List<TTableauNamen>
                {
                    new TTableauNamen { BoardID = 7, BoardName = "Office", TerminalIDs = new List<int> { 10, 1 } }
                }));
                List<AttendanceBoardName> names = database.GetAttendanceBoardNamesFromDBSince(0, database.GetUpdateID(), false);
                Assert.Equal("Office", names[0].BoardName);
                Assert.Equal(new byte[] { 0x01, 0x02, 0x00 }, names[0].TerminalPermission.Take(3));
                Assert.Equal(new byte[] { 0x01, 0x00 }, names[1].TerminalPermission.Take(2));

                // a place whose staff member is not in the reader data is left out
                List<TTableauDaten> places = new List<TTableauDaten>
                {
                    new TTableauDaten { BoardID = 7, Position = 1, StaffID = 1 }, new TTableauDaten { BoardID = 7, Position = 2, StaffID = 2 },
                    new TTableauDaten { BoardID = 8, Position = 1, StaffID = 99 }
                };
                Assert.True(database.StoreAttendanceBoardData(places, staff));
                long stored = database.GetUpdateID();
                // The place for staff 99 is not stored, so two places remain.
                Assert.Equal(2, database.GetAttendanceBoardsFromDBSince(0, stored, false).Count);
                Assert.False(database.StoreAttendanceBoardData(null, staff));

                places.RemoveAt(1);
                places[0].StaffID = 2;
                // Dropping position 2 and moving staff 2 to position 1 is one change. The live
                // read returns the moved place, and the tombstone read returns the removed
                // position 2.
                Assert.True(database.StoreAttendanceBoardData(places, staff));
                AttendanceBoard place = database.GetAttendanceBoardsFromDBSince(stored, database.GetUpdateID(), false).Single();
                Assert.Equal(2, place.StaffID);
                Assert.Equal(2, database.GetAttendanceBoardsFromDBSince(stored, database.GetUpdateID(), true).Single().Position);
            }
        }
    }
}
