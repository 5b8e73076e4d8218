namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tAttendanceBoard: ein Mitarbeiter auf einem Platz eines Tableaus.
    /// </summary>
    public class AttendanceBoard
    {
        private int boardID = 0;
        public int BoardID
        {
            get { return boardID; }
            set { boardID = value; }
        }

        private int position = 0;
        public int Position
        {
            get { return position; }
            set { position = value; }
        }

        private int staffID = 0;
        public int StaffID
        {
            get { return staffID; }
            set { staffID = value; }
        }
    }
}
