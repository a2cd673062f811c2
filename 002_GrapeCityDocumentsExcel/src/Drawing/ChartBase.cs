namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The base of the drawing model objects (shape collections, charts, their axes and
    /// formats) that hand out a public object standing for them: the object is made on the first
    /// request and kept here (WorksheetImpl keeps the sheet's shape collection wrapper so). A
    /// copy made member by member would share it, so whoever copies cuts the link.
    /// </summary>
    internal abstract class ChartBase
    {
        public object Link;

        public object ShapeContainerHelper
        {
            get { return this.Link; }
            set { this.Link = value; }
        }
    }

    /// <summary>
    /// Which field buttons a pivot chart shows: all of them, or those of the axis, the legend,
    /// the report filter and the values, and the expand and collapse buttons. The chart reads
    /// them from the pivot options of its part's extensions and writes them back there.
    /// </summary>
    internal class ChartFormatting
    {
        public bool ShowAllButtons { get; set; } = true;

        public bool ShowAxisButtons { get; set; } = true;

        public bool ShowLegendButtons { get; set; } = true;

        public bool ShowFilterButtons { get; set; } = true;

        public bool ShowValueButtons { get; set; } = true;

        public bool ShowExpandCollapseButtons { get; set; } = true;
    }
}
