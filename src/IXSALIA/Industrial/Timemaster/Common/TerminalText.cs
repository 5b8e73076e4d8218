using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tTerminalText: Texte, die einem Mitarbeiter am Terminal angezeigt werden.
    /// </summary>
    public class TerminalText
    {
        public int StaffId { get; set; }

        public DateTime Date { get; set; }

        public string Text1 { get; set; } = String.Empty;

        public string Text2 { get; set; } = String.Empty;

        public string Text3 { get; set; } = String.Empty;

        public string Text4 { get; set; } = String.Empty;

        /// <summary>
        /// Der Text gilt an jedem Tag, nicht nur an Date.
        /// </summary>
        public bool AtEveryDay { get; set; }
    }
}
