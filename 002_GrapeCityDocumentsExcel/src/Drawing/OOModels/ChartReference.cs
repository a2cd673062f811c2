namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A chart that a drawing's graphic frame refers to (c:chart, cx:chart): the chart's
    /// document, its style, and the id of the relationship to its part, which the drawing part
    /// writer sets when it writes the parts.
    /// </summary>
    internal class fst
    {
        /// <summary>The chart's style model.</summary>
        public AnimationModel d;
        /// <summary>The chart's document (a ChartDocument).</summary>
        public object e;
        /// <summary>r:id</summary>
        public string f;

        public object Content
        {
            get { return this.e; }
            set { this.e = value; }
        }
    }

    /// <summary>The pivot formats of a pivot chart (c:pivotFmts).</summary>
    internal class ChartPivotFormats
    {
        public System.Collections.Generic.List<PivotFormat> b = new System.Collections.Generic.List<PivotFormat>();
    }
}
