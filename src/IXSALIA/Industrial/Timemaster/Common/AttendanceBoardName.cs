using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tAttendanceName: Name eines Tableaus und die Terminals, auf denen es angezeigt wird
    /// (Bit T-1 für Terminal T).
    /// </summary>
    public class AttendanceBoardName
    {
        private int boardID = 0;
        public int BoardID
        {
            get { return boardID; }
            set { boardID = value; }
        }

        private string boardName = String.Empty;
        public string BoardName
        {
            get { return boardName; }
            set { boardName = value; }
        }

        private byte[] terminalPermission = new byte[0];
        public byte[] TerminalPermission
        {
            get { return terminalPermission; }
            set { terminalPermission = value; }
        }
    }
}
