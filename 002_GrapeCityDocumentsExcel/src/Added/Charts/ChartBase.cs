namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The base of the drawing objects that belong to another one (shapes, charts, their axes
    /// and formats). Link is the object this one belongs to; a copy made member by member still
    /// points at the original's owner, so whoever copies cuts it (sets it to null) before the
    /// copy is attached elsewhere.
    /// </summary>
    internal abstract class ChartBase
    {
        public ChartBase Link;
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
