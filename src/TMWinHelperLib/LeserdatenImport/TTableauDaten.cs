/*
 * Links a StaffID to a Position on the board given by BoardID, as three plain int properties
 * starting at 0, with no check that a position is unique or in range.
 */
namespace TMWinHelperLib.LeserdatenImport
{
    /// <summary>
    /// Ein Platz eines Tableaus aus den Leserdaten.
    /// </summary>
    public class TTableauDaten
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
