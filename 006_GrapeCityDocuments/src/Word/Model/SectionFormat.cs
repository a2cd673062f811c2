using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// The side of the page the gutter is added to.
    /// </summary>
    public enum GutterPosition
    {
        Left = 0,
        Right = 1,
        Top = 2,
    }

    /// <summary>
    /// How text is placed on the page between the top and bottom margins (w:vAlign).
    /// </summary>
    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        /// <summary>Spread over the whole height.</summary>
        Both = 2,
        Bottom = 3,
    }

    /// <summary>
    /// When line numbers start again.
    /// </summary>
    public enum LineNumberingRestart
    {
        NewPage = 0,
        NewSection = 1,
        Continuous = 2,
    }

    /// <summary>
    /// Text highlight colors, in the order of the format's list.
    /// </summary>
    public enum HighlightColor
    {
        Black = 0,
        Blue,
        Cyan,
        Green,
        Magenta,
        Red,
        Yellow,
        White,
        DarkBlue,
        DarkCyan,
        DarkGreen,
        DarkMagenta,
        DarkRed,
        DarkYellow,
        DarkGray,
        LightGray,
        None,
    }

    /// <summary>
    /// The margins of a section's pages, in points.
    /// </summary>
    public class PageMargin
    {
        private readonly W.PageMargin _margin;
        private readonly W.SectionProperties _section;

        internal PageMargin(W.SectionProperties section)
        {
            _section = section;
            _margin = section?.GetFirstChild<W.PageMargin>();
        }

        /// <summary>Gets the top margin (1 in when the section gives none).</summary>
        public float Top => (_margin?.Top?.Value ?? 1440) / 20f;

        /// <summary>Gets the bottom margin (1 in when the section gives none).</summary>
        public float Bottom => (_margin?.Bottom?.Value ?? 1440) / 20f;

        /// <summary>Gets the left margin (1 in when the section gives none).</summary>
        public float Left => (_margin?.Left?.Value ?? 1440U) / 20f;

        /// <summary>Gets the right margin (1 in when the section gives none).</summary>
        public float Right => (_margin?.Right?.Value ?? 1440U) / 20f;

        /// <summary>Gets the distance of the header from the top edge.</summary>
        public float Header => (_margin?.Header?.Value ?? 720U) / 20f;

        /// <summary>Gets the distance of the footer from the bottom edge.</summary>
        public float Footer => (_margin?.Footer?.Value ?? 720U) / 20f;

        /// <summary>Gets the gutter added for binding.</summary>
        public float Gutter => (_margin?.Gutter?.Value ?? 0U) / 20f;

        /// <summary>
        /// Gets the side of the gutter: the top when the document says so, the right for a
        /// right-to-left gutter, else the left.
        /// </summary>
        public GutterPosition GutterPosition
        {
            get
            {
                var settings = GetSettings();
                var atTop = settings?.GetFirstChild<W.GutterAtTop>();
                if (atTop != null && (atTop.Val == null || atTop.Val.Value))
                    return GutterPosition.Top;
                var rtl = _section?.GetFirstChild<W.GutterOnRight>();
                if (rtl != null && (rtl.Val == null || rtl.Val.Value))
                    return GutterPosition.Right;
                return GutterPosition.Left;
            }
        }

        private W.Settings GetSettings()
        {
            OpenXmlElement root = _section;
            while (root?.Parent != null)
                root = root.Parent;
            var part = (root as OpenXmlPartRootElement)?.OpenXmlPart as DocumentFormat.OpenXml.Packaging.MainDocumentPart;
            return part?.DocumentSettingsPart?.Settings;
        }
    }

    /// <summary>
    /// The size of a section's pages, in points.
    /// </summary>
    public class PageSize
    {
        internal PageSize(float width, float height, bool landscape)
        {
            Width = width;
            Height = height;
            Landscape = landscape;
        }

        /// <summary>Gets the width of the page.</summary>
        public float Width { get; }

        /// <summary>Gets the height of the page.</summary>
        public float Height { get; }

        /// <summary>Gets whether the section says its pages are turned.</summary>
        public bool Landscape { get; }
    }

    /// <summary>
    /// How a section numbers its pages.
    /// </summary>
    public class PageNumbering
    {
        private readonly W.PageNumberType _numbers;

        internal PageNumbering(W.SectionProperties section)
        {
            _numbers = section?.GetFirstChild<W.PageNumberType>();
        }

        /// <summary>Gets whether numbering starts again in this section.</summary>
        public bool RestartPageNumbering => _numbers?.Start != null;

        /// <summary>Gets the number of the section's first page when numbering starts again.</summary>
        public int StartingNumber => _numbers?.Start?.Value ?? 1;

        /// <summary>Gets the style of the numbers.</summary>
        public NumberStyle NumberStyle => NumberStyleFormats.FromFormat(_numbers?.Format?.Value ?? W.NumberFormatValues.Decimal);
    }

    /// <summary>
    /// Line numbers in the margin of a section.
    /// </summary>
    public class LineNumbering
    {
        private readonly W.LineNumberType _lines;

        internal LineNumbering(W.SectionProperties section)
        {
            _lines = section?.GetFirstChild<W.LineNumberType>();
        }

        /// <summary>Gets whether lines are numbered.</summary>
        public bool Active => _lines != null && CountBy > 0;

        /// <summary>Gets the step of the numbers shown (every line, every fifth...).</summary>
        public int CountBy => _lines == null ? 0 : (_lines.CountBy?.Value ?? 1);

        /// <summary>Gets the distance of the numbers from the text in points; 0 is automatic.</summary>
        public float Distance => (_lines?.Distance?.Value != null && float.TryParse(_lines.Distance.Value, out var d)) ? d / 20f : 0f;

        /// <summary>Gets the first number.</summary>
        public int StartingNumber => (_lines?.Start?.Value ?? 0) + 1;

        /// <summary>Gets when numbering starts again.</summary>
        public LineNumberingRestart RestartMode
        {
            get
            {
                var r = _lines?.Restart;
                if (r == null)
                    return LineNumberingRestart.NewPage;
                if (r.Value == W.LineNumberRestartValues.NewSection)
                    return LineNumberingRestart.NewSection;
                if (r.Value == W.LineNumberRestartValues.Continuous)
                    return LineNumberingRestart.Continuous;
                return LineNumberingRestart.NewPage;
            }
        }
    }

    /// <summary>
    /// One text column of a section, in points.
    /// </summary>
    public class TextColumn
    {
        internal TextColumn(float width, float spaceAfter)
        {
            Width = width;
            SpaceAfter = spaceAfter;
        }

        /// <summary>Gets the width of the column.</summary>
        public float Width { get; }

        /// <summary>Gets the space after the column.</summary>
        public float SpaceAfter { get; }
    }

    /// <summary>
    /// The text columns of a section. Evenly spaced columns share the width between the margins.
    /// </summary>
    public class TextColumnCollection : IEnumerable<TextColumn>
    {
        private readonly List<TextColumn> _columns = new List<TextColumn>();

        internal TextColumnCollection(W.SectionProperties section, float textWidth)
        {
            var cols = section?.GetFirstChild<W.Columns>();
            LineBetween = cols?.Separator != null && cols.Separator.Value;
            EvenlySpaced = cols?.EqualWidth == null || cols.EqualWidth.Value;
            Spacing = cols?.Space?.Value != null && float.TryParse(cols.Space.Value, out var s) ? s / 20f : 36f;
            var own = cols?.Elements<W.Column>().ToList() ?? new List<W.Column>();
            if (!EvenlySpaced && own.Count > 0)
            {
                foreach (var c in own)
                {
                    float w = c.Width?.Value != null && float.TryParse(c.Width.Value, out var cw) ? cw / 20f : 0f;
                    float sp = c.Space?.Value != null && float.TryParse(c.Space.Value, out var cs) ? cs / 20f : 0f;
                    _columns.Add(new TextColumn(w, sp));
                }
                return;
            }
            int count = Math.Max(1, (int)(cols?.ColumnCount?.Value ?? 1));
            float width = (textWidth - Spacing * (count - 1)) / count;
            EvenColumnWidth = width;
            for (int i = 0; i < count; i++)
                _columns.Add(new TextColumn(width, i < count - 1 ? Spacing : 0f));
        }

        /// <summary>Gets whether a line is drawn between the columns.</summary>
        public bool LineBetween { get; }

        /// <summary>Gets whether the columns are of one width.</summary>
        public bool EvenlySpaced { get; }

        /// <summary>Gets the width of each column when they are evenly spaced, else null.</summary>
        public float? EvenColumnWidth { get; }

        /// <summary>Gets the space between evenly spaced columns.</summary>
        public float Spacing { get; }

        /// <summary>Gets the number of columns.</summary>
        public int Count => _columns.Count;

        /// <summary>Gets the column at the index.</summary>
        public TextColumn this[int index] => _columns[index];

        public IEnumerator<TextColumn> GetEnumerator() => _columns.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The number styles of the format: NumberStyle names the format's values in the format's order.
    /// </summary>
    internal static class NumberStyleFormats
    {
        internal static NumberStyle FromFormat(W.NumberFormatValues format) =>
            Enum.TryParse<NumberStyle>(((IEnumValue)format).Value, true, out var style) ? style : NumberStyle.Decimal;
    }
}
