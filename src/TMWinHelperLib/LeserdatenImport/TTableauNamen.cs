using System;
using System.Collections.Generic;

namespace TMWinHelperLib.LeserdatenImport
{
    /// <summary>
    /// Name eines Tableaus und die Terminals, auf denen es angezeigt wird, aus den Leserdaten.
    /// </summary>
    public class TTableauNamen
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

        private List<int> terminalIDs = new List<int>();
        public List<int> TerminalIDs
        {
            get { return terminalIDs; }
            set { terminalIDs = value; }
        }
    }
}
