using System;

namespace TMWinHelperLib.LeserdatenImport
{
    /// <summary>
    /// Ein Mitarbeiter aus den Leserdaten.
    /// </summary>
    public class TPersonalDaten
    {
        private int staffID = 0;
        public int StaffID
        {
            get { return staffID; }
            set { staffID = value; }
        }

        private int mediaID = 0;
        /// <summary>
        /// Ausweisnummer; -1 für einen neu importierten Mitarbeiter ohne Ausweis.
        /// </summary>
        public int MediaID
        {
            get { return mediaID; }
            set { mediaID = value; }
        }

        private TimeSpan saldo = TimeSpan.Zero;
        public TimeSpan Saldo
        {
            get { return saldo; }
            set { saldo = value; }
        }

        private TimeSpan istZeit = TimeSpan.Zero;
        public TimeSpan IstZeit
        {
            get { return istZeit; }
            set { istZeit = value; }
        }

        private float urlAnspr = 0;
        public float UrlAnspr
        {
            get { return urlAnspr; }
            set { urlAnspr = value; }
        }

        private float urlRest = 0;
        public float UrlRest
        {
            get { return urlRest; }
            set { urlRest = value; }
        }

        private int info = 0;
        /// <summary>
        /// Bits: 0x01 Dienstgang erlaubt, 0x02 Türöffner erlaubt, 0x40 Tableau erlaubt.
        /// </summary>
        public int Info
        {
            get { return info; }
            set { info = value; }
        }

        private int tuerCode = 0;
        public int TuerCode
        {
            get { return tuerCode; }
            set { tuerCode = value; }
        }

        private byte[] tuerBerech = new byte[0];
        /// <summary>
        /// Türberechtigung, so wie sie gespeichert wird.
        /// </summary>
        public byte[] TuerBerech
        {
            get { return tuerBerech; }
            set { tuerBerech = value; }
        }

        private uint termBerech = 0;
        /// <summary>
        /// Terminalberechtigung: Bit T-1 für Terminal T (Terminals 1 bis 32).
        /// </summary>
        public uint TermBerech
        {
            get { return termBerech; }
            set { termBerech = value; }
        }
    }
}
