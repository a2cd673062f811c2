using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// The line styles of borders, in the order of the format's list (art borders are drawn as a
    /// single line).
    /// </summary>
    public enum LineStyle
    {
        Nil = 0,
        None,
        Single,
        Thick,
        Double,
        Dotted,
        Dashed,
        DotDash,
        DotDotDash,
        Triple,
        ThinThickSmallGap,
        ThickThinSmallGap,
        ThinThickThinSmallGap,
        ThinThickMediumGap,
        ThickThinMediumGap,
        ThinThickThinMediumGap,
        ThinThickLargeGap,
        ThickThinLargeGap,
        ThinThickThinLargeGap,
        Wave,
        DoubleWave,
        DashSmallGap,
        DashDotStroked,
        ThreeDEmboss,
        ThreeDEngrave,
        Outset,
        Inset,
    }

    /// <summary>
    /// One border line: its style, width and color, and its distance from the text.
    /// </summary>
    public class Border
    {
        private readonly W.BorderType _border;

        internal Border(W.BorderType border)
        {
            _border = border;
        }

        /// <summary>Gets whether the border is given at all (else the side has none of its own).</summary>
        public bool IsSet => _border != null;

        /// <summary>Gets the line style; None where the border is not given.</summary>
        public LineStyle LineStyle
        {
            get
            {
                var v = _border?.Val;
                if (v == null)
                    return LineStyle.None;
                return Enum.TryParse<LineStyle>(((IEnumValue)v.Value).Value, true, out var style) ? style : LineStyle.Single;
            }
        }

        /// <summary>Gets whether a line is drawn.</summary>
        public bool IsVisible => LineStyle != LineStyle.None && LineStyle != LineStyle.Nil;

        /// <summary>Gets the width of the line in points (the format counts eighths of a point).</summary>
        public float LineWidth => (_border?.Size?.Value ?? 4U) / 8f;

        /// <summary>Gets the color of the line; empty is automatic.</summary>
        public WordColor Color
        {
            get
            {
                var c = _border?.Color?.Value;
                return new WordColor(c == "auto" ? null : c);
            }
        }

        /// <summary>Gets the distance of the line from the text, in points.</summary>
        public float Space => _border?.Space?.Value ?? 0U;

        /// <summary>Gets whether the border has a shadow.</summary>
        public bool Shadow => _border?.Shadow?.Value == true;
    }

    /// <summary>
    /// The borders of a paragraph, each side from the paragraph or, failing that, its style chain.
    /// </summary>
    public class ParagraphBorderCollection : BorderCollection
    {
        private readonly IEnumerable<OpenXmlCompositeElement> _chain;

        internal ParagraphBorderCollection(IEnumerable<OpenXmlCompositeElement> nearestFirst)
        {
            _chain = nearestFirst;
        }

        private Border Side<T>() where T : W.BorderType
        {
            foreach (var props in _chain)
            {
                var side = props?.GetFirstChild<W.ParagraphBorders>()?.GetFirstChild<T>();
                if (side != null)
                    return new Border(side);
            }
            return new Border(null);
        }

        public override Border Top => Side<W.TopBorder>();
        public override Border Left => Side<W.LeftBorder>();
        public override Border Bottom => Side<W.BottomBorder>();
        public override Border Right => Side<W.RightBorder>();

        /// <summary>Gets the border between paragraphs of the same borders.</summary>
        public Border Inside => Side<W.BetweenBorder>();
    }

    /// <summary>
    /// The borders of a table: each side from the first of its sources that gives it (the table's
    /// own borders, then its style's).
    /// </summary>
    public class TableBorderCollection : BorderCollection
    {
        private readonly OpenXmlElement[] _sources;

        internal TableBorderCollection(params OpenXmlElement[] nearestFirst)
        {
            _sources = nearestFirst;
        }

        private Border Side(params string[] localNames)
        {
            foreach (var source in _sources)
            {
                if (source == null)
                    continue;
                foreach (var name in localNames)
                {
                    if (source.ChildElements.FirstOrDefault(c => c.LocalName == name) is W.BorderType side)
                        return new Border(side);
                }
            }
            return new Border(null);
        }

        public override Border Top => Side("top");
        public override Border Left => Side("left", "start");
        public override Border Bottom => Side("bottom");
        public override Border Right => Side("right", "end");
        public Border InsideHorizontal => Side("insideH");
        public Border InsideVertical => Side("insideV");
        public Border TopLeftToBottomRight => Side("tl2br");
        public Border TopRightToBottomLeft => Side("tr2bl");
    }

    /// <summary>
    /// The borders of a cell: its own per side, else the table's (its own, else its style's).
    /// </summary>
    public class CellBorderCollection : TableBorderCollection
    {
        internal CellBorderCollection(params OpenXmlElement[] nearestFirst)
            : base(nearestFirst)
        {
        }
    }

    public partial class Table
    {
        /// <summary>
        /// The borders the table's style (or a style it is based on) gives, or null.
        /// </summary>
        internal OpenXmlElement StyleBorders()
        {
            var styleId = Properties?.TableStyle?.Val?.Value;
            var seen = new HashSet<string>();
            while (styleId != null && seen.Add(styleId))
            {
                var style = Document.Styles.FindById(styleId, StyleType.Table, false)?.Element;
                var borders = style?.StyleTableProperties?.TableBorders;
                if (borders != null)
                    return borders;
                styleId = style?.BasedOn?.Val?.Value;
            }
            return null;
        }
    }
}
