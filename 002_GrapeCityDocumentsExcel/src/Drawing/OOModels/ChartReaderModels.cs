using System.Collections.Generic;

// The parts of chart, drawing and text markup that the chart part reader (ChartXmlReader*.cs) reads
// and that no model of the program holds under another name: plain state, one field per attribute
// or child the reader sets, under the reader's own letters and names.
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A colour variation of a chart colour style (cs:variation): the colour changes it applies, each
    /// kind in the order it comes.
    /// </summary>
    internal class ColorVariation : ColorTransformLists
    {
    }

    /// <summary>A ratio (n over d), as a scale of a:scale's sx and sy (ReadLongCountPair).</summary>
    internal class LongCountPair
    {
        public long Numerator;
        public long Denominator;
    }

    /// <summary>How blank cells are plotted (dispBlanksAs val), as the other chartSpace reader (ChartXmlReader.ChartSpace.cs) keeps it.</summary>
    internal class DisplayBlanksAsHolder
    {
        public BlanksAs Value;
    }

    /// <summary>The range (sqref) of a conditional format, as ParseConditionalFormatRange reads it.</summary>
    internal class ConditionalFormatRange
    {
        public string Sqref;
    }

    /// <summary>The range (sqref) of a data validation, as ParseDataValidationRange reads it.</summary>
    internal class DataValidationRange
    {
        public string Sqref;
    }

    /// <summary>The range (sqref) of an ignored error, as ParseIgnoredErrorRange reads it.</summary>
    internal class IgnoredErrorRange
    {
        public string Sqref;
    }

    /// <summary>A scale (a:scale): its horizontal (c, sx) and vertical (d, sy) ratios.</summary>
    internal class ScaleSkew
    {
        public LongCountPair c;
        public LongCountPair d;
    }

    /// <summary>A list of colours by kind (scrgbClr g, srgbClr h, hslClr i, sysClr j, schemeClr k, prstClr l), each in document order.</summary>
    internal class ColorChoiceList
    {
        public List<RgbColor> g = new List<RgbColor>();
        public List<ExtendedColor> h = new List<ExtendedColor>();
        public List<HslColor> i = new List<HslColor>();
        public List<SystemColor> j = new List<SystemColor>();
        public List<PresetColor> k = new List<PresetColor>();
        public List<ColorTransforms> l = new List<ColorTransforms>();
    }

    /// <summary>An embedded sound of a hyperlink (snd): its relationship id (d, embed), name (e) and whether it is built in (f, builtIn).</summary>
    internal class NamedEmbedding
    {
        public string d;
        public string e;
        public bool f;
    }

    /// <summary>A relationship id (r:id) of a part the chart refers to (legacyDrawingHF).</summary>
    internal class IdValue
    {
        public string b;
    }

    /// <summary>A data label's text holder: its text (b, tx).</summary>
    internal class ChartTextElement
    {
        public SeriesText b;
    }

    /// <summary>A category holder: its categories (b, cat).</summary>
    internal class CategoryReference
    {
        public SeriesDataSource b;
    }

    /// <summary>A holder of one series (b, the last "ser" child), as ReadAreaSeriesGroup reads it.</summary>
    internal class AreaSeriesGroup
    {
        public BarSeriesElement b;
    }

    /// <summary>A holder of one series (b, the last "ser" child), as ReadLineSeriesGroup reads it.</summary>
    internal class LineSeriesGroup
    {
        public LineSeriesElement b;
    }

    /// <summary>A holder of one series (b, the last "ser" child), as ReadPieSeriesGroup reads it.</summary>
    internal class PieSeriesGroup
    {
        public ScatterSeriesElement b;
    }

    /// <summary>A holder of one series (b, the last "ser" child), as ReadRadarSeriesGroup reads it.</summary>
    internal class RadarSeriesGroup
    {
        public PictureSeriesElement b;
    }

    /// <summary>A holder of one series (b, the last "ser" child), as ReadScatterSeriesGroup reads it.</summary>
    internal class ScatterSeriesGroup
    {
        public PieSeriesElement b;
    }

    /// <summary>A holder of one series (b, the last "ser" child), as ReadSurfaceSeriesGroup reads it.</summary>
    internal class SurfaceSeriesGroup
    {
        public BubbleSeriesElement b;
    }

    /// <summary>A holder of one series (b, the last "ser" child), as ReadBubbleSeriesGroup reads it.</summary>
    internal class BubbleSeriesGroup
    {
        public CategorySeriesElement b;
    }

    /// <summary>A holder of one series (b, the last "ser" child), as ReadStockSeriesGroup reads it.</summary>
    internal class StockSeriesGroup
    {
        public RadarSeriesElement b;
    }

    /// <summary>A category filter exception: its range (h, sqref), shape properties (i, spPr), explosion (j), invertIfNegative (k), bubble3D (l), marker (m) and data label (n, dLbl).</summary>
    internal class DataPointEntry
    {
        public string h;
        public GrapeCity.Documents.Excel.Drawing.OOModels.AxisStyle i;
        public UnsignedIntValue j;
        public BooleanValue k;
        public BooleanValue l;
        public MarkerElement m;
        public ChartDataLabel n;
    }

    /// <summary>The category filter exceptions of a series (b), in document order.</summary>
    internal class CategoryFilterExceptions
    {
        public List<DataPointEntry> b = new List<DataPointEntry>();
    }

    /// <summary>A chart colour style: its id (u), its colours by kind (l..q: scrgbClr, srgbClr, hslClr, sysClr, schemeClr, prstClr), its variations (r) and extensions (s).</summary>
    internal class ColorSet
    {
        public uint u;
        public ExtensionList s;
        public List<RgbColor> l = new List<RgbColor>();
        public List<ExtendedColor> m = new List<ExtendedColor>();
        public List<HslColor> n = new List<HslColor>();
        public List<SystemColor> o = new List<SystemColor>();
        public List<PresetColor> p = new List<PresetColor>();
        public List<ColorTransforms> q = new List<ColorTransforms>();
        public List<ColorVariation> r = new List<ColorVariation>();
    }

    /// <summary>The pivot formats of a chart (pivotFmts): each pivotFmt (b) in document order.</summary>
    internal class PivotFormats
    {
        public List<PivotFormat> b = new List<PivotFormat>();
    }

    /// <summary>An effect choice: an effect list (c, effectLst) or an effect container (d, effectDag).</summary>
    internal class EffectContainer2
    {
        public EffectList c;
        public EffectContainer d;
    }

    /// <summary>
    /// An equation inline in a paragraph of shape text (the "m" element): its equation paragraphs (c,
    /// m:oMathPara) and equations (d, m:oMath), as ReadOfficeMathInline (ChartXmlReader.Anchors.cs)
    /// fills them; it stands in the paragraph's run list with the text runs and fields.
    /// </summary>
    internal class OfficeMathInline : ParagraphRunBase
    {
        public List<GrapeCity.Documents.Excel.Drawing.math.MathParagraph> c = new List<GrapeCity.Documents.Excel.Drawing.math.MathParagraph>();
        public List<GrapeCity.Documents.Excel.Drawing.math.Drawing2> d = new List<GrapeCity.Documents.Excel.Drawing.math.Drawing2>();

        /// <summary>The run properties of the equation's place in the paragraph (none are read).</summary>
        public override RunPropertiesModel RunProperties { get; set; }
    }
}
