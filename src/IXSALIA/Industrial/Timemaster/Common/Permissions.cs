using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tPermissions: die Berechtigungen eines Mitarbeiters
    /// (Bit T-1 von TerminalPermission für Terminal T).
    /// </summary>
    public class Permissions
    {
        public int StaffID { get; set; }

        public byte[] TerminalPermission { get; set; } = new byte[0];

        public int RegularTerminal1 { get; set; }

        public int RegularTerminal2 { get; set; }

        public int RegularTerminal3 { get; set; }

        public bool OfficialAbsenceAllowed { get; set; }

        public bool AttendanceBoardAllowed { get; set; }

        public bool DoorOpenerAllowed { get; set; }

        public byte[] DoorOpenerPermission { get; set; } = new byte[0];

        public string DoorOpenerCode { get; set; } = String.Empty;

        public int SwitchBoardDefinitionID { get; set; }
    }
}
