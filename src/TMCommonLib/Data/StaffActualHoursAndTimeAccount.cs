using System;

namespace TMCommonLib.Data
{
    /// <summary>
    /// Die Ist-Stunden der Vortage, dazu die Summe der Anwesenheit und der Saldo des Zeitkontos.
    /// </summary>
    public class StaffActualHoursAndTimeAccount : StaffActualHours
    {
        private TimeSpan actualHours = TimeSpan.Zero;
        public TimeSpan ActualHours
        {
            get { return actualHours; }
            set { actualHours = value; }
        }

        private TimeSpan timeAccount = TimeSpan.Zero;
        public TimeSpan TimeAccount
        {
            get { return timeAccount; }
            set { timeAccount = value; }
        }
    }
}
