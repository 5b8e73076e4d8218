/*
 * Holds one time booking together with the equality that matches the database's duplicate rule.
 * Equals compares only MediaID, MediaType, BookingTimestamp and DeviceID, and GetHashCode mixes
 * the same four fields, so equal bookings always hash alike and the type works as a key in
 * hash-based collections. StaffID, RebookedDepartment, BookingType and Transferred are left out of
 * both methods.
 */
using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Eine Zeitbuchung (Tabelle tBookings). Zwei Buchungen sind gleich, wenn MediaID, MediaType,
    /// BookingTimestamp und DeviceID übereinstimmen, wie in der Datenbank.
    /// </summary>
    public class TimeBooking
    {
        private int mediaID = 0;
        public int MediaID
        {
            get { return mediaID; }
            set { mediaID = value; }
        }

        private MediaType mediaType = MediaType.Transponder;
        public MediaType MediaType
        {
            get { return mediaType; }
            set { mediaType = value; }
        }

        private int staffID = 0;
        public int StaffID
        {
            get { return staffID; }
            set { staffID = value; }
        }

        /// <summary>
        /// Store writes this as the fourth field of a booking entry, but equality ignores it.
        /// </summary>
        private int rebookedDepartment = 0;
        public int RebookedDepartment
        {
            get { return rebookedDepartment; }
            set { rebookedDepartment = value; }
        }

        private DateTime bookingTimestamp = DateTime.MinValue;
        public DateTime BookingTimestamp
        {
            get { return bookingTimestamp; }
            set { bookingTimestamp = value; }
        }

        private int bookingType = 0;
        public int BookingType
        {
            get { return bookingType; }
            set { bookingType = value; }
        }

        private int deviceID = 0;
        public int DeviceID
        {
            get { return deviceID; }
            set { deviceID = value; }
        }

        /// <summary>
        /// Transferred is part of neither equality nor the sync file. It stays in memory only.
        /// </summary>
        private bool transferred = false;
        public bool Transferred
        {
            get { return transferred; }
            set { transferred = value; }
        }

        /// <summary>
        /// Two bookings that differ only in StaffID or BookingType count as equal, because only the
        /// key fields below are compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            TimeBooking other = obj as TimeBooking;

            if (other == null)
            {
                return false;
            }

            // DateTime's == compares ticks only, so the same moment with a different Kind still
            // counts as equal.
            return this.MediaID == other.MediaID &&
                   this.MediaType == other.MediaType &&
                   this.BookingTimestamp == other.BookingTimestamp &&
                   this.DeviceID == other.DeviceID;
        }

        public override int GetHashCode()
        {
            // The shifts move MediaType to the top byte and DeviceID up by 8 bits, so they do not
            // cancel MediaID's low bits. For MediaID 1001, Transponder (0) and DeviceID 1, this
            // gives 1001 ^ 256 = 745, which is then XORed with the timestamp's hash.
            return MediaID ^ ((int)MediaType << 24) ^ BookingTimestamp.GetHashCode() ^ (DeviceID << 8);
        }
    }
}
