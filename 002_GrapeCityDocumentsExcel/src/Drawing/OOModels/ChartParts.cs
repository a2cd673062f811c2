// A chart element's line model and the drawing's line model name the same DrawingML lists twice:
// a line's cap, compound kind, pen alignment and preset dash are the drawing's (ChartValues.cs,
// DrawingMLModels.cs).
global using LineCapKind = GrapeCity.Documents.Excel.Drawing.OOModels.LineCapType;
global using CompoundLineKind = GrapeCity.Documents.Excel.Drawing.OOModels.CompoundLineType;
global using PenAlignmentKind = GrapeCity.Documents.Excel.Drawing.OOModels.PenAlignment;
global using PresetDashKind = GrapeCity.Documents.Excel.Drawing.OOModels.PresetDashType;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// One entry of a chart style (cs:CT_StyleEntry): the line, fill, effect and font references
    /// into the theme, its own shape properties, default run properties, body properties, and the
    /// modifiers it allows (mods).
    /// </summary>
    internal class ShapeStyle
    {
        /// <summary>lnRef</summary>
        public ColorReference k;
        /// <summary>lineWidthScale: the factor the theme line's width is scaled by</summary>
        public double? l;
        /// <summary>fillRef</summary>
        public ColorReference m;
        /// <summary>effectRef</summary>
        public ColorReference n;
        /// <summary>fontRef</summary>
        public FontReference o;
        /// <summary>spPr</summary>
        public ShapePropertiesModel p;
        /// <summary>defRPr</summary>
        public RunPropertiesModel q;
        /// <summary>bodyPr</summary>
        public BodyProperties r;
        /// <summary>extLst</summary>
        public ExtensionList s;
        /// <summary>mods: the modifiers, space separated (e.g. "allowNoFillOverride allowNoLineOverride").</summary>
        public string t;

        public double? LineWidthScale { get { return this.l; } set { this.l = value; } }

        public ExtensionList ExtensionList { get { return this.s; } set { this.s = value; } }

        public ColorReference LineReference { get { return this.k; } set { this.k = value; } }

        public ColorReference FillReference { get { return this.m; } set { this.m = value; } }

        public ColorReference EffectReference { get { return this.n; } set { this.n = value; } }

        public FontReference FontReference { get { return this.o; } set { this.o = value; } }

        public ShapePropertiesModel ShapeProperties { get { return this.p; } set { this.p = value; } }

        public RunPropertiesModel DefaultRunProperties { get { return this.q; } set { this.q = value; } }

        public BodyProperties BodyProperties { get { return this.r; } set { this.r = value; } }

        public string Modifiers { get { return this.t; } set { this.t = value; } }

        /// <summary>A copy whose shape properties are a copy too; the references are shared.</summary>
        public ShapeStyle Clone()
        {
            var copy = (ShapeStyle)this.MemberwiseClone();
            copy.p = this.p?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// The shape properties of a chart element (c:spPr): its fill, its line, and its 3-D scene
    /// and shape.
    /// </summary>
    internal class ShapePropertiesModel
    {
        public OutlineColorChoice Fill { get; set; }

        public LineModel Line { get; set; }

        public Scene3D Scene { get; set; }

        public Shape3D Shape3D { get; set; }

        /// <summary>A copy with its own line; the fill and the 3-D parts are shared.</summary>
        public ShapePropertiesModel Clone()
        {
            var copy = (ShapePropertiesModel)this.MemberwiseClone();
            copy.Line = this.Line?.Clone();
            return copy;
        }

        /// <summary>
        /// A style entry's spPr as the chart part reader reads it (the drawing's shape properties,
        /// AxisStyle): its solid fill, its line (width, cap, compound kind, alignment, solid fill,
        /// preset dash) and its 3-D scene and shape. A fill this model has no place for (gradient,
        /// pattern, picture) is left to the entry's fill reference, as an entry without spPr fill.
        /// </summary>
        public static implicit operator ShapePropertiesModel(AxisStyle style)
        {
            if (style == null)
            {
                return null;
            }
            var model = new ShapePropertiesModel { Fill = ToColor(style.u), Scene = style.ab, Shape3D = style.ac };
            AxisStyleSettings line = style.y;
            if (line != null)
            {
                model.Line = new LineModel
                {
                    // The reader leaves the width 0 when ln has no w: then the theme's width applies.
                    Width = line.ad != 0 ? line.ad : (long?)null,
                    Cap = line.ae,
                    Compound = line.af,
                    Alignment = line.ag,
                    Fill = ToColor(line.r),
                    Dash = line.u == null ? null : new PresetDashModel { Value = line.u.c },
                };
            }
            return model;
        }

        /// <summary>The colour of a solid fill as the style entry keeps it (null for none).</summary>
        private static OutlineColorChoice ToColor(ColorReference fill)
        {
            if (fill == null)
            {
                return null;
            }
            return new OutlineColorChoice { afk = fill.afp, afl = fill.afq, afm = fill.afr ?? fill.l, afn = fill.afs, afo = fill.aft, afp = fill.afu };
        }
    }

    /// <summary>
    /// The text properties of a chart element (c:txPr, c:rich): the text body's properties and
    /// its paragraphs (whose run properties give the element's font). The chart part reader gives
    /// the whole text body (TextBody, which adds the list style).
    /// </summary>
    internal class TextPropertiesModel
    {
        public BodyProperties BodyProperties { get; set; }

        public List<ParagraphModel> Paragraphs { get; set; } = new List<ParagraphModel>();
    }

    /// <summary>
    /// The line of a chart element (a:ln): width in EMUs, cap, compound kind, alignment, fill and
    /// dash.
    /// </summary>
    internal class LineModel
    {
        public long? Width { get; set; }

        public LineCapKind? Cap { get; set; }

        public CompoundLineKind Compound { get; set; } = CompoundLineKind.sng;

        public PenAlignmentKind Alignment { get; set; } = PenAlignmentKind.ctr;

        public OutlineColorChoice Fill { get; set; }

        public PresetDashModel Dash { get; set; }

        public LineModel Clone() => (LineModel)this.MemberwiseClone();
    }

    /// <summary>A preset dash of a line (a:prstDash val).</summary>
    internal class PresetDashModel
    {
        public PresetDashKind Value { get; set; }
    }


    /// <summary>
    /// Lines of a chart (gridlines, drop lines, high-low lines, series lines, leader lines): their
    /// shape properties.
    /// </summary>
    internal class ChartLines
    {
        public AxisStyle c;

        /// <summary>A copy with its own shape properties.</summary>
        public ChartLines a()
        {
            var copy = (ChartLines)this.MemberwiseClone();
            copy.c = this.c?.Clone();
            return copy;
        }
    }

    /// <summary>A number format of a chart element (c:numFmt): the format code and whether it follows the source cells.</summary>
    internal class ChartNumberFormat
    {
        public string d;
        /// <summary>sourceLinked</summary>
        public bool e;
    }

    /// <summary>The extensions of a chart element (c:extLst).</summary>
    internal class ExtensionListWithFlag
    {
        public List<ExtensionItem> c = new List<ExtensionItem>();
        /// <summary>Whether the list was read from the file (an empty one is written again then).</summary>
        public bool d;

        public List<ExtensionItem> Items
        {
            get { return this.c; }
            set { this.c = value; }
        }

        /// <summary>A copy with its own list of entries; the entries are shared.</summary>
        public ExtensionListWithFlag Clone()
        {
            var copy = (ExtensionListWithFlag)this.MemberwiseClone();
            copy.c = new List<ExtensionItem>(this.c);
            return copy;
        }
    }

    /// <summary>
    /// One extension (c:ext): its uri, a flag value some extensions carry, and its content. The
    /// typed contents set the uri of their extension.
    /// </summary>
    internal class ExtensionItem
    {
        internal const string PivotOptionsUri = "{781A3756-C4B2-4CAC-9D66-4F8BD8637D16}";
        internal const string PivotOptions16Uri = "{E28EC0CA-F0BB-4C9C-879D-F8772B89E7AC}";
        internal const string DataDisplayOptions16Uri = "{56B9EC1D-385E-4148-901F-78D8002777C0}";

        public BooleanValue f;
        /// <summary>The content of the extension.</summary>
        public object g;
        /// <summary>uri</summary>
        public string h;

        public object Data
        {
            get { return this.g; }
            set
            {
                this.g = value;
                if (value is DataDisplayOptionsModel)
                {
                    this.h = DataDisplayOptions16Uri;
                }
            }
        }

        /// <summary>The drop zones a pivot chart shows (c14:pivotOptions), or null.</summary>
        public PivotOptionsModel PivotOptions
        {
            get { return this.g as PivotOptionsModel; }
            set
            {
                this.g = value;
                this.h = PivotOptionsUri;
            }
        }

        /// <summary>Whether a pivot chart shows its expand and collapse buttons (c16:pivotOptions16), or null.</summary>
        public PivotOptions16Model PivotOptions16
        {
            get { return this.g as PivotOptions16Model; }
            set
            {
                this.g = value;
                this.h = PivotOptions16Uri;
            }
        }
    }

    /// <summary>The drop zones of a pivot chart (c14:pivotOptions); null where not written.</summary>
    internal class PivotOptionsModel
    {
        public bool? DropZoneFilter { get; set; }

        public bool? DropZoneCategories { get; set; }

        public bool? DropZoneData { get; set; }

        public bool? DropZoneSeries { get; set; }

        public bool? DropZonesVisible { get; set; }
    }

    /// <summary>The field buttons of a pivot chart (c16:pivotOptions16).</summary>
    internal class PivotOptions16Model
    {
        public bool? ShowExpandCollapseFieldButtons { get; set; }
    }

    /// <summary>How a chart shows #N/A values (c16r3:dataDisplayOptions16).</summary>
    internal class DataDisplayOptionsModel
    {
        public bool? DisplayNaAsBlank { get; set; }
    }

    /// <summary>
    /// The shapes drawn over a chart (c:userShapes): their list, read from the chart's drawing
    /// part, and the id of the relationship to that part.
    /// </summary>
    internal class UserShapes
    {
        public UserShapeList c;
        /// <summary>r:id</summary>
        public string d;

        public UserShapeList Shapes
        {
            get { return this.c; }
            set { this.c = value; }
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>A chart's animation options: whether it animates and its hover style.</summary>
    internal class AnimationModel
    {
        /// <summary>useAnimation, or null where not set.</summary>
        public bool? c;
        public AutoIo.Chart.HoverStyleModel d;
    }
}
