/*
 * Holds one row of staff master data: hours are in hours and vacation is in days, both as doubles.
 * SynchronisationObjects.Store writes every field in declaration order. The two strings carry
 * BinaryWriter's 7-bit length prefix, so an entry whose strings are both empty takes 4 + 1 + 32 +
 * 8 + 1 + 32 + 1 = 79 bytes. The example program prints StaffID, DisplayName, Balance and
 * RemainingVacationDays from these objects.
 */
using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tStaffMasterData (Stunden in Stunden, Urlaub in Tagen).
    /// </summary>
    public class StaffMasterData
    {
        private int staffID = 0;
        public int StaffID
        {
            get { return staffID; }
            set { staffID = value; }
        }

        /// <summary>
        /// Defaults to String.Empty. Store turns a null value into an empty string as well, which
        /// takes one length byte of 0.
        /// </summary>
        private string displayName = String.Empty;
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        /// <summary>
        /// Balance can be negative, and Store writes it as an 8-byte double without rounding.
        /// </summary>
        private double balance = 0;
        public double Balance
        {
            get { return balance; }
            set { balance = value; }
        }

        private double sumPresence = 0;
        public double SumPresence
        {
            get { return sumPresence; }
            set { sumPresence = value; }
        }

        private double vacationEntitlement = 0;
        public double VacationEntitlement
        {
            get { return vacationEntitlement; }
            set { vacationEntitlement = value; }
        }

        private double remainingVacationDays = 0;
        public double RemainingVacationDays
        {
            get { return remainingVacationDays; }
            set { remainingVacationDays = value; }
        }

        /// <summary>
        /// The department and company IDs are written as two Int32 values between the four doubles
        /// above and StaffMessage.
        /// </summary>
        private int departmentID = 0;
        public int DepartmentID
        {
            get { return departmentID; }
            set { departmentID = value; }
        }

        private int companyID = 0;
        public int CompanyID
        {
            get { return companyID; }
            set { companyID = value; }
        }

        private string staffMessage = String.Empty;
        public string StaffMessage
        {
            get { return staffMessage; }
            set { staffMessage = value; }
        }

        /// <summary>
        /// Four fixed slots for earlier days, written as four consecutive doubles. A fifth day
        /// would need a new field and a matching write in Store.
        /// </summary>
        private double previousDay1 = 0;
        public double PreviousDay1
        {
            get { return previousDay1; }
            set { previousDay1 = value; }
        }

        private double previousDay2 = 0;
        public double PreviousDay2
        {
            get { return previousDay2; }
            set { previousDay2 = value; }
        }

        private double previousDay3 = 0;
        public double PreviousDay3
        {
            get { return previousDay3; }
            set { previousDay3 = value; }
        }

        private double previousDay4 = 0;
        public double PreviousDay4
        {
            get { return previousDay4; }
            set { previousDay4 = value; }
        }

        /// <summary>
        /// Written as a single byte, the last field of each staff entry.
        /// </summary>
        private bool showDailyBalancesPreviousDays = false;
        public bool ShowDailyBalancesPreviousDays
        {
            get { return showDailyBalancesPreviousDays; }
            set { showDailyBalancesPreviousDays = value; }
        }
    }
}
