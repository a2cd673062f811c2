// IParagraphItem is ParagraphRunBase under the chart text reader's name.
global using IParagraphItem = GrapeCity.Documents.Excel.ParagraphRunBase;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The text of a shape or chart element (a:txBody / c:txPr): its body properties (a:bodyPr),
    /// its list style (a:lstStyle) and its paragraphs (a:p) in order.
    /// </summary>
    internal class TextBody : TextPropertiesModel
    {
        public TextListStyle ListStyle;

        /// <summary>The body properties as the form control writers name them.</summary>
        public BodyProperties d { get => BodyProperties; set => BodyProperties = value; }

        /// <summary>The paragraphs as the form control writers name them.</summary>
        public List<ParagraphModel> f { get => Paragraphs; set => Paragraphs = value; }

        /// <summary>A copy with its own paragraph list (the paragraphs themselves are shared).</summary>
        public TextBody Clone()
        {
            var copy = (TextBody)MemberwiseClone();
            copy.Paragraphs = Paragraphs == null ? null : new List<ParagraphModel>(Paragraphs);
            return copy;
        }
    }

    /// <summary>
    /// The list style of a text (a:lstStyle): the default paragraph properties (a:defPPr) and
    /// those of the nine outline levels (a:lvl1pPr .. a:lvl9pPr), and its extensions.
    /// </summary>
    internal class TextListStyle
    {
        public ParagraphProperties DefaultParagraphProperties;

        public ParagraphProperties Level1ParagraphProperties;

        public ParagraphProperties Level2ParagraphProperties;

        public ParagraphProperties Level3ParagraphProperties;

        public ParagraphProperties Level4ParagraphProperties;

        public ParagraphProperties Level5ParagraphProperties;

        public ParagraphProperties Level6ParagraphProperties;

        public ParagraphProperties Level7ParagraphProperties;

        public ParagraphProperties Level8ParagraphProperties;

        public ParagraphProperties Level9ParagraphProperties;

        public ExtensionList ExtensionList;
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>A line break in a paragraph of shape or chart text (a:br), with its run properties (b, a:rPr).</summary>
    internal class TextLineBreak : ParagraphRunBase
    {
        public RunPropertiesModel b;

        public override RunPropertiesModel RunProperties
        {
            get => b;
            set => b = value;
        }
    }

    /// <summary>
    /// An item of a paragraph of shape or chart text (a text run, a line break, a field): the
    /// paragraph's run list holds them in order, and each has its run properties (a:rPr).
    /// </summary>
    internal abstract class ParagraphRunBase
    {
        public abstract RunPropertiesModel RunProperties { get; set; }
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The two anchor offsets of a form control's fill and line as its definition keeps them:
    /// from (c) and to (d).
    /// </summary>
    internal class LineFillColors
    {
        public InsetValues c;

        public InsetValues d;
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A DrawingML pattern fill (a:pattFill): its preset pattern (c, the prst attribute) and its
    /// foreground (a, a:fgClr) and background (b, a:bgClr) colours.
    /// </summary>
    internal class GradientFillModel : ShapeFillBase
    {
        public ColorChoice a;

        public ColorChoice b;

        public PresetGeometry c;
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    using GrapeCity.Documents.Excel.Drawing.OOModels;

    /// <summary>
    /// The fill of a shape's properties as one of its kinds: no fill (g), solid (h), gradient (i),
    /// picture (j), pattern (k) or the group's (l) — NoFill, SolidFill, GradFill, BlipFill,
    /// PattFill and GrpFill by name.
    /// </summary>
    internal class FillProperties
    {
        public AxisLineFormat g;

        public ColorReference h;

        public GradientFillProperties i;

        public BlipFill j;

        public GradientFillModel k;

        public GroupFill l;

        public AxisLineFormat NoFill { get => g; set => g = value; }

        public ColorReference SolidFill { get => h; set => h = value; }

        public GradientFillProperties GradFill { get => i; set => i = value; }

        public BlipFill BlipFill { get => j; set => j = value; }

        public GradientFillModel PattFill { get => k; set => k = value; }

        public GroupFill GrpFill { get => l; set => l = value; }
    }

    /// <summary>
    /// The hidden fill extension of a shape (a:ext with the hiddenFill element): its extension
    /// uri (d) and the fill kept there (a).
    /// </summary>
    internal class HiddenFillExtension : OOModels.BlipFillItem
    {
        public FillProperties a;
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>A picture fill stretched over its fill rectangle (a:stretch with a:fillRect, b).</summary>
    internal class StretchFill
    {
        public Rectangle2 b;
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The cached numbers of a chart data reference (c:numCache): their format code (e), the
    /// declared point count (f, c:ptCount), the points (g, c:pt) by their own indexes and the extension list (h).
    /// </summary>
    internal class NumberCache
    {
        public string e;

        public UnsignedIntValue f;

        public System.Collections.Generic.List<CachedValue> g = new System.Collections.Generic.List<CachedValue>();

        /// <summary>extLst (the chart part writes it back).</summary>
        public ExtensionListWithFlag h;
    }

    /// <summary>One cached point of a chart data reference (c:pt): its index (e, idx), its format code (f) and its value text (d, c:v).</summary>
    internal class CachedValue
    {
        public uint e;

        public string f;

        public string d;
    }

    /// <summary>A chart's number reference (c:numRef): the formula (e, c:f), its cached numbers (g, c:numCache) and its extension list (h).</summary>
    internal class NumberReference
    {
        public string e;

        public NumberCache g;

        public ExtensionListWithFlag h;

        /// <summary>Whether the formula refers to a reference that no longer stands (#REF!); the writer keeps the flag with the reference.</summary>
        public bool f;
    }

    /// <summary>Numbers of a chart series (c:numRef / c:numLit): the reference (c) and its cache (d).</summary>
    internal class NumberSource
    {
        public NumberReference c;

        public NumberCache d;
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A text field of a paragraph (a:fld): its id (g) and type (h), run properties (b, a:rPr),
    /// paragraph properties (e, a:pPr) and the text shown (f, a:t).
    /// </summary>
    internal class TextField : ParagraphRunBase
    {
        public RunPropertiesModel b;

        public ParagraphProperties e;

        public string f;

        public string g;

        public string h;

        public override RunPropertiesModel RunProperties
        {
            get => b;
            set => b = value;
        }
    }
}
