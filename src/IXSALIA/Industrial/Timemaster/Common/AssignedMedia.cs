using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tAssignedMedia: ein Ausweismedium und sein Mitarbeiter.
    /// </summary>
    public class AssignedMedia
    {
        public int StaffID { get; set; }

        public int MediaID { get; set; }

        public MediaType MediaType { get; set; }

        public DateTime ValidFrom { get; set; }

        public DateTime ValidTo { get; set; }
    }
}
