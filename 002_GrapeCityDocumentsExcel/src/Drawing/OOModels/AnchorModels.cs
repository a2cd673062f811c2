// The form controls' importer and spinner name a cell anchor corner ColorOffsets; it is the
// drawing part's marker (xdr:from, xdr:to), AnchorMarker.
global using ColorOffsets = GrapeCity.Documents.Excel.Drawing.OOModels.AnchorMarker;
// The drawing part writer of another version names it AnchorPoint2 (ColumnIndex, ColumnOffsetEmu,
// RowIndex, RowOffsetEmu).
global using AnchorPoint2 = GrapeCity.Documents.Excel.Drawing.OOModels.AnchorMarker;
// The form control importer (AlternateContentReader) reads the marker outside the model
// namespace under its own name.
global using AnchorMarker = GrapeCity.Documents.Excel.Drawing.OOModels.AnchorMarker;
// The shapes name the two-cell and one-cell anchors AnchorBase and OneCellAnchorShape; the part
// readers and the JSON serializer name them TwoCellAnchor and OneCellAnchor.
global using AnchorBase = GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor;
global using OneCellAnchorShape = GrapeCity.Documents.Excel.Drawing.OOModels.OneCellAnchor;

// The anchors of the drawing part (xdr:twoCellAnchor, xdr:oneCellAnchor, xdr:absoluteAnchor) as the
// shapes load them and write them (Shape2.LoadFromModel / CreateModel).
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>How a two-cell anchored shape moves and sizes with its cells (ST_EditAs).</summary>
    internal enum EditAsMode
    {
        twoCell,
        oneCell,
        absolute,
    }

    /// <summary>
    /// A corner of a cell anchor (xdr:from, xdr:to): the column, the offset into it in EMUs, the
    /// row and the offset into it in EMUs (col, colOff, row, rowOff as the part readers fill them).
    /// </summary>
    internal class AnchorMarker
    {
        /// <summary>col</summary>
        public int e;
        /// <summary>colOff</summary>
        public long f;
        /// <summary>row</summary>
        public int g;
        /// <summary>rowOff</summary>
        public long h;

        public int RowIndex { get { return this.g; } set { this.g = value; } }

        public long RowOffsetEmu { get { return this.h; } set { this.h = value; } }

        public int ColumnIndex { get { return this.e; } set { this.e = value; } }

        public long ColumnOffsetEmu { get { return this.f; } set { this.f = value; } }
    }

    /// <summary>
    /// A shape anchored to two cells (xdr:twoCellAnchor): the from and to corners (c, e; the
    /// anchor's connector stays in DrawingAnchor.e) and how it follows its cells (f).
    /// </summary>
    internal class TwoCellAnchor : DrawingAnchor
    {
        /// <summary>from</summary>
        public new AnchorMarker c;
        /// <summary>to</summary>
        public new AnchorMarker e;
        /// <summary>editAs</summary>
        public EditAsMode f = EditAsMode.twoCell;

        public AnchorMarker From { get { return this.c; } set { this.c = value; } }

        public AnchorMarker To { get { return this.e; } set { this.e = value; } }
    }

    /// <summary>
    /// A two-cell anchor written inside an a14 mc:Choice (the writer wraps it in alternate content
    /// with an empty fallback, so readers without a14 drop it): a linked picture's anchor.
    /// </summary>
    internal class AlternateTwoCellAnchor : TwoCellAnchor
    {
    }

    /// <summary>A shape anchored to one cell with a size (xdr:oneCellAnchor): from (b) and ext (d).</summary>
    internal class OneCellAnchor : DrawingAnchor
    {
        /// <summary>from</summary>
        public AnchorMarker b;
        /// <summary>ext</summary>
        public new SizeExtent d;

        public AnchorMarker From { get { return this.b; } set { this.b = value; } }

        public SizeExtent Extent { get { return this.d; } set { this.d = value; } }
    }

    /// <summary>
    /// A shape of a chart's drawing placed from a corner with a size (cdr:absSizeAnchor): from (b)
    /// and ext (d).
    /// </summary>
    internal class AbsoluteAnchor : DrawingAnchor
    {
        /// <summary>from</summary>
        public Point2D b;
        /// <summary>ext</summary>
        public new SizeExtent d;

        public Point2D Position { get { return this.b; } set { this.b = value; } }

        public SizeExtent Extent { get { return this.d; } set { this.d = value; } }
    }

    /// <summary>
    /// A shape placed at a position of the sheet with a size (xdr:absoluteAnchor): pos (a, the
    /// anchor's shape stays in DrawingAnchor.a) and ext (b).
    /// </summary>
    internal class AbsoluteAnchorShape : DrawingAnchor
    {
        /// <summary>pos</summary>
        public new PointOffset a;
        /// <summary>ext</summary>
        public SizeExtent b;
    }

    /// <summary>
    /// A shape of a chart's drawing placed by fractions of the chart (cdr:relSizeAnchor): from (c)
    /// and to (d), each 0 to 1 across and down.
    /// </summary>
    internal class RelativeAnchor : DrawingAnchor
    {
        /// <summary>from</summary>
        public new Point2D c;
        /// <summary>to</summary>
        public new Point2D d;
    }

    /// <summary>
    /// The shapes drawn over a chart (the chart drawing part, c:userShapes): the anchors placed by
    /// fractions of the chart (c, relSizeAnchor) and those placed from a corner with a size (d,
    /// absSizeAnchor), each in the order read.
    /// </summary>
    internal class UserShapeList
    {
        /// <summary>relSizeAnchor</summary>
        public System.Collections.Generic.List<RelativeAnchor> c = new System.Collections.Generic.List<RelativeAnchor>();
        /// <summary>absSizeAnchor</summary>
        public System.Collections.Generic.List<AbsoluteAnchor> d = new System.Collections.Generic.List<AbsoluteAnchor>();

        public System.Collections.Generic.List<RelativeAnchor> RelativeAnchors { get { return this.c; } set { this.c = value; } }

        public System.Collections.Generic.List<AbsoluteAnchor> AbsoluteAnchors { get { return this.d; } set { this.d = value; } }
    }

    /// <summary>A point of a chart's drawing as fractions of the chart (cdr:x, cdr:y).</summary>
    internal class Point2D
    {
        /// <summary>x</summary>
        public double c;
        /// <summary>y</summary>
        public double d;
    }

    /// <summary>
    /// The 3-D settings of a shape, whether they stand in its properties or in the hidden
    /// extensions (a14:hiddenScene3d, a14:hiddenSp3d): the scene and the shape.
    /// </summary>
    internal class ShapeAltText
    {
        /// <summary>scene3d</summary>
        public Scene3D e;
        /// <summary>sp3d</summary>
        public Shape3D f;
    }
}
