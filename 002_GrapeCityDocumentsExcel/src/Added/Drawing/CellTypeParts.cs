namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The caption of a check box cell type: a text (d), or a caption object written as it is
    /// (c, e.g. the texts for the checked, unchecked and indeterminate states).
    /// </summary>
    internal class CaptionInfo
    {
        public object c;
        public string d;

        public CaptionInfo Clone()
        {
            return (CaptionInfo)this.MemberwiseClone();
        }
    }

    /// <summary>The horizontal (c) and vertical (d) space between the items of a check box list cell type.</summary>
    internal class CellTypeSpacing
    {
        public double? c;
        public double? d;
    }
}
