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
}
