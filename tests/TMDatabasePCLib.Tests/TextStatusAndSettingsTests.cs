/*
 * Tests the DatabasePC parts that hold terminal texts, staff attendance status and key-value
 * settings, each test on a fresh TmwIPTerm database. Each store of texts replaces all texts. A
 * text's date decides whether it is kept and whether it is shown every day. Status changes are
 * read back by update-id window, like the sync data. Settings read from tSettings fall back to
 * defaults when a key is missing or its value cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using IXSALIA.Industrial.Timemaster.Common;
using TMWinHelperLib.LeserdatenImport;
using Xunit;

namespace TMDatabasePCLib.Tests
{
    public class TextStatusAndSettingsTests
    {
        [Fact]
        public void TerminalTextsAreStoredAndRead()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                DateTime soon = DateTime.Today.AddDays(3);
                // Tag, Monat and Jahr are set from soon's day, month and year; the text for staff
                // 1 sets none of them and so is an every-day text.
                List<TTerminalText> texts = new List<TTerminalText>
                {
                    new TTerminalText { StaffID = 1, Text1 = "every day", Text4 = "4" },
                    new TTerminalText { StaffID = 2, Tag = (uint)soon.Day, Monat = (uint)soon.Month, Jahr = (uint)soon.Year, Text2 = "soon" },
                    new TTerminalText { StaffID = 3, Tag = 1, Monat = 1, Jahr = 2001, Text1 = "long ago" },
                    // no such day: shown every day
                    new TTerminalText { StaffID = 4, Tag = 31, Monat = 2, Jahr = 2030, Text1 = "bad date" }
                };

                // With true only relevant texts are kept: the one dated long past is dropped,
                // while the undated one and the one with an impossible date stay as every-day
                // texts.
                Assert.True(database.StoreTerminalTextData(texts, true));

                List<TerminalText> stored = database.GetTerminTextDataFromDB().OrderBy(t => t.StaffId).ToList();
                Assert.Equal(new List<int> { 1, 2, 4 }, stored.Select(t => t.StaffId).ToList());
                Assert.True(stored[0].AtEveryDay);
                // An every-day text stores SqlDateTime.MinValue as its date rather than null.
                Assert.Equal(SqlDateTime.MinValue.Value, stored[0].Date);
                Assert.Equal("4", stored[0].Text4);
                Assert.False(stored[1].AtEveryDay);
                // The dated text reads back as soon, a date at midnight.
                Assert.Equal(soon, stored[1].Date);
                Assert.Equal("soon", stored[1].Text2);
                Assert.True(stored[2].AtEveryDay);

                // all texts are replaced; old ones stay when not only the relevant are wanted
                Assert.True(database.StoreTerminalTextData(texts.Skip(2).ToList(), false));
                Assert.Equal(new List<int> { 3, 4 }, database.GetTerminTextDataFromDB().Select(t => t.StaffId).OrderBy(i => i).ToList());
                // A null list with false counts as success and leaves no texts.
                Assert.True(database.StoreTerminalTextData(null, false));
                Assert.Empty(database.GetTerminTextDataFromDB());
            }
        }

        [Fact]
        public void AttendanceStatusIsSetAndRead()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                database.StoreStaffMasterData(Records.StaffList(Records.Staff(1, 0), Records.Staff(2, 0)), true);
                long before = database.GetUpdateID();

                Assert.True(database.SetAttendanceStatusForStaffId(2, 3));

                Assert.Equal(3, database.GetAttendanceStatusForStaffId(2));
                // Staff 1 was never set and staff 77 does not exist; both read as Out.
                Assert.Equal((int)AttendanceBoardStatus.Out, database.GetAttendanceStatusForStaffId(1));
                Assert.Equal((int)AttendanceBoardStatus.Out, database.GetAttendanceStatusForStaffId(77));
                // Only staff 2 changed after before; from 0 a row comes back for each of the two
                // stored staff.
                AttendanceStatus changed = database.GetAttendanceStatusFromDB(before, database.GetUpdateID()).Single();
                Assert.Equal(2, changed.StaffID);
                Assert.Equal(3, changed.Status);
                Assert.Equal(2, database.GetAttendanceStatusFromDB(0, database.GetUpdateID()).Count);
            }
        }

        [Fact]
        public void SettingsHaveDefaultsAndAreStored()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                // On an empty database the strings read as empty, the reset and show flags as
                // true, the other two flags as false, the last reset as DateTime.MinValue and web
                // sync as off.
                Assert.Equal(string.Empty, database.GetCustomerIDFromDatabase());
                Assert.Equal(string.Empty, database.GetPasswordsFromDB().Super);
                Assert.True(database.GetAttendanceStatusResetParamFromDB());
                Assert.True(database.GetShowAttendanceStatusParamFromDB());
                Assert.False(database.GetDisableStaffInfoButtonParamFromDB());
                Assert.False(database.GetEnableHolidayPageParamFromDB());
                Assert.Equal(DateTime.MinValue, database.GetLastAttendanceStatusResetFromDB());
                Assert.False(database.IsWebSyncEnabledInDb());
                Assert.Equal(string.Empty, database.GetWebSynchronizationOptions().ServerUrl);

                database.StoreCustomerIDInDB("cid");
                // As the reads below show, the four booleans go to the reset, show,
                // staff-info-button and holiday-page settings, in that order.
                database.StoreSettingsInDB("super", "tableau", "settings", false, false, true, true);
                database.UpdateMasterPassword("master");
                // This second password store makes super read as super2, while
                // UpdateMasterPassword sets only the master.
                database.StorePasswordsInDB("super2", "tableau", "settings");
                DateTime reset = new DateTime(2026, 12, 24, 13, 45, 10);
                database.StoreLastAttendanceStatusResetInDb(reset);
                database.StoreWebSynchronizationOptionsInDb(new WebSynchronizationOptions { ServerUrl = "https://sync.example", IntervallDatabaseAccessInSeconds = 90 });
                database.StoreWebSyncEnabledSettingInDb(true);

                Assert.Equal("cid", database.GetCustomerIDFromDatabase());
                Passwords passwords = database.GetPasswordsFromDB();
                Assert.Equal(new[] { "master", "settings", "super2", "tableau" }, new[] { passwords.Master, passwords.Settings, passwords.Super, passwords.Tableau });
                Assert.Equal("master", database.GetMasterPWFromDatabase());
                // The static readers, given a new DatabasePCConnection, read the same rows as the
                // instance.
                Passwords fromStatic = DatabasePC.GetPasswordsFromDatabase(new DatabasePCConnection());
                Assert.Equal("super2", fromStatic.Super);
                Assert.Equal("master", DatabasePC.GetSettingFromDatabase(DatabaseConstants.ValueKeyPasswordMaster, new DatabasePCConnection()));
                Assert.False(database.GetAttendanceStatusResetParamFromDB());
                Assert.False(database.GetShowAttendanceStatusParamFromDB());
                Assert.True(database.GetDisableStaffInfoButtonParamFromDB());
                Assert.True(database.GetEnableHolidayPageParamFromDB());
                Assert.Equal(reset, database.GetLastAttendanceStatusResetFromDB());
                Assert.True(database.IsWebSyncEnabledInDb());
                WebSynchronizationOptions web = database.GetWebSynchronizationOptions();
                Assert.Equal("https://sync.example", web.ServerUrl);
                Assert.Equal(90, web.IntervallDatabaseAccessInSeconds);
                // The count pins how many rows these stores leave in tSettings, so adding or
                // splitting a stored setting changes it.
                Assert.Equal(13, Server.Scalar("SELECT COUNT(*) FROM TimeMaster.tSettings", "TmwIPTerm"));
            }
        }

        [Fact]
        public void UnreadableSettingsFallBack()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                // The raw rows hold text that is neither a date nor a number under keys the
                // getters read.
                Server.Scalar("INSERT INTO TimeMaster.tSettings VALUES (7, 'sometime'); " +
                              "INSERT INTO TimeMaster.tSettings VALUES (11, 'often'); INSERT INTO TimeMaster.tSettings VALUES (10, 'url')", "TmwIPTerm");

                // An unreadable last-reset value gives today, not the DateTime.MinValue returned
                // for a missing one.
                Assert.Equal(DateTime.Today, database.GetLastAttendanceStatusResetFromDB());
                // the interval is read first, so the address is not read either
                Assert.Equal(string.Empty, database.GetWebSynchronizationOptions().ServerUrl);
            }
        }
    }
}
