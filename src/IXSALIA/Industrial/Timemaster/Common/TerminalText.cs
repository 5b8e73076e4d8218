using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tTerminalText: Texte, die einem Mitarbeiter am Terminal angezeigt werden.
    /// </summary>
    public class TerminalText
    {
        private int staffId = 0;
        public int StaffId
        {
            get { return staffId; }
            set { staffId = value; }
        }

        private DateTime date = DateTime.MinValue;
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        private string text1 = String.Empty;
        public string Text1
        {
            get { return text1; }
            set { text1 = value; }
        }

        private string text2 = String.Empty;
        public string Text2
        {
            get { return text2; }
            set { text2 = value; }
        }

        private string text3 = String.Empty;
        public string Text3
        {
            get { return text3; }
            set { text3 = value; }
        }

        private string text4 = String.Empty;
        public string Text4
        {
            get { return text4; }
            set { text4 = value; }
        }

        private bool atEveryDay = false;
        /// <summary>
        /// Der Text gilt an jedem Tag, nicht nur an Date.
        /// </summary>
        public bool AtEveryDay
        {
            get { return atEveryDay; }
            set { atEveryDay = value; }
        }
    }
}
