using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Einstellungen der Web-Synchronisation aus tSettings.
    /// </summary>
    public class WebSynchronizationOptions
    {
        public string ServerUrl { get; set; } = String.Empty;

        public int IntervallDatabaseAccessInSeconds { get; set; }
    }
}
