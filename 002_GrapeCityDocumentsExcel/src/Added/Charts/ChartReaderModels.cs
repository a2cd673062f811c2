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

    /// <summary>As ReadLongCountPair (ChartXmlReader.GenericParts.cs) fills it.</summary>
    internal class LongCountPair
    {
        public long Numerator;
        public long Denominator;
    }

    /// <summary>As ParseDisplayBlanksAs (ChartXmlReader.6.cs) fills it.</summary>
    internal class DisplayBlanksAsHolder
    {
        public BlanksAs Value;
    }

    /// <summary>As ParseChartStyle (ChartXmlReader.6.cs) fills it.</summary>
    internal class ChartElement2
    {
        public byte Style;
    }

    /// <summary>As ParseSeriesExtensionList (ChartXmlReader.6.cs) fills it.</summary>
    internal class SeriesExtensionList
    {
        public bool Dummy;
        public List<ChartExtensionModel> Extensions = new List<ChartExtensionModel>();
    }

    /// <summary>As ParseConditionalFormatRange (ChartXmlReader.6.cs) fills it.</summary>
    internal class ConditionalFormatRange
    {
        public string Sqref;
    }

    /// <summary>As ParseDataValidationRange (ChartXmlReader.6.cs) fills it.</summary>
    internal class DataValidationRange
    {
        public string Sqref;
    }

    /// <summary>As ParseIgnoredErrorRange (ChartXmlReader.6.cs) fills it.</summary>
    internal class IgnoredErrorRange
    {
        public string Sqref;
    }

    /// <summary>As ReadScaleSkew (ChartXmlReader.cs) fills it.</summary>
    internal class ScaleSkew
    {
        public LongCountPair c;
        public LongCountPair d;
    }

    /// <summary>As ReadColorChoiceList (ChartXmlReader.cs) fills it.</summary>
    internal class ColorChoiceList
    {
        public List<RgbColor> g = new List<RgbColor>();
        public List<ExtendedColor> h = new List<ExtendedColor>();
        public List<HslColor> i = new List<HslColor>();
        public List<SystemColor> j = new List<SystemColor>();
        public List<PresetColor> k = new List<PresetColor>();
        public List<ColorTransforms> l = new List<ColorTransforms>();
    }

    /// <summary>As ReadNamedEmbedding (ChartXmlReader.cs) fills it.</summary>
    internal class NamedEmbedding
    {
        public string d;
        public string e;
        public bool f;
    }

    /// <summary>As ReadIdValue (ChartXmlReader.cs) fills it.</summary>
    internal class IdValue
    {
        public string b;
    }

    /// <summary>As ReadConnectorShapeLocks (ChartXmlReader.8.cs) fills it.</summary>
    internal class ConnectorShapeLocks
    {
        public bool NoGroup;
        public bool NoSelect;
        public bool NoRotate;
        public bool NoChangeAspect;
        public bool NoMove;
        public bool NoResize;
        public bool NoEditPoints;
        public bool NoAdjustHandles;
        public bool NoChangeArrowheads;
        public bool NoChangeShapeType;
        public ExtensionList ExtensionList;
    }

    /// <summary>As ReadChartReference (ChartXmlReader.8.cs) fills it.</summary>
    internal class ChartReference
    {
        public string Id;
    }

    /// <summary>As ReadDataLabelText (ChartXmlReader.7.cs) fills it.</summary>
    internal class ChartTextElement
    {
        public SeriesText b;
    }

    /// <summary>As ReadCategoryReference (ChartXmlReader.7.cs) fills it.</summary>
    internal class CategoryReference
    {
        public SeriesDataSource b;
    }

    /// <summary>As ReadAreaSeriesGroup (ChartXmlReader.7.cs) fills it.</summary>
    internal class AreaSeriesGroup
    {
        public BarSeriesElement b;
    }

    /// <summary>As ReadLineSeriesGroup (ChartXmlReader.7.cs) fills it.</summary>
    internal class LineSeriesGroup
    {
        public LineSeriesElement b;
    }

    /// <summary>As ReadPieSeriesGroup (ChartXmlReader.7.cs) fills it.</summary>
    internal class PieSeriesGroup
    {
        public ScatterSeriesElement b;
    }

    /// <summary>As ReadRadarSeriesGroup (ChartXmlReader.7.cs) fills it.</summary>
    internal class RadarSeriesGroup
    {
        public PictureSeriesElement b;
    }

    /// <summary>As ReadScatterSeriesGroup (ChartXmlReader.7.cs) fills it.</summary>
    internal class ScatterSeriesGroup
    {
        public PieSeriesElement b;
    }

    /// <summary>As ReadSurfaceSeriesGroup (ChartXmlReader.7.cs) fills it.</summary>
    internal class SurfaceSeriesGroup
    {
        public BubbleSeriesElement b;
    }

    /// <summary>As ReadBubbleSeriesGroup (ChartXmlReader.7.cs) fills it.</summary>
    internal class BubbleSeriesGroup
    {
        public CategorySeriesElement b;
    }

    /// <summary>As ReadStockSeriesGroup (ChartXmlReader.7.cs) fills it.</summary>
    internal class StockSeriesGroup
    {
        public RadarSeriesElement b;
    }

    /// <summary>As ReadDataPointEntry (ChartXmlReader.7.cs) fills it.</summary>
    internal class DataPointEntry
    {
        public string h;
        public GrapeCity.Documents.Excel.Drawing.OOModels.AxisStyle i;
        public UnsignedIntValue j;
        public BooleanValue k;
        public BooleanValue l;
        public MarkerElement m;
        public DataLabel n;
    }

    /// <summary>As ReadCategoryFilterExceptions (ChartXmlReader.7.cs) fills it.</summary>
    internal class CategoryFilterExceptions
    {
        public List<DataPointEntry> b = new List<DataPointEntry>();
    }

    /// <summary>As ReadPivotDisplayOptions (ChartXmlReader.7.cs) fills it.</summary>
    internal class PivotDisplayOptions
    {
        public BooleanValue b;
    }

    /// <summary>As ReadColorSet (ChartXmlReader.7.cs) fills it.</summary>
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

    /// <summary>As ReadPivotFormats (ChartXmlReader.5.cs) fills it.</summary>
    internal class PivotFormats
    {
        public List<PivotFormat> b = new List<PivotFormat>();
    }

    /// <summary>As ReadEffectContainer2 (ChartXmlReader.10.cs) fills it.</summary>
    internal class EffectContainer2
    {
        public EffectList c;
        public EffectContainer d;
    }

    /// <summary>As ReadPresetWarpGeometry (ChartXmlReader.10.cs) fills it.</summary>
    internal class PresetWarpGeometry
    {
        public string d;
        public GuideList c;
    }

    /// <summary>
    /// An equation inline in a paragraph of shape text (the "m" element): its equation paragraphs (c,
    /// m:oMathPara) and equations (d, m:oMath), as ReadOfficeMathInline (ChartXmlReader.12.cs)
    /// fills them; it stands in the paragraph's run list with the text runs and fields.
    /// </summary>
    internal class OfficeMathInline : ParagraphRunBase
    {
        public List<GrapeCity.Documents.Excel.Drawing.math.MathParagraph> c = new List<GrapeCity.Documents.Excel.Drawing.math.MathParagraph>();
        public List<GrapeCity.Documents.Excel.Drawing.math.Drawing2> d = new List<GrapeCity.Documents.Excel.Drawing.math.Drawing2>();

        /// <summary>The run properties of the equation's place in the paragraph (none are read).</summary>
        public override fzx RunProperties { get; set; }
    }
}
