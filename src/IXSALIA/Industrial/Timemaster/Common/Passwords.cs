using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Die in tSettings gespeicherten Passwörter.
    /// </summary>
    public class Passwords
    {
        public string Master { get; set; } = String.Empty;

        public string Settings { get; set; } = String.Empty;

        public string Super { get; set; } = String.Empty;

        public string Tableau { get; set; } = String.Empty;
    }
}
