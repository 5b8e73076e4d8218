/*
 * Holds one staff member's ID with four separate day totals as TimeSpan values, as plain get/set
 * properties over private fields with no validation and no derived values.
 */
using System;

namespace TMCommonLib.Data
{
    /// <summary>
    /// Die Ist-Stunden eines Mitarbeiters an den vier Vortagen (ActualHours1 = gestern).
    /// </summary>
    public class StaffActualHours
    {
        private int staffID = 0;
        public int StaffID
        {
            get { return staffID; }
            set { staffID = value; }
        }

        /// <summary>
        /// Each of the four day fields starts at TimeSpan.Zero, and its setter takes any TimeSpan
        /// unchecked, including negative values or more than 24 hours.
        /// </summary>
        private TimeSpan actualHours1 = TimeSpan.Zero;
        public TimeSpan ActualHours1
        {
            get { return actualHours1; }
            set { actualHours1 = value; }
        }

        private TimeSpan actualHours2 = TimeSpan.Zero;
        public TimeSpan ActualHours2
        {
            get { return actualHours2; }
            set { actualHours2 = value; }
        }

        private TimeSpan actualHours3 = TimeSpan.Zero;
        public TimeSpan ActualHours3
        {
            get { return actualHours3; }
            set { actualHours3 = value; }
        }

        private TimeSpan actualHours4 = TimeSpan.Zero;
        public TimeSpan ActualHours4
        {
            get { return actualHours4; }
            set { actualHours4 = value; }
        }
    }
}
