namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The comparison the style parts share (font, fill, border, alignment, protection: Contains
    /// and Remove, as the first commit's CellProtection documents it): each part set here is
    /// compared with the other's; a part differs when the other does not set it or sets another
    /// value; with same the differing parts are unset, else the equal ones. Flags holds the set
    /// parts as they end; Changed whether any was unset.
    /// </summary>
    internal struct PartDiff
    {
        private readonly long given;

        private readonly bool same;

        public PartDiff(long flags, long otherFlags, bool same)
        {
            this.Flags = flags;
            this.given = otherFlags;
            this.same = same;
            this.Changed = false;
        }

        public long Flags { get; private set; }

        public bool Changed { get; private set; }

        /// <summary>Compares one part (its flag bits) whose values are equal or not.</summary>
        public void Part(long part, bool equal)
        {
            if ((Flags & part) != part)
                return;
            bool diff = (given & part) != part || !equal;
            if (same ? diff : !diff)
            {
                Flags &= ~part;
                Changed = true;
            }
        }
    }
}
