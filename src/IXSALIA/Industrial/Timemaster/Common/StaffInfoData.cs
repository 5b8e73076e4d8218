/*
 * Holds one staff member's vacation overview in days. The values are doubles, so fractions of a
 * day are allowed. Store writes StaffID followed by the seven doubles in declaration order, which
 * is 4 + 7 × 8 = 60 bytes per entry no matter what the values are. Nothing here checks that the
 * values are consistent with one another.
 */
namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tStaffInfoData: die Urlaubsübersicht eines Mitarbeiters in Tagen.
    /// </summary>
    public class StaffInfoData
    {
        private int staffID = 0;
        public int StaffID
        {
            get { return staffID; }
            set { staffID = value; }
        }

        /// <summary>
        /// All seven amounts default to 0. An entry with nothing set is still written in full, as
        /// seven 8-byte zeros.
        /// </summary>
        private double urlaubAnspruchGesamt = 0;
        public double UrlaubAnspruchGesamt
        {
            get { return urlaubAnspruchGesamt; }
            set { urlaubAnspruchGesamt = value; }
        }

        private double urlaubAnspruchNormal = 0;
        public double UrlaubAnspruchNormal
        {
            get { return urlaubAnspruchNormal; }
            set { urlaubAnspruchNormal = value; }
        }

        private double urlaubAnspruchRestVorjahr = 0;
        public double UrlaubAnspruchRestVorjahr
        {
            get { return urlaubAnspruchRestVorjahr; }
            set { urlaubAnspruchRestVorjahr = value; }
        }

        private double urlaubAnspruchZusatz = 0;
        public double UrlaubAnspruchZusatz
        {
            get { return urlaubAnspruchZusatz; }
            set { urlaubAnspruchZusatz = value; }
        }

        /// <summary>
        /// The three doubles from here on are written in this order right after
        /// UrlaubAnspruchZusatz.
        /// </summary>
        private double urlaubAusbezahlt = 0;
        public double UrlaubAusbezahlt
        {
            get { return urlaubAusbezahlt; }
            set { urlaubAusbezahlt = value; }
        }

        private double urlaubGenommen = 0;
        public double UrlaubGenommen
        {
            get { return urlaubGenommen; }
            set { urlaubGenommen = value; }
        }

        private double urlaubGeplant = 0;
        public double UrlaubGeplant
        {
            get { return urlaubGeplant; }
            set { urlaubGeplant = value; }
        }
    }
}
