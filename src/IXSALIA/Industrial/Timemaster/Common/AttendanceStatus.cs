namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tAttendanceStatus.
    /// </summary>
    public class AttendanceStatus
    {
        public int StaffID { get; set; }

        public int Status { get; set; }
    }
}
