using System;

namespace TMCommonLib.Data
{
    /// <summary>
    /// Die Ist-Stunden der Vortage, dazu die Summe der Anwesenheit und der Saldo des Zeitkontos.
    /// </summary>
    public class StaffActualHoursAndTimeAccount : StaffActualHours
    {
        public TimeSpan ActualHours { get; set; }

        public TimeSpan TimeAccount { get; set; }
    }
}
