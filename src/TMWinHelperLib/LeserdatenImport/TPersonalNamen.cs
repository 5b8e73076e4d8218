/*
 * Pairs a StaffID with a display name. Name starts as String.Empty rather than null, though the
 * setter accepts null.
 */
using System;

namespace TMWinHelperLib.LeserdatenImport
{
    /// <summary>
    /// Der Anzeigename eines Mitarbeiters aus den Leserdaten.
    /// </summary>
    public class TPersonalNamen
    {
        private int staffID = 0;
        public int StaffID
        {
            get { return staffID; }
            set { staffID = value; }
        }

        private string name = String.Empty;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
