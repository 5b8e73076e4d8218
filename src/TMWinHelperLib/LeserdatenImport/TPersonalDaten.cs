using System;

namespace TMWinHelperLib.LeserdatenImport
{
    /// <summary>
    /// Ein Mitarbeiter aus den Leserdaten.
    /// </summary>
    public class TPersonalDaten
    {
        public int StaffID { get; set; }

        /// <summary>
        /// Ausweisnummer; -1 für einen neu importierten Mitarbeiter ohne Ausweis.
        /// </summary>
        public int MediaID { get; set; }

        public TimeSpan Saldo { get; set; }

        public TimeSpan IstZeit { get; set; }

        public float UrlAnspr { get; set; }

        public float UrlRest { get; set; }

        /// <summary>
        /// Bits: 0x01 Dienstgang erlaubt, 0x02 Türöffner erlaubt, 0x40 Tableau erlaubt.
        /// </summary>
        public int Info { get; set; }

        public int TuerCode { get; set; }

        /// <summary>
        /// Türberechtigung, so wie sie gespeichert wird.
        /// </summary>
        public byte[] TuerBerech { get; set; } = new byte[0];

        /// <summary>
        /// Terminalberechtigung: Bit T-1 für Terminal T (Terminals 1 bis 32).
        /// </summary>
        public uint TermBerech { get; set; }
    }
}
