using System.Collections.Generic;

// The parts of a custom geometry and a custom dash as the chart part reader (ChartXmlReader.Geometry.cs)
// reads them (a:pt, a:rect, a:ahXY, a:ahPolar, a:cxn, a:ahLst, a:cxnLst, a:path and its segments,
// a:ds): plain state, one field per attribute or child the reader sets, under the reader's letters.
// They stand in the build so that the drawing model (CustomGeometry, CustomDash) can hold them.
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>A segment of a custom geometry path (a:moveTo, a:lnTo, a:arcTo, a:quadBezTo, a:cubicBezTo, a:close), in the order it is traced.</summary>
    internal abstract class PathSegment
    {
    }

    /// <summary>An arc segment (a:arcTo); ReadArcTo keeps none of its attributes.</summary>
    internal class ArcPathSegment : PathSegment
    {
    }

    /// <summary>The segment that closes a path (a:close).</summary>
    internal class ClosePathSegment : PathSegment
    {
    }

    /// <summary>A segment drawn through points (a:moveTo, a:lnTo, a:quadBezTo, a:cubicBezTo): its kind (b) and its points (a, a:pt).</summary>
    internal class PathPointsSegment : PathSegment
    {
        /// <summary>the kind of segment the points draw (move, line, quadratic or cubic Bezier)</summary>
        public PathSegmentKind b;
        public List<Point2D2> a = new List<Point2D2>();
    }

    /// <summary>A point of a geometry (a:pt, a:pos): x (c) and y (d), each a coordinate or a guide name, as written.</summary>
    internal class Point2D2
    {
        public string c;
        public string d;
    }

    /// <summary>The text rectangle of a geometry (a:rect): l (f), t (g), r (h) and b (i), each a coordinate or a guide name.</summary>
    internal class TextRectangle
    {
        public string f;
        public string g;
        public string h;
        public string i;
    }

    /// <summary>An XY adjust handle (a:ahXY): the guides it moves (i gdRefX, l gdRefY) and its position (h, a:pos).</summary>
    internal class AdjustHandleXY
    {
        public string i;
        public string l;
        public Point2D2 h;
    }

    /// <summary>A polar adjust handle (a:ahPolar): the guides it moves (i gdRefR, l gdRefAng) and its position (h, a:pos).</summary>
    internal class AdjustHandlePolar
    {
        public string i;
        public string l;
        public Point2D2 h;
    }

    /// <summary>A connection site (a:cxn): its angle (d, ang) and position (c, a:pos).</summary>
    internal class ConnectionSite
    {
        public string d;
        public Point2D2 c;
    }

    /// <summary>The adjust handles of a geometry (a:ahLst): the XY handles (c) and the polar handles (d), each in document order.</summary>
    internal class AdjustHandleList
    {
        public List<AdjustHandleXY> c = new List<AdjustHandleXY>();
        public List<AdjustHandlePolar> d = new List<AdjustHandlePolar>();
    }

    /// <summary>The connection sites of a geometry (a:cxnLst): the sites (c) in document order, and the reader's "dumy" flag (d).</summary>
    internal class ConnectionSiteList
    {
        public bool d;
        public List<ConnectionSite> c = new List<ConnectionSite>();
    }

    /// <summary>A path of a custom geometry (a:path): its width (i, w) and height (j, h), fill mode (k), stroke (l), extrusionOk (m) and its segments (g) in the order they are traced.</summary>
    internal class GeometryPath
    {
        public long i;
        public long j;
        public FillModes k;
        public bool l;
        public bool m;
        public List<PathSegment> g = new List<PathSegment>();
    }

    /// <summary>A stop of a custom dash (a:ds): the dash length (c, d) and the space after it (d, sp), as percentages.</summary>
    internal class DashSegment
    {
        public PercentageValue c;
        public PercentageValue d;
    }
}
