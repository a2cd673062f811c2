namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The shape's sheet, group and bounds under the letters the shape kinds read them by (the
    /// slicer, timeline, generic, auto and connector shapes and the threaded comment): AnchorSheet the sheet
    /// the shape stands on as an anchor sheet (its workbook, names and copy maps), ParentShapeGroup the group it
    /// stands in (whose child space a grouped slicer is placed in, at the scale ChildScaleX/ChildScaleY), iz_/iy_/m/n
    /// its left, top, width and height, ix_ its id, aey/aez its flips, ig its placement.
    /// </summary>
    internal abstract partial class Shape2
    {
        /// <summary>The sheet the shape stands on, as an anchor sheet.</summary>
        internal IDrawingAnchor AnchorSheet
        {
            get { return this.Sheet as IDrawingAnchor; }
        }

        /// <summary>
        /// Whether the shape is written as an anchor of the sheet's drawing part: every kind but the
        /// cell notes and the threaded comments' shapes, which stand in the sheet's VML drawing.
        /// </summary>
        internal bool IsDrawingShape
        {
            get { return !(this is CommentShape2) && !(this is ThreadedCommentShape); }
        }

        /// <summary>
        /// The sheet's cells in the ranges are about to be deleted (ShapeCollection.NotifyCellsChanged):
        /// a shape that lies wholly inside one of them goes with them (DeleteIfIntersects).
        /// </summary>
        internal void OnCellsChanged(System.Collections.Generic.IEnumerable<CellRange5> ranges)
        {
            var areas = new System.Collections.Generic.List<RenderArea>();
            foreach (CellRange5 range in ranges)
            {
                areas.Add(new RenderArea(range.Row, range.Column, range.RowCount, range.ColumnCount));
            }
            this.DeleteIfIntersects(areas);
        }

        /// <summary>
        /// The floating objects of cleared cell ranges are removed (WorksheetImpl.ClearRanges): the
        /// shape goes as it goes when those cells are deleted (OnCellsChanged).
        /// </summary>
        internal void RemoveInRanges(System.Collections.Generic.IEnumerable<CellRange5> ranges)
        {
            this.OnCellsChanged(ranges);
        }

        /// <summary>
        /// Whether the shape is an auto shape of a preset geometry (the sheet JSON's "automatic"
        /// shape type, ShapeSerializer.WriteShape): its type is AutoShape and its geometry is one of
        /// the presets, not none, mixed or a drawn path.
        /// </summary>
        internal bool IsPresetAutoShape
        {
            get
            {
                AutoShapeType type = this.AutoShapeType;
                return this.Type == ShapeType.AutoShape && type != AutoShapeType.None && type != AutoShapeType.Mixed && type != AutoShapeType.NotPrimitive;
            }
        }

        /// <summary>Whether the shape is shown, as the web view's picture list takes its pictures (PictureSerializer.WritePictures; Visible).</summary>
        internal bool afc => this.Visible;

        /// <summary>Whether the shape is a linked picture, which shows cells and has no picture data of its own to write (IsLinkedPicture).</summary>
        internal bool jl_ => this.IsLinkedPicture;

        /// <summary>The shape takes the anchor model read from a shape's JSON form (pasted onto it): LoadFromModel.</summary>
        internal void ApplyJson(OOModels.DrawingAnchor anchor, ICultureProvider context)
        {
            this.LoadFromModel(anchor, context);
        }

        /// <summary>Whether the shape's anchor holds a graphic frame (its model's graphicFrame), so its JSON form is a shape's, not a picture's.</summary>
        internal bool IsGraphicFrame
        {
            get { return this.ShapeModel != null && this.ShapeModel.c != null; }
        }

        /// <summary>The group the shape stands in (null for a shape on the sheet).</summary>
        internal ShapeGroup ParentShapeGroup
        {
            get { return this.ParentGroup as ShapeGroup; }
        }

        /// <summary>The shape's left edge in points (Left).</summary>
        internal double iz_
        {
            get { return this.Left; }
        }

        /// <summary>The shape's top edge in points (Top).</summary>
        internal double iy_
        {
            get { return this.Top; }
        }

        /// <summary>The shape's width in points (Width).</summary>
        internal double m
        {
            get { return this.Width; }
        }

        /// <summary>The shape's height in points (Height).</summary>
        internal double n
        {
            get { return this.Height; }
        }

        /// <summary>The shape's id in its drawing part (ShapeId).</summary>
        internal int ix_
        {
            get { return this.ShapeId; }
        }

        /// <summary>Whether the shape is flipped horizontally (IsFlippedHorizontal).</summary>
        internal bool aey
        {
            get { return this.IsFlippedHorizontal; }
        }

        /// <summary>Whether the shape is flipped vertically (IsFlippedVertical).</summary>
        internal bool aez
        {
            get { return this.IsFlippedVertical; }
        }

        /// <summary>How the shape follows the cells under it (PlacementOption).</summary>
        internal Placement ig
        {
            get { return this.PlacementOption; }
            set { this.PlacementOption = value; }
        }

        /// <summary>
        /// The scale from the shape's group's child space (EMUs) to points across (ChildScaleX) and down (ChildScaleY),
        /// set when a shape in a group is loaded from its model.
        /// </summary>
        internal double ChildScaleX;

        internal double ChildScaleY;

        // The shape's state under the names the note shape (CommentShape2) reads it by from its
        // base: shown (visible), locked, how it follows its cells (PlacementMode), its left, top,
        // width and height in points, and its text frame.

        protected bool isVisible
        {
            get { return this.visible; }
            set { this.visible = value; }
        }

        protected bool isLocked
        {
            get { return this.locked; }
            set { this.locked = value; }
        }

        protected Placement placement
        {
            get { return this.PlacementMode; }
            set { this.PlacementMode = value; }
        }

        protected double LeftValue
        {
            get { return this.LeftPoints; }
            set { this.LeftPoints = value; }
        }

        protected double TopValue
        {
            get { return this.TopPoints; }
            set { this.TopPoints = value; }
        }

        protected double widthValue
        {
            get { return this.WidthPoints; }
            set { this.WidthPoints = value; }
        }

        protected double heightValue
        {
            get { return this.HeightPoints; }
            set { this.HeightPoints = value; }
        }

        protected TextFrameAdapter TextFrameInternal
        {
            get { return this.TextFrameBody; }
        }

        // The cell anchor's corners as the note shape names them: from its top-left cell (column,
        // row) and the offsets into it, to its bottom-right cell and the offsets into that (the
        // offsets in pixels, as the shape keeps them), on the sheet (sheet).

        protected IDrawingHost sheet
        {
            get { return this.Sheet; }
            set { this.Sheet = value; }
        }

        /// <summary>
        /// Names the shape (as the Name setter does: the sheet's name list follows), without the
        /// check that the name is free; the note shapes name themselves by it (cn in the threaded
        /// comment's letters).
        /// </summary>
        protected void SetName(string name)
        {
            if (name != this.NameValue)
            {
                this.RenameShape(name);
            }
        }

        protected void cn(string name) => this.SetName(name);

        /// <summary>Whether no other shape of the sheet has the name (IsNameAvailable), as the shape kinds check a new name.</summary>
        protected bool ay(string name) => this.IsNameAvailable(name);

        // The note shapes' bounds (left, top, width, height in points; the threaded comment's
        // hb, ha, hc, hd), which of them follow the anchor (deriveLeft/deriveTop, he/hf: the left
        // and top are computed from the top-left cell; deriveToColumn/deriveToRow, hg/hh: the
        // bottom-right cell is computed from the size), the bottom-right corner under the threaded
        // comment's letters (gw/gx column and offset, gy/gz row and offset), its locked flag (r)
        // and placement (o); CalculateBounds (bbn) puts the left and top where the top-left cell
        // says, UpdateBounds (bbm) marks the bounds to follow the cells once all four edges moved.

        protected double boundsLeft { get { return this.LeftPoints; } set { this.LeftPoints = value; } }

        protected double boundsTop { get { return this.TopPoints; } set { this.TopPoints = value; } }

        protected double boundsWidth { get { return this.WidthPoints; } set { this.WidthPoints = value; } }

        protected double boundsHeight { get { return this.HeightPoints; } set { this.HeightPoints = value; } }

        protected double hb { get { return this.boundsLeft; } set { this.boundsLeft = value; } }

        protected double ha { get { return this.boundsTop; } set { this.boundsTop = value; } }

        protected double hc { get { return this.boundsWidth; } set { this.boundsWidth = value; } }

        protected double hd { get { return this.boundsHeight; } set { this.boundsHeight = value; } }

        protected bool deriveLeft { get { return this.IsPositionDirty; } set { this.IsPositionDirty = value; } }

        protected bool deriveTop { get { return this.IsPositionDirty; } set { this.IsPositionDirty = value; } }

        protected bool deriveToColumn { get { return this.IsCellRangeDirty; } set { this.IsCellRangeDirty = value; } }

        protected bool deriveToRow { get { return this.IsCellRangeDirty; } set { this.IsCellRangeDirty = value; } }

        protected bool he { get { return this.deriveLeft; } set { this.deriveLeft = value; } }

        protected bool hf { get { return this.deriveTop; } set { this.deriveTop = value; } }

        protected bool hg { get { return this.deriveToColumn; } set { this.deriveToColumn = value; } }

        protected bool hh { get { return this.deriveToRow; } set { this.deriveToRow = value; } }

        protected int gw { get { return this.RightColumnIndex; } set { this.RightColumnIndex = value; } }

        protected double gx { get { return this.RightCellOffset; } set { this.RightCellOffset = value; } }

        protected int gy { get { return this.BottomRowIndex; } set { this.BottomRowIndex = value; } }

        protected double gz { get { return this.BottomCellOffset; } set { this.BottomCellOffset = value; } }

        protected bool r { get { return this.locked; } set { this.locked = value; } }

        protected Placement o { get { return this.PlacementMode; } set { this.PlacementMode = value; } }

        protected void CalculateBounds() => this.RecalculatePositionFromAnchors();

        protected void bbn() => this.CalculateBounds();

        protected void UpdateBounds() => this.MarkLayoutDirty();

        protected void bbm() => this.UpdateBounds();

        /// <summary>The shape's alternative text (cNvPr title) and description (cNvPr descr) under the slicer shapes' letters.</summary>
        internal string ht
        {
            get { return this.AlternativeText; }
            set { this.AlternativeText = value; }
        }

        protected string p
        {
            get { return this.Description; }
            set { this.Description = value; }
        }

        /// <summary>
        /// Whether the shape may be moved (hx; unset: it may) and resized (hw; a bool or a number
        /// when set, allowed otherwise): the anchor model's o and r, which the shape keeps as
        /// PrintFlag and ExtensionData and the JSON form reads and writes as allowMove and
        /// allowResize; a slicer or timeline writes them negated as its frame's noMove and
        /// noResize locks (its ShowHeader and ShowFilterButton).
        /// </summary>
        protected internal bool? hx
        {
            get { return this.PrintFlag; }
            set { this.PrintFlag = value; }
        }

        protected internal object hw
        {
            get { return this.ExtensionData; }
            set { this.ExtensionData = value; }
        }

        /// <summary>
        /// Whether the shape may be rotated (hu) and shows its handles (hv), and whether it floats
        /// (hy): the anchor model's n, m and p, which the shape keeps as SizeWithCells,
        /// MoveWithCells and TransparentFlag and the JSON form reads and writes as allowRotate,
        /// showHandle and isFloatingObject.
        /// </summary>
        internal bool hu
        {
            get { return this.SizeWithCells; }
            set { this.SizeWithCells = value; }
        }

        internal bool hv
        {
            get { return this.MoveWithCells; }
            set { this.MoveWithCells = value; }
        }

        internal bool? hy
        {
            get { return this.TransparentFlag; }
            set { this.TransparentFlag = value; }
        }

        // The same under the letters the threaded comment's shape reads them by: t shown, v the
        // text frame, sug the sheet, gs/gt the top-left cell's row and its offset, gu/gv its column
        // and its offset (the row in LeftColumnIndex, the column in TopRowIndex, as the shape
        // measures them).

        protected bool t
        {
            get { return this.visible; }
            set { this.visible = value; }
        }

        protected TextFrameAdapter v => this.TextFrameBody;

        protected IDrawingHost sug
        {
            get { return this.Sheet; }
            set { this.Sheet = value; }
        }

        protected int gs
        {
            get { return this.LeftColumnIndex; }
            set { this.LeftColumnIndex = value; }
        }

        protected double gt
        {
            get { return this.LeftCellOffset; }
            set { this.LeftCellOffset = value; }
        }

        protected int gu
        {
            get { return this.TopRowIndex; }
            set { this.TopRowIndex = value; }
        }

        protected double gv
        {
            get { return this.TopCellOffset; }
            set { this.TopCellOffset = value; }
        }

        protected int fromColumn
        {
            get { return this.LeftColumnIndex; }
            set { this.LeftColumnIndex = value; }
        }

        protected int fromRow
        {
            get { return this.TopRowIndex; }
            set { this.TopRowIndex = value; }
        }

        protected double fromColumnOffset
        {
            get { return this.LeftCellOffset; }
            set { this.LeftCellOffset = value; }
        }

        protected double fromRowOffset
        {
            get { return this.TopCellOffset; }
            set { this.TopCellOffset = value; }
        }

        protected int toColumn
        {
            get { return this.RightColumnIndex; }
            set { this.RightColumnIndex = value; }
        }

        protected int toRow
        {
            get { return this.BottomRowIndex; }
            set { this.BottomRowIndex = value; }
        }

        protected double toColumnOffset
        {
            get { return this.RightCellOffset; }
            set { this.RightCellOffset = value; }
        }

        protected double toRowOffset
        {
            get { return this.BottomCellOffset; }
            set { this.BottomCellOffset = value; }
        }

        // The shape's parts under the letters the auto shape and the connector read them by: id/ie
        // the flips, suj the preset kind, cl rebuilds the geometry from it, bc reads the formula of
        // an anchor's shape, bz/bj read the style and the shape properties (spPr), bk/ca write them,
        // cc/ce read and write the non-visual properties (cNvPr), cj writes the client data (the
        // locks), f the formula text, ia the linked cell of the formula, ih the name, im whether it
        // is a text box, sul the text frame.

        protected bool id
        {
            get { return this.FlipHorizontalFlag; }
            set { this.FlipHorizontalFlag = value; }
        }

        protected bool ie
        {
            get { return this.FlipVerticalFlag; }
            set { this.FlipVerticalFlag = value; }
        }

        protected AutoShapeType suj
        {
            get { return this.ShapeGeometry; }
            set { this.ShapeGeometry = value; }
        }

        protected void cl() => this.RebuildGeometry();

        protected void bc(OOModels.DrawingAnchor anchor) => this.LoadPlaceholderFormula(anchor);

        protected void bz(OOModels.ShapeStyle2 style, RenderContext context) => this.LoadStyleFormat(style, context);

        protected void bj(OOModels.AxisStyle properties, RenderContext context) => this.LoadShapeProperties(properties, context);

        protected OOModels.AxisStyle bk(OOModels.PresetShapeType preset, OOModels.AxisStyle properties, RenderContext context, bool writeGeometry = true, bool reuse = true)
            => this.WriteShapeProperties(preset, properties, context, writeGeometry, reuse);

        protected OOModels.ShapeStyle2 ca(RenderContext context, bool reuse = true) => this.CreateStyleModel(context, reuse);

        protected void cc(OOModels.BodyModel model) => this.LoadNonVisualProperties(model);

        protected OOModels.BodyModel ce(OOModels.BodyModel model) => this.SaveNonVisualProperties(model);

        protected ControlOptions cj(bool reuse = true) => this.SaveLocks(reuse);

        protected string f
        {
            get { return this.FormulaText; }
            set { this.FormulaText = value; }
        }

        protected FormulaLink ia
        {
            get { return this.FormulaCell; }
            set { this.FormulaCell = value; }
        }

        protected string ih => this.Name;

        protected bool im
        {
            get { return this.IsTextBoxShape; }
            set { this.IsTextBoxShape = value; }
        }

        protected TextFrameAdapter sul => this.TextFrameBody;

        /// <summary>
        /// The shape's effects (shadow, glow, soft edge, reflection) as an effect list, as its drawing
        /// hands them to the page (SaveEffects on a copy); null when the shape has none.
        /// </summary>
        internal OOModels.EffectList EffectModel => this.SaveEffects(this.Sheet?.Workbook, false);

        // The shape's edges over the given row or column sizes under the letters the picture
        // serializer and the threaded comment shape read them by: ai its bottom, aj its top, ak its
        // left, al its right; ap/ao its top and bottom row and am/an its left and right column set
        // from a position over the sizes.

        internal double ai(AnchorCollection<double> rows) => this.SumRowHeightsToBottom(rows);

        internal double aj(AnchorCollection<double> rows) => this.SumRowHeightsToTop(rows);

        internal double ak(AnchorCollection<double> columns) => this.SumColumnWidthsToLeft(columns);

        internal double al(AnchorCollection<double> columns) => this.SumColumnWidthsToRightEdge(columns);

        protected void ap(double position, AnchorCollection<double> sizes) => this.ResolveTopRow(position, sizes);

        protected void ao(double position, AnchorCollection<double> sizes) => this.ResolveBottomRow(position, sizes);

        protected void am(double position, AnchorCollection<double> sizes) => this.ResolveLeftColumn(position, sizes);

        protected void an(double position, AnchorCollection<double> sizes) => this.ResolveRightColumn(position, sizes);

        /// <summary>
        /// Gives a copied note its own text frame (a memberwise copy shares its source's), before
        /// the copy's text is applied again (w in the threaded comment's letters).
        /// </summary>
        protected void ResetTextFrame()
        {
            this.TextFrameBody = new TextFrameAdapter(this, null, null);
        }

        protected void w() => this.ResetTextFrame();

        // The shape's frame under the letters the slicer, timeline and generic shapes read it by:
        // s the group it stands in, i sets its bounds (and cells) as a new shape's, bu reads its
        // size (ext), bx/bv write its offset and size, q its rotation in 60000ths of a degree,
        // cd/cf read and write the decorative flag of its cNvPr extensions, hz that flag.

        protected Shape2 s => this.ParentGroup;

        protected void i(IDrawingHost host, string name, double left, double top, double width, double height, AnchorCollection<double> columnSizes, AnchorCollection<double> rowSizes)
            => this.InitializeBounds(host, name, left, top, width, height, columnSizes, rowSizes);

        protected void bu(OOModels.SizeExtent extent) => this.LoadSize(extent);

        protected OOModels.PointOffset bx(double left, double top) => this.CreateOffsetModel(left, top);

        protected OOModels.SizeExtent bv(double width, double height) => this.CreateExtentModel(width, height);

        protected double RotationIn60000ths => this.Rotation * 60000;

        protected bool? cd(OOModels.ExtensionList extensions) => this.ReadDecorativeFlag(extensions);

        protected void cf(OOModels.BodyModel model) => this.WriteDecorativeFlag(model);

        protected bool? hz
        {
            get { return this.IsDecorative; }
            set { this.IsDecorative = value; }
        }

        // The shape's boxes as the shape list measures the cells its shapes cover (GetUsedRange):
        // the box of its cells fitted as ComputeBounds fits it (the rotation swap, the group
        // scale), that box turned by the shape's rotation (TransformCorners), whether it is shown
        // and printed, and its box on a printed page (RotatedBounds).

        internal RectD FitToBounds(RectD cells, RectD own)
        {
            return ToRect(this.ComputeBounds(ToBox(cells), ToBox(own)));
        }

        internal RectD TransformBounds(RectD bounds)
        {
            return ToRect(this.TransformCorners(ToBox(bounds)));
        }

        internal bool IsDisplayed => this.VisibleInternal;

        /// <summary>
        /// Whether the shape prints with the sheet: its client data's fPrintsWithSheet (d), which
        /// the shape keeps as IsTextLocked (a form control's PrintObject; the JSON form's canPrint).
        /// </summary>
        internal bool IsPrintable => this.IsTextLocked;

        internal RectD PrintBounds => ToRect(this.RotatedBounds);

        private static Box ToBox(RectD rect) => new Box(rect.X, rect.Y, rect.Width, rect.Height);

        private static RectD ToRect(Box box) => new RectD(box.jbd, box.jbe, box.jbf, box.jbg);

        /// <summary>
        /// Whether the shape is written to a sheet's JSON (the kinds the shape serializer writes: not
        /// notes or threaded comments, and not content kept only as it was read, GenericShape).
        /// </summary>
        internal bool IsJsonExportable
        {
            get
            {
                if (this is GenericShape)
                {
                    return false;
                }
                ShapeType type = this.Type;
                return type != ShapeType.Comment && type != ShapeType.CommentThreaded;
            }
        }

        /// <summary>
        /// Places the shape at a left and top with a size (in points, as InitializeBounds takes them)
        /// and anchors it over the given row heights and column widths (the comment serializer's ar).
        /// </summary>
        internal void ar(double left, double top, double width, double height, AnchorCollection<double> rowHeights, AnchorCollection<double> columnWidths)
        {
            this.TopPoints = top;
            this.HeightPoints = height;
            this.LeftPoints = left;
            this.WidthPoints = width;
            this.RecomputeAnchors(columnWidths, rowHeights);
        }

        /// <summary>The shape's hyperlink record (set when a hyperlink is added to the shape, null when it is removed).</summary>
        public Hyperlink2 HyperlinkRecord;

        /// <summary>Whether the shape is the chart of a chart sheet (the sheet's one chart, made with the sheet and written as its drawing).</summary>
        internal bool IsChartSheetChart { get; set; }

        /// <summary>The shape's JSON form's data as the shape serializer writes it (JsonData).</summary>
        internal object ib
        {
            get { return this.JsonData; }
            set { this.JsonData = value; }
        }
    }
}
