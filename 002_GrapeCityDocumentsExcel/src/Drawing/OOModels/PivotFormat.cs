namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A pivot chart's format of one of its pivot table's items (c:pivotFmt): the item's index
    /// (g), its shape (h) and text (i) properties, its marker (j), its data label (k) and its
    /// extensions (l).
    /// </summary>
    internal class PivotFormat
    {
        /// <summary>idx</summary>
        public UnsignedIntValue g;
        /// <summary>spPr</summary>
        public AxisStyle h;
        /// <summary>txPr</summary>
        public TextPropertiesModel i;
        /// <summary>marker</summary>
        public MarkerElement j;
        /// <summary>dLbl</summary>
        public ChartDataLabel k;
        /// <summary>extLst</summary>
        public ExtensionListWithFlag l;
    }
}
