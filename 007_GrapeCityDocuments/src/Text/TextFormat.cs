using System;
using System.Drawing;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// OpenType layout feature tags.
    /// </summary>
    public enum FeatureTag
    {
        aalt, abvf, abvm, abvs, afrc, akhn, blwf, blwm, blws, calt, case_, ccmp, cfar, cjct, clig, cpct, cpsp, cswh,
        curs, c2pc, c2sc, dist, dlig, dnom, dtls, expt, falt, fin2, fin3, fina, flac, frac, fwid, half, haln, halt,
        hist, hkna, hlig, hngl, hojo, hwid, init, isol, ital, jalt, jp78, jp83, jp90, jp04, kern, lfbd, liga, ljmo,
        lnum, locl, ltra, ltrm, mark, med2, medi, mgrk, mkmk, mset, nalt, nlck, nukt, numr, onum, opbd, ordn, ornm,
        palt, pcap, pkna, pnum, pref, pres, pstf, psts, pwid, qwid, rand, rclt, rkrf, rlig, rphf, rtbd, rtla, rtlm,
        ruby, rvrn, salt, sinf, size, smcp, smpl, ss01, ss02, ss03, ss04, ss05, ss06, ss07, ss08, ss09, ss10, ss11,
        ss12, ss13, ss14, ss15, ss16, ss17, ss18, ss19, ss20, ssty, stch, subs, sups, swsh, titl, tjmo, tnam, tnum,
        trad, twid, unic, valt, vatu, vert, vhal, vjmo, vkna, vkrn, vpal, vrt2, vrtr, zero,
        /// <summary>Standard ligatures ('liga').</summary>
        Standard_ligature = liga,
        /// <summary>Contextual ligatures ('clig').</summary>
        Contextual_ligature = clig,
        /// <summary>Kerning ('kern').</summary>
        KerningEnabled = kern,
        /// <summary>Vertical kerning ('vkrn').</summary>
        VerticalKerningEnabled = vkrn,
    }

    /// <summary>
    /// The style of a font: regular, bold, italic, or both.
    /// </summary>
    [Flags]
    public enum FontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = Bold | Italic,
        /// <summary>Slanted; a family without an oblique face uses its italic one.</summary>
        Oblique = 4,
        Normal = Regular,
    }

    /// <summary>
    /// An OpenType feature turned on or off (with a parameter for features that take one, such as
    /// the alternate to choose).
    /// </summary>
    public struct FontFeature : IEquatable<FontFeature>
    {
        public FontFeature(FeatureTag tag, bool enabled = true)
        {
            Tag = tag;
            Parameter = enabled ? 1 : 0;
        }

        public FontFeature(FeatureTag tag, int parameter)
        {
            Tag = tag;
            Parameter = parameter;
        }

        public FeatureTag Tag { get; }

        /// <summary>0 turns the feature off; 1 turns it on; other values choose an alternate.</summary>
        public int Parameter { get; }

        public bool Enabled => Parameter != 0;

        public bool Equals(FontFeature other) => Tag == other.Tag && Parameter == other.Parameter;

        public override bool Equals(object obj) => obj is FontFeature f && Equals(f);

        public override int GetHashCode() => ((int)Tag * 397) ^ Parameter;

        public override string ToString() => $"{Tag.ToString().TrimEnd('_')}={Parameter}";

        /// <summary>Two feature lists are equal when both are null or empty, or hold the same features in the same order.</summary>
        internal static bool FeaturesEqual(FontFeature[] x, FontFeature[] y)
        {
            if (ReferenceEquals(x, y))
                return true;
            int nx = x?.Length ?? 0, ny = y?.Length ?? 0;
            if (nx != ny)
                return false;
            for (int i = 0; i < nx; i++)
                if (!x[i].Equals(y[i]))
                    return false;
            return true;
        }
    }

    /// <summary>
    /// The look of a run of text: the font (or its family name, found in a font collection), size,
    /// style, colours, decorations, and the OpenType features and layout options to use.
    /// </summary>
    public class TextFormat
    {
        public TextFormat()
        {
            FontSize = 12f;
            ForeColor = Color.Black;
            BackColor = Color.Transparent;
            CharWidthFactor = 1f;
            GlyphAdvanceFactor = 1f;
            UseBitmapCache = true;
            EnableFontHinting = true;
            AllowFontSbits = true;
            RecalcFontSizeForFallbackFonts = true;
        }

        /// <summary>A copy of the format.</summary>
        public TextFormat(TextFormat source) : this()
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            Font = source.Font;
            FontName = source.FontName;
            FontSize = source.FontSize;
            FontSizeInGraphicUnits = source.FontSizeInGraphicUnits;
            FontBold = source.FontBold;
            FontItalic = source.FontItalic;
            ForeColor = source.ForeColor;
            BackColor = source.BackColor;
            FillBrush = source.FillBrush;
            StrokePen = source.StrokePen;
            Hollow = source.Hollow;
            Underline = source.Underline;
            DoubleUnderline = source.DoubleUnderline;
            Strikethrough = source.Strikethrough;
            Subscript = source.Subscript;
            Superscript = source.Superscript;
            CharWidthFactor = source.CharWidthFactor;
            GlyphAdvanceOffset = source.GlyphAdvanceOffset;
            GlyphAdvanceFactor = source.GlyphAdvanceFactor;
            TransverseOffset = source.TransverseOffset;
            LineGap = source.LineGap;
            NaSpace = source.NaSpace;
            FontFeatures = source.FontFeatures;
            Language = source.Language;
            Script = source.Script;
            Palette = source.Palette;
            Tag = source.Tag;
            GcTag = source.GcTag;
            TextRunAsCluster = source.TextRunAsCluster;
            UprightInVerticalText = source.UprightInVerticalText;
            SidewaysInVerticalText = source.SidewaysInVerticalText;
            UseHorizontalMetricsForVerticalText = source.UseHorizontalMetricsForVerticalText;
            TransformToFullWidth = source.TransformToFullWidth;
            AllowFallbackToEudcFonts = source.AllowFallbackToEudcFonts;
            RecalcFontSizeForFallbackFonts = source.RecalcFontSizeForFallbackFonts;
            UseTypoMetrics = source.UseTypoMetrics;
            EnableFontHinting = source.EnableFontHinting;
            UseBitmapCache = source.UseBitmapCache;
            AllowFontSbits = source.AllowFontSbits;
            BlockGlyphs = source.BlockGlyphs;
            SkipNormalization = source.SkipNormalization;
        }

        #region font
        /// <summary>The font; when null, <see cref="FontName"/> is looked up in the layout's font collection.</summary>
        public Font Font { get; set; }

        /// <summary>The font family name used when <see cref="Font"/> is null.</summary>
        public string FontName { get; set; }

        /// <summary>The font size, in points (or in graphic units when <see cref="FontSizeInGraphicUnits"/>).</summary>
        public float FontSize { get; set; }

        public bool FontSizeInGraphicUnits { get; set; }

        /// <summary>Bold: the bold face of the family when found by name, else emulated.</summary>
        public bool FontBold { get; set; }

        /// <summary>Italic: the italic face of the family when found by name, else emulated (slanted).</summary>
        public bool FontItalic { get; set; }

        /// <summary><see cref="FontBold"/> and <see cref="FontItalic"/> as one value (oblique counts as italic).</summary>
        public FontStyle FontStyle
        {
            get => (FontBold ? FontStyle.Bold : FontStyle.Regular) | (FontItalic ? FontStyle.Italic : FontStyle.Regular);
            set
            {
                FontBold = (value & FontStyle.Bold) != 0;
                FontItalic = (value & (FontStyle.Italic | FontStyle.Oblique)) != 0;
            }
        }
        #endregion

        #region colours and outlines
        public Color ForeColor { get; set; }

        public Color BackColor { get; set; }

        /// <summary>A brush that fills the glyphs instead of <see cref="ForeColor"/>.</summary>
        public Brush FillBrush { get; set; }

        /// <summary>A pen that strokes the glyph outlines.</summary>
        public Pen StrokePen { get; set; }

        /// <summary>The glyphs are stroked, not filled.</summary>
        public bool Hollow { get; set; }

        /// <summary>The colour palette of a colour font; null draws colour glyphs in the fore colour.</summary>
        public CpalPalette Palette { get; set; }
        #endregion

        #region decorations and positions
        public bool Underline { get; set; }

        public bool DoubleUnderline { get; set; }

        public bool UnderlineOrDoubleUnderline => Underline || DoubleUnderline;

        public bool Strikethrough { get; set; }

        public bool HasDecorations => Underline || DoubleUnderline || Strikethrough;

        public bool HasTextDecoration => HasDecorations;

        /// <summary>True when the run asks for bold but its font has no bold face, so bold is emulated.</summary>
        public bool EmbeddedBold => FontBold && Font != null && !Font.FontBold;

        /// <summary>The same as <see cref="TransformToFullWidth"/>.</summary>
        public bool ForceFullWidthChars
        {
            get => TransformToFullWidth;
            set => TransformToFullWidth = value;
        }

        /// <summary>
        /// True when the glyph advances of runs of this format already include
        /// <see cref="CharWidthFactor"/>; a layout's glyph advances are in font units without it.
        /// </summary>
        public bool CharWidthFactorApplied { get; internal set; }

        /// <summary>True when the format is laid out in vertical lines.</summary>
        public bool VerticalMode { get; internal set; }

        public bool Subscript { get; set; }

        public bool Superscript { get; set; }

        /// <summary>The factor applied to glyph widths (1 is the font's own width).</summary>
        public float CharWidthFactor { get; set; }

        public bool HasCharWidthFactor => CharWidthFactor != 1f && CharWidthFactor > 0f;

        /// <summary>Extra space added after each glyph, in points.</summary>
        public float GlyphAdvanceOffset { get; set; }

        /// <summary>The factor the glyphs' advances are multiplied by (1: as the font gives them); the offset is added after it.</summary>
        public float GlyphAdvanceFactor { get; set; }

        /// <summary>The baseline shift, in points (positive raises the text).</summary>
        public float TransverseOffset { get; set; }

        /// <summary>Extra space between lines, in points; null uses the font's line gap.</summary>
        public float? LineGap { get; set; }

        /// <summary>Extra space added to each ideographic (non-Latin) glyph, as a part of its advance.</summary>
        public float NaSpace { get; set; }
        #endregion

        #region typography
        public FontFeature[] FontFeatures { get; set; }

        public Language Language { get; set; }

        public ScriptTag Script { get; set; }
        #endregion

        #region layout options
        /// <summary>A text run is kept as one cluster: it is never broken inside and its glyphs stay together.</summary>
        public bool TextRunAsCluster { get; set; }

        public bool UprightInVerticalText { get; set; }

        public bool SidewaysInVerticalText { get; set; }

        public bool UseHorizontalMetricsForVerticalText { get; set; }

        /// <summary>Printable ASCII characters are drawn as their full-width forms.</summary>
        public bool TransformToFullWidth { get; set; }

        public bool AllowFallbackToEudcFonts { get; set; }

        /// <summary>A fallback font's size is adjusted so its glyphs match the height of the original font.</summary>
        public bool RecalcFontSizeForFallbackFonts { get; set; }

        /// <summary>Line heights come from the OS/2 typographic metrics instead of the font's ascent and descent.</summary>
        public bool UseTypoMetrics { get; set; }

        public bool EnableFontHinting { get; set; }

        public bool UseBitmapCache { get; set; }

        /// <summary>The font's embedded bitmaps may be used at the sizes it has them.</summary>
        public bool AllowFontSbits { get; set; }

        /// <summary>The glyphs are drawn as filled boxes (to hide the text).</summary>
        public bool BlockGlyphs { get; set; }

        /// <summary>
        /// The text is drawn as given, without Unicode normalization. The layout normalizes no text
        /// in any case, so text is always drawn as given; the flag is kept with the format's copies.
        /// </summary>
        public bool SkipNormalization { get; set; }
        #endregion

        /// <summary>The factor from font units to layout units, set on the formats a layout resolves.</summary>
        internal float FontUnitScale;

        #region tags
        /// <summary>Any object the caller attaches to the text of this format.</summary>
        public object Tag { get; set; }

        /// <summary>An object the graphics attach to the text of this format (such as a link or marked content).</summary>
        public object GcTag { get; set; }
        #endregion
    }

    /// <summary>An object that the layout's callers attach to text runs and read back from glyph runs' formats.</summary>
    public interface IGcTag
    {
    }
}
