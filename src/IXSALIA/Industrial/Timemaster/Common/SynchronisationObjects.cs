/*
 * Collects the eight lists a terminal receives when it synchronises and serialises them with
 * BinaryWriter, which writes numbers little-endian. Store emits the lists in declaration order:
 * each list starts with an Int32 count, followed by its entries with their fields in a fixed
 * order. A reader has to mirror this order exactly, because nothing in the stream marks a type or
 * field. With all lists empty the output is eight zero counts, 32 bytes in total. Store neither
 * flushes nor closes the writer, so the caller owns it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Die Daten, die ein Terminal bei der Synchronisation erhält (Datei sync.data).
    /// 
    /// Format (BinaryWriter): je Liste in der Reihenfolge der Felder unten die Anzahl (Int32),
    /// dann je Eintrag seine Felder. Texte als BinaryWriter-String, Zeitpunkte als DateTime.ToBinary(),
    /// Bytefelder als Länge (Int32) und Bytes, MediaType als Int32.
    /// </summary>
    public class SynchronisationObjects
    {
        /// <summary>
        /// Every list starts empty rather than null, so a fresh object serialises to counts of 0.
        /// </summary>
        private List<AssignedMedia> assignedMediaList = new List<AssignedMedia>();
        public List<AssignedMedia> AssignedMediaList
        {
            get { return assignedMediaList; }
            set { assignedMediaList = value; }
        }

        private List<AttendanceBoard> attendanceBoardList = new List<AttendanceBoard>();
        public List<AttendanceBoard> AttendanceBoardList
        {
            get { return attendanceBoardList; }
            set { attendanceBoardList = value; }
        }

        private List<AttendanceBoardName> attendanceBoardNameList = new List<AttendanceBoardName>();
        public List<AttendanceBoardName> AttendanceBoardNameList
        {
            get { return attendanceBoardNameList; }
            set { attendanceBoardNameList = value; }
        }

        private List<AttendanceStatus> attendanceStatusList = new List<AttendanceStatus>();
        public List<AttendanceStatus> AttendanceStatusList
        {
            get { return attendanceStatusList; }
            set { attendanceStatusList = value; }
        }

        private List<Permissions> permissionsList = new List<Permissions>();
        public List<Permissions> PermissionsList
        {
            get { return permissionsList; }
            set { permissionsList = value; }
        }

        private List<StaffMasterData> staffMasterDataList = new List<StaffMasterData>();
        public List<StaffMasterData> StaffMasterDataList
        {
            get { return staffMasterDataList; }
            set { staffMasterDataList = value; }
        }

        private List<StaffInfoData> staffInfoDataList = new List<StaffInfoData>();
        public List<StaffInfoData> StaffInfoDataList
        {
            get { return staffInfoDataList; }
            set { staffInfoDataList = value; }
        }

        private List<TimeBooking> bookingsList = new List<TimeBooking>();
        public List<TimeBooking> BookingsList
        {
            get { return bookingsList; }
            set { bookingsList = value; }
        }

        /// <summary>
        /// The count is written before each loop, so it has to match the entries that follow.
        /// Changing a list while Store runs would break the enumeration.
        /// </summary>
        public void Store(BinaryWriter writer)
        {
            writer.Write(AssignedMediaList.Count);
            foreach (AssignedMedia item in AssignedMediaList)
            {
                writer.Write(item.StaffID);
                writer.Write(item.MediaID);
                writer.Write((int)item.MediaType);
                // ToBinary keeps the DateTime Kind along with the ticks, so a reader using
                // DateTime.FromBinary gets back the same Kind.
                writer.Write(item.ValidFrom.ToBinary());
                writer.Write(item.ValidTo.ToBinary());
            }

            writer.Write(AttendanceBoardList.Count);
            foreach (AttendanceBoard item in AttendanceBoardList)
            {
                // Three Int32 values, so every board entry is exactly 12 bytes.
                writer.Write(item.BoardID);
                writer.Write(item.Position);
                writer.Write(item.StaffID);
            }

            writer.Write(AttendanceBoardNameList.Count);
            foreach (AttendanceBoardName item in AttendanceBoardNameList)
            {
                writer.Write(item.BoardID);
                // BoardName goes through WriteString, which makes a null name look like an empty
                // one in the file.
                WriteString(writer, item.BoardName);
                WriteBytes(writer, item.TerminalPermission);
            }

            writer.Write(AttendanceStatusList.Count);
            foreach (AttendanceStatus item in AttendanceStatusList)
            {
                writer.Write(item.StaffID);
                writer.Write(item.Status);
            }

            writer.Write(PermissionsList.Count);
            foreach (Permissions item in PermissionsList)
            {
                writer.Write(item.StaffID);
                // For example, a permission array {0x05} becomes a 4-byte length of 1 plus that
                // one byte, 5 bytes in all.
                WriteBytes(writer, item.TerminalPermission);
                writer.Write(item.RegularTerminal1);
                writer.Write(item.RegularTerminal2);
                writer.Write(item.RegularTerminal3);
                writer.Write(item.OfficialAbsenceAllowed);
                writer.Write(item.AttendanceBoardAllowed);
                writer.Write(item.DoorOpenerAllowed);
                WriteBytes(writer, item.DoorOpenerPermission);
                WriteString(writer, item.DoorOpenerCode);
                writer.Write(item.SwitchBoardDefinitionID);
            }

            writer.Write(StaffMasterDataList.Count);
            foreach (StaffMasterData item in StaffMasterDataList)
            {
                writer.Write(item.StaffID);
                WriteString(writer, item.DisplayName);
                writer.Write(item.Balance);
                writer.Write(item.SumPresence);
                writer.Write(item.VacationEntitlement);
                writer.Write(item.RemainingVacationDays);
                writer.Write(item.DepartmentID);
                writer.Write(item.CompanyID);
                WriteString(writer, item.StaffMessage);
                writer.Write(item.PreviousDay1);
                writer.Write(item.PreviousDay2);
                writer.Write(item.PreviousDay3);
                writer.Write(item.PreviousDay4);
                writer.Write(item.ShowDailyBalancesPreviousDays);
            }

            writer.Write(StaffInfoDataList.Count);
            foreach (StaffInfoData item in StaffInfoDataList)
            {
                writer.Write(item.StaffID);
                writer.Write(item.UrlaubAnspruchGesamt);
                writer.Write(item.UrlaubAnspruchNormal);
                writer.Write(item.UrlaubAnspruchRestVorjahr);
                writer.Write(item.UrlaubAnspruchZusatz);
                writer.Write(item.UrlaubAusbezahlt);
                writer.Write(item.UrlaubGenommen);
                writer.Write(item.UrlaubGeplant);
            }

            writer.Write(BookingsList.Count);
            foreach (TimeBooking item in BookingsList)
            {
                // A booking starts with MediaID, not StaffID as other entries do. Transferred is
                // not written, so each entry is seven fields and 32 bytes: six Int32 values plus
                // the 8-byte timestamp.
                writer.Write(item.MediaID);
                writer.Write((int)item.MediaType);
                writer.Write(item.StaffID);
                writer.Write(item.RebookedDepartment);
                writer.Write(item.BookingTimestamp.ToBinary());
                writer.Write(item.BookingType);
                writer.Write(item.DeviceID);
            }
        }

        /// <summary>
        /// A null string is written as an empty one, a single length byte of 0, so the reader never
        /// sees a difference between null and empty.
        /// </summary>
        private static void WriteString(BinaryWriter writer, string value)
        {
            writer.Write(value ?? String.Empty);
        }

        /// <summary>
        /// BinaryWriter.Write(byte[]) writes only the raw bytes, so the explicit Int32 length lets
        /// a reader know how many to take. A null array is written as length 0 with no bytes, the
        /// same as an empty array.
        /// </summary>
        private static void WriteBytes(BinaryWriter writer, byte[] value)
        {
            if (value == null)
            {
                writer.Write(0);
                return;
            }
            writer.Write(value.Length);
            writer.Write(value);
        }
    }
}
