using System;
using System.Collections.Generic;

namespace TMWinHelperLib.LeserdatenImport
{
    /// <summary>
    /// Name eines Tableaus und die Terminals, auf denen es angezeigt wird, aus den Leserdaten.
    /// </summary>
    public class TTableauNamen
    {
        public int BoardID { get; set; }

        public string BoardName { get; set; } = String.Empty;

        public List<int> TerminalIDs { get; set; } = new List<int>();
    }
}
