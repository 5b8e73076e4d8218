/*
 * xUnit tests for three paths between the database and files. The first is the
 * DeviceTerminalIDClass terminal registry, written to an XML file under TempAppData and mirrored
 * into the tTerminal table. The second is the row counts of DatabaseInfoCount and
 * DatabasePC.SelectCountFromTable, and the third is DatabasePC.ExportTables, which writes one
 * compressed sync.data file with the rows a terminal should receive. ReadSyncFile walks that
 * file's binary layout list by list and keeps one ID per record, so the export test can check
 * which rows reached a terminal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using IXSALIA.Industrial.Timemaster.Common;
using TMWinHelperLib.LeserdatenImport;
using Xunit;

namespace TMDatabasePCLib.Tests
{
    public class RegistryCountAndExportTests
    {
        [Fact]
        public void RegistryIsKeptInTheDatabase()
        {
            Server.NewTmwIPTerm();
            using (TempAppData appData = new TempAppData())
            using (DatabasePC database = new DatabasePC())
            {
                // The database gets the customer ID in encrypted form; the registry gets the same
                // encrypted string so that the two compare equal.
                database.StoreCustomerIDInDB(CryptMethods.LicCryptString("4711"));
                DeviceTerminalIDClass registry = new DeviceTerminalIDClass();
                registry.CustomerID = CryptMethods.LicCryptString("4711");
                // The first terminal gets a non-default enable string, so both round trips must
                // carry that field as well.
                registry.AddUniqueDeviceId("499001", 5).TerminalEnableString = "not enabled";
                registry.AddUniqueDeviceId("499002", 6);

                // With the database present, WriteToXml returns the path of the file it wrote,
                // here the one TempAppData provides.
                Assert.Equal(appData.RegistryFile, registry.WriteToXml());

                Assert.Equal(registry, DeviceTerminalIDClass.LoadNewFromXml());
                DeviceTerminalIDClass fromDb = database.GetAuthorizedTerminalsAndCustomerIdFromDB();
                Assert.Equal(registry, fromDb);
                // DecryptedCustomerID turns the stored string back into 4711.
                Assert.Equal(4711, fromDb.DecryptedCustomerID);

                // a terminal taken out of the registry leaves the table, a changed one is changed
                registry.AssignedIds = new[] { registry.AssignedIds[1] };
                registry.AssignedIds[0].TerminalID = 7;
                Assert.NotNull(registry.WriteToXml());
                Assert.Equal(registry, database.GetAuthorizedTerminalsAndCustomerIdFromDB());
                // One row is left in tTerminal after the write.
                Assert.Equal(1, Server.Scalar("SELECT COUNT(*) FROM TimeMaster.tTerminal", "TmwIPTerm"));

                // a registry without terminals empties the table
                registry.AssignedIds = null;
                // Writing still reports a path when there are no terminals at all.
                Assert.NotNull(registry.WriteToXml());
                Assert.Equal(0, Server.Scalar("SELECT COUNT(*) FROM TimeMaster.tTerminal", "TmwIPTerm"));
            }
        }

        [Fact]
        public void RegistryWithoutDatabaseIsOnlyWrittenToTheFile()
        {
            Server.DropTmwIPTerm();
            using (TempAppData appData = new TempAppData())
            {
                DeviceTerminalIDClass registry = new DeviceTerminalIDClass();
                registry.AddUniqueDeviceId("499001", 5);

                // Without the database WriteToXml returns null, yet the file is still written, as
                // the load below shows.
                Assert.Null(registry.WriteToXml());

                Assert.Equal(registry, DeviceTerminalIDClass.LoadNewFromXml());
            }
        }

        [Fact]
        public void RowsAreCounted()
        {
            Server.NewTmwIPTerm();
            // A freshly created database counts as empty.
            Assert.True(DatabasePC.DatabaseEmpty);
            using (DatabasePC database = new DatabasePC())
            {
                database.StoreStaffMasterData(Records.StaffList(Records.Staff(1, 1), Records.Staff(2, 1)), true);
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, DateTime.Today));
            }
            DatabasePCConnection connection = new DatabasePCConnection();
            DatabaseInfoCount counts = new DatabaseInfoCount();

            Assert.True(counts.Update(connection));

            // Two staff records give 2 assigned media, 2 attendance status, 2 permission and 2
            // master data rows; the single booking gives 1, and tables nothing wrote to stay 0.
            Assert.Equal(new[] { 2, 0, 0, 2, 1, 2, 2, 0, 0, 0 }, new[]
            {
                counts.CountAssignedMedia, counts.CountAttendanceBoard, counts.CountAttendanceName, counts.CountAttendanceStatus,
                counts.CountBookings, counts.CountPermissions, counts.CountStaffMasterData, counts.CountStaffInfoData,
                counts.CountTerminal, counts.CountTerminalTextData
            });
            // The connection is not left open after Update.
            Assert.False(connection.KeepServerConnectionOpen);
            Assert.Equal(2, DatabasePC.SelectCountFromTable(connection, "TimeMaster.tStaffMasterData"));
            // A table that does not exist counts as -1 instead of throwing.
            Assert.Equal(-1, DatabasePC.SelectCountFromTable(connection, "TimeMaster.tMissing"));
            Assert.False(DatabasePC.DatabaseEmpty);

            // a count that fails is -1, the others are still made
            Server.Scalar("DROP TABLE TimeMaster.tBookings", "TmwIPTerm");
            Assert.True(counts.Update(connection));
            // Only the count of the dropped table is -1; Update still returns true.
            Assert.Equal(-1, counts.CountBookings);
            Assert.Equal(18, counts.CountDatabaseTables);
            Server.DropTmwIPTerm();
            // Once the database is gone it counts as empty again.
            Assert.True(DatabasePC.DatabaseEmpty);
        }

        /// <summary>The staff IDs of each list in a sync.data file, in the order the file holds them.</summary>
        private static Dictionary<string, List<int>> ReadSyncFile(string path)
        {
            Dictionary<string, List<int>> result = new Dictionary<string, List<int>>();
            // The file is a raw deflate stream; BinaryReader then reads little-endian Int32 values
            // and length-prefixed strings from it.
            using (BinaryReader reader = new BinaryReader(new DeflateStream(File.OpenRead(path), CompressionMode.Decompress)))
            {
                // Each list begins with an Int32 record count, and each loop must consume every
                // field of a record, because the next list's count follows straight after.
                List<int> ids = result["AssignedMedia"] = new List<int>();
                // An assigned-media record starts with the staff ID, followed by 4 + 4 + 8 + 8 =
                // 24 fixed bytes.
                for (int n = reader.ReadInt32(); n > 0; n--) { ids.Add(reader.ReadInt32()); reader.ReadBytes(4 + 4 + 8 + 8); }
                ids = result["AttendanceBoard"] = new List<int>();
                // A board record puts 8 bytes before its staff ID.
                for (int n = reader.ReadInt32(); n > 0; n--) { reader.ReadBytes(8); ids.Add(reader.ReadInt32()); }
                ids = result["AttendanceBoardName"] = new List<int>();
                // A board name record holds the board ID, a string, and a byte block preceded by
                // its Int32 length.
                for (int n = reader.ReadInt32(); n > 0; n--) { ids.Add(reader.ReadInt32()); reader.ReadString(); reader.ReadBytes(reader.ReadInt32()); }
                ids = result["AttendanceStatus"] = new List<int>();
                for (int n = reader.ReadInt32(); n > 0; n--) { ids.Add(reader.ReadInt32()); reader.ReadInt32(); }
                ids = result["Permissions"] = new List<int>();
                for (int n = reader.ReadInt32(); n > 0; n--)
                {
                    // A permission record has two length-prefixed byte blocks around 15 fixed
                    // bytes, then a string and an Int32.
                    ids.Add(reader.ReadInt32()); reader.ReadBytes(reader.ReadInt32()); reader.ReadBytes(12 + 3);
                    reader.ReadBytes(reader.ReadInt32()); reader.ReadString(); reader.ReadInt32();
                }
                ids = result["Staff"] = new List<int>();
                for (int n = reader.ReadInt32(); n > 0; n--)
                {
                    // A staff record mixes two strings with 40 and 33 fixed bytes after the staff
                    // ID.
                    ids.Add(reader.ReadInt32()); reader.ReadString(); reader.ReadBytes(32 + 8); reader.ReadString(); reader.ReadBytes(32 + 1);
                }
                ids = result["StaffInfo"] = new List<int>();
                for (int n = reader.ReadInt32(); n > 0; n--) { ids.Add(reader.ReadInt32()); reader.ReadBytes(56); }
                ids = result["Bookings"] = new List<int>();
                // A booking record has 8 bytes before the staff ID and 4 + 8 + 4 + 4 = 20 after
                // it.
                for (int n = reader.ReadInt32(); n > 0; n--) { reader.ReadBytes(8); ids.Add(reader.ReadInt32()); reader.ReadBytes(4 + 8 + 4 + 4); }
                // ReadByte returns -1 only at the end, which shows the last list ends the stream
                // with nothing left over.
                Assert.Equal(-1, reader.BaseStream.ReadByte());
            }
            return result;
        }

        [Fact]
        public void TerminalGetsJustItsRows()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                // Staff 1 is given terminals value 0x1 and staff 2 is given 0x2; the export to
                // terminal 1 must pick staff 1 only.
                List<TPersonalDaten> staff = Records.StaffList(Records.Staff(1, 0x1), Records.Staff(2, 0x2));
                database.StoreStaffMasterData(staff, true);
                database.UpdateListNames(new List<TPersonalNamen> { new TPersonalNamen { StaffID = 1, Name = "A" }, new TPersonalNamen { StaffID = 2, Name = "B" } });
                database.StoreStaffInfoData(new List<TPersonalInfoDaten> { new TPersonalInfoDaten { StaffID = 1 }, new TPersonalInfoDaten { StaffID = 2 } });
                // Board 7 lists terminal 1 and board 8 lists terminal 2; board 7 holds staff 2 and
                // board 8 holds staff 1.
                database.StoreAttendanceBoardNames(new List<TTableauNamen>
                {
                    new TTableauNamen { BoardID = 7, BoardName = "Office", TerminalIDs = new List<int> { 1 } },
                    new TTableauNamen { BoardID = 8, BoardName = "Hall", TerminalIDs = new List<int> { 2 } }
                });
                database.StoreAttendanceBoardData(new List<TTableauDaten>
                {
                    new TTableauDaten { BoardID = 7, Position = 1, StaffID = 2 }, new TTableauDaten { BoardID = 8, Position = 1, StaffID = 1 }
                }, staff);
                // Bookings: staff 1 on devices 1, 2 and 3, and staff 2 on device 1.
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, DateTime.Today, 1));
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, DateTime.Today, 2));
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(2, DateTime.Today.AddHours(1), 1));
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, DateTime.Today));
            }
            // A unique temporary folder per run, removed at the end.
            string folder = Path.Combine(Path.GetTempPath(), "tmdb-export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DatabasePCConnection connection = new DatabasePCConnection();

            string file = DatabasePC.ExportTables(connection, DatabaseConstants.ImportExportTableNames, 1, folder);

            Assert.Equal(Path.Combine(folder, "sync.data"), file);
            Assert.False(connection.KeepServerConnectionOpen);
            Dictionary<string, List<int>> one = ReadSyncFile(file);
            foreach (string list in new[] { "AssignedMedia", "AttendanceStatus", "Permissions", "Staff", "StaffInfo" })
            {
                // Each per-staff list for terminal 1 holds exactly one record, that of staff 1.
                Assert.True(one[list].Count == 1 && one[list][0] == 1, list);
            }
            // Only board 7, the one listing terminal 1, is exported, along with its member, staff
            // 2.
            Assert.Equal(new List<int> { 7 }, one["AttendanceBoardName"]);
            Assert.Equal(new List<int> { 2 }, one["AttendanceBoard"]);
            // the bookings of the terminal's device while a board is shown on it, none for a terminal without a board
            Assert.Equal(new List<int> { 1, 2 }, Records.Ids(one["Bookings"], i => i));
            Assert.Empty(ReadSyncFile(DatabasePC.ExportTables(connection, DatabaseConstants.ImportExportTableNames, 3, folder))["Bookings"]);

            // With -1 the file holds every row: all four bookings, both staff members and both
            // board names.
            Dictionary<string, List<int>> all = ReadSyncFile(DatabasePC.ExportTables(connection, DatabaseConstants.ImportExportTableNames, -1, folder));
            Assert.Equal(new List<int> { 1, 1, 1, 2 }, Records.Ids(all["Bookings"], i => i));
            Assert.Equal(new List<int> { 1, 2 }, Records.Ids(all["Staff"], i => i));
            Assert.Equal(2, all["AttendanceBoardName"].Count);

            // an unwritable folder gives no file
            Assert.Equal(string.Empty, DatabasePC.ExportTables(connection, DatabaseConstants.ImportExportTableNames, 1, Path.Combine(folder, "missing")));
            // Deletes the folder together with every sync.data written into it.
            Directory.Delete(folder, true);
        }
    }
}
