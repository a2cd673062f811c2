// The chart part reader's names of a line end's width and length (a:headEnd / a:tailEnd w, len):
// the view model's arrow sizes, which carry the same names (sm, med, lg).
global using ArrowWidth = GrapeCity.Documents.Excel.ViewModel.ArrowWidth;
global using ArrowLength = GrapeCity.Documents.Excel.ViewModel.ArrowSize;
// The side an extended chart's title stands at (cx:title pos): the sides of the legend position.
global using PositionValue = GrapeCity.Documents.Excel.Drawing.OOModels.AxisPosition2;
// The format of a blip's embedded picture data (blipBlob type): the image formats of the picture
// data (BlipBlob = ImageSource2, whose d it fills).
global using BlipBlobType = GrapeCity.Documents.Excel.ImageFormat2;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>A preset colour (a:prstClr): its name (bg, val) and its colour changes, each kind in the order it comes.</summary>
    internal partial class ColorTransforms : GrapeCity.Documents.Excel.ColorTransformLists
    {
        /// <summary>val</summary>
        public ColorValueKind bg;
    }

    /// <summary>
    /// The picture effects of a blip that the chart part reader keeps beside the ones the picture
    /// format applies, each under the letter of its place in the blip's declared order: alphaBiLevel
    /// (w), alphaCeiling (x), alphaFloor (y), alphaInv (z), alphaMod (aa), alphaRepl (ac), blur
    /// (ae), clrRepl (ag), duotone (ah), fillOverlay (ai), hsl (ak), tint (am), and the linked
    /// picture (aq, r:link) and its compression (ar, cstate).
    /// </summary>
    internal partial class BlipProperties
    {
        public ThresholdEffect w;
        public EmptyElement x;
        public EmptyElement y;
        public ColorChoice z;
        public AlphaModulateContainer aa;
        public AlphaModulation ac;
        public BlurEffect ae;
        public ColorChoice ag;
        public ColorList ah;
        public FillOverlay ai;
        public HslAdjust ak;
        public HueSaturation am;
        public string aq;
        public CompressionState? ar;
    }

    /// <summary>How a blip's picture is compressed (a:blip cstate).</summary>
    internal enum CompressionState
    {
        email,
        screen,
        print,
        hqprint,
        none,
    }

    internal partial class CustomDash
    {
        /// <summary>dumy: the placeholder flag some files write among the dash stops</summary>
        public bool d;
    }

    internal partial class TabStopListModel
    {
        /// <summary>dumy: the placeholder flag some files write among the tab stops</summary>
        public bool Dummy;
    }

    /// <summary>The run properties of the math runs (a:rPr): the equation's fill format copies them by a(), its runs by Clone().</summary>
    internal partial class RunPropertiesModel
    {
        /// <summary>A copy of the run properties; the fills, effects and links they hold are shared.</summary>
        public RunPropertiesModel a()
        {
            return (RunPropertiesModel)this.MemberwiseClone();
        }

        public RunPropertiesModel Clone()
        {
            return this.a();
        }
    }

    /// <summary>
    /// The colour of a font reference under the letters the chart part reader sets it by, one per
    /// colour kind (k scrgbClr, l srgbClr, m hslClr, n sysClr, o schemeClr, p prstClr): they are
    /// the kinds of its colour choice s.
    /// </summary>
    internal partial class FontReference
    {
        public RgbColor k { get { return this.s?.afk; } set { this.Choice().afk = value; } }

        public ExtendedColor l { get { return this.s?.afl; } set { this.Choice().afl = value; } }

        public HslColor m { get { return this.s?.afm; } set { this.Choice().afm = value; } }

        public SystemColor n { get { return this.s?.afn; } set { this.Choice().afn = value; } }

        public PresetColor o { get { return this.s?.afo; } set { this.Choice().afo = value; } }

        public ColorTransforms p { get { return this.s?.afp; } set { this.Choice().afp = value; } }

        private OutlineColorChoice Choice()
        {
            if (this.s == null)
            {
                this.s = new OutlineColorChoice();
            }
            return this.s;
        }
    }

    /// <summary>The drawing part as the chart part reader hands it to a sheet: its alternate content (Properties) and its anchors (Elements).</summary>
    internal partial class WorksheetDrawing
    {
        public IList<AlternateContentShape> Properties { get { return this.d; } }

        public List<DrawingAnchor> Elements { get { return this.c; } }
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The sheet's drawing layer as the chart part reader fills it from a drawing part.</summary>
    internal partial class DrawingLayout
    {
        /// <summary>The alternate content beside the anchors; setting it replaces what the layer kept.</summary>
        public IList<OOModels.AlternateContentShape> AnchorProperties
        {
            get
            {
                return this.alternateContents;
            }
            set
            {
                this.alternateContents.Clear();
                if (value != null)
                {
                    this.alternateContents.AddRange(value);
                }
            }
        }

        /// <summary>The anchors of the drawing part.</summary>
        public IList<OOModels.DrawingAnchor> Elements
        {
            get { return this.anchors; }
        }
    }
}
