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

    /// <summary>
    /// The button editor of a button cell type as the style JSON writes it: its type name, its
    /// margins (top, right, bottom, left), its text and its back colour.
    /// </summary>
    internal class ButtonEditor
    {
        /// <summary>typeName</summary>
        public string h;
        /// <summary>marginTop</summary>
        public double? i;
        /// <summary>marginRight</summary>
        public double? j;
        /// <summary>marginBottom</summary>
        public double? k;
        /// <summary>marginLeft</summary>
        public double? l;
        /// <summary>text</summary>
        public string m;
        /// <summary>buttonBackColor</summary>
        public string n;
    }
}
