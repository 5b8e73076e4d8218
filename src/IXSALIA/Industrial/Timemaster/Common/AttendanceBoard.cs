namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tAttendanceBoard: ein Mitarbeiter auf einem Platz eines Tableaus.
    /// </summary>
    public class AttendanceBoard
    {
        public int BoardID { get; set; }

        public int Position { get; set; }

        public int StaffID { get; set; }
    }
}
