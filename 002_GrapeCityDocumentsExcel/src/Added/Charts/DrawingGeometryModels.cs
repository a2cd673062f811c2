using System.Collections.Generic;

// The parts of a custom geometry and a custom dash as the chart part reader (ChartXmlReader.10.cs)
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

    /// <summary>As ReadPathPoints (ChartXmlReader.10.cs) fills it.</summary>
    internal class PathPointsSegment : PathSegment
    {
        /// <summary>the kind of segment the points draw (move, line, quadratic or cubic Bezier)</summary>
        public PathSegmentKind b;
        public List<Point2D2> a = new List<Point2D2>();
    }

    /// <summary>As ReadPoint (ChartXmlReader.10.cs) fills it.</summary>
    internal class Point2D2
    {
        public string c;
        public string d;
    }

    /// <summary>As ReadTextRect (ChartXmlReader.10.cs) fills it.</summary>
    internal class TextRectangle
    {
        public string f;
        public string g;
        public string h;
        public string i;
    }

    /// <summary>As ReadAdjustHandleXY (ChartXmlReader.10.cs) fills it.</summary>
    internal class AdjustHandleXY
    {
        public string i;
        public string l;
        public Point2D2 h;
    }

    /// <summary>As ReadAdjustHandlePolar (ChartXmlReader.10.cs) fills it.</summary>
    internal class AdjustHandlePolar
    {
        public string i;
        public string l;
        public Point2D2 h;
    }

    /// <summary>As ReadConnectionSite (ChartXmlReader.10.cs) fills it.</summary>
    internal class ConnectionSite
    {
        public string d;
        public Point2D2 c;
    }

    /// <summary>As ReadAdjustHandleList (ChartXmlReader.10.cs) fills it.</summary>
    internal class AdjustHandleList
    {
        public List<AdjustHandleXY> c = new List<AdjustHandleXY>();
        public List<AdjustHandlePolar> d = new List<AdjustHandlePolar>();
    }

    /// <summary>As ReadConnectionSiteList (ChartXmlReader.10.cs) fills it.</summary>
    internal class ConnectionSiteList
    {
        public bool d;
        public List<ConnectionSite> c = new List<ConnectionSite>();
    }

    /// <summary>As ReadPath (ChartXmlReader.10.cs) fills it.</summary>
    internal class GeometryPath
    {
        public long i;
        public long j;
        public FillModes k;
        public bool l;
        public bool m;
        public List<PathSegment> g = new List<PathSegment>();
    }

    /// <summary>As ReadDashSegment (ChartXmlReader.10.cs) fills it.</summary>
    internal class DashSegment
    {
        public PercentageValue c;
        public PercentageValue d;
    }
}
