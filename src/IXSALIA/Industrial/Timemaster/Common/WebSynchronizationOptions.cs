/*
 * Holds the web synchronisation server address and an access interval in seconds.
 * SynchronisationObjects.Store does not write this class, so the values stay out of the sync file.
 */
using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Einstellungen der Web-Synchronisation aus tSettings.
    /// </summary>
    public class WebSynchronizationOptions
    {
        private string serverUrl = String.Empty;
        public string ServerUrl
        {
            get { return serverUrl; }
            set { serverUrl = value; }
        }

        /// <summary>
        /// A value of 0 is the unset default, and this class does not check the range.
        /// </summary>
        private int intervallDatabaseAccessInSeconds = 0;
        public int IntervallDatabaseAccessInSeconds
        {
            get { return intervallDatabaseAccessInSeconds; }
            set { intervallDatabaseAccessInSeconds = value; }
        }
    }
}
