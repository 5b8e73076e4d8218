/*
 * Permission record of one staff member. SynchronisationObjects.Store writes its fields in exactly
 * the declaration order below: StaffID, the TerminalPermission bytes with a length prefix, three
 * Int32 terminals, three booleans of one byte each, the DoorOpenerPermission bytes with a length
 * prefix, the code string and the definition ID. A reader must follow the same order, so
 * reordering these fields in Store changes the file format.
 */
using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tPermissions: die Berechtigungen eines Mitarbeiters
    /// (Bit T-1 von TerminalPermission für Terminal T).
    /// </summary>
    public class Permissions
    {
        private int staffID = 0;
        public int StaffID
        {
            get { return staffID; }
            set { staffID = value; }
        }

        /// <summary>
        /// Bit T-1 stands for terminal T, so terminal 3 is bit 2. The default empty array is
        /// written as a length of 0 followed by no bytes.
        /// </summary>
        private byte[] terminalPermission = new byte[0];
        public byte[] TerminalPermission
        {
            get { return terminalPermission; }
            set { terminalPermission = value; }
        }

        /// <summary>
        /// The three regular-terminal slots default to 0 and are written as plain Int32 values one
        /// after another.
        /// </summary>
        private int regularTerminal1 = 0;
        public int RegularTerminal1
        {
            get { return regularTerminal1; }
            set { regularTerminal1 = value; }
        }

        private int regularTerminal2 = 0;
        public int RegularTerminal2
        {
            get { return regularTerminal2; }
            set { regularTerminal2 = value; }
        }

        private int regularTerminal3 = 0;
        public int RegularTerminal3
        {
            get { return regularTerminal3; }
            set { regularTerminal3 = value; }
        }

        private bool officialAbsenceAllowed = false;
        public bool OfficialAbsenceAllowed
        {
            get { return officialAbsenceAllowed; }
            set { officialAbsenceAllowed = value; }
        }

        private bool attendanceBoardAllowed = false;
        public bool AttendanceBoardAllowed
        {
            get { return attendanceBoardAllowed; }
            set { attendanceBoardAllowed = value; }
        }

        private bool doorOpenerAllowed = false;
        public bool DoorOpenerAllowed
        {
            get { return doorOpenerAllowed; }
            set { doorOpenerAllowed = value; }
        }

        /// <summary>
        /// Same length-prefixed layout as TerminalPermission. A null value and an empty array both
        /// come out as length 0.
        /// </summary>
        private byte[] doorOpenerPermission = new byte[0];
        public byte[] DoorOpenerPermission
        {
            get { return doorOpenerPermission; }
            set { doorOpenerPermission = value; }
        }

        private string doorOpenerCode = String.Empty;
        public string DoorOpenerCode
        {
            get { return doorOpenerCode; }
            set { doorOpenerCode = value; }
        }

        /// <summary>
        /// This ID is written last in each permissions entry.
        /// </summary>
        private int switchBoardDefinitionID = 0;
        public int SwitchBoardDefinitionID
        {
            get { return switchBoardDefinitionID; }
            set { switchBoardDefinitionID = value; }
        }
    }
}
