/*
 * Groups four password strings. Each one starts as String.Empty rather than null, though a setter
 * can still store null. SynchronisationObjects.Store does not write this class, so none of these
 * values goes into the sync file.
 */
using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Die in tSettings gespeicherten Passwörter.
    /// </summary>
    public class Passwords
    {
        private string master = String.Empty;
        public string Master
        {
            get { return master; }
            set { master = value; }
        }

        private string settings = String.Empty;
        public string Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        private string super = String.Empty;
        public string Super
        {
            get { return super; }
            set { super = value; }
        }

        private string tableau = String.Empty;
        public string Tableau
        {
            get { return tableau; }
            set { tableau = value; }
        }
    }
}
