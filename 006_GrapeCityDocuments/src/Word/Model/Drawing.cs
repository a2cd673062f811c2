using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using GrapeCity.Documents.Word.OpenXmlSchema;
using A = DocumentFormat.OpenXml.Drawing;
using WP = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>How text flows around a shape.</summary>
    public enum WrapType
    {
        /// <summary>The shape stands in the line, as a character.</summary>
        Inline,
        /// <summary>Text does not wrap: the shape is in front of or behind it.</summary>
        None,
        Square,
        Tight,
        Through,
        TopBottom,
    }

    /// <summary>The sides of a shape text wraps on.</summary>
    public enum WrapSide
    {
        Both,
        Left,
        Right,
        Largest,
        Smallest,
    }

    /// <summary>The ends of a line's dashes.</summary>
    public enum LineCapType
    {
        Flat,
        Round,
        Square,
    }

    /// <summary>How line segments join.</summary>
    public enum LineJoinType
    {
        Bevel,
        Miter,
        Round,
    }

    /// <summary>The preset dashes of a line, in the format's order; Custom is a dash list of its own.</summary>
    public enum LineDashType
    {
        Solid,
        Dot,
        Dash,
        LongDash,
        DashDot,
        LongDashDot,
        LongDashDotDot,
        SysDash,
        SysDot,
        SysDashDot,
        SysDashDotDot,
        Custom,
    }

    /// <summary>The decorations at a line's ends.</summary>
    public enum LineEndType
    {
        None,
        Triangle,
        Stealth,
        Diamond,
        Oval,
        Arrow,
    }

    /// <summary>The width of a line end.</summary>
    public enum LineEndWidth
    {
        Narrow,
        Medium,
        Wide,
    }

    /// <summary>The length of a line end.</summary>
    public enum LineEndLength
    {
        Short,
        Medium,
        Long,
    }

    /// <summary>The paths of a gradient.</summary>
    public enum GradientType
    {
        /// <summary>Along a straight line at an angle.</summary>
        Linear,
        /// <summary>From a center outwards, in circles.</summary>
        Radial,
        /// <summary>From a center outwards, in rectangles.</summary>
        Rectangle,
        /// <summary>Following the shape's outline.</summary>
        Shape,
    }

    /// <summary>How an image fills its area.</summary>
    public enum ImageFillType
    {
        Stretch,
        Tile,
    }

    /// <summary>How a fill overlay mixes with what is under it.</summary>
    public enum BlendMode
    {
        Overlay,
        Multiply,
        Screen,
        Darken,
        Lighten,
    }

    /// <summary>
    /// Distances from the four edges of a rectangle: in points for extents and margins, in percent
    /// of the size for crops, stretches and fill rectangles.
    /// </summary>
    public class EdgeExtent
    {
        internal EdgeExtent(float left, float top, float right, float bottom)
        {
            LeftEdge = left;
            TopEdge = top;
            RightEdge = right;
            BottomEdge = bottom;
        }

        public float LeftEdge { get; }
        public float TopEdge { get; }
        public float RightEdge { get; }
        public float BottomEdge { get; }

        /// <summary>Reads the l, t, r, b attributes of an element, divided by the scale.</summary>
        internal static EdgeExtent Read(OpenXmlElement e, float scale, float defaultValue = 0f) =>
            new EdgeExtent(Drawings.Number(e, "l", defaultValue * scale) / scale, Drawings.Number(e, "t", defaultValue * scale) / scale,
                Drawings.Number(e, "r", defaultValue * scale) / scale, Drawings.Number(e, "b", defaultValue * scale) / scale);
    }

    /// <summary>
    /// Reading helpers of DrawingML: attributes by local name and the units of the format.
    /// </summary>
    internal static class Drawings
    {
        internal const float EmuPerPoint = 12700f;

        internal static string Attribute(OpenXmlElement e, string name) =>
            e?.GetAttributes().FirstOrDefault(a => a.LocalName == name).Value;

        internal static float Number(OpenXmlElement e, string name, float defaultValue = 0f) =>
            float.TryParse(Attribute(e, name), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;

        internal static bool Flag(OpenXmlElement e, string name, bool defaultValue = false)
        {
            var v = Attribute(e, name);
            return v == null ? defaultValue : v == "1" || v == "true" || v == "on";
        }

        internal static OpenXmlElement Child(OpenXmlElement e, string localName) =>
            e?.ChildElements.FirstOrDefault(c => c.LocalName == localName);
    }

    /// <summary>
    /// Where a floating shape stands horizontally: at an alignment, an offset or a percentage of
    /// what it is placed relative to.
    /// </summary>
    public class ShapeHorizontalPosition
    {
        private static readonly string[] s_relative = { "margin", "page", "column", "character", "leftMargin", "rightMargin", "insideMargin", "outsideMargin" };
        private static readonly string[] s_align = { "left", "right", "center", "inside", "outside" };

        internal ShapeHorizontalPosition(WP.HorizontalPosition position)
        {
            int r = Array.IndexOf(s_relative, Drawings.Attribute(position, "relativeFrom"));
            RelativeTo = r < 0 ? ShapeHorizontalRelativePosition.Column : (ShapeHorizontalRelativePosition)r;
            Type = Read(position, "pctPosHOffset", s_align, out int align, out float offset);
            Alignment = (ShapeHorizontalRelativeAlignment)align;
            Offset = offset;
        }

        /// <summary>
        /// Reads a position element (wp:positionH or wp:positionV): an alignment (its index in the
        /// names), a percentage (wp14:pctPos?Offset, thousandths) or an offset (wp:posOffset, EMU).
        /// </summary>
        internal static ShapePositionType Read(OpenXmlElement position, string percentName, string[] alignNames, out int align, out float offset)
        {
            align = 0;
            offset = 0f;
            var alignment = Drawings.Child(position, "align");
            var pct = Drawings.Child(position, percentName);
            if (alignment != null)
            {
                align = Math.Max(0, Array.IndexOf(alignNames, alignment.InnerText));
                return ShapePositionType.Alignment;
            }
            if (pct != null)
            {
                offset = Parse(pct.InnerText) / 1000f;
                return ShapePositionType.Percent;
            }
            offset = Parse(Drawings.Child(position, "posOffset")?.InnerText) / Drawings.EmuPerPoint;
            return ShapePositionType.Points;
        }

        private static float Parse(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0f;

        public ShapePositionType Type { get; }
        public ShapeHorizontalRelativeAlignment Alignment { get; }
        public ShapeHorizontalRelativePosition RelativeTo { get; }

        /// <summary>Gets the offset: points for Points, percent for Percent.</summary>
        public float Offset { get; }
    }

    /// <summary>
    /// Where a floating shape stands vertically.
    /// </summary>
    public class ShapeVerticalPosition
    {
        private static readonly string[] s_relative = { "margin", "page", "paragraph", "line", "topMargin", "bottomMargin", "insideMargin", "outsideMargin" };
        private static readonly string[] s_align = { "top", "bottom", "center", "inside", "outside" };

        internal ShapeVerticalPosition(WP.VerticalPosition position)
        {
            int r = Array.IndexOf(s_relative, Drawings.Attribute(position, "relativeFrom"));
            RelativeTo = r < 0 ? ShapeVerticalRelativePosition.Paragraph : (ShapeVerticalRelativePosition)r;
            Type = ShapeHorizontalPosition.Read(position, "pctPosVOffset", s_align, out int align, out float offset);
            Alignment = (ShapeVerticalRelativeAlignment)align;
            Offset = offset;
        }

        public ShapePositionType Type { get; }
        public ShapeVerticalRelativeAlignment Alignment { get; }
        public ShapeVerticalRelativePosition RelativeTo { get; }

        /// <summary>Gets the offset: points for Points, percent for Percent.</summary>
        public float Offset { get; }
    }

    /// <summary>
    /// The position of a shape and its place in the stack of floating shapes.
    /// </summary>
    public class ShapePosition
    {
        private readonly WP.Anchor _anchor;

        internal ShapePosition(WP.Anchor anchor)
        {
            _anchor = anchor;
        }

        public ShapeHorizontalPosition Horizontal => new ShapeHorizontalPosition(_anchor?.HorizontalPosition);
        public ShapeVerticalPosition Vertical => new ShapeVerticalPosition(_anchor?.VerticalPosition);

        /// <summary>Gets the shape's place in the stack (higher is in front).</summary>
        public uint ZOrder => _anchor?.RelativeHeight?.Value ?? 0U;
    }

    /// <summary>The rotation and flips of a shape.</summary>
    public class ShapeRotation
    {
        internal ShapeRotation(OpenXmlElement xfrm)
        {
            Angle = Drawings.Number(xfrm, "rot") / 60000f;
            HorizontalFlip = Drawings.Flag(xfrm, "flipH");
            VerticalFlip = Drawings.Flag(xfrm, "flipV");
        }

        /// <summary>Gets the clockwise rotation in degrees.</summary>
        public float Angle { get; }
        public bool HorizontalFlip { get; }
        public bool VerticalFlip { get; }
    }

    /// <summary>The size of a shape, in points, and how far its effects reach beyond it.</summary>
    public class ShapeSize
    {
        internal ShapeSize(WP.Extent extent, OpenXmlElement effectExtent)
        {
            Width = (extent?.Cx?.Value ?? 0L) / Drawings.EmuPerPoint;
            Height = (extent?.Cy?.Value ?? 0L) / Drawings.EmuPerPoint;
            EffectExtent = EdgeExtent.Read(effectExtent, Drawings.EmuPerPoint);
        }

        public float Width { get; }
        public float Height { get; }
        public EdgeExtent EffectExtent { get; }
    }

    /// <summary>How text wraps around a shape.</summary>
    public class WrapFormat
    {
        internal WrapFormat(WP.Anchor anchor, bool inline)
        {
            if (inline || anchor == null)
            {
                Type = WrapType.Inline;
                return;
            }
            var wrap = anchor.ChildElements.FirstOrDefault(c => c.LocalName.StartsWith("wrap", StringComparison.Ordinal));
            switch (wrap?.LocalName)
            {
                case "wrapSquare": Type = WrapType.Square; break;
                case "wrapTight": Type = WrapType.Tight; break;
                case "wrapThrough": Type = WrapType.Through; break;
                case "wrapTopAndBottom": Type = WrapType.TopBottom; break;
                default: Type = WrapType.None; break;
            }
            switch (Drawings.Attribute(wrap, "wrapText"))
            {
                case "left": Side = WrapSide.Left; break;
                case "right": Side = WrapSide.Right; break;
                case "largest": Side = WrapSide.Largest; break;
                default: Side = WrapSide.Both; break;
            }
            BehindText = anchor.BehindDoc?.Value == true;
            DistanceLeft = (anchor.DistanceFromLeft?.Value ?? 0U) / Drawings.EmuPerPoint;
            DistanceRight = (anchor.DistanceFromRight?.Value ?? 0U) / Drawings.EmuPerPoint;
            DistanceTop = (anchor.DistanceFromTop?.Value ?? 0U) / Drawings.EmuPerPoint;
            DistanceBottom = (anchor.DistanceFromBottom?.Value ?? 0U) / Drawings.EmuPerPoint;
        }

        public WrapType Type { get; }
        public WrapSide Side { get; }
        public bool BehindText { get; }
        public float DistanceLeft { get; }
        public float DistanceRight { get; }
        public float DistanceTop { get; }
        public float DistanceBottom { get; }
    }

    /// <summary>
    /// A stop of a gradient: its color and where it stands, in percent of the way.
    /// </summary>
    public class GradientStop
    {
        internal GradientStop(DocumentBase document, OpenXmlElement gs)
        {
            Color = SolidColor.Read(document, gs);
            Position = Drawings.Number(gs, "pos") / 1000f;
        }

        public SolidColor Color { get; }
        public float Position { get; }
    }

    /// <summary>The stops of a gradient, in the document's order.</summary>
    public class GradientStopList : IReadOnlyList<GradientStop>
    {
        private readonly List<GradientStop> _stops;

        internal GradientStopList(DocumentBase document, OpenXmlElement gsLst)
        {
            _stops = gsLst?.ChildElements.Where(c => c.LocalName == "gs").Select(c => new GradientStop(document, c)).ToList()
                ?? new List<GradientStop>();
        }

        public int Count => _stops.Count;
        public GradientStop this[int index] => _stops[index];
        public IEnumerator<GradientStop> GetEnumerator() => _stops.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A gradient fill (a:gradFill).</summary>
    public class GradientFill
    {
        private readonly OpenXmlElement _fill;

        internal GradientFill(DocumentBase document, OpenXmlElement fill)
        {
            _fill = fill;
            Stops = new GradientStopList(document, Drawings.Child(fill, "gsLst"));
        }

        /// <summary>Gets the path of the gradient.</summary>
        public GradientType Type
        {
            get
            {
                var path = Drawings.Child(_fill, "path");
                if (path == null)
                    return GradientType.Linear;
                switch (Drawings.Attribute(path, "path"))
                {
                    case "rect": return GradientType.Rectangle;
                    case "shape": return GradientType.Shape;
                    default: return GradientType.Radial;
                }
            }
        }

        /// <summary>Gets the angle of a linear gradient, in degrees clockwise.</summary>
        public float Angle => Drawings.Number(Drawings.Child(_fill, "lin"), "ang") / 60000f;

        /// <summary>Gets the rectangle a path gradient grows from, in percent from the edges.</summary>
        public EdgeExtent FillRectangle => EdgeExtent.Read(Drawings.Child(Drawings.Child(_fill, "path"), "fillToRect"), 1000f);

        public GradientStopList Stops { get; }
    }

    /// <summary>A pattern fill (a:pattFill).</summary>
    public class PatternFill
    {
        private static readonly string[] s_presets =
        {
            "pct5", "pct10", "pct20", "pct25", "pct30", "pct40", "pct50", "pct60", "pct70", "pct75", "pct80", "pct90", "horz", "vert",
            "ltHorz", "ltVert", "dkHorz", "dkVert", "narHorz", "narVert", "dashHorz", "dashVert", "cross", "dnDiag", "upDiag",
            "ltDnDiag", "ltUpDiag", "dkDnDiag", "dkUpDiag", "wdDnDiag", "wdUpDiag", "dashDnDiag", "dashUpDiag", "diagCross",
            "smCheck", "lgCheck", "smGrid", "lgGrid", "dotGrid", "smConfetti", "lgConfetti", "horzBrick", "diagBrick", "solidDmnd",
            "openDmnd", "dotDmnd", "plaid", "sphere", "weave", "divot", "shingle", "wave", "trellis", "zigZag",
        };

        internal PatternFill(DocumentBase document, OpenXmlElement fill)
        {
            Type = (PatternFillType)Math.Max(0, Array.IndexOf(s_presets, Drawings.Attribute(fill, "prst")));
            ForeColor = SolidColor.Read(document, Drawings.Child(fill, "fgClr"));
            BackColor = SolidColor.Read(document, Drawings.Child(fill, "bgClr"));
        }

        public PatternFillType Type { get; }
        public SolidColor ForeColor { get; }
        public SolidColor BackColor { get; }
    }

    /// <summary>How an image is repeated over its area.</summary>
    public class TileFill
    {
        private static readonly string[] s_align = { "tl", "t", "tr", "l", "ctr", "r", "bl", "b", "br" };

        internal TileFill(OpenXmlElement tile)
        {
            HorizontalScale = Drawings.Number(tile, "sx", 100000f) / 1000f;
            VerticalScale = Drawings.Number(tile, "sy", 100000f) / 1000f;
            HorizontalOffset = Drawings.Number(tile, "tx") / Drawings.EmuPerPoint;
            VerticalOffset = Drawings.Number(tile, "ty") / Drawings.EmuPerPoint;
            int a = Array.IndexOf(s_align, Drawings.Attribute(tile, "algn"));
            Alignment = a < 0 ? RectangleAlignment.TopLeft : (RectangleAlignment)a;
        }

        /// <summary>Gets the horizontal scale of the tiles, in percent.</summary>
        public float HorizontalScale { get; }

        /// <summary>Gets the vertical scale of the tiles, in percent.</summary>
        public float VerticalScale { get; }

        /// <summary>Gets the horizontal offset of the tiles, in points.</summary>
        public float HorizontalOffset { get; }

        /// <summary>Gets the vertical offset of the tiles, in points.</summary>
        public float VerticalOffset { get; }

        public RectangleAlignment Alignment { get; }
    }

    /// <summary>
    /// One end of a line (a:headEnd, a:tailEnd).
    /// </summary>
    public class LineEnd
    {
        internal LineEnd(OpenXmlElement end)
        {
            int t = Array.IndexOf(new[] { "none", "triangle", "stealth", "diamond", "oval", "arrow" }, Drawings.Attribute(end, "type"));
            Type = t < 0 ? LineEndType.None : (LineEndType)t;
            int w = Array.IndexOf(new[] { "sm", "med", "lg" }, Drawings.Attribute(end, "w"));
            Width = w < 0 ? LineEndWidth.Medium : (LineEndWidth)w;
            int l = Array.IndexOf(new[] { "sm", "med", "lg" }, Drawings.Attribute(end, "len"));
            Length = l < 0 ? LineEndLength.Medium : (LineEndLength)l;
        }

        public LineEndType Type { get; }
        public LineEndWidth Width { get; }
        public LineEndLength Length { get; }
    }

    /// <summary>A dash and the space after it, in percent of the line's width.</summary>
    public class DashStop
    {
        internal DashStop(float dash, float space)
        {
            DashLength = dash;
            SpaceLength = space;
        }

        public float DashLength { get; }
        public float SpaceLength { get; }
    }

    /// <summary>The dashes of a custom dash line (a:custDash), in order.</summary>
    public class DashStopList : IReadOnlyList<DashStop>
    {
        private readonly List<DashStop> _stops;

        internal DashStopList(OpenXmlElement custDash)
        {
            _stops = custDash?.ChildElements.Where(c => c.LocalName == "ds")
                .Select(ds => new DashStop(Drawings.Number(ds, "d") / 1000f, Drawings.Number(ds, "sp") / 1000f)).ToList()
                ?? new List<DashStop>();
        }

        public int Count => _stops.Count;
        public DashStop this[int index] => _stops[index];
        public IEnumerator<DashStop> GetEnumerator() => _stops.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// An outline (a:ln, or a text outline): its fill, width, caps, joins and dashes.
    /// </summary>
    public class LineFormatBase
    {
        private static readonly string[] s_dashes =
            { "solid", "dot", "dash", "lgDash", "dashDot", "lgDashDot", "lgDashDotDot", "sysDash", "sysDot", "sysDashDot", "sysDashDotDot" };

        private protected readonly DocumentBase _document;
        private protected readonly OpenXmlElement _line;

        internal LineFormatBase(DocumentBase document, OpenXmlElement line)
        {
            _document = document;
            _line = line;
        }

        /// <summary>Gets the fill of the line.</summary>
        public FillFormat Fill => new FillFormat(_document, () => _line);

        /// <summary>Gets the width in points (0.75 where the line gives none).</summary>
        public float Width => Drawings.Number(_line, "w", 9525f) / Drawings.EmuPerPoint;

        public LineCapType CapType
        {
            get
            {
                switch (Drawings.Attribute(_line, "cap"))
                {
                    case "rnd": return LineCapType.Round;
                    case "sq": return LineCapType.Square;
                    default: return LineCapType.Flat;
                }
            }
        }

        public LineJoinType JoinType
        {
            get
            {
                if (Drawings.Child(_line, "round") != null)
                    return LineJoinType.Round;
                if (Drawings.Child(_line, "bevel") != null)
                    return LineJoinType.Bevel;
                return LineJoinType.Miter;
            }
        }

        /// <summary>Gets the miter limit, in percent of the line's width (800 where none is given).</summary>
        public float MiterLimit => Drawings.Number(Drawings.Child(_line, "miter"), "lim", 800000f) / 1000f;

        public LineDashType DashType
        {
            get
            {
                if (Drawings.Child(_line, "custDash") != null)
                    return LineDashType.Custom;
                int i = Array.IndexOf(s_dashes, Drawings.Attribute(Drawings.Child(_line, "prstDash"), "val"));
                return i < 0 ? LineDashType.Solid : (LineDashType)i;
            }
        }

        /// <summary>Gets the dashes of a custom dash line.</summary>
        public DashStopList CustomDashScheme => new DashStopList(Drawings.Child(_line, "custDash"));
    }

    /// <summary>The outline of a shape, with its line ends.</summary>
    public class LineFormat : LineFormatBase
    {
        internal LineFormat(DocumentBase document, OpenXmlElement line)
            : base(document, line)
        {
        }

        public LineEnd HeadEnd => new LineEnd(Drawings.Child(_line, "headEnd"));
        public LineEnd TailEnd => new LineEnd(Drawings.Child(_line, "tailEnd"));
    }

    /// <summary>The margins, anchoring and direction of the text in a shape (wps:bodyPr).</summary>
    public class TextFrameFormat
    {
        private static readonly string[] s_orientations = { "horz", "vert", "vert270", "wordArtVert", "eaVert", "mongolianVert", "wordArtVertRtl" };
        private readonly OpenXmlElement _body;

        internal TextFrameFormat(OpenXmlElement bodyPr)
        {
            _body = bodyPr;
        }

        /// <summary>Gets the space between the shape and its text, in points.</summary>
        public EdgeExtent Margin =>
            new EdgeExtent(Drawings.Number(_body, "lIns", 91440f) / Drawings.EmuPerPoint, Drawings.Number(_body, "tIns", 45720f) / Drawings.EmuPerPoint,
                Drawings.Number(_body, "rIns", 91440f) / Drawings.EmuPerPoint, Drawings.Number(_body, "bIns", 45720f) / Drawings.EmuPerPoint);

        public TextVerticalAnchor VerticalAnchor
        {
            get
            {
                switch (Drawings.Attribute(_body, "anchor"))
                {
                    case "ctr": return TextVerticalAnchor.Center;
                    case "b": return TextVerticalAnchor.Bottom;
                    default: return TextVerticalAnchor.Top;
                }
            }
        }

        /// <summary>Gets whether the shape grows to fit its text.</summary>
        public bool FitShapeToText => Drawings.Child(_body, "spAutoFit") != null;

        /// <summary>Gets whether the text wraps inside the shape (unless it says none).</summary>
        public bool WordWrap => Drawings.Attribute(_body, "wrap") != "none";

        public TextOrientation Orientation
        {
            get
            {
                int i = Array.IndexOf(s_orientations, Drawings.Attribute(_body, "vert"));
                return i < 0 ? TextOrientation.Horizontal : (TextOrientation)i;
            }
        }
    }

    /// <summary>
    /// The text inside a shape (wps:txbx): its content and how it is laid out in the shape.
    /// </summary>
    public class TextFrame : ContentObject
    {
        private readonly OpenXmlElement _bodyPr;

        internal TextFrame(DocumentBase document, W.TextBoxContent content, OpenXmlElement bodyPr)
            : base(document, content)
        {
            _bodyPr = bodyPr;
        }

        public override ContentKind Kind => ContentKind.Other;

        /// <summary>Gets how the text is laid out in the shape.</summary>
        public TextFrameFormat Format => new TextFrameFormat(_bodyPr);
    }
}
