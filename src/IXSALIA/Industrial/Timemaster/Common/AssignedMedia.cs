/*
 * Plain holder that links one identification medium to a staff member for a validity span.
 * SynchronisationObjects.Store writes its five fields in declaration order, with MediaType as an
 * Int32 and both dates through ToBinary, which makes 28 bytes per entry.
 */
using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Ein Eintrag der Tabelle tAssignedMedia: ein Ausweismedium und sein Mitarbeiter.
    /// </summary>
    public class AssignedMedia
    {
        private int staffID = 0;
        public int StaffID
        {
            get { return staffID; }
            set { staffID = value; }
        }

        private int mediaID = 0;
        public int MediaID
        {
            get { return mediaID; }
            set { mediaID = value; }
        }

        private MediaType mediaType = MediaType.Transponder;
        public MediaType MediaType
        {
            get { return mediaType; }
            set { mediaType = value; }
        }

        /// <summary>
        /// Both validity dates default to DateTime.MinValue, so an unset span is still written, as
        /// the binary form of MinValue.
        /// </summary>
        private DateTime validFrom = DateTime.MinValue;
        public DateTime ValidFrom
        {
            get { return validFrom; }
            set { validFrom = value; }
        }

        private DateTime validTo = DateTime.MinValue;
        public DateTime ValidTo
        {
            get { return validTo; }
            set { validTo = value; }
        }
    }
}
