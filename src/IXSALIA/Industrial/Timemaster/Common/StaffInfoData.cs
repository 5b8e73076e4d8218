namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tStaffInfoData: die Urlaubsübersicht eines Mitarbeiters in Tagen.
    /// </summary>
    public class StaffInfoData
    {
        public int StaffID { get; set; }

        public double UrlaubAnspruchGesamt { get; set; }

        public double UrlaubAnspruchNormal { get; set; }

        public double UrlaubAnspruchRestVorjahr { get; set; }

        public double UrlaubAnspruchZusatz { get; set; }

        public double UrlaubAusbezahlt { get; set; }

        public double UrlaubGenommen { get; set; }

        public double UrlaubGeplant { get; set; }
    }
}
