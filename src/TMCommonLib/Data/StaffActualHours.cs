using System;

namespace TMCommonLib.Data
{
    /// <summary>
    /// Die Ist-Stunden eines Mitarbeiters an den vier Vortagen (ActualHours1 = gestern).
    /// </summary>
    public class StaffActualHours
    {
        public int StaffID { get; set; }

        public TimeSpan ActualHours1 { get; set; }

        public TimeSpan ActualHours2 { get; set; }

        public TimeSpan ActualHours3 { get; set; }

        public TimeSpan ActualHours4 { get; set; }
    }
}
