/*
 * Carries one staff member's leave figures as seven independent float values keyed by StaffID.
 * Each value starts at 0 and has a plain get/set property, with no checks and no computation
 * between the values.
 */
namespace TMWinHelperLib.LeserdatenImport
{
    /// <summary>
    /// Die Urlaubsübersicht eines Mitarbeiters aus den Leserdaten (in Tagen).
    /// </summary>
    public class TPersonalInfoDaten
    {
        private int staffID = 0;
        public int StaffID
        {
            get { return staffID; }
            set { staffID = value; }
        }

        /// <summary>
        /// UrlAnsprGesamt is stored, not computed. It is not derived from UrlAnsprNormal,
        /// UrlAnsprRestVorjahr or UrlAnsprZusatz here, so changing one of those leaves it as it
        /// was.
        /// </summary>
        private float urlAnsprGesamt = 0;
        public float UrlAnsprGesamt
        {
            get { return urlAnsprGesamt; }
            set { urlAnsprGesamt = value; }
        }

        private float urlAnsprNormal = 0;
        public float UrlAnsprNormal
        {
            get { return urlAnsprNormal; }
            set { urlAnsprNormal = value; }
        }

        private float urlAnsprRestVorjahr = 0;
        public float UrlAnsprRestVorjahr
        {
            get { return urlAnsprRestVorjahr; }
            set { urlAnsprRestVorjahr = value; }
        }

        private float urlAnsprZusatz = 0;
        public float UrlAnsprZusatz
        {
            get { return urlAnsprZusatz; }
            set { urlAnsprZusatz = value; }
        }

        /// <summary>
        /// All of these figures are floats, so fractions such as 0.5 are kept, and negative values
        /// are accepted unchanged.
        /// </summary>
        private float urlAusbezahlt = 0;
        public float UrlAusbezahlt
        {
            get { return urlAusbezahlt; }
            set { urlAusbezahlt = value; }
        }

        private float urlGenommen = 0;
        public float UrlGenommen
        {
            get { return urlGenommen; }
            set { urlGenommen = value; }
        }

        private float urlGeplant = 0;
        public float UrlGeplant
        {
            get { return urlGeplant; }
            set { urlGeplant = value; }
        }
    }
}
