using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tAttendanceName: Name eines Tableaus und die Terminals, auf denen es angezeigt wird
    /// (Bit T-1 für Terminal T).
    /// </summary>
    public class AttendanceBoardName
    {
        public int BoardID { get; set; }

        public string BoardName { get; set; } = String.Empty;

        public byte[] TerminalPermission { get; set; } = new byte[0];
    }
}
