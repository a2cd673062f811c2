namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A chart's protection (c:protection): which parts of the chart are locked. Each flag is the
    /// value of its child element, or null where the element is absent.
    /// </summary>
    internal class SheetProtection
    {
        public BooleanValue ChartObject;
        public BooleanValue Data;
        public BooleanValue Formatting;
        public BooleanValue Selection;
        public BooleanValue UserInterface;
    }

    /// <summary>
    /// Which drop zones a pivot chart shows (the pivotOptions extension): f = filter,
    /// g = categories, h = data, i = series, j = all drop zones visible.
    /// </summary>
    internal class PivotDropZones
    {
        public BooleanValue f;
        public BooleanValue g;
        public BooleanValue h;
        public BooleanValue i;
        public BooleanValue j;
    }

    /// <summary>
    /// A pivot chart's field button options: b = whether the expand/collapse field buttons show.
    /// </summary>
    internal class PivotFieldOptions
    {
        public BooleanValue b;
    }

    /// <summary>
    /// A pivot chart's display options: b = whether #N/A values are shown as blanks.
    /// </summary>
    internal class PivotDisplayOptions
    {
        public BooleanValue b;
    }
}
