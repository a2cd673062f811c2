using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// An item of a printed page's drawing list, as the PDF renderer draws it (ViewModelRenderer.DrawItem):
    /// its box (Box, in points), an optional clip (ItemClip), its colour (Color) and transparency
    /// (TransparencyAmount; UseColorAlpha: the colour's own alpha instead), the flips and rotations
    /// applied around points (Transforms) and clip geometries (ClipPaths). Groups hold their items in
    /// f. Moves and scales are kept (Move, Scale, Offset) and applied to the item and all items under
    /// it at once (ApplyPending, DataGroup), scales before moves.
    /// </summary>
    internal abstract class RichTextNode
    {
        /// <summary>The items of a group, in drawing order (null for a single item).</summary>
        public List<RichTextNode> f;

        public RectD Box;

        public RectD? ItemClip;

        public ColorValue Color;

        public double TransparencyAmount;

        /// <summary>The name of the shape the item draws.</summary>
        public object ShapeName;

        public List<Tuple<double, int, Vector2>> Transforms = new List<Tuple<double, int, Vector2>>();

        public List<FreeformPath> ClipPaths = new List<FreeformPath>();

        public bool UseColorAlpha;

        private double pendingX;
        private double pendingY;
        private double pendingScaleX = 1d;
        private double pendingScaleY = 1d;

        /// <summary>Moves the item (and the items under it) by dx, dy when the moves are applied.</summary>
        public void Move(double dx, double dy)
        {
            this.pendingX += dx;
            this.pendingY += dy;
        }

        /// <summary>Scales the item (and the items under it) when the moves are applied.</summary>
        public void Scale(double scaleX, double scaleY)
        {
            this.pendingScaleX *= scaleX;
            this.pendingScaleY *= scaleY;
            this.pendingX *= scaleX;
            this.pendingY *= scaleY;
        }

        public void Offset(double dx, double dy)
        {
            this.Move(dx, dy);
        }

        /// <summary>Applies the kept scales and moves to this item and every item under it.</summary>
        public void ApplyPending()
        {
            this.Apply(1d, 1d, 0d, 0d);
        }

        public void DataGroup()
        {
            this.ApplyPending();
        }

        /// <summary>The item to draw for this content.</summary>
        public virtual RichTextNode Render()
        {
            return this;
        }

        private void Apply(double scaleX, double scaleY, double dx, double dy)
        {
            // The parent's transform is applied after this item's own: scale, then move.
            double sx = this.pendingScaleX * scaleX;
            double sy = this.pendingScaleY * scaleY;
            double tx = this.pendingX * scaleX + dx;
            double ty = this.pendingY * scaleY + dy;
            this.pendingX = this.pendingY = 0d;
            this.pendingScaleX = this.pendingScaleY = 1d;
            if (sx != 1d || sy != 1d || tx != 0d || ty != 0d)
            {
                this.MoveAndScale(sx, sy, tx, ty);
            }
            if (this.f != null)
            {
                foreach (RichTextNode child in this.f)
                {
                    child?.Apply(sx, sy, tx, ty);
                }
            }
        }

        /// <summary>Scales this item's own geometry, then moves it (points).</summary>
        protected virtual void MoveAndScale(double scaleX, double scaleY, double dx, double dy)
        {
            this.Box = Moved(this.Box, scaleX, scaleY, dx, dy);
            if (this.ItemClip.HasValue)
            {
                this.ItemClip = Moved(this.ItemClip.Value, scaleX, scaleY, dx, dy);
            }
            for (int index = 0; index < this.Transforms.Count; index++)
            {
                Tuple<double, int, Vector2> t = this.Transforms[index];
                this.Transforms[index] = Tuple.Create(t.Item1, t.Item2, new Vector2((float)(t.Item3.X * scaleX + dx), (float)(t.Item3.Y * scaleY + dy)));
            }
            foreach (FreeformPath path in this.ClipPaths)
            {
                path.Transform(scaleX, scaleY, dx, dy);
            }
        }

        protected static RectD Moved(RectD rect, double scaleX, double scaleY, double dx, double dy)
        {
            rect.Scale(scaleX, scaleY);
            rect.Move(dx, dy);
            return rect;
        }

        protected static Point2D Moved(Point2D point, double scaleX, double scaleY, double dx, double dy)
        {
            return new Point2D(point.iuh * scaleX + dx, point.iui * scaleY + dy);
        }

        protected static void Moved(Point2D[] points, double scaleX, double scaleY, double dx, double dy)
        {
            if (points == null)
            {
                return;
            }
            for (int index = 0; index < points.Length; index++)
            {
                points[index] = Moved(points[index], scaleX, scaleY, dx, dy);
            }
        }
    }

    /// <summary>A point of a drawing list item (points).</summary>
    internal struct Point2D
    {
        public double iuh;

        public double iui;

        public Point2D(double x, double y)
        {
            this.iuh = x;
            this.iui = y;
        }

        public double X => this.iuh;

        public double Y => this.iui;
    }

    /// <summary>Items drawn inside a clip (g), when it has one.</summary>
    internal class ClippedGroupShape : RichTextNode
    {
        public RectD? g;

        public ClippedGroupShape()
        {
            this.f = new List<RichTextNode>();
        }

        public List<RichTextNode> Shapes => this.f;

        public List<RichTextNode> Items => this.f;

        public RectD? Clip
        {
            get { return this.g; }
            set { this.g = value; }
        }

        public RectD? ClipRect
        {
            get { return this.g; }
            set { this.g = value; }
        }

        protected override void MoveAndScale(double scaleX, double scaleY, double dx, double dy)
        {
            base.MoveAndScale(scaleX, scaleY, dx, dy);
            if (this.g.HasValue)
            {
                this.g = Moved(this.g.Value, scaleX, scaleY, dx, dy);
            }
        }
    }

    /// <summary>
    /// A freeform shape: its outlines (gi, also Paths) filled with aj (also Fill) and stroked with gj
    /// (also Line) at width gk (also LineWeight), its text (gl, also Text), the picture its outline clips
    /// (ClippedPicture, also PictureFill); gn: the flips and rotations (Transforms, also Rotations)
    /// apply. The shape builders of the view model name it OutlineShape.
    /// </summary>
    internal class GroupShape : RichTextNode
    {
        public IFillFormat aj;

        public List<FreeformPath> gi = new List<FreeformPath>();

        public ILineFormat gj;

        public double gk;

        public TextCell gl;

        public PictureFillData ClippedPicture;

        public bool gn;

        /// <summary>Whether the group's turns and flips (Transforms) are applied when it is drawn (gn).</summary>
        public bool Transform
        {
            get { return this.gn; }
            set { this.gn = value; }
        }

        public RectD Bounds
        {
            get { return this.Box; }
            set { this.Box = value; }
        }

        public List<FreeformPath> Paths => this.gi;

        public IFillFormat Fill
        {
            get { return this.aj; }
            set { this.aj = value; }
        }

        public ILineFormat Line
        {
            get { return this.gj; }
            set { this.gj = value; }
        }

        public double LineWeight
        {
            get { return this.gk; }
            set { this.gk = value; }
        }

        public TextCell Text
        {
            get { return this.gl; }
            set { this.gl = value; }
        }

        /// <summary>The shape's effects (shadow, glow, soft edge, reflection) as the shape keeps them; null when it has none.</summary>
        public GrapeCity.Documents.Excel.Drawing.OOModels.EffectList Effect { get; set; }

        /// <summary>The picture the outline clips (ClippedPicture): a picture or texture fill of the shape.</summary>
        public PictureFillData PictureFill
        {
            get { return this.ClippedPicture; }
            set { this.ClippedPicture = value; }
        }

        public List<Tuple<double, int, Vector2>> Rotations => this.Transforms;

        protected override void MoveAndScale(double scaleX, double scaleY, double dx, double dy)
        {
            base.MoveAndScale(scaleX, scaleY, dx, dy);
            foreach (FreeformPath path in this.gi)
            {
                path.Transform(scaleX, scaleY, dx, dy);
            }
            this.ClippedPicture?.Scale(scaleX, scaleY);
            this.ClippedPicture?.Move(dx, dy);
            this.ClippedPicture?.ApplyPending();
        }
    }

    /// <summary>A line from Start to End, Width wide, dashed by DashPattern (lengths) from DashOffset.</summary>
    internal class LineShape : RichTextNode
    {
        public Point2D Start;

        public Point2D End;

        public double Width;

        public List<double> DashPattern;

        public double DashOffset;

        protected override void MoveAndScale(double scaleX, double scaleY, double dx, double dy)
        {
            base.MoveAndScale(scaleX, scaleY, dx, dy);
            this.Start = Moved(this.Start, scaleX, scaleY, dx, dy);
            this.End = Moved(this.End, scaleX, scaleY, dx, dy);
        }
    }

    /// <summary>A rectangle filled with one colour.</summary>
    internal class RectangleShape : RichTextNode
    {
        public RectangleShape(RectD bounds, ColorValue color, RectD? clip)
        {
            this.Box = bounds;
            this.Color = color;
            this.ItemClip = clip;
        }
    }

    /// <summary>A rectangle filled with a gradient: stops p (colour a, transparency b, position c from 0 to 1), kind q, angle r, centre s.</summary>
    internal class GradientRectangleShape : RichTextNode
    {
        public List<(ColorValue a, double b, double c)> p = new List<(ColorValue a, double b, double c)>();

        public GradientFillType q;

        public double r;

        public Point2D s;

        protected override void MoveAndScale(double scaleX, double scaleY, double dx, double dy)
        {
            base.MoveAndScale(scaleX, scaleY, dx, dy);
            this.s = Moved(this.s, scaleX, scaleY, dx, dy);
        }
    }

    /// <summary>A rectangle filled with a hatch of its Pattern in ForeColor over BackColor.</summary>
    internal class HatchRectangleShape : RichTextNode
    {
        public ColorValue BackColor;

        public ColorValue ForeColor;

        public PatternType2 Pattern;
    }

    /// <summary>A rectangle filled as a fill format says (pictures and textures).</summary>
    internal class PatternRectangleShape : RichTextNode
    {
        public IFillFormat aj;
    }

    /// <summary>A filled polygon through Points.</summary>
    internal class PolygonShape : RichTextNode
    {
        public Point2D[] Points;

        protected override void MoveAndScale(double scaleX, double scaleY, double dx, double dy)
        {
            base.MoveAndScale(scaleX, scaleY, dx, dy);
            Moved(this.Points, scaleX, scaleY, dx, dy);
        }
    }

    /// <summary>A line through Points.</summary>
    internal class PolylineShape : RichTextNode
    {
        public Point2D[] Points;

        protected override void MoveAndScale(double scaleX, double scaleY, double dx, double dy)
        {
            base.MoveAndScale(scaleX, scaleY, dx, dy);
            Moved(this.Points, scaleX, scaleY, dx, dy);
        }
    }

    /// <summary>A rectangle's outline in colour OutlineColor, OutlineWidth wide, with its caps, joins and dashes.</summary>
    internal class RectangleShape2 : RichTextNode
    {
        public ColorValue OutlineColor;

        public double OutlineWidth;

        public LineCapStyle et;

        public LineJoinStyle eu;

        public LineDashStyle ev;

        /// <summary>The radius of the outline's soft edges (points; 0 for none).</summary>
        public double SoftEdgeRadius { get; set; }

        /// <summary>The turns and flips of the shape and its groups the outline is drawn with (Transforms; angle, flip, centre).</summary>
        public List<Tuple<double, int, Vector2>> SoftEdges
        {
            get { return this.Transforms; }
            set { this.Transforms = value ?? new List<Tuple<double, int, Vector2>>(); }
        }

        public RectangleShape2(RectD bounds, ColorValue color, double width)
        {
            this.Box = bounds;
            this.OutlineColor = color;
            this.OutlineWidth = width;
        }

        public LineCapStyle CapStyle
        {
            get { return this.et; }
            set { this.et = value; }
        }

        public LineJoinStyle JoinStyle
        {
            get { return this.eu; }
            set { this.eu = value; }
        }

        public LineDashStyle DashStyle
        {
            get { return this.ev; }
            set { this.ev = value; }
        }

        /// <summary>How transparent the outline is (0 opaque, 1 invisible).</summary>
        public double Transparency
        {
            get { return this.TransparencyAmount; }
            set { this.TransparencyAmount = value; }
        }
    }

    /// <summary>A triangle through Points, outlined Width wide.</summary>
    internal class TriangleShape : RichTextNode
    {
        public double Width;

        public Point2D[] Points;

        protected override void MoveAndScale(double scaleX, double scaleY, double dx, double dy)
        {
            base.MoveAndScale(scaleX, scaleY, dx, dy);
            Moved(this.Points, scaleX, scaleY, dx, dy);
        }
    }

    /// <summary>An ellipse in its box: filled, or outlined Width wide (Outlined).</summary>
    internal class EllipseShape : RichTextNode
    {
        public double Width;

        public bool Outlined;
    }

    /// <summary>The place of an item that is not drawn (a chart or picture left out).</summary>
    internal class PlaceholderShape : RichTextNode
    {
    }

    /// <summary>
    /// A picture: its bytes (ez) or stream (fa) of type fk, laid out in the box as fj says, the part of
    /// the image shown (ew), the box a fill brush is made for (ex), grayscale (ey), its transparency (fb),
    /// and the fill format it comes from (aj).
    /// </summary>
    internal class PictureFillData : RichTextNode
    {
        public PictureFillData()
        {
        }

        /// <summary>A picture in the box.</summary>
        public PictureFillData(RectD bounds)
        {
            this.Box = bounds;
        }

        public IFillFormat aj;

        /// <summary>Whether a fill picture is tiled (else stretched over the box).</summary>
        public bool Tiled;

        /// <summary>Where the tiles start from.</summary>
        public TextureAlignment TileAlignment;

        /// <summary>How far the tiles are moved across and down (points).</summary>
        public double TileOffsetX;

        public double TileOffsetY;

        /// <summary>The size of a tile against the picture's own, across and down (1 is its own size).</summary>
        public double TileScaleX = 1d;

        public double TileScaleY = 1d;

        /// <summary>The clip of the picture (ItemClip).</summary>
        public RectD? ClipRect
        {
            get { return this.ItemClip; }
            set { this.ItemClip = value; }
        }

        /// <summary>The box a fill brush is made for (ew).</summary>
        public RectD? SourceRect
        {
            get { return this.ew; }
            set { this.ew = value; }
        }

        public bool Grayscale
        {
            get { return this.ey; }
            set { this.ey = value; }
        }

        public byte[] ImageData
        {
            get { return this.ez; }
            set { this.ez = value; }
        }

        public IFillFormat Fill
        {
            get { return this.aj; }
            set { this.aj = value; }
        }

        public double PictureTransparency
        {
            get { return this.fb; }
            set { this.fb = value; }
        }

        public ImageType ImageType
        {
            get { return this.fk; }
            set { this.fk = value; }
        }

        /// <summary>The box of the shape a picture fill fills (ex): the tiles are laid out from it.</summary>
        public RectD ShapeBounds
        {
            get { return this.ex; }
            set { this.ex = value; }
        }

        /// <summary>Whether the shape's turns and flips apply to its picture fill (the outline's Transform).</summary>
        public bool Transform { get; set; }

        /// <summary>The turns and flips the picture is drawn with (Transforms; angle, flip, centre).</summary>
        public List<Tuple<double, int, Vector2>> Rotations
        {
            get { return this.Transforms; }
            set { this.Transforms = value ?? new List<Tuple<double, int, Vector2>>(); }
        }

        public TextureAlignment TextureAlignment
        {
            get { return this.TileAlignment; }
            set { this.TileAlignment = value; }
        }

        public double TextureOffsetX
        {
            get { return this.TileOffsetX; }
            set { this.TileOffsetX = value; }
        }

        public double TextureOffsetY
        {
            get { return this.TileOffsetY; }
            set { this.TileOffsetY = value; }
        }

        public double TextureHorizontalScale
        {
            get { return this.TileScaleX; }
            set { this.TileScaleX = value; }
        }

        public double TextureVerticalScale
        {
            get { return this.TileScaleY; }
            set { this.TileScaleY = value; }
        }

        private object tileInfo;

        /// <summary>
        /// The tile element of the picture's fill (a:tile), or null when the picture is stretched
        /// over the box: a picture with one is tiled (Tiled).
        /// </summary>
        public object TileInfo
        {
            get { return this.tileInfo; }
            set
            {
                this.tileInfo = value;
                this.Tiled = value != null;
            }
        }

        /// <summary>The radius of the picture's soft edges (points; 0 for none).</summary>
        public double SoftEdgeRadius { get; set; }

        /// <summary>The turns and flips of the picture and its groups (Transforms, as Rotations; angle, flip, centre).</summary>
        public List<Tuple<double, int, Vector2>> SoftEdges
        {
            get { return this.Transforms; }
            set { this.Transforms = value ?? new List<Tuple<double, int, Vector2>>(); }
        }

        /// <summary>Whether the picture can be drawn (its image could be read).</summary>
        public bool IsRenderable { get; set; } = true;

        /// <summary>The angle of the picture's shadow (degrees).</summary>
        public double ShadowAngle { get; set; }

        /// <summary>Draws the picture inside its box by dx on the left and right and dy at the top and bottom.</summary>
        public void ApplyInset(double dx, double dy)
        {
            this.Box = Inset(this.Box, dx, dy);
            this.ex = Inset(this.ex, dx, dy);
            if (this.ew.HasValue)
            {
                this.ew = Inset(this.ew.Value, dx, dy);
            }
        }

        private static RectD Inset(RectD rect, double dx, double dy)
        {
            return new RectD(rect.X + dx, rect.Y + dy, System.Math.Max(0d, rect.Width - 2d * dx), System.Math.Max(0d, rect.Height - 2d * dy));
        }

        public RectD? ew;

        public RectD ex;

        public bool ey;

        public byte[] ez;

        public Stream fa;

        public double fb;

        public ImageLayout fj;

        public ImageType fk;

        protected override void MoveAndScale(double scaleX, double scaleY, double dx, double dy)
        {
            base.MoveAndScale(scaleX, scaleY, dx, dy);
            this.ex = Moved(this.ex, scaleX, scaleY, dx, dy);
            if (this.ew.HasValue)
            {
                this.ew = Moved(this.ew.Value, scaleX, scaleY, dx, dy);
            }
        }
    }

    /// <summary>
    /// A barcode: the symbology and text, the margins left, right, top and bottom (in points as the
    /// graphics take them), the options, the caption's text format, the supplement, the background,
    /// and the text drawn instead when the code cannot be drawn (FallbackRun).
    /// </summary>
    internal class BarcodeShape : RichTextNode
    {
        public GrapeCity.Documents.Barcode.CodeType Symbology;

        public string Text;

        public float MarginLeft;

        public float MarginRight;

        public float MarginTop;

        public float MarginBottom;

        public GrapeCity.Documents.Barcode.BarcodeOptions Options;

        public GrapeCity.Documents.Text.TextFormat CaptionFormat;

        public string Supplement;

        public System.Drawing.Color Background;

        public RichTextRun FallbackRun;
    }

    /// <summary>
    /// A run of text on the page: its text in its font at its size (points) and colour, laid out in
    /// its LayoutBox, aligned across and down, wrapped or shrunk to fit, trimmed with an ellipsis as
    /// Overflow says, rotated by Rotation (degrees up to 180; 255: stacked letters), trimmed by
    /// character, with its last line justified.
    /// </summary>
    internal class RichTextRun : RichTextNode
    {
        public double FontSize;

        public string Text;

        public TextRunFont Font = new TextRunFont();

        public RectD LayoutBox;

        public bool Wrap;

        public bool ShrinkToFit;

        public HorizontalAlignment HorizontalAlign;

        public VerticalAlignment VerticalAlign;

        public TextOverflowMode Overflow;

        public int Rotation;

        public bool TrimByCharacter;

        public bool JustifyLastLine;

        protected override void MoveAndScale(double scaleX, double scaleY, double dx, double dy)
        {
            base.MoveAndScale(scaleX, scaleY, dx, dy);
            this.LayoutBox = Moved(this.LayoutBox, scaleX, scaleY, dx, dy);
        }
    }

    /// <summary>The font of a run of text: its name (a), bold (b), italic (c), underline (d) and strikethrough (e).</summary>
    internal class TextRunFont
    {
        public string Name;

        public bool Bold;

        public bool Italic;

        public UnderlineType Underline;

        public bool Strikethrough;
    }

    /// <summary>How text that does not fit its box ends: clipped, or cut with an ellipsis after a character.</summary>
    internal enum TextOverflowMode
    {
        Clip,
        CharacterEllipsis
    }

    /// <summary>
    /// The text of a shape or a cell on the page: its paragraphs (eg, also Paragraphs) in the format of
    /// its text body (ef, also Body), laid out in its box (Box, also Bounds) and clip (ItemClip, also
    /// ClipBounds); text that overflows its box across (ei) or down (ej) is centred on ek or el; the box
    /// turns with Transforms (also Rotations) and the text with eh (also TextRotations).
    /// </summary>
    internal class TextCell : RichTextNode
    {
        public TextBodyData ef = new TextBodyData();

        public List<ParagraphData> eg = new List<ParagraphData>();

        public List<Tuple<double, Vector2, Vector2>> eh = new List<Tuple<double, Vector2, Vector2>>();

        public bool ei;

        public bool ej;

        public double ek;

        public double el;

        public TextBodyData Body
        {
            get { return this.ef; }
            set { this.ef = value; }
        }

        public RectD Bounds
        {
            get { return this.Box; }
            set { this.Box = value; }
        }

        public RectD? ClipBounds
        {
            get { return this.ItemClip; }
            set { this.ItemClip = value; }
        }

        public List<ParagraphData> Paragraphs => this.eg;

        public List<Tuple<double, int, Vector2>> Rotations => this.Transforms;

        public List<Tuple<double, Vector2, Vector2>> TextRotations => this.eh;

        public bool HorizontalOverflowed
        {
            get { return this.ei; }
            set { this.ei = value; }
        }

        public bool VerticalOverflowed
        {
            get { return this.ej; }
            set { this.ej = value; }
        }

        public double HorizontalCenter
        {
            get { return this.ek; }
            set { this.ek = value; }
        }

        public double VerticalCenter
        {
            get { return this.el; }
            set { this.el = value; }
        }

        protected override void MoveAndScale(double scaleX, double scaleY, double dx, double dy)
        {
            base.MoveAndScale(scaleX, scaleY, dx, dy);
            this.ek = this.ek * scaleX + dx;
            this.el = this.el * scaleY + dy;
            for (int index = 0; index < this.eh.Count; index++)
            {
                Tuple<double, Vector2, Vector2> t = this.eh[index];
                this.eh[index] = Tuple.Create(t.Item1,
                    new Vector2((float)(t.Item2.X * scaleX + dx), (float)(t.Item2.Y * scaleY + dy)),
                    new Vector2((float)(t.Item3.X * scaleX + dx), (float)(t.Item3.Y * scaleY + dy)));
            }
        }
    }

    /// <summary>
    /// The text body of a shape or cell: the cell format its text takes its alignment and font from
    /// (b, also Format), and from its alignment the text rotation (a; 255 for vertical text) and
    /// whether the text shrinks to fit (c).
    /// </summary>
    internal class TextBodyData
    {
        public CellFormat4 b;

        public CellFormat4 Format
        {
            get { return this.b; }
            set { this.b = value; }
        }

        public double a
        {
            get { return this.b?.ndf?.TextRotation ?? 0d; }
        }

        public bool c
        {
            get { return this.b?.ndf?.ShrinkToFit == true; }
        }
    }

    /// <summary>A paragraph of a text: its format (a, also Format) and its runs (b, also Runs).</summary>
    internal class ParagraphData
    {
        public ParagraphFormat a;

        public List<RunData> b = new List<RunData>();

        public ParagraphFormat Format
        {
            get { return this.a; }
            set { this.a = value; }
        }

        public List<RunData> Runs => this.b;
    }

    /// <summary>A run of a paragraph: its format (a, also Format) and its text (b, also Text).</summary>
    internal class RunData
    {
        public RunFormat a;

        public string b;

        public RunFormat Format
        {
            get { return this.a; }
            set { this.a = value; }
        }

        public string Text
        {
            get { return this.b; }
            set { this.b = value; }
        }
    }

    /// <summary>
    /// The format of a paragraph: its font and alignment, its indent and left margin, its line spacing
    /// and the space before and after it (points); its text body gives the cell format.
    /// </summary>
    internal class ParagraphFormat
    {
        public ParagraphFormat(TextBodyData body)
        {
            this.Body = body;
        }

        public TextBodyData Body { get; }

        public FontInfo2 Font { get; set; }

        public AlignmentInfo Alignment { get; set; }

        public double Indent { get; set; }

        public double LeftMargin { get; set; }

        /// <summary>The line spacing against the font's (1: single).</summary>
        public double LineSpacing { get; set; } = 1d;

        public double SpaceBefore { get; set; }

        public double SpaceAfter { get; set; }

        /// <summary>Whether the paragraph has a bullet (its first line hangs by the indent).</summary>
        public bool HasBullet { get; set; }

        /// <summary>The space before the paragraph (SpaceBefore), as the renderer names it.</summary>
        public float d => (float)this.SpaceBefore;

        /// <summary>The space after the paragraph (SpaceAfter).</summary>
        public float e => (float)this.SpaceAfter;

        /// <summary>The line spacing (LineSpacing).</summary>
        public float f => (float)this.LineSpacing;

        /// <summary>The margin of all lines (LeftMargin).</summary>
        public double g => this.LeftMargin;

        /// <summary>The indent of the first line (Indent).</summary>
        public double h => this.Indent;

        /// <summary>Whether the paragraph has a bullet (HasBullet).</summary>
        public bool i => this.HasBullet;

        /// <summary>The paragraph's alignment (Alignment).</summary>
        public AlignmentInfo k => this.Alignment;
    }

    /// <summary>The format of a run: its font (c, also Font), the paragraph's until the run sets its own.</summary>
    internal class RunFormat
    {
        public RunFormat(ParagraphFormat paragraph)
        {
            this.Paragraph = paragraph;
            this.c = paragraph?.Font;
        }

        public ParagraphFormat Paragraph { get; }

        public FontInfo2 c;

        public FontInfo2 Font
        {
            get { return this.c; }
            set { this.c = value; }
        }
    }

    /// <summary>
    /// A shape placed on the printed sheet: the shape, the geometry it is drawn from (its outlines in
    /// EMU, the values of its geometry guides, the rotations of it and its groups and of its text), the
    /// box it is drawn in and the box that decides which pages it falls on (points).
    /// </summary>
    internal class DrawingEntry
    {
        public DrawingEntry()
        {
        }

        /// <summary>
        /// The entry of a shape drawn in drawRect and placed by hitRect; the shape keeps both as the
        /// offsets it is drawn at (DrawnBox) and placed by (PlacementBox), as the PDF and image exports read them.
        /// </summary>
        public DrawingEntry(Shape2 shape, RectD drawRect, RectD hitRect)
        {
            this.Shape = shape;
            this.DrawRect = drawRect;
            this.HitRect = hitRect;
            shape.DrawnBox = drawRect;
            shape.PlacementBox = hitRect;
        }

        public Shape2 Shape { get; set; }

        public ShapeModel Model { get; set; }

        public List<FreeformPath> Paths { get; } = new List<FreeformPath>();

        public Dictionary<string, double> GuideValues { get; } = new Dictionary<string, double>();

        public List<Tuple<double, int, Vector2>> Rotations { get; } = new List<Tuple<double, int, Vector2>>();

        public List<Tuple<double, Vector2, Vector2>> TextRotations { get; } = new List<Tuple<double, Vector2, Vector2>>();

        public RectD DrawRect { get; set; }

        public RectD HitRect { get; set; }

        /// <summary>Whether the shape is drawn turned (its Rotations applied).</summary>
        public bool Transform { get; set; }
    }

    /// <summary>The geometry a shape is drawn from, as far as its text needs it: the rectangle its text is laid out in (TextRect).</summary>
    internal class ShapeModel
    {
        public GeometryTextRect TextRect { get; set; }
    }

    /// <summary>
    /// The rectangle of a shape's geometry that holds its text: each edge is the name of a geometry guide
    /// or a number (EMU), as the geometry's text rectangle gives it.
    /// </summary>
    internal class GeometryTextRect
    {
        public string Left { get; set; } = "l";

        public string Top { get; set; } = "t";

        public string Right { get; set; } = "r";

        public string Bottom { get; set; } = "b";
    }

    /// <summary>
    /// One outline of a shape: its path commands (e, also Segments and Commands), whether it is
    /// stroked (b, also Stroke) and with the line's own features (c), and how it is filled (d, also Fill).
    /// </summary>
    internal class FreeformPath
    {
        public List<PathSegment> e = new List<PathSegment>();

        public bool b = true;

        public bool c;

        public GrapeCity.Documents.Excel.Drawing.OOModels.FillModes d = GrapeCity.Documents.Excel.Drawing.OOModels.FillModes.norm;

        public List<PathSegment> Segments => this.e;

        public List<PathSegment> Commands => this.e;

        public GrapeCity.Documents.Excel.Drawing.OOModels.FillModes Fill
        {
            get { return this.d; }
            set { this.d = value; }
        }

        public bool Stroke
        {
            get { return this.b; }
            set { this.b = value; }
        }

        /// <summary>A copy of the path (Clone).</summary>
        public FreeformPath a()
        {
            return this.Clone();
        }

        public FreeformPath Clone()
        {
            FreeformPath copy = new FreeformPath { b = this.b, c = this.c, d = this.d };
            foreach (PathSegment segment in this.e)
            {
                copy.e.Add(segment.Clone());
            }
            return copy;
        }

        /// <summary>Scales the path, then moves it by dx, dy points.</summary>
        public void Transform(double scaleX, double scaleY, double dx, double dy)
        {
            foreach (PathSegment segment in this.e)
            {
                segment.Transform(scaleX, scaleY, FontMetrics.PointsToEmu(dx), FontMetrics.PointsToEmu(dy));
            }
        }
    }

    /// <summary>A command of a path (a: its kind); points and sizes in EMU.</summary>
    internal class PathSegment
    {
        public PathCommand a;

        public PathCommand Command
        {
            get { return this.a; }
            set { this.a = value; }
        }

        public PathCommand Type
        {
            get { return this.a; }
            set { this.a = value; }
        }

        public virtual PathSegment Clone()
        {
            return (PathSegment)this.MemberwiseClone();
        }

        internal virtual void Transform(double scaleX, double scaleY, double dx, double dy)
        {
        }
    }

    /// <summary>A move or a line to the point b, c.</summary>
    internal class PathMoveSegment : PathSegment
    {
        public double b;

        public double c;

        public double X
        {
            get { return this.b; }
            set { this.b = value; }
        }

        public double Y
        {
            get { return this.c; }
            set { this.c = value; }
        }

        internal override void Transform(double scaleX, double scaleY, double dx, double dy)
        {
            this.b = this.b * scaleX + dx;
            this.c = this.c * scaleY + dy;
        }
    }

    /// <summary>An arc of radii e, f from start angle g sweeping h (60000ths of a degree), turned by i.</summary>
    internal class ArcPathCommand : PathSegment
    {
        public double e;

        public double f;

        public double g;

        public double h;

        public double i;

        internal override void Transform(double scaleX, double scaleY, double dx, double dy)
        {
            this.e *= scaleX;
            this.f *= scaleY;
        }
    }

    /// <summary>A quadratic or cubic Bezier through its control points and end point (d).</summary>
    internal class CurvePathCommand : PathSegment
    {
        public List<Tuple<double, double>> d = new List<Tuple<double, double>>();

        public List<Tuple<double, double>> Points => this.d;

        public override PathSegment Clone()
        {
            CurvePathCommand copy = (CurvePathCommand)base.Clone();
            copy.d = new List<Tuple<double, double>>(this.d);
            return copy;
        }

        internal override void Transform(double scaleX, double scaleY, double dx, double dy)
        {
            for (int index = 0; index < this.d.Count; index++)
            {
                this.d[index] = Tuple.Create(this.d[index].Item1 * scaleX + dx, this.d[index].Item2 * scaleY + dy);
            }
        }
    }
}
