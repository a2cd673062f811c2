namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A page break of a sheet's print setup (a brk of rowBreaks or colBreaks): Index is the row or
    /// column a new page starts at, IsManual tells a break set by the user from an automatic one,
    /// and Min..Max is the span of the other axis the break covers (0..16383 for a whole row).
    /// </summary>
    internal class Annotation
    {
        public int Index { get; set; }

        public bool IsManual { get; set; }

        public int Min { get; set; }

        public int Max { get; set; }

        /// <summary>The break was set by a pivot table (brk's pt attribute), as PageBreaksReader reads it.</summary>
        public bool SetByPivot { get; set; }

        /// <summary>Index under the letter the sheet serializer reads.</summary>
        public int nny
        {
            get { return Index; }
            set { Index = value; }
        }
    }
}
