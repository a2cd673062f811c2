global using ShapeNonVisualProps = GrapeCity.Documents.Excel.Drawing.OOModels.BodyModel;
// The picture format names the blip fill's rectangles Rectangle2; the picture serializer names the
// same element (a:srcRect) SrcRectangle.
global using Rectangle2 = GrapeCity.Documents.Excel.Drawing.OOModels.SrcRectangle;
// The part readers and models outside the drawing namespace (ChartXmlReader.ReadExtensionList, the
// workbook view model) name the a:extLst model by its own name.
global using ExtensionList = GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionList;

using System.Collections.Generic;

// The DrawingML shape model (a: namespace) that the shapes build when they are saved and read back
// when they are loaded: transform, preset geometry, fills, blips, lines, effect list, the 3-D scene
// and shape, and the shape's non-visual properties. The letters are those the shape, picture and
// reader files use.
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The base of the fills a shape can have (noFill, solidFill, gradFill, blipFill, pattFill,
    /// grpFill): the shape's fill format writes one of them.
    /// </summary>
    internal abstract class ShapeFillBase
    {
    }

    /// <summary>
    /// The group fill (grpFill): the shape takes the fill of the group it belongs to.
    /// </summary>
    internal class GroupFill : ShapeFillBase
    {
    }

    /// <summary>An offset in EMUs (a:off, a:chOff: x and y).</summary>
    internal class PointOffset
    {
        /// <summary>x</summary>
        public long c;
        /// <summary>y</summary>
        public long d;

        public long X { get { return this.c; } set { this.c = value; } }

        public long Y { get { return this.d; } set { this.d = value; } }
    }

    /// <summary>A size in EMUs (a:ext, a:chExt: cx and cy).</summary>
    internal class SizeExtent
    {
        /// <summary>cx</summary>
        public long c;
        /// <summary>cy</summary>
        public long d;

        public long Width { get { return this.c; } set { this.c = value; } }

        public long Height { get { return this.d; } set { this.d = value; } }
    }

    /// <summary>
    /// The 2-D transform of a shape (a:xfrm): offset, extent, rotation in 60000ths of a degree and
    /// the flips.
    /// </summary>
    internal class Transform2D
    {
        /// <summary>off</summary>
        public PointOffset f;
        /// <summary>ext</summary>
        public SizeExtent g;
        /// <summary>rot</summary>
        public int h;
        /// <summary>flipH</summary>
        public bool i;
        /// <summary>flipV</summary>
        public bool j;

        public PointOffset Offset { get { return this.f; } set { this.f = value; } }

        public SizeExtent Extents { get { return this.g; } set { this.g = value; } }
    }

    /// <summary>
    /// The transform of a group (a:xfrm of grpSpPr): like <see cref="Transform2D"/> plus the child
    /// offset and extent that the children's coordinates are given in.
    /// </summary>
    internal class GroupTransform2D
    {
        /// <summary>off</summary>
        public PointOffset h;
        /// <summary>ext</summary>
        public SizeExtent i;
        /// <summary>chOff</summary>
        public PointOffset j;
        /// <summary>chExt</summary>
        public SizeExtent k;
        /// <summary>rot</summary>
        public int l;
        /// <summary>flipH</summary>
        public bool m;
        /// <summary>flipV</summary>
        public bool n;

        public PointOffset Offset { get { return this.h; } set { this.h = value; } }

        public SizeExtent Extents { get { return this.i; } set { this.i = value; } }

        public PointOffset ChildOffset { get { return this.j; } set { this.j = value; } }

        public SizeExtent ChildExtents { get { return this.k; } set { this.k = value; } }

        /// <summary>A copy with its own offsets and extents.</summary>
        public GroupTransform2D Clone()
        {
            GroupTransform2D copy = (GroupTransform2D)this.MemberwiseClone();
            copy.h = this.h == null ? null : new PointOffset() { c = this.h.c, d = this.h.d };
            copy.i = this.i == null ? null : new SizeExtent() { c = this.i.c, d = this.i.d };
            copy.j = this.j == null ? null : new PointOffset() { c = this.j.c, d = this.j.d };
            copy.k = this.k == null ? null : new SizeExtent() { c = this.k.c, d = this.k.d };
            return copy;
        }
    }

    /// <summary>
    /// One adjust value of a preset geometry (a:gd): its name and its formula, e.g. "adj" and
    /// "val 25000".
    /// </summary>
    internal class ShapeGuide
    {
        /// <summary>name</summary>
        public string c;
        /// <summary>fmla</summary>
        public string d;
    }

    /// <summary>A preset geometry (a:prstGeom): the shape type and its adjust values.</summary>
    internal class PresetGeometry2
    {
        /// <summary>avLst</summary>
        public GuideList c;
        /// <summary>prst</summary>
        public PresetShapeType d = PresetShapeType.rect;
    }

    /// <summary>
    /// An extension list (a:extLst): the extensions in the order they were read, each with its
    /// uri.
    /// </summary>
    internal class ExtensionList
    {
        public List<BlipFillItem> b = new List<BlipFillItem>();

        /// <summary>A copy of the list (the same extensions, in a list of its own), as a picture's blip is copied.</summary>
        public ExtensionList a()
        {
            ExtensionList copy = new ExtensionList();
            copy.b.AddRange(this.b);
            return copy;
        }
    }

    /// <summary>A rectangle of fractions in 1/100000 (a:srcRect, a:fillRect: l, t, r, b).</summary>
    internal class SrcRectangle
    {
        /// <summary>l</summary>
        public PercentageValue f = new PercentageValue();
        /// <summary>t</summary>
        public PercentageValue g = new PercentageValue();
        /// <summary>r</summary>
        public PercentageValue h = new PercentageValue();
        /// <summary>b</summary>
        public PercentageValue i = new PercentageValue();
    }

    /// <summary>
    /// A blip (a:blip): the picture and the effects applied to it (alpha, black and white, colour
    /// change, grayscale, luminance), its extensions and its relationship id.
    /// </summary>
    internal partial class BlipProperties
    {
        /// <summary>alphaModFix</summary>
        public AlphaModFixModel ab;
        /// <summary>biLevel</summary>
        public BiLevelModel ad;
        /// <summary>clrChange</summary>
        public BlipColorChange af;
        /// <summary>grayscl</summary>
        public GrayscaleModel aj;
        /// <summary>lum</summary>
        public LuminanceEffect al;
        /// <summary>the picture data</summary>
        public BlipBlob an;
        /// <summary>extLst</summary>
        public ExtensionList ao;
        /// <summary>r:embed</summary>
        public string ap;

        /// <summary>A copy whose picture data is copied too.</summary>
        public BlipProperties a()
        {
            BlipProperties copy = (BlipProperties)this.MemberwiseClone();
            if (this.an != null)
            {
                copy.an = this.an.a();
            }
            return copy;
        }
    }

    /// <summary>
    /// A picture fill (a:blipFill): the blip, the source rectangle, tile or stretch, the dpi and
    /// whether it turns with the shape.
    /// </summary>
    internal class BlipFill : ShapeFillBase
    {
        /// <summary>blip</summary>
        public BlipProperties a;
        /// <summary>srcRect</summary>
        public SrcRectangle b;
        /// <summary>tile</summary>
        public TileFill c;
        /// <summary>stretch</summary>
        public StretchFill d;
        /// <summary>dpi</summary>
        public uint? e;
        /// <summary>
        /// rotWithShape; the picture format clears it for a fill it cannot show and keeps it
        /// cleared when it writes the fill back.
        /// </summary>
        public bool g = true;

        /// <summary>A copy whose blip is copied too.</summary>
        public BlipFill Clone()
        {
            BlipFill copy = (BlipFill)this.MemberwiseClone();
            if (this.a != null)
            {
                copy.a = this.a.a();
            }
            return copy;
        }
    }

    /// <summary>A colour change of a blip (a:clrChange): from, to, and whether alpha counts.</summary>
    internal class BlipColorChange
    {
        /// <summary>clrFrom</summary>
        public ColorChoice d;
        /// <summary>clrTo</summary>
        public ColorChoice e;
        /// <summary>useA</summary>
        public bool f = true;
    }

    /// <summary>The luminance effect of a blip (a:lum): brightness and contrast.</summary>
    internal class LuminanceEffect
    {
        /// <summary>bright (0 at first: unchanged; the picture format fills it in place)</summary>
        public PercentageValue c = new PercentageValue();
        /// <summary>contrast (0 at first: unchanged)</summary>
        public PercentageValue d = new PercentageValue();
    }

    /// <summary>A preset dash of a line (a:prstDash): its dash (c, val), which the line format maps to its dash style.</summary>
    internal class PresetDash
    {
        /// <summary>val</summary>
        public PresetDashType c;
    }

    /// <summary>The preset dashes of a line (ST_PresetLineDashVal), named as the part writes them.</summary>
    internal enum PresetDashType
    {
        solid,
        dot,
        dash,
        lgDash,
        dashDot,
        lgDashDot,
        lgDashDotDot,
        sysDash,
        sysDot,
        sysDashDot,
        sysDashDotDot
    }

    /// <summary>A custom dash of a line (a:custDash): its dash and space lengths, in order (ds).</summary>
    internal partial class CustomDash
    {
        /// <summary>ds</summary>
        public System.Collections.Generic.List<DashSegment> c = new System.Collections.Generic.List<DashSegment>();
    }

    /// <summary>A round line join (a:round).</summary>
    internal class RoundJoin
    {
    }

    /// <summary>A bevel line join (a:bevel).</summary>
    internal class BevelJoin
    {
    }

    /// <summary>A miter line join (a:miter).</summary>
    internal class MiterJoin
    {
        /// <summary>lim: how far the join may reach past the line, in 1000ths of a percent of the line's width</summary>
        public PercentageValue c = new PercentageValue();
    }

    /// <summary>
    /// The non-visual shape properties of a shape (cNvSpPr): whether the shape is a text box (f,
    /// txBox).
    /// </summary>
    internal class NonVisualShapeProperties
    {
        /// <summary>spLocks</summary>
        public ShapeLocks d;
        /// <summary>extLst</summary>
        public ExtensionList e;
        /// <summary>txBox</summary>
        public bool f;

        public bool IsTextBox { get { return this.f; } set { this.f = value; } }

        public ShapeLocks ShapeLocks { get { return this.d; } set { this.d = value; } }

        public ExtensionList ExtensionList { get { return this.e; } set { this.e = value; } }
    }

    /// <summary>
    /// The locks of a shape (a:spLocks), as the drawing reader reads them: each forbids the user
    /// one edit. The shape reads the aspect lock as q, the letter a picture's locks give it too
    /// (PictureLocks.q; a group's is its locks' n): an auto shape whose aspect is locked takes 0 as
    /// its JSON allowResize, as a group does.
    /// </summary>
    internal class ShapeLocks
    {
        public bool NoGroup { get; set; }

        public bool NoSelect { get; set; }

        public bool NoRotate { get; set; }

        public bool NoChangeAspect { get; set; }

        public bool NoMove { get; set; }

        public bool NoResize { get; set; }

        public bool NoEditPoints { get; set; }

        public bool NoAdjustHandles { get; set; }

        public bool NoChangeArrowheads { get; set; }

        public bool NoChangeShapeType { get; set; }

        public bool NoTextEdit { get; set; }

        /// <summary>extLst</summary>
        public ExtensionList ExtensionList { get; set; }

        public bool q { get { return this.NoChangeAspect; } set { this.NoChangeAspect = value; } }
    }

    /// <summary>
    /// The non-visual drawing properties of a shape (cNvPr): id, name, description, title,
    /// hidden, the click hyperlink and the extensions.
    /// </summary>
    internal class BodyModel
    {
        /// <summary>hlinkClick</summary>
        public GrapeCity.Documents.Excel.Hyperlink2 j;
        /// <summary>hlinkHover</summary>
        public GrapeCity.Documents.Excel.Hyperlink2 k;
        /// <summary>extLst</summary>
        public ExtensionList l;
        /// <summary>id</summary>
        public int m;
        /// <summary>name</summary>
        public string n;
        /// <summary>descr</summary>
        public string o;
        /// <summary>title</summary>
        public string p;
        /// <summary>hidden</summary>
        public bool q;

        /// <summary>hidden, as the drawing part writer names it</summary>
        public bool Hidden { get { return this.q; } set { this.q = value; } }

        /// <summary>descr, as the drawing part writer names it</summary>
        public string Description { get { return this.o; } set { this.o = value; } }

        /// <summary>title, as the drawing part writer names it</summary>
        public string Title { get { return this.p; } set { this.p = value; } }

        /// <summary>hlinkClick and hlinkHover, as the drawing reader names them</summary>
        public GrapeCity.Documents.Excel.Hyperlink2 HyperlinkClick { get { return this.j; } set { this.j = value; } }

        public GrapeCity.Documents.Excel.Hyperlink2 HyperlinkHover { get { return this.k; } set { this.k = value; } }

        public int Id
        {
            get { return this.m; }
            set { this.m = value; }
        }

        public string Name
        {
            get { return this.n; }
            set { this.n = value; }
        }

        public ExtensionList ExtensionList
        {
            get { return this.l; }
            set { this.l = value; }
        }

        public BodyModel a()
        {
            return this.Clone();
        }

        /// <summary>A copy with its own extension list.</summary>
        public BodyModel Clone()
        {
            BodyModel copy = (BodyModel)this.MemberwiseClone();
            if (this.l != null)
            {
                copy.l = new ExtensionList();
                copy.l.b.AddRange(this.l.b);
            }
            return copy;
        }
    }
}
