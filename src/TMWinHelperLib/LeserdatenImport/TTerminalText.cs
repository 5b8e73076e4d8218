/*
 * Holds four text lines for one staff member together with a date given as separate uint day,
 * month and year. The parts are not checked against each other, so the class accepts, for example,
 * day 31 in month 2. All text lines start as String.Empty.
 */
using System;

namespace TMWinHelperLib.LeserdatenImport
{
    /// <summary>
    /// Ein Terminaltext aus den Leserdaten. Tag 0 bedeutet: gilt an jedem Tag.
    /// </summary>
    public class TTerminalText
    {
        private int staffID = 0;
        public int StaffID
        {
            get { return staffID; }
            set { staffID = value; }
        }

        /// <summary>
        /// A Tag of 0 is a valid value here even though it is no calendar day. new DateTime(Jahr,
        /// Monat, 0) would throw, so code that builds a date from these parts has to handle 0
        /// first.
        /// </summary>
        private uint tag = 0;
        public uint Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        private uint monat = 0;
        public uint Monat
        {
            get { return monat; }
            set { monat = value; }
        }

        private uint jahr = 0;
        public uint Jahr
        {
            get { return jahr; }
            set { jahr = value; }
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
    }
}
