/*
 * xUnit tests for the booking table behind DatabasePC. They cover inserting single bookings and
 * lists, moving or deleting bookings that carry the transferred flag, reading bookings back per
 * staff member or as a whole, and deleting bookings by age. Each test calls Server.NewTmwIPTerm
 * first and then works inside a using block of DatabasePC. Bookings come from Records.Booking, so
 * a booking's media ID is 1000 plus its staff ID and its device is 3 unless one is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IXSALIA.Industrial.Timemaster.Common;
using Xunit;

namespace TMDatabasePCLib.Tests
{
    public class BookingTests
    {
        /// <summary>
        /// Fixed base time: every other timestamp in these tests is derived from it with
        /// AddMinutes, AddHours or AddDays, so expected values compare exactly.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 1, 8, 0, 0);

        [Fact]
        public void BookingsComeIn()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                TimeBooking first = Records.Booking(1, Day);
                // The fresh database holds no bookings, so the check must be false before the
                // first insert.
                Assert.False(database.BookingExistsAlreadyInDatabase(first));

                Assert.True(DatabasePC.InsertBookingIntoDatabase(first));
                // The positional overload stores a second row five minutes after Day, so two rows
                // exist before the list inserts.
                Assert.True(DatabasePC.InsertBookingIntoDatabase(3, 1002, 0, 2, Day.AddMinutes(5), 2, 0, true));

                Assert.True(database.BookingExistsAlreadyInDatabase(first));
                // the same booking again breaks the key
                Assert.False(DatabasePC.InsertBookingIntoDatabase(first));
                // a repeat from the terminal's file is not inserted twice
                List<TimeBooking> fromFile = new List<TimeBooking> { Records.Booking(1, Day), Records.Booking(1, Day.AddHours(8)), Records.Booking(1, Day.AddHours(9)) };
                // The list holds the stored booking plus two new ones; unlike the single insert,
                // the list insert still returns true and adds only the two new rows.
                Assert.True(DatabasePC.InsertBookingsIntoDatabase(fromFile, new DatabasePCConnection()));
                // The same list again adds nothing and still returns true.
                Assert.True(DatabasePC.InsertBookingsIntoDatabase(fromFile, new DatabasePCConnection()));
                // An empty list also counts as success.
                Assert.True(DatabasePC.InsertBookingsIntoDatabase(new List<TimeBooking>(), new DatabasePCConnection()));
                // Two single inserts plus the two new list entries give 4; the duplicate single
                // insert and the repeated list added none.
                Assert.Equal(4, database.GetAllBookings().Tables[0].Rows.Count);
            }
        }

        [Fact]
        public void TransferredBookingIsMovedOrDeleted()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                TimeBooking old = Records.Booking(1, Day);
                // moved differs from old only in its timestamp, ten minutes earlier.
                TimeBooking moved = Records.Booking(1, Day.AddMinutes(-10));
                DatabasePC.InsertBookingIntoDatabase(old);

                // not yet transferred: neither moved nor deleted
                Assert.False(database.UpdateTransferredTimeBooking(old, moved));
                Assert.False(database.DeleteTransferredTimeBooking(old));

                // Once the flag is set, the update replaces the old row with the moved one: old is
                // no longer found and moved is.
                database.SetTransferredFlagForBooking(old);
                Assert.True(database.UpdateTransferredTimeBooking(old, moved));
                Assert.False(database.BookingExistsAlreadyInDatabase(old));
                Assert.True(database.BookingExistsAlreadyInDatabase(moved));
                // A second move fails because the old row is gone.
                Assert.False(database.UpdateTransferredTimeBooking(old, moved));

                // The value 1 matches the booking's staff ID; the flag call succeeds because the
                // moved row exists.
                Assert.True(database.SetTransferredFlagForBooking(1, moved.BookingTimestamp, moved.DeviceID));
                Assert.True(database.DeleteTransferredTimeBooking(moved));
                Assert.False(database.BookingExistsAlreadyInDatabase(moved));
                // After the delete the same flag call returns false, as there is no row left to
                // flag.
                Assert.False(database.SetTransferredFlagForBooking(1, moved.BookingTimestamp, moved.DeviceID));
            }
        }

        [Fact]
        public void BookingsGoOut()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                // Staff 1 and 2 get media IDs 1001 and 1002, which the media lookup at the end
                // relies on.
                database.StoreStaffMasterData(Records.StaffList(Records.Staff(1, 0), Records.Staff(2, 0)), true);
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, Day.AddDays(-1)));
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, Day.AddHours(9)));
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, Day));
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(2, Day.AddHours(1)));
                // Flags only staff 1's booking at Day, addressed by media ID 1001, media type 0,
                // timestamp and device 3.
                database.SetTransferredFlagForBooking(1001, 0, Day, 3);

                // Staff 1's bookings at or after Day come back in time order even though the
                // 9-hour one was inserted first; the previous day's booking is left out and the
                // flagged one is kept.
                List<TimeBooking> since = database.GetAllBookingsSince(1, Day);
                Assert.Equal(new[] { Day, Day.AddHours(9) }, since.Select(b => b.BookingTimestamp));
                Assert.Equal(1001, since[0].MediaID);
                Assert.Equal(2, since[0].RebookedDepartment);
                Assert.Equal(new[] { Day, Day.AddHours(9) }, database.GetBookingsSince(1, Day).Select(b => b.BookingTimestamp));
                // With false the latest booking of staff 1 is Day plus 9 hours; with true it is
                // Day, the only booking carrying the transferred flag.
                Assert.Equal(Day.AddHours(9), database.GetLastTimestampForStaffId(1, false));
                Assert.Equal(Day, database.GetLastTimestampForStaffId(1, true));
                // Staff 2's only booking is unflagged, so the true variant finds nothing and gives
                // DateTime.MinValue.
                Assert.Equal(DateTime.MinValue, database.GetLastTimestampForStaffId(2, true));

                // The DataSet's table is named AllBookings; row 0 holds the booking from the day
                // before.
                DataTable all = database.GetAllBookings().Tables["AllBookings"];
                Assert.Equal(4, all.Rows.Count);
                Assert.Equal(Day.AddDays(-1), all.Rows[0]["BookingTimestamp"]);
                // The three unflagged bookings come back, two of staff 1 then one of staff 2, and
                // the flagged Day booking is missing.
                List<TimeBooking> open = database.GetAllBookingsNotYetInLDFile();
                Assert.Equal(new[] { 1, 1, 2 }, open.Select(b => b.StaffID));
                Assert.DoesNotContain(open, b => b.BookingTimestamp == Day);

                // Media 1002 with type 0 belongs to staff 2; with type 1 no staff member matches
                // and 0 is returned.
                Assert.Equal(2, database.GetStaffIdForMedia(1002, 0));
                Assert.Equal(0, database.GetStaffIdForMedia(1002, 1));
            }
        }

        [Fact]
        public void OldBookingsAreFoundAndDeleted()
        {
            Server.NewTmwIPTerm();
            using (DatabasePC database = new DatabasePC())
            {
                // With no bookings, neither the check nor the delete finds anything.
                Assert.False(database.BookingsExistInDatabaseOlderThan(TimeSpan.FromDays(1)));
                Assert.Equal(0, database.DeleteBookingsOlderThan(TimeSpan.FromDays(1), true));
                // Ten days back is older than 5 days but not older than 20, which the two checks
                // below rely on.
                DateTime old = DateTime.Today.AddDays(-10);
                TimeBooking transferred = Records.Booking(1, old);
                DatabasePC.InsertBookingIntoDatabase(transferred);
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, old.AddHours(1)));
                DatabasePC.InsertBookingIntoDatabase(Records.Booking(1, DateTime.Today));
                database.SetTransferredFlagForBooking(transferred.MediaID, (int)transferred.MediaType, transferred.BookingTimestamp, transferred.DeviceID);

                Assert.True(database.BookingsExistInDatabaseOlderThan(TimeSpan.FromDays(5)));
                Assert.False(database.BookingsExistInDatabaseOlderThan(TimeSpan.FromDays(20)));
                // the transferred ones
                Assert.Equal(1, database.DeleteBookingsOlderThan(TimeSpan.FromDays(5), false));
                // The delete removed the flagged ten-day-old booking; it is stored and flagged
                // again, so the next call sees one flagged and one unflagged old booking.
                DatabasePC.InsertBookingIntoDatabase(transferred);
                database.SetTransferredFlagForBooking(transferred.MediaID, (int)transferred.MediaType, transferred.BookingTimestamp, transferred.DeviceID);
                // with the flag, the ones not transferred as well
                Assert.Equal(2, database.DeleteBookingsOlderThan(TimeSpan.FromDays(5), true));
                // Both old bookings are gone and only today's booking is left.
                Assert.Single(database.GetAllBookings().Tables[0].Rows.Cast<DataRow>());
            }
        }
    }
}
