/*
 * Holds a list of GUIDs together with an optional URL and two flag bytes; Jp2Boxes fills it
 * through SetUuidInfo, AddUuidInfo and SetUuidUrl, and the list instance is created once and then
 * changed in place rather than replaced.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Jpeg2000
{
    internal class UuidInfoBox
    {
        public List<Guid> Uuids
        {
            get
            {
                return this.uuids;
            }
        }

        public string Url
        {
            get
            {
                return this.url;
            }
            set
            {
                this.url = value;
            }
        }

        public byte MajorFlags
        {
            get
            {
                return this.majorFlags;
            }
            set
            {
                this.majorFlags = value;
            }
        }

        public byte MinorFlags
        {
            get
            {
                return this.minorFlags;
            }
            set
            {
                this.minorFlags = value;
            }
        }

        public override string ToString()
        {
            int count = this.Uuids.Count;
            // The URL part is appended only when Url is neither null nor empty, giving for example
            // "UUID Info Box: 2 UUID(s)" when no URL is set.
            string str = !string.IsNullOrEmpty(this.Url) ? (", URL: " + this.Url) : "";
            return string.Format("UUID Info Box: {0} UUID(s){1}", count, str);
        }

        private readonly List<Guid> uuids = new List<Guid>();

        private string url;

        private byte majorFlags;

        private byte minorFlags;
    }
}
