namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's holder of one more drawing part (Worksheet2.Pivots): the part's drawing data, or
    /// null while the sheet has none (the content types writer adds the drawing part's type
    /// only when some holder has one).
    /// </summary>
    internal sealed class SheetDrawingHolder : IHasDrawingContext
    {
        private readonly Worksheet2 sheet;
        private GrapeCity.Documents.Excel.Drawing.DrawingData drawingContext;

        public SheetDrawingHolder(Worksheet2 sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>The sheet the holder belongs to.</summary>
        public Worksheet2 Sheet
        {
            get { return this.sheet; }
        }

        public GrapeCity.Documents.Excel.Drawing.DrawingData DrawingContext
        {
            get { return this.drawingContext; }
            set { this.drawingContext = value; }
        }
    }
}
