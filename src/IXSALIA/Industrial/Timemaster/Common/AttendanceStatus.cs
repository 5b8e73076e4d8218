/*
 * Holds one staff member's attendance status as a bare int. The default of 0 equals
 * AttendanceBoardStatus.Out, and Store writes StaffID and then Status as two Int32 values.
 */
namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tAttendanceStatus.
    /// </summary>
    public class AttendanceStatus
    {
        private int staffID = 0;
        public int StaffID
        {
            get { return staffID; }
            set { staffID = value; }
        }

        private int status = 0;
        public int Status
        {
            get { return status; }
            set { status = value; }
        }
    }
}
