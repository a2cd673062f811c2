using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Formatting read from an owner's own properties element, then from the elements it inherits
    /// (its styles, then the document's defaults), nearest first.
    /// </summary>
    public abstract class InheritedProperties
    {
        private protected readonly DocumentBase _document;
        private protected readonly Func<OpenXmlCompositeElement> _read;
        private protected readonly Func<OpenXmlCompositeElement> _create;
        private readonly Func<IEnumerable<OpenXmlCompositeElement>> _inherited;

        private protected InheritedProperties(DocumentBase document, Func<OpenXmlCompositeElement> read, Func<OpenXmlCompositeElement> create,
            Func<IEnumerable<OpenXmlCompositeElement>> inherited)
        {
            _document = document;
            _read = read;
            _create = create;
            _inherited = inherited;
        }

        /// <summary>
        /// The owner's own properties, then the inherited ones.
        /// </summary>
        private protected IEnumerable<OpenXmlCompositeElement> Chain()
        {
            var own = _read();
            if (own != null)
                yield return own;
            if (_inherited != null)
            {
                foreach (var e in _inherited())
                {
                    if (e != null)
                        yield return e;
                }
            }
        }

        /// <summary>
        /// The nearest child of the type (that passes the test, when one is given).
        /// </summary>
        private protected T Find<T>(Func<T, bool> has = null) where T : OpenXmlElement
        {
            foreach (var e in Chain())
            {
                var found = e.GetFirstChild<T>();
                if (found != null && (has == null || has(found)))
                    return found;
            }
            return null;
        }

        /// <summary>
        /// An on/off property: set when the nearest element of the type is on.
        /// </summary>
        private protected bool OnOff<T>() where T : W.OnOffType
        {
            var e = Find<T>();
            return e != null && (e.Val == null || e.Val.Value);
        }
    }

    /// <summary>
    /// Character formatting: of a run, a paragraph mark or a style. A value not set here is read
    /// from the styles the owner is based on, then from the document's defaults.
    /// </summary>
    public partial class Font : InheritedProperties
    {
        /// <summary>
        /// The order the format gives the children of run properties; a new child goes to its place.
        /// </summary>
        private static readonly string[] s_order =
        {
            "ins", "del", "moveFrom", "moveTo", "rStyle", "rFonts", "b", "bCs", "i", "iCs", "caps", "smallCaps",
            "strike", "dstrike", "outline", "shadow", "emboss", "imprint", "noProof", "snapToGrid", "vanish",
            "webHidden", "color", "spacing", "w", "kern", "position", "sz", "szCs", "highlight", "u", "effect",
            "bdr", "shd", "fitText", "vertAlign", "rtl", "cs", "em", "lang", "eastAsianLayout", "specVanish", "oMath",
        };

        internal Font(DocumentBase document, Func<OpenXmlCompositeElement> read, Func<OpenXmlCompositeElement> create,
            Func<IEnumerable<OpenXmlCompositeElement>> inherited = null)
            : base(document, read, create, inherited)
        {
        }

        /// <summary>
        /// Gets or sets the name of the font (of Latin text).
        /// </summary>
        public string Name
        {
            get
            {
                var fonts = Find<W.RunFonts>();
                return fonts?.Ascii?.Value ?? fonts?.HighAnsi?.Value ?? ThemeFontName(fonts);
            }
            set
            {
                var fonts = Get<W.RunFonts>(true);
                fonts.Ascii = value;
                fonts.HighAnsi = value;
                fonts.ComplexScript = value;
                fonts.AsciiTheme = null;
                fonts.HighAnsiTheme = null;
                _document.Touch();
            }
        }

        /// <summary>
        /// Gets or sets the size in points (10 where nothing sets it).
        /// </summary>
        public float Size
        {
            get
            {
                var sz = Find<W.FontSize>();
                return sz != null && float.TryParse(sz.Val?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var half) ? half / 2f : 10f;
            }
            set
            {
                Get<W.FontSize>(true).Val = Math.Round(value * 2).ToString(CultureInfo.InvariantCulture);
                _document.Touch();
            }
        }

        /// <summary>
        /// Gets the size of right-to-left and complex script text in points (the Latin size where
        /// nothing sets it).
        /// </summary>
        public float SizeBi
        {
            get
            {
                var sz = Find<W.FontSizeComplexScript>();
                return sz != null && float.TryParse(sz.Val?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var half) ? half / 2f : Size;
            }
        }

        /// <summary>Gets whether right-to-left and complex script text is bold.</summary>
        public bool BoldBi => OnOff<W.BoldComplexScript>();

        /// <summary>Gets whether right-to-left and complex script text is italic.</summary>
        public bool ItalicBi => OnOff<W.ItalicComplexScript>();

        /// <summary>Gets whether the text runs right to left.</summary>
        public bool RightToLeft => OnOff<W.RightToLeftText>();

        /// <summary>
        /// Gets the color of the text.
        /// </summary>
        public WordColor Color => new WordColor(ColorHex);

        /// <summary>
        /// Gets the highlight behind the text.
        /// </summary>
        public HighlightColor HighlightColor
        {
            get
            {
                var v = Find<W.Highlight>()?.Val;
                if (v == null)
                    return HighlightColor.None;
                return Enum.TryParse<HighlightColor>(((IEnumValue)v.Value).Value, true, out var c) ? c : HighlightColor.None;
            }
        }

        /// <summary>Gets whether the text is treated as complex script (w:cs).</summary>
        public bool Bidi => OnOff<W.ComplexScript>();

        /// <summary>Gets the raise (positive) or lowering of the text from the baseline, in points.</summary>
        public float Position
        {
            get
            {
                var p = Find<W.Position>()?.Val?.Value;
                return p != null && float.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out var half) ? half / 2f : 0f;
            }
        }

        /// <summary>Gets the horizontal scaling of the characters in percent (100 where nothing sets it).</summary>
        public float Scaling => Find<W.CharacterScale>()?.Val?.Value ?? 100;

        /// <summary>Gets the extra space between characters in points.</summary>
        public float Spacing => (Find<W.Spacing>()?.Val?.Value ?? 0) / 20f;

        /// <summary>Gets whether the text is raised or lowered as a superscript or subscript.</summary>
        public VerticalTextPosition VerticalPosition
        {
            get
            {
                var v = Find<W.VerticalTextAlignment>()?.Val;
                if (v == null)
                    return VerticalTextPosition.Baseline;
                if (v.Value == W.VerticalPositionValues.Superscript)
                    return VerticalTextPosition.Superscript;
                if (v.Value == W.VerticalPositionValues.Subscript)
                    return VerticalTextPosition.Subscript;
                return VerticalTextPosition.Baseline;
            }
        }

        /// <summary>Gets the language of East Asian text (w:lang w:eastAsia), or an empty string.</summary>
        public string LocaleNameFarEast => Find<W.Languages>()?.EastAsia?.Value ?? string.Empty;

        /// <summary>Gets which font the characters shared by several scripts take.</summary>
        public FontHintType HintType
        {
            get
            {
                var hint = Find<W.RunFonts>()?.Hint;
                if (hint == null)
                    return FontHintType.Default;
                if (hint.Value == W.FontTypeHintValues.EastAsia)
                    return FontHintType.EastAsia;
                if (hint.Value == W.FontTypeHintValues.ComplexScript)
                    return FontHintType.ComplexScript;
                return FontHintType.Default;
            }
        }

        /// <summary>
        /// Gets the font of Latin text (w:ascii): true with its name, or false with the theme font
        /// it refers to.
        /// </summary>
        public bool TryGetLatinFont(out string name, out ThemeFontType theme) =>
            TryGetSlot(f => f.Ascii, f => f.AsciiTheme, ThemeFontType.MinorAscii, out name, out theme);

        /// <summary>Gets the font of East Asian text (w:eastAsia), as <see cref="TryGetLatinFont"/>.</summary>
        public bool TryGetEastAsiaFont(out string name, out ThemeFontType theme) =>
            TryGetSlot(f => f.EastAsia, f => f.EastAsiaTheme, ThemeFontType.MinorEastAsian, out name, out theme);

        /// <summary>Gets the font of complex script text (w:cs), as <see cref="TryGetLatinFont"/>.</summary>
        public bool TryGetComplexScriptFont(out string name, out ThemeFontType theme) =>
            TryGetSlot(f => f.ComplexScript, f => f.ComplexScriptTheme, ThemeFontType.MinorBidi, out name, out theme);

        /// <summary>Gets the font of other text (w:hAnsi), as <see cref="TryGetLatinFont"/>.</summary>
        public bool TryGetOtherFont(out string name, out ThemeFontType theme) =>
            TryGetSlot(f => f.HighAnsi, f => f.HighAnsiTheme, ThemeFontType.MinorHAnsi, out name, out theme);

        /// <summary>
        /// The nearest run fonts element that names the slot, by name or by theme, decides; with none
        /// the slot takes the minor theme font of its kind.
        /// </summary>
        private bool TryGetSlot(Func<W.RunFonts, StringValue> nameOf, Func<W.RunFonts, EnumValue<W.ThemeFontValues>> themeOf,
            ThemeFontType fallback, out string name, out ThemeFontType theme)
        {
            foreach (var props in Chain())
            {
                var fonts = props.GetFirstChild<W.RunFonts>();
                if (fonts == null)
                    continue;
                var t = themeOf(fonts);
                if (t != null && t.HasValue)
                {
                    name = null;
                    theme = ToThemeFontType(t.Value, fallback);
                    return false;
                }
                var n = nameOf(fonts)?.Value;
                if (!string.IsNullOrEmpty(n))
                {
                    name = n;
                    theme = fallback;
                    return true;
                }
            }
            name = null;
            theme = fallback;
            return false;
        }

        private static ThemeFontType ToThemeFontType(W.ThemeFontValues value, ThemeFontType fallback) =>
            Enum.TryParse<ThemeFontType>(((IEnumValue)value).Value.Replace("EastAsia", "EastAsian"), true, out var t) ? t : fallback;

        /// <summary>Gets or sets whether the text is bold.</summary>
        public bool Bold { get => OnOff<W.Bold>(); set => SetOnOff<W.Bold>(value); }

        /// <summary>Gets or sets whether the text is italic.</summary>
        public bool Italic { get => OnOff<W.Italic>(); set => SetOnOff<W.Italic>(value); }

        /// <summary>Gets or sets whether the text is struck through.</summary>
        public bool StrikeThrough { get => OnOff<W.Strike>(); set => SetOnOff<W.Strike>(value); }

        /// <summary>Gets or sets whether the text is shown in capitals.</summary>
        public bool AllCaps { get => OnOff<W.Caps>(); set => SetOnOff<W.Caps>(value); }

        /// <summary>Gets or sets whether the text is shown in small capitals.</summary>
        public bool SmallCaps { get => OnOff<W.SmallCaps>(); set => SetOnOff<W.SmallCaps>(value); }

        /// <summary>Gets or sets whether the text is hidden.</summary>
        public bool Hidden { get => OnOff<W.Vanish>(); set => SetOnOff<W.Vanish>(value); }

        /// <summary>
        /// Gets or sets the underline of the text (None where nothing sets one).
        /// </summary>
        public Underline Underline
        {
            get
            {
                var u = Find<W.Underline>();
                if (u == null)
                    return Underline.None;
                return u.Val == null ? Underline.Single : UnderlineKinds.FromXml(((IEnumValue)u.Val.Value).Value);
            }
            set
            {
                Get<W.Underline>(true).Val = new W.UnderlineValues(UnderlineKinds.ToXml(value));
                _document.Touch();
            }
        }

        /// <summary>
        /// Gets or sets the text color as RRGGBB hex digits; null (or "auto") is automatic.
        /// </summary>
        public string ColorHex
        {
            get
            {
                var v = Find<W.Color>()?.Val?.Value;
                return v == null || v == "auto" ? null : v;
            }
            set
            {
                Get<W.Color>(true).Val = string.IsNullOrEmpty(value) ? "auto" : value;
                _document.Touch();
            }
        }

        /// <summary>
        /// Removes the formatting set here; inherited values stay.
        /// </summary>
        public void ClearFormatting()
        {
            var own = _read();
            if (own == null)
                return;
            foreach (var c in own.ChildElements.Where(c => !(c is W.RunStyle) && c.LocalName != "ins" && c.LocalName != "del").ToList())
                c.Remove();
            _document.Touch();
        }

        private void SetOnOff<T>(bool value) where T : W.OnOffType, new()
        {
            var e = Get<T>(true);
            e.Val = value ? null : new OnOffValue(false);
            _document.Touch();
        }

        /// <summary>
        /// Returns the child of the owner's own properties, putting a new one in its place when asked.
        /// </summary>
        private T Get<T>(bool create) where T : OpenXmlElement, new()
        {
            var own = create ? _create() : _read();
            if (own == null)
                return null;
            var found = own.GetFirstChild<T>();
            if (found != null || !create)
                return found;
            found = new T();
            int rank = Array.IndexOf(s_order, found.LocalName);
            var after = own.ChildElements.FirstOrDefault(c => Array.IndexOf(s_order, c.LocalName) > rank);
            if (after != null)
                after.InsertBeforeSelf(found);
            else
                own.AppendChild(found);
            return found;
        }

        private string ThemeFontName(W.RunFonts fonts)
        {
            var theme = fonts?.AsciiTheme;
            if (theme == null || !(_document.Package.MainPart.ThemePart?.Theme?.ThemeElements?.FontScheme is DocumentFormat.OpenXml.Drawing.FontScheme scheme))
                return null;
            bool major = theme.Value == W.ThemeFontValues.MajorHighAnsi || theme.Value == W.ThemeFontValues.MajorAscii;
            return major ? scheme.MajorFont?.LatinFont?.Typeface?.Value : scheme.MinorFont?.LatinFont?.Typeface?.Value;
        }
    }

    /// <summary>
    /// Paragraph formatting: of a paragraph or a style. A value not set here is read from the styles
    /// the owner is based on, then from the document's defaults. Lengths are in points.
    /// </summary>
    public partial class ParagraphFormat : InheritedProperties
    {
        internal ParagraphFormat(DocumentBase document, Func<OpenXmlCompositeElement> read, Func<OpenXmlCompositeElement> create,
            Func<IEnumerable<OpenXmlCompositeElement>> inherited = null)
            : base(document, read, create, inherited)
        {
        }

        /// <summary>
        /// Gets or sets the alignment. Setting it works on a paragraph's own formatting.
        /// </summary>
        public ParagraphAlignment Alignment
        {
            get
            {
                var jc = Find<W.Justification>()?.Val;
                if (jc == null)
                    return ParagraphAlignment.Left;
                var v = jc.Value;
                if (v == W.JustificationValues.Center) return ParagraphAlignment.Center;
                if (v == W.JustificationValues.Right) return ParagraphAlignment.Right;
                if (v == W.JustificationValues.End) return ParagraphAlignment.End;
                if (v == W.JustificationValues.Both) return ParagraphAlignment.Both;
                if (v == W.JustificationValues.Distribute) return ParagraphAlignment.Distribute;
                if (v == W.JustificationValues.Start) return ParagraphAlignment.Start;
                return ParagraphAlignment.Left;
            }
            set
            {
                W.JustificationValues v;
                switch (value)
                {
                    case ParagraphAlignment.Center: v = W.JustificationValues.Center; break;
                    case ParagraphAlignment.Right: v = W.JustificationValues.Right; break;
                    case ParagraphAlignment.End: v = W.JustificationValues.End; break;
                    case ParagraphAlignment.Both: v = W.JustificationValues.Both; break;
                    case ParagraphAlignment.Distribute: v = W.JustificationValues.Distribute; break;
                    case ParagraphAlignment.Start: v = W.JustificationValues.Start; break;
                    default: v = W.JustificationValues.Left; break;
                }
                Own().Justification = new W.Justification { Val = v };
                _document.Touch();
            }
        }

        /// <summary>Gets the space before the paragraph.</summary>
        public float SpaceBefore => Twips(Find<W.SpacingBetweenLines>(s => s.Before != null)?.Before?.Value);

        /// <summary>Gets the space after the paragraph.</summary>
        public float SpaceAfter => Twips(Find<W.SpacingBetweenLines>(s => s.After != null)?.After?.Value);

        /// <summary>
        /// Gets the line spacing: a multiple of single spacing when <see cref="LineSpacingIsMultiple"/>,
        /// else in points.
        /// </summary>
        public float LineSpacing
        {
            get
            {
                var s = Find<W.SpacingBetweenLines>(x => x.Line != null);
                if (s == null)
                    return 1f;
                float line = Twips(s.Line.Value);
                return LineSpacingIsMultiple ? line * 20f / 240f : line;
            }
        }

        /// <summary>Gets whether <see cref="LineSpacing"/> is a multiple of single spacing.</summary>
        public bool LineSpacingIsMultiple
        {
            get
            {
                var rule = Find<W.SpacingBetweenLines>(x => x.Line != null)?.LineRule;
                return rule == null || rule.Value == W.LineSpacingRuleValues.Auto;
            }
        }

        /// <summary>Gets the left (start) indent.</summary>
        public float LeftIndent
        {
            get
            {
                var ind = Find<W.Indentation>(i => i.Left != null || i.Start != null);
                return Twips(ind?.Left?.Value ?? ind?.Start?.Value);
            }
        }

        /// <summary>Gets the right (end) indent.</summary>
        public float RightIndent
        {
            get
            {
                var ind = Find<W.Indentation>(i => i.Right != null || i.End != null);
                return Twips(ind?.Right?.Value ?? ind?.End?.Value);
            }
        }

        /// <summary>Gets the first line's indent; negative for a hanging indent.</summary>
        public float FirstLineIndent
        {
            get
            {
                var ind = Find<W.Indentation>(i => i.FirstLine != null || i.Hanging != null);
                if (ind?.Hanging != null)
                    return -Twips(ind.Hanging.Value);
                return Twips(ind?.FirstLine?.Value);
            }
        }

        /// <summary>
        /// Gets the indents of the paragraph.
        /// </summary>
        public Indentation Indentation => new Indentation(LeftIndent, RightIndent, FirstLineIndent);

        /// <summary>
        /// Gets the spacing of the paragraph.
        /// </summary>
        public Spacing Spacing
        {
            get
            {
                var before = Find<W.SpacingBetweenLines>(x => x.Before != null || x.BeforeAutoSpacing != null);
                var after = Find<W.SpacingBetweenLines>(x => x.After != null || x.AfterAutoSpacing != null);
                bool beforeAuto = before?.BeforeAutoSpacing != null && before.BeforeAutoSpacing.Value;
                bool afterAuto = after?.AfterAutoSpacing != null && after.AfterAutoSpacing.Value;
                return new Spacing(SpaceBefore, beforeAuto, SpaceAfter, afterAuto, LineSpacing, LineSpacingIsMultiple, OnOff<W.ContextualSpacing>())
                {
                    LineSpacingRule = LineSpacingRule,
                };
            }
        }

        /// <summary>Gets whether the first and last lines stay off other pages alone (on unless set off).</summary>
        public bool WidowControl
        {
            get
            {
                var e = Find<W.WidowControl>();
                return e == null || e.Val == null || e.Val.Value;
            }
        }

        /// <summary>
        /// Gets the list the paragraph is in (set on it or by its style) and its level; a list
        /// number 0 takes a paragraph out of the list its style would put it in.
        /// </summary>
        public ListFormat ListFormat
        {
            get
            {
                int? numId = null;
                int? level = null;
                var own = _read();
                bool ownList = false;
                foreach (var props in Chain())
                {
                    var numPr = props.GetFirstChild<W.NumberingProperties>();
                    if (numPr == null)
                        continue;
                    level = level ?? numPr.NumberingLevelReference?.Val?.Value;
                    if (numPr.NumberingId != null)
                    {
                        numId = numPr.NumberingId.Val?.Value;
                        ownList = ReferenceEquals(props, own);
                        break;
                    }
                }
                if (numId == null || numId.Value == 0)
                    return new ListFormat(null, -1, ownList);
                return new ListFormat(_document.ListTemplates.FindById(numId.Value), level ?? 0, ownList);
            }
        }

        /// <summary>
        /// Gets the borders of the paragraph.
        /// </summary>
        public ParagraphBorderCollection Borders => new ParagraphBorderCollection(Chain());

        /// <summary>
        /// Gets the fill color behind the paragraph as RRGGBB hex digits, or null for none.
        /// </summary>
        public string ShadingColorHex
        {
            get
            {
                var fill = Find<W.Shading>()?.Fill?.Value;
                return fill == null || fill == "auto" ? null : fill;
            }
        }

        /// <summary>
        /// Gets the tab stops that apply to the paragraph.
        /// </summary>
        public TabStopCollection TabStops => new TabStopCollection(Chain());

        /// <summary>Gets whether the paragraph's lines are left out of line numbering.</summary>
        public bool NoLineNumber => OnOff<W.SuppressLineNumbers>();

        /// <summary>Gets whether the paragraph runs right to left.</summary>
        public bool Bidi => OnOff<W.BiDi>();

        /// <summary>Gets whether the paragraph stays on the page of the next one.</summary>
        public bool KeepWithNext => OnOff<W.KeepNext>();

        /// <summary>Gets whether the paragraph's lines stay on one page.</summary>
        public bool KeepTogether => OnOff<W.KeepLines>();

        /// <summary>Gets whether the paragraph starts a new page.</summary>
        public bool PageBreakBefore => OnOff<W.PageBreakBefore>();

        /// <summary>
        /// Removes the formatting set here (not the style, nor a section break); inherited values stay.
        /// </summary>
        public void ClearFormatting()
        {
            var own = _read();
            if (own == null)
                return;
            foreach (var c in own.ChildElements.Where(c => !(c is W.ParagraphStyleId) && !(c is W.SectionProperties) && !(c is W.ParagraphMarkRunProperties)).ToList())
                c.Remove();
            _document.Touch();
        }

        private W.ParagraphProperties Own() =>
            _create() as W.ParagraphProperties ?? throw new InvalidOperationException("Only a paragraph's own formatting can be set.");

        private static float Twips(string value) =>
            value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var t) ? t / 20f : 0f;
    }

    /// <summary>
    /// Theme fonts a run can refer to instead of a font name.
    /// </summary>
    public enum ThemeFontType
    {
        MajorEastAsian = 0,
        MajorBidi,
        MajorAscii,
        MajorHAnsi,
        MinorEastAsian,
        MinorBidi,
        MinorAscii,
        MinorHAnsi,
    }

    /// <summary>
    /// Which font characters shared by several scripts take (w:rFonts w:hint).
    /// </summary>
    public enum FontHintType
    {
        Default = 0,
        EastAsia = 1,
        ComplexScript = 2,
    }

    /// <summary>
    /// Superscript and subscript text.
    /// </summary>
    public enum VerticalTextPosition
    {
        Baseline = 0,
        Superscript = 1,
        Subscript = 2,
    }

    /// <summary>
    /// Paragraph indents in points.
    /// </summary>
    public class Indentation
    {
        internal Indentation(float left, float right, float firstLine)
        {
            LeftIndent = left;
            RightIndent = right;
            FirstLineIndent = firstLine;
        }

        /// <summary>Gets the left (start) indent.</summary>
        public float LeftIndent { get; }

        /// <summary>Gets the right (end) indent.</summary>
        public float RightIndent { get; }

        /// <summary>Gets the first line's indent; negative for a hanging indent.</summary>
        public float FirstLineIndent { get; }
    }

    /// <summary>
    /// Paragraph spacing in points.
    /// </summary>
    public partial class Spacing
    {
        internal Spacing(float before, bool beforeAuto, float after, bool afterAuto, float line, bool lineIsMultiple, bool contextual)
        {
            SpaceBefore = before;
            SpaceBeforeAuto = beforeAuto;
            SpaceAfter = after;
            SpaceAfterAuto = afterAuto;
            LineSpacing = line;
            LineSpacingIsMultiple = lineIsMultiple;
            NoSpaceBetweenParagraphsOfSameStyle = contextual;
        }

        /// <summary>Gets the space before the paragraph.</summary>
        public float SpaceBefore { get; }

        /// <summary>Gets whether the space before is chosen by the application (HTML-like).</summary>
        public bool SpaceBeforeAuto { get; }

        /// <summary>Gets the space after the paragraph.</summary>
        public float SpaceAfter { get; }

        /// <summary>Gets whether the space after is chosen by the application (HTML-like).</summary>
        public bool SpaceAfterAuto { get; }

        /// <summary>Gets the line spacing: a multiple of single lines, or points.</summary>
        public float LineSpacing { get; }

        /// <summary>Gets whether <see cref="LineSpacing"/> is a multiple of single lines.</summary>
        public bool LineSpacingIsMultiple { get; }

        /// <summary>Gets whether the spacing between paragraphs of one style is left out.</summary>
        public bool NoSpaceBetweenParagraphsOfSameStyle { get; }
    }

    /// <summary>
    /// A text color: an RGB value, or automatic (empty).
    /// </summary>
    public class WordColor
    {
        internal WordColor(string hex)
        {
            RGB = ColorScheme.FromHex(hex);
        }

        /// <summary>Gets the color; empty when automatic.</summary>
        public System.Drawing.Color RGB { get; }

        /// <summary>Gets whether the color is automatic.</summary>
        public bool IsAuto => RGB.IsEmpty;
    }
}
