using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The shape tests the sheet serializer walks a sheet's drawing with: the groups (whose charts and
    /// pictures are collected) and, inside a group, the shapes it looks into (pictures, charts and
    /// nested groups).
    /// </summary>
    internal sealed class ShapeFilters
    {
        public static readonly ShapeFilters Instance = new ShapeFilters();

        public bool IsGroup(Shape2 shape)
        {
            return shape is ShapeGroup;
        }

        public bool IsDrawable(Shape2 shape)
        {
            return shape is PictureShape || shape is ChartShape || shape is ShapeGroup;
        }
    }

    /// <summary>The test that finds the data fields of a pivot table that summarize a given field.</summary>
    internal sealed class ItemMatcher
    {
        public PivotField ExpectedTarget;

        public bool Matches(DataFieldModel item)
        {
            return item != null && this.ExpectedTarget != null && item.h == this.ExpectedTarget.FieldIndex;
        }
    }

    /// <summary>The auto filter whose columns the JSON filter conditions are matched to.</summary>
    internal sealed class FilterColumnSource
    {
        public AutoFilterColumn Source;
    }

    /// <summary>
    /// The test that finds the filter column a JSON condition group (Anchor, its "index" the sheet
    /// column, as the writer adds the range's first column to the column's own index) is for.
    /// </summary>
    internal sealed class ShapeRangeMatcher
    {
        public FilterColumnSource Context;

        public RowBatch Anchor;

        public bool IsInRange(FilterColumn column)
        {
            return column != null && this.Context.Source.Range.Column + column.ColumnIndex == this.Anchor.RowCount;
        }
    }
}
