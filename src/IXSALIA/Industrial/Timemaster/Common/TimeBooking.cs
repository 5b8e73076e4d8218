using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Eine Zeitbuchung (Tabelle tBookings). Zwei Buchungen sind gleich, wenn MediaID, MediaType,
    /// BookingTimestamp und DeviceID übereinstimmen, wie in der Datenbank.
    /// </summary>
    public class TimeBooking
    {
        public int MediaID { get; set; }

        public MediaType MediaType { get; set; }

        public int StaffID { get; set; }

        public int RebookedDepartment { get; set; }

        public DateTime BookingTimestamp { get; set; }

        public int BookingType { get; set; }

        public int DeviceID { get; set; }

        public bool Transferred { get; set; }

        public override bool Equals(object obj)
        {
            TimeBooking other = obj as TimeBooking;

            if (other == null)
            {
                return false;
            }

            return this.MediaID == other.MediaID &&
                   this.MediaType == other.MediaType &&
                   this.BookingTimestamp == other.BookingTimestamp &&
                   this.DeviceID == other.DeviceID;
        }

        public override int GetHashCode()
        {
            return MediaID ^ ((int)MediaType << 24) ^ BookingTimestamp.GetHashCode() ^ (DeviceID << 8);
        }
    }
}
