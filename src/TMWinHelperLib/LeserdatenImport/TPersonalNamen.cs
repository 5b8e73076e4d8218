using System;

namespace TMWinHelperLib.LeserdatenImport
{
    /// <summary>
    /// Der Anzeigename eines Mitarbeiters aus den Leserdaten.
    /// </summary>
    public class TPersonalNamen
    {
        public int StaffID { get; set; }

        public string Name { get; set; } = String.Empty;
    }
}
