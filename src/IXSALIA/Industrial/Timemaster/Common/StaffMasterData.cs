using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tStaffMasterData (Stunden in Stunden, Urlaub in Tagen).
    /// </summary>
    public class StaffMasterData
    {
        public int StaffID { get; set; }

        public string DisplayName { get; set; } = String.Empty;

        public double Balance { get; set; }

        public double SumPresence { get; set; }

        public double VacationEntitlement { get; set; }

        public double RemainingVacationDays { get; set; }

        public int DepartmentID { get; set; }

        public int CompanyID { get; set; }

        public string StaffMessage { get; set; } = String.Empty;

        public double PreviousDay1 { get; set; }

        public double PreviousDay2 { get; set; }

        public double PreviousDay3 { get; set; }

        public double PreviousDay4 { get; set; }

        public bool ShowDailyBalancesPreviousDays { get; set; }
    }
}
