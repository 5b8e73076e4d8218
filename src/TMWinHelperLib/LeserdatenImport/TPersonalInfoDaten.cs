namespace TMWinHelperLib.LeserdatenImport
{
    /// <summary>
    /// Die Urlaubsübersicht eines Mitarbeiters aus den Leserdaten (in Tagen).
    /// </summary>
    public class TPersonalInfoDaten
    {
        public int StaffID { get; set; }

        public float UrlAnsprGesamt { get; set; }

        public float UrlAnsprNormal { get; set; }

        public float UrlAnsprRestVorjahr { get; set; }

        public float UrlAnsprZusatz { get; set; }

        public float UrlAusbezahlt { get; set; }

        public float UrlGenommen { get; set; }

        public float UrlGeplant { get; set; }
    }
}
