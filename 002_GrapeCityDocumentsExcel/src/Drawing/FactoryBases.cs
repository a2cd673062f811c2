namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The base of the factories that match form control views to a sheet's drawing parts (ControlViewFactory).</summary>
    internal abstract class ControlFactoryBase
    {
    }

    /// <summary>The base of the converters that copy form controls as shapes (ControlShapeConverter).</summary>
    internal abstract partial class ShapeFactoryBase
    {
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>The base of the holders of a sheet's drawing part (DrawingHolder).</summary>
    internal abstract class DrawingHolderBase
    {
    }
}
