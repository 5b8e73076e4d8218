/*
 * Builders for the staff and booking records the tests pass in, with fixed field values so
 * assertions can predict them. Both builders set the media ID to 1000 plus the staff ID, which
 * tests use to address bookings and to look up staff by media.
 */
using System;
using System.Collections.Generic;
using IXSALIA.Industrial.Timemaster.Common;
using TMWinHelperLib.LeserdatenImport;

namespace TMDatabasePCLib.Tests
{
    /// <summary>Records as the reader data import hands them to the library.</summary>
    public static class Records
    {
        /// <summary>
        /// Only the staff ID, the terminals value and the balance vary; every other field is the
        /// same for each record.
        /// </summary>
        public static TPersonalDaten Staff(int staffId, uint terminals, double balanceHours = 1.5)
        {
            return new TPersonalDaten
            {
                StaffID = staffId, MediaID = 1000 + staffId, TermBerech = terminals, TuerBerech = new byte[] { 7, 1 },
                TuerCode = 4711, Info = 0x41, Saldo = TimeSpan.FromHours(balanceHours), IstZeit = TimeSpan.FromHours(8),
                UrlAnspr = 30, UrlRest = 12.5f
            };
        }

        public static List<TPersonalDaten> StaffList(params TPersonalDaten[] staff)
        {
            return new List<TPersonalDaten>(staff);
        }

        /// <summary>
        /// Device 3 is the default; the booking type and the rebooked department are the same for
        /// every booking.
        /// </summary>
        public static TimeBooking Booking(int staffId, DateTime timestamp, int device = 3)
        {
            return new TimeBooking
            {
                MediaID = 1000 + staffId, StaffID = staffId, DeviceID = device, BookingType = 1, RebookedDepartment = 2,
                BookingTimestamp = timestamp
            };
        }

        /// <summary>
        /// Collects one ID per item and sorts them ascending, so lists can be compared whatever
        /// order they came in.
        /// </summary>
        public static List<int> Ids<T>(IEnumerable<T> items, Func<T, int> id)
        {
            List<int> result = new List<int>();
            foreach (T item in items)
            {
                result.Add(id(item));
            }
            result.Sort();
            return result;
        }
    }
}
