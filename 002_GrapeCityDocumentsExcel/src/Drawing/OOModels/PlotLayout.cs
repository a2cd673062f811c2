namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A chart element's manual layout as the chart view reads it: its left, top, width and height
    /// as fractions of the chart (each null when the layout does not give it).
    /// </summary>
    internal class PlotLayout
    {
        public DoubleValue Left;

        public DoubleValue Top;

        public DoubleValue Width;

        public DoubleValue Height;

        /// <summary>The manual layout of a layout element (c:layout/c:manualLayout x, y, w, h); null when there is none.</summary>
        public static PlotLayout From(ChartLayout layout)
        {
            ManualLayout manual = layout?.c;
            if (manual == null)
            {
                return null;
            }
            return new PlotLayout { Left = manual.q, Top = manual.r, Width = manual.s, Height = manual.t };
        }
    }
}
