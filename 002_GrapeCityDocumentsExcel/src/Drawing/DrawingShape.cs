using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Resources;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel.Drawing
{
    internal abstract partial class Shape2 : ShapeCollectionBase, IModelHolder<OOModels.DrawingAnchor>, IDrawingHost2, IContainer
    {
        #region Constructor
        public abstract Shape2 CopyTo(IDrawingHost a);
        /// <summary>
        /// Host sheet that every anchor lookup goes through. When it is null, SetTopLeftCell,
        /// SetBottomRightCell and the Recalculate methods return without doing anything.
        /// </summary>
        protected IDrawingHost Sheet;
        /// <summary>
        /// In-cell offsets of the four anchor edges. The Resolve* methods store them after
        /// PointsToPixels, and ApplyOneCellAnchor and ApplyTwoCellAnchor store EmuToPoints results.
        /// ColumnToPoints and RowToPoints clamp them to the cell size when turning an anchor back
        /// into a position.
        /// </summary>
        protected double LeftCellOffset = 0f;
        protected double TopCellOffset = 0f;
        protected double RightCellOffset = 0f;
        protected double BottomCellOffset = 0f;
        /// <summary>
        /// Cached position and size in points. They hold only while IsPositionDirty and IsSizeDirty
        /// are false; the *InPoints getters refresh them from the anchors first.
        /// </summary>
        protected double TopPoints = 0f;
        protected double LeftPoints = 0f;
        protected double WidthPoints = 0f;
        protected double HeightPoints = 0f;
        /// <summary>
        /// Two directions of staleness. IsPositionDirty and IsSizeDirty mean the point fields lag
        /// the cell anchors. IsCellAnchorDirty (top-left) and IsCellRangeDirty (bottom-right) mean
        /// the anchors lag the point fields. Each flag is cleared by the method that recomputes its
        /// side.
        /// </summary>
        protected bool IsPositionDirty = false;
        protected bool IsSizeDirty = false;
        protected bool IsCellAnchorDirty = false;
        protected bool IsCellRangeDirty = false;
        /// <summary>
        /// Ratios set by ComputeBounds and LoadTransform for grouped shapes. LoadSize and the
        /// grouped branch of LoadTransform multiply EMU values by them, so they must be set before
        /// those run.
        /// </summary>
        protected double ScaleX;
        protected double ScaleY;
        /// <summary>
        /// Lazily filled bounds caches. ResetBoundsCache clears both whenever an anchor or the
        /// points are recomputed.
        /// </summary>
        private Box? cachedScreenBounds;
        private Box? cachedRotatedBounds;
        private bool textBoxShape = false;
        private bool pictureShape = false;
        bool linkedPicture = false;
        /// <summary>
        /// Canvas size in EMU. Relative anchors use it when the drawing group has no Container, and
        /// BuildModel writes it as the fixed extent of a text-box absolute anchor.
        /// </summary>
        const long DefaultCanvasWidthEmu = 8658311;
        const long DefaultCanvasHeightEmu = 6281351;
        /// <summary>
        /// The two insets are only ever used as their half-sum, (4 + 4) * 0.5 = 4 points. It is
        /// subtracted when a relative anchor is read and added back when one is written.
        /// </summary>
        const long HorizontalInset = 4;
        const long VerticalInset = 4;
        public bool IsTextOverridden { get { return TextOverridden; } set { TextOverridden = value; } }
        public virtual bool IsSelectable { get { return true; } }

        public string AlternativeText;
        public object ExtensionData;
        public bool? PrintFlag;
        public bool? TransparentFlag;
        public bool? IsDecorative;
        public FormulaLink FormulaCell;
        public object JsonData;
        public bool TextOverridden;
        protected bool FlipHorizontalFlag = false;
        protected bool FlipVerticalFlag = false;
        protected AutoShapeType ShapeGeometry = AutoShapeType.None;
        protected Placement PlacementMode;
        protected string NameValue;
        protected double RotationAngle;
        protected bool IsLinked = false;
        ChartSettings drawingGroup;
        public ChartSettings DrawingGroup { get { return drawingGroup; } set { drawingGroup = value; } }
        public bool IsTextBoxShape { get { return textBoxShape; } set { textBoxShape = value; } }
        public bool IsPictureShape { get { return pictureShape; } set { pictureShape = value; } }
        /// <summary>
        /// Computed on first read and cached. The anchor-derived box cq and the point-based box cr
        /// go to ComputeBounds, which applies AdjustBoundsForRotation to cq for an ungrouped shape
        /// and may rescale through the parent groups for a grouped one. The result stays until
        /// ResetBoundsCache runs.
        /// </summary>
        internal Box ScreenBounds
        {
            get
            {
                if (!cachedScreenBounds.HasValue)
                {
                    Box cq = new Box(ComputeTopEdge(), ComputeLeftEdge(), ComputeHeight(), ComputeWidth());
                    Box cr = new Box(Left, Top, Width, Height);
                    this.cachedScreenBounds = ComputeBounds(cq, cr);
                }
                return cachedScreenBounds.Value;
            }
        }

        /// <summary>
        /// Axis-aligned box around the shape after its own and every ancestor's flips and
        /// rotations, computed by TransformCorners from ScreenBounds. A value given to the setter
        /// is kept until the next ResetBoundsCache.
        /// </summary>
        internal Box RotatedBounds
        {
            get
            {
                if (!cachedRotatedBounds.HasValue)
                {
                    this.cachedRotatedBounds = TransformCorners(ScreenBounds);
                }
                return this.cachedRotatedBounds.Value;
            }
            set
            {
                this.cachedRotatedBounds = value;
            }
        }

        /// <summary>
        /// Cell anchor indices, where -1 means not yet anchored. TopLeftCell and BottomRightCell
        /// return null while the relevant pair is negative.
        /// </summary>
        protected int LeftColumnIndex = -1;
        protected int TopRowIndex = -1;
        protected int RightColumnIndex = -1;
        protected int BottomRowIndex = -1;

        public bool SizeWithCells = true;
        public bool MoveWithCells = true;

        bool visible = true;
        string description = "";
        bool locked = true;
        bool textLocked = true;

        protected Shape2(IDrawingHost a)
        {
            Sheet = a;
            InitializeFormats();
        }

        /// <summary>
        /// Builds the shape from explicit points. Negative top and left are clamped to 0, and width
        /// and height are kept as given. RecomputeAnchors then derives the cell anchors by walking
        /// the size arrays g and h before the formats are created.
        /// </summary>
        protected Shape2(IDrawingHost a, string b, double c, double d, double e, double f, AnchorCollection<double> g, AnchorCollection<double> h)
        {
            Sheet = a;
            Name = b;
            this.TopPoints = d < 0d ? 0d : d;
            this.LeftPoints = c < 0d ? 0d : c;
            this.WidthPoints = e;
            this.HeightPoints = f;
            this.RecomputeAnchors(g, h);
            InitializeFormats();
        }

        /// <summary>
        /// Re-initialises an existing shape. Unlike the constructor it leaves the name unchanged
        /// when b is null and does not clamp a negative top or left.
        /// </summary>
        protected void InitializeBounds(IDrawingHost a, string b, double c, double d, double e, double f, AnchorCollection<double> g, AnchorCollection<double> h)
        {
            Sheet = a;
            if (b != null)
            {
                Name = b;
            }
            this.TopPoints = d;
            this.HeightPoints = f;
            this.LeftPoints = c;
            this.WidthPoints = e;
            this.RecomputeAnchors(g, h);
            InitializeFormats();
        }

        protected Shape2(IDrawingHost a, string b, double c, double d, double e, double f)
        {
            InitializeCore(a, b, c, d, e, f);
        }

        /// <summary>
        /// IsPictureShape and DrawingGroup are set, and the shape is added to the group's series,
        /// before InitializeCore assigns Name. RenameShape then works on DrawingGroup.SeriesNames
        /// rather than on the sheet's shape name list.
        /// </summary>
        protected Shape2(IDrawingHost a, ChartSettings b, string c, double d, double e, double f, double g, bool h)
        {
            this.IsPictureShape = h;
            this.DrawingGroup = b;
            b.AddSeries(this);
            InitializeCore(a, c, d, e, f, g);
        }

        /// <summary>
        /// Shared initialisation. It clamps a negative top or left to 0. The size check throws
        /// InvalidOperationException unless the shape is a PictureShape or TextBoxShape. It then
        /// stores width and height and computes the anchors with UpdateAnchor from the raw fields
        /// before the formats are built.
        /// </summary>
        private void InitializeCore(IDrawingHost a, string b, double c, double d, double e, double f)
        {
            Sheet = a;
            Name = b;
            this.TopPoints = d < 0d ? 0d : d;
            this.LeftPoints = c < 0d ? 0d : c;
            if (e < 0d || Height < 0d)
            {
                if (!(this is PictureShape) && !(this is TextBoxShape))
                {
                    throw new InvalidOperationException(ResourceStrings.ExceptionShapeSize);
                }
            }
            this.WidthPoints = e;
            this.HeightPoints = f;
            this.UpdateAnchor();
            InitializeFormats();
        }

        /// <summary>
        /// Marks both position and size stale. The next read of an *InPoints getter, or
        /// RefreshPendingLayout, recomputes them from the anchors.
        /// </summary>
        internal void MarkLayoutDirty()
        {
            this.IsPositionDirty = true;
            this.IsSizeDirty = true;
        }

        internal void MarkPositionDirty()
        {
            this.IsPositionDirty = true;
        }

        /// <summary>
        /// Only the bottom-right side is flagged. The next RightColumn or BottomRow read calls
        /// RecalculateBottomRight.
        /// </summary>
        internal void MarkAnchorDirty()
        {
            this.IsCellRangeDirty = true;
        }
        #endregion

        #region 数式
        /// <summary>
        /// 図形に関連づけれた数式
        /// </summary>
        public string FormulaText
        {
            // Returns the link's formula with a leading '='. It returns an empty string when there
            // is no link or the link has no formula, and passing that empty string to the setter
            // unlinks.
            get
            {
                string v = this.GetFormulaString();
                if (!string.IsNullOrEmpty(v))
                {
                    return "=" + v;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                // Every assignment, even an empty one, marks the text as overridden. BuildModel
                // then drops the "text" key from JsonData.
                this.TextOverridden = true;
                if (string.IsNullOrEmpty(value))
                {
                    // Unlinking. The current cell text is copied into the frame first, so the
                    // visible text keeps its last value; then the link is released and the frame
                    // is replaced by a default one. FormulaText still returns the old "=" formula
                    // at this point, and EvaluateFormula strips the '='.
                    if (FormulaCell != null)
                    {
                        CellReference cq = EvaluateFormula(Sheet, FormulaText);
                        this.TextFrameBody.e.Text = this.Sheet.GetCellText(cq.m, cq.n, true);
                        ReleaseFormulaCell();
                        TextFrameBody = this.CreateDefaultTextFrame(TextFrameBody);
                        FormulaCell = null;
                    }
                }
                else
                {
                    // Linking. The '=' is stripped, so "=Sheet1!B2" becomes "Sheet1!B2".
                    // ResolveFormula evaluates the reference, throwing InvalidFormulaException on
                    // failure, and registers the link. The referenced cell's font is then copied
                    // into the first run, but only if that run and its font exist.
                    if (value.StartsWith("=", StringComparison.Ordinal))
                    {
                        value = value.Substring(1);
                    }
                    CellReference cq = ResolveFormula(value);
                    this.TextFrameBody.e.LinkFormula(value, cq);
                    FontFormat cr = this.Sheet.ahm(cq.m, cq.n).nqu;
                    if (this.TextFrameBody.TextRange.Paragraphs != null
                        && this.TextFrameBody.TextRange.Paragraphs.Count > 0
                        && this.TextFrameBody.TextRange.Paragraphs[0].Runs != null
                        && this.TextFrameBody.TextRange.Paragraphs[0].Runs.Count > 0
                        && this.TextFrameBody.TextRange.Paragraphs[0].Runs[0].Font != null)
                    {
                        ApplyCellFont(TextFrameBody.TextRange.Paragraphs[0].Runs[0].Font as FontImpl, cr);
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates before registering the link. A formula that fails to evaluate throws without
        /// touching FormulaCell.
        /// </summary>
        public CellReference ResolveFormula(string a)
        {
            CellReference cq = EvaluateFormula(Sheet, a);
            this.FormulaCell = CreateFormulaLink(a);
            return cq;
        }

        /// <summary>
        /// Copies a cell font onto a text run. Single and SingleAccounting underlines map to
        /// Single, Double and DoubleAccounting map to Double, and every other kind leaves None.
        /// Subscript and Superscript both stay false unless the cell's script position selects one
        /// of them.
        /// </summary>
        private void ApplyCellFont(FontImpl a, FontFormat b)
        {
            a.Underline = TextUnderlineType.None;
            if (b.j == UnderlineType.Single
                || b.j == UnderlineType.SingleAccounting)
            {
                a.Underline = TextUnderlineType.Single;
            }
            else if (b.j == UnderlineType.Double
                || b.j == UnderlineType.DoubleAccounting)
            {
                a.Underline = TextUnderlineType.Double;
            }
            a.Color.RGB = (System.Drawing.Color)this.ResolveColor(b.nqk);
            a.Bold = b.h;
            a.Italic = b.i;
            a.Strikethrough = b.k;
            a.Name = b.nqm;
            a.Size = b.r;
            a.Subscript = b.l == ScriptPosition.Subscript;
            a.Superscript = b.l == ScriptPosition.Superscript;
        }
        /// <summary>
        /// Builds a new frame that keeps only the margins, anchors and plain text of a, so run
        /// formatting copied from a linked cell is dropped. The text colour follows IsBracketShape
        /// (Dark1 for bracket-like outlines, Light1 otherwise), with the minor theme font at size
        /// 11. CreateMinorFontTheme makes the same dark/light choice when saving.
        /// </summary>
        TextFrameAdapter CreateDefaultTextFrame(TextFrameAdapter a)
        {
            var text = a.e.Text;
            var tf = new TextFrameAdapter(this, null, null);
            tf.MarginBottom = a.MarginBottom;
            tf.MarginTop = a.MarginTop;
            tf.MarginLeft = a.MarginLeft;
            tf.MarginRight = a.MarginRight;
            tf.HorizontalAnchor = a.HorizontalAnchor;
            tf.VerticalAnchor = a.VerticalAnchor;
            tf.e.Text = text;
            if (this.IsBracketShape())
            {
                tf.TextRange.Paragraphs[0].Runs[0].Font.Color.ObjectThemeColor = ThemeColor.Dark1;
            }
            else
            {
                tf.TextRange.Paragraphs[0].Runs[0].Font.Color.ObjectThemeColor = ThemeColor.Light1;
            }
            tf.TextRange.Paragraphs[0].Runs[0].Font.ThemeFont = ThemeFont.Minor;
            tf.TextRange.Paragraphs[0].Runs[0].Font.Size = 11;
            return tf;
        }

        /// <summary>
        /// Forces any pending point recalculation. Position goes first because
        /// RecalculateSizeFromAnchors measures from the stored TopPoints and LeftPoints.
        /// </summary>
        internal void RefreshPendingLayout()
        {
            if (IsPositionDirty)
            {
                RecalculatePositionFromAnchors();
            }
            if (IsSizeDirty)
            {
                RecalculateSizeFromAnchors();
            }
        }
        /// <summary>
        /// Releases any existing link before registering the new one through the host, so the shape
        /// holds at most one registered link. Without a sheet, nothing is released and null is
        /// returned.
        /// </summary>
        FormulaLink CreateFormulaLink(string a)
        {
            if (Sheet != null)
            {
                ReleaseFormulaCell();
                return Sheet.aho(a, 0, 0, false, false);
            }
            return null;
        }

        /// <summary>
        /// Unregisters the link from the host and clears the field. A second call does nothing.
        /// </summary>
        public void ReleaseFormulaCell()
        {
            if (FormulaCell != null)
            {
                Sheet.ahp(FormulaCell);
                FormulaCell = null;
            }
        }

        #region 共通処理
        /// <summary>
        /// Evaluates a single-cell reference after stripping a leading '='. With calculation
        /// disabled nothing is evaluated and a result of kind Empty is returned. Any exception from
        /// evaluation becomes InvalidFormulaException carrying the formula text. Only a list
        /// holding exactly one CellReference is accepted. A CalcError gives a result of kind Error,
        /// and anything else, such as a two-cell range, throws.
        /// </summary>
        public static CellReference EvaluateFormula(IDrawingHost a, string b)
        {
            if (b.StartsWith("=", StringComparison.Ordinal))
            {
                b = b.Substring(1);
            }

            if (!a.Workbook.EnableCalculation)
            {
                return new CellReference() { iwg = CellResultKind.Empty };
            }

            object result = null;
            try
            {
                result = a.Evaluate(b, false);
            }
            catch (Exception)
            {
                throw new InvalidFormulaException(b);
            }

            if (result is List<CellReference> && (result as List<CellReference>).Count == 1)
            {
                return (result as List<CellReference>)[0];
            }
            else if (result is CalcError)
            {
                return new CellReference() { iwg = CellResultKind.Error };
            }
            else
            {
                throw new InvalidFormulaException(ResourceStrings.ExceptionInvalidShapeFormula2);
            }
        }

        /// <summary>
        /// Converts the stored link formula back to text through the host. Returns null when the
        /// shape is unlinked.
        /// </summary>
        string GetFormulaString()
        {
            if (this.FormulaCell != null
                && this.FormulaCell.Formula != null)
            {
                return Sheet.ahq(this.FormulaCell.Formula, 0, 0, false, false);
            }
            return null;
        }
        #endregion
        #endregion

        #region IShape
        public virtual bool IsGroupable { get { return true; } }

        /// <summary>
        /// 図形が左右反転しているかを示す値
        /// </summary>
        public virtual bool IsFlippedHorizontal
        {
            get { return FlipHorizontalFlag; }
        }
        /// <summary>
        /// 図形が上下反転しているかを示す値
        /// </summary>
        public virtual bool IsFlippedVertical
        {
            get { return FlipVerticalFlag; }
        }

        /// <summary>
        /// 図形のアイテム
        /// </summary>
        public virtual GroupItemCollection GroupItems
        {
            get
            {
                throw new InvalidOperationException(ResourceStrings.ExceptionShapeGetGroupItem);
            }
        }

        public IDrawingHost Worksheet => Sheet;

        int shapeId;
        internal int ShapeId
        {
            get { return shapeId; }
            set { shapeId = value; }
        }

        /// <summary>
        /// 図形の名前
        /// </summary>
        public virtual string Name
        {
            get { return NameValue; }
            set
            {
                // RenameShape runs only when the name actually differs, so assigning the same name
                // leaves the name list untouched.
                if (value != NameValue)
                {
                    RenameShape(value);
                }
            }
        }

        public IDrawingRange TopLeftCell
        {
            get
            {
                // Reading LeftColumn and TopRow here may first recompute a stale top-left anchor
                // from the point fields. While either index is still -1, no range is returned.
                if (LeftColumn >= 0
                    && TopRow >= 0)
                {
                    return Sheet.Range[LeftColumn, TopRow];
                }
                else
                {
                    return null;
                }
            }
        }

        public IDrawingRange BottomRightCell
        {
            get
            {
                if (RightColumn >= 0
                    && BottomRow >= 0)
                {
                    return Sheet.Range[RightColumn, BottomRow];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 図形の上端。
        /// </summary>
        /// <remarks>
        ///  値はpointで設定してください。
        /// </remarks>
        public double Top
        {
            get
            {
                return TopInPoints;
            }
            set
            {
                // The comparison reads TopInPoints, which recomputes a stale position first, so
                // the new value is judged against the current one. An equal value skips the anchor
                // update.
                if (value != TopInPoints)
                {
                    TopInPoints = value;
                    UpdateAnchor();
                }
            }
        }

        /// <summary>
        /// Access to TopPoints with lazy refresh. The setter clears IsPositionDirty so the written
        /// value wins over the anchors, but it does not move the anchors. Top and SetBounds follow
        /// it with UpdateAnchor.
        /// </summary>
        protected double TopInPoints
        {
            get
            {
                if (IsPositionDirty)
                {
                    RecalculatePositionFromAnchors();
                }

                return TopPoints;
            }
            set
            {
                InvalidateSheetView();
                this.IsPositionDirty = false;
                this.TopPoints = value;
            }
        }

        /// <summary>
        /// 図形の左端。
        /// </summary>
        /// <remarks>
        ///  値はpointで設定してください。
        /// </remarks>
        public double Left
        {
            get
            {
                return LeftInPoints;
            }
            set
            {
                if (value != LeftInPoints)
                {
                    LeftInPoints = value;
                    UpdateAnchor();
                }
            }
        }

        protected double LeftInPoints
        {
            get
            {
                if (IsPositionDirty)
                {
                    RecalculatePositionFromAnchors();
                }

                return LeftPoints;
            }
            set
            {
                InvalidateSheetView();
                this.IsPositionDirty = false;
                this.LeftPoints = value;
            }
        }

        /// <summary>
        /// 図形の幅。
        /// </summary>
        /// <remarks>
        ///  値はpointで設定してください。
        /// </remarks>
        public double Width
        {
            get
            {
                return WidthInPoints;
            }
            set
            {
                if (value != WidthInPoints)
                {
                    // For a cropped picture fill, the crop's picture width is scaled by the same
                    // factor as the shape. Example: setting width 100 to 150 with PictureWidth 80
                    // gives 120.
                    if (this.SupportsPictureFill
                        && this.CanCopy
                        && this.PictureFormat != null
                        && this.PictureFormat.Crop != null)
                    {
                        this.PictureFormat.Crop.PictureWidth *= (value / WidthInPoints);
                    }
                    WidthInPoints = value;
                    UpdateAnchor();
                }
            }
        }

        /// <summary>
        /// Width with lazy refresh. Position is recomputed before size because
        /// RecalculateSizeFromAnchors measures from LeftPoints and TopPoints.
        /// </summary>
        public double WidthInPoints
        {
            get
            {
                if (IsPositionDirty)
                {
                    RecalculatePositionFromAnchors();
                }

                if (IsSizeDirty)
                {
                    RecalculateSizeFromAnchors();
                }

                return WidthPoints;
            }
            set
            {
                InvalidateSheetView();
                this.IsSizeDirty = false;
                this.WidthPoints = value;
            }
        }

        /// <summary>
        /// Same as the Width setter except that the picture crop is not scaled.
        /// </summary>
        internal void SetWidthInPoints(double a)
        {
            if (a != this.WidthInPoints)
            {
                this.WidthInPoints = a;
                this.UpdateAnchor();
            }
        }

        /// <summary>
        /// 図形の高さ。
        /// </summary>
        /// <remarks>
        ///  値はpointで設定してください。
        /// </remarks>
        public double Height
        {
            get
            {
                return HeightInPoints;
            }
            set
            {
                if (value != HeightInPoints)
                {
                    if (this.SupportsPictureFill
                        && this.CanCopy
                        && this.PictureFormat != null
                        && this.PictureFormat.Crop != null)
                    {
                        this.PictureFormat.Crop.PictureHeight *= (value / HeightInPoints);
                    }
                    HeightInPoints = value;
                    UpdateAnchor();
                }
            }
        }

        public double HeightInPoints
        {
            get
            {
                if (IsPositionDirty)
                {
                    RecalculatePositionFromAnchors();
                }

                if (IsSizeDirty)
                {
                    RecalculateSizeFromAnchors();
                }

                return HeightPoints;
            }
            set
            {
                InvalidateSheetView();
                this.IsSizeDirty = false;
                this.HeightPoints = value;
            }
        }

        /// <summary>
        /// Height counterpart of SetWidthInPoints; it also skips crop scaling.
        /// </summary>
        internal void SetHeightInPoints(double a)
        {
            if (a != this.HeightInPoints)
            {
                this.HeightInPoints = a;
                this.UpdateAnchor();
            }
        }

        /// <summary>
        /// Only Worksheet2 hosts are notified; any other host is left untouched.
        /// </summary>
        void InvalidateSheetView()
        {
            (Sheet as Worksheet2)?.ResetAxes();
        }

        /// <summary>
        /// 図形の上端。
        /// </summary>
        /// <remarks>
        ///  値はpixelで設定してください。
        /// </remarks>
        public double TopInPixel
        {
            get { return FormulaDecoder.PixelsToPoints(TopInPoints); }
            // Converts with FormulaDecoder.PointsToPixels(value, -1) and assigns through Top, so
            // the anchors update exactly as for a point value. The same pattern is used by
            // LeftInPixel, WidthInPixel and HeightInPixel.
            set
            {
                this.Top = FormulaDecoder.PointsToPixels(value, -1);
            }
        }

        /// <summary>
        /// 図形の左端。
        /// </summary>
        /// <remarks>
        ///  値はpixelで設定してください。
        /// </remarks>
        public double LeftInPixel
        {
            get
            {
                return FormulaDecoder.PixelsToPoints(LeftInPoints);
            }
            set
            {
                this.Left = FormulaDecoder.PointsToPixels(value, -1);
            }
        }

        /// <summary>
        /// 図形の幅。
        /// </summary>
        /// <remarks>
        ///  値はpixelで設定してください。
        /// </remarks>
        public double WidthInPixel
        {
            get
            {
                return FormulaDecoder.PixelsToPoints(WidthInPoints);
            }
            set
            {
                this.Width = FormulaDecoder.PointsToPixels(value, -1);
            }
        }
        /// <summary>
        /// 図形の高さ。
        /// </summary>
        /// <remarks>
        ///  値はpixelで設定してください。
        /// </remarks>
        public double HeightInPixel
        {
            get
            {
                return FormulaDecoder.PixelsToPoints(HeightInPoints);
            }
            set
            {
                this.Height = FormulaDecoder.PointsToPixels(value, -1);
            }
        }

        /// <summary>
        /// セルにアタッチしている時のセルとの関係性
        /// </summary>
        public Placement PlacementOption
        {
            get { return PlacementMode; }
            set
            {
                this.PlacementMode = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        /// <summary>
        /// 図形の回転角
        /// </summary>
        public double Rotation
        {
            get { return RotationAngle; }
            // A change that crosses between sideways and upright first recomputes pending points
            // while the old angle is still in RotationAngle. Both anchor flags are then set, so
            // the next anchor read recomputes from those points under the new angle. A change
            // within the same class, for example 10 to 30 degrees, leaves the anchors alone.
            set
            {
                if (IsQuarterTurn(this.RotationAngle) != IsQuarterTurn(value))
                {
                    if (IsPositionDirty)
                    {
                        this.RecalculatePositionFromAnchors();
                    }
                    if (IsSizeDirty)
                    {
                        this.RecalculateSizeFromAnchors();
                    }
                    this.IsCellAnchorDirty = true;
                    this.IsCellRangeDirty = true;
                }

                this.RotationAngle = value;
            }
        }

        public virtual bool Locked
        {
            get
            {
                return this.locked;
            }
            set
            {
                this.locked = value;
            }
        }

        public virtual bool IsTextLocked
        {
            get { return this.textLocked; }
            set
            {
                this.textLocked = value;
            }
        }

        public virtual bool IsTopLayer => false;

        /// <summary>
        /// True when the angle, truncated and normalised into [0, 360), falls in [45, 135) or [225,
        /// 315). These are the ranges where on-screen width and height trade places. Examples: -100
        /// normalises to 260 and gives true; 134.9 truncates to 134 and gives true; 135 gives
        /// false.
        /// </summary>
        bool IsQuarterTurn(double a)
        {
            int cq = (int)a;
            cq = ((cq % 360) + 360) % 360;
            return (cq >= 45 && cq < 135) || (cq >= 225 && cq < 315);
        }

        /// <summary>
        /// Rotates point (a, b) by e degrees about centre (c, d) and returns it as a zero-size Box.
        /// At 90 degrees the cosine terms are near zero. Example: (0, 0) about (50, 25) gives x =
        /// (0 - 25) + 50 = 25 and y = (0 - 50) * -1 + 25 = 75.
        /// </summary>
        Box RotatePoint(double a, double b, double c, double d, double e)
        {
            double cq = FormulaDecoder.DegreesToRadians(e);
            double cs = ((a - c) * Math.Cos(cq)) + ((b - d) * Math.Sin(cq)) + c;
            double cr = (-(a - c) * Math.Sin(cq)) + ((b - d) * Math.Cos(cq)) + d;
            return new Box(cs, cr, 0d, 0d);
        }

        /// <summary>
        /// Reorders inside the list that owns this shape: the parent group's items if grouped, else
        /// BackgroundPictures for background pictures (IsBackground), else Shapes. An empty list leaves
        /// everything unchanged.
        /// </summary>
        internal void SetZOrder(ZOrderType a)
        {
            ShapeCollection cq = PictureFormat != null && PictureFormat.IsBackground ? Worksheet.BackgroundPictures : Worksheet.Shapes;
            List<Shape2> cr = cq.ShapeList;
            if (ParentGroup != null)
            {
                cr = ((ShapeGroup)ParentGroup).GroupItems.Items;
            }
            if (cr.Count <= 0)
            {
                return;
            }
            int cs = cr.IndexOf(this);
            int ct;
            switch (a)
            {
                case ZOrderType.BringToFront:
                    // Shapes that are not top-layer are never placed above index
                    // ShapeCollection.FindInsertIndex(cr) - 1. Top-layer ones are bounded from below by it
                    // when sent back.
                    if (cs == cr.Count - 1)
                    {
                        ct = cs;
                    }
                    else if (this.IsTopLayer)
                    {
                        ct = cr.Count - 1;
                    }
                    else
                    {
                        ct = ShapeCollection.FindInsertIndex(cr) - 1;
                    }
                    break;
                case ZOrderType.SendToBack:
                    if (cs == 0)
                    {
                        ct = cs;
                    }
                    else if (this.IsTopLayer)
                    {
                        // The modulo maps an insert index equal to the list length back to 0.
                        // Example: with 5 shapes, FindInsertIndex returning 5 sends a top-layer
                        // shape to index 0, and returning 2 sends it to 2.
                        ct = ShapeCollection.FindInsertIndex(cr) % cr.Count;
                    }
                    else
                    {
                        ct = 0;
                    }
                    break;
                case ZOrderType.BringForward:
                    if (cs == cr.Count - 1)
                    {
                        ct = cs;
                    }
                    else if (this.IsTopLayer)
                    {
                        ct = cs + 1;
                    }
                    else
                    {
                        // Example: a shape at 1 with FindInsertIndex 3 has a bound of 2, so
                        // BringForward moves it to 2. From 2 it stays at 2.
                        int cu = ShapeCollection.FindInsertIndex(cr) - 1;
                        ct = Math.Min(cs + 1, cu);
                    }
                    break;
                case ZOrderType.SendBackward:
                    if (cs == 0)
                    {
                        ct = cs;
                    }
                    else if (this.IsTopLayer)
                    {
                        int cv = ShapeCollection.FindInsertIndex(cr);
                        // Example: a top-layer shape at 4 with FindInsertIndex 3 moves to 3. From
                        // 3 it stays, because cs - 1 = 2 lies below the bound.
                        ct = Math.Max(cs - 1, cv);
                    }
                    else
                    {
                        ct = cs - 1;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("zOrderType");
            }
            // The list is changed in place by a remove and an insert. The isShapesDirty flag is
            // set on the sheet collection cq, even when the list reordered was a group's item
            // list.
            if (cs != ct)
            {
                cr.RemoveAt(cs);
                cr.Insert(ct, this);
                cq.isShapesDirty = true;
            }
        }

        /// <summary>
        /// The base setter ignores the value; only an override changes the geometry.
        /// LoadShapeProperties assigns through this property.
        /// </summary>
        public virtual AutoShapeType AutoShapeType
        {
            get
            {
                return ShapeGeometry;
            }
            set { }
        }

        /// <summary>
        /// 図形がコネクタかを示す値。
        /// プログラムからの変更はできない。
        /// </summary>
        public virtual bool Connector { get { return false; } }

        public virtual IConnectorFormat ConnectorFormat { get { return null; } }

        /// <summary>
        /// 塗りつぶしの形式を制御するオブジェクトです。
        /// </summary>
        public virtual IFillFormat Fill
        {
            get { return FillFormat; }
        }

        protected ExtendedFillFormat FillFormat;

        /// <summary>
        /// 図形にチャートが設定されているかどうかを示します。
        /// </summary>
        public virtual bool HasChart { get { return false; } }

        protected LineFormat LineFormat;
        /// <summary>
        /// 図形の枠線を設定するオブジェクトです。
        /// </summary>
        public virtual ILineFormat Line { get { return this.LineFormat; } }

        protected TextFrameAdapter TextFrameBody;

        /// <summary>
        /// 親図形（Container）
        /// </summary>
        public Shape2 ParentGroup
        {
            get
            {
                return parentGroup;
            }
        }

        public void SetParentGroup(ShapeGroup a)
        {
            parentGroup = a;
        }

        ShapeShadow shadowFormat;
        ShapeGlow glowFormat;
        ShapeSoftEdge softEdgeFormat;
        ShapeReflection reflectionFormat;
        AdjustmentList adjustments;
        protected ThreeDFormat ThreeDFormat;

        public virtual IPictureFormatCore PictureFormat
        {
            get
            {
                // Only Picture and Textured fills expose picture settings; any other fill type, or
                // no fill, gives null. Width, Height, SetZOrder, Delete and ZOrder test for null
                // before using it.
                if (FillFormat == null)
                {
                    return null;
                }
                else if (FillFormat.Type == FillType.Picture || FillFormat.Type == FillType.Textured)
                {
                    return FillFormat.ag;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// 図形の3D効果
        /// </summary>
        public virtual IThreeDFormat ThreeD { get { return ThreeDFormat; } }

        public virtual ShapeType Type
        {
            get { return shapeType; }
            set { shapeType = value; }
        }

        public virtual bool IsSmartArt
        {
            get
            {
                return false;
            }
        }

        public bool Visible { get { return visible; } set { visible = value; } }

        internal ShapeGroup parentGroup;

        ShapeType shapeType;

        internal virtual bool VisibleInternal { get { return Visible; } set { Visible = value; } }

        protected FormatBase styleReference;
        protected OOModels.DrawingAnchor ShapeModel;
        public OOModels.DrawingAnchor Model { get { return ShapeModel; } }
        public ITextFrame TextFrame { get { return TextFrameBody; } }

        public AdjustmentList Adjustments
        {
            get
            {
                // Built on first read from the preset or custom geometry by LoadAdjustments.
                // LoadShapeProperties may fill it earlier from the model's guide list.
                if (adjustments == null)
                {
                    this.LoadAdjustments();
                }
                return adjustments;
            }
        }

        ImagePart2 tag;
        public ImagePart2 Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public int ZOrder
        {
            get
            {
                // Flat drawing index. Walking up the group chain, it adds the shape's index in
                // each parent plus one for that parent. It then counts the entries before the
                // top-level ancestor in its sheet list: a plain shape counts 1, and a ShapeGroup
                // adds its IsPictureShape value. Example: a shape at index 2 of a group that sits
                // after three plain shapes gives (2 + 1) + 3 = 6.
                int cq = 0;
                {
                    Shape2 cr = ParentGroup;
                    Shape2 cs = this;
                    while (cr != null)
                    {
                        cq += cr.GroupItems.Items.IndexOf(cs);
                        cq++;
                        cs = cr;
                        cr = cr.ParentGroup;
                    }
                    List<Shape2> ct = this.PictureFormat != null && PictureFormat.IsBackground ? Sheet.BackgroundPictures.ShapeList : Sheet.Shapes.ShapeList;
                    int cy = ct.IndexOf(cs);
                    int cu = 0;
                    for (int cv = cy - 1; cv >= 0; cv--)
                    {
                        Shape2 cw = ct[cv];
                        if (cw is ShapeGroup)
                        {
                            cu += (cw as ShapeGroup).IsPictureShape;
                        }
                        else
                        {
                            cu++;
                        }
                    }
                    return cu + cq;
                }
            }
        }

        internal FormatBase StyleReference
        {
            get
            {
                return styleReference;
            }
        }

        internal int LeftColumn
        {
            get
            {
                // Lazy read: a stale top-left anchor is recomputed from TopPoints and LeftPoints
                // first. The setter writes only the index and marks the anchor current, without
                // recomputing the offset.
                if (this.IsCellAnchorDirty)
                {
                    ApplyTopLeftAnchor();
                }
                return this.LeftColumnIndex;
            }
            set
            {
                this.LeftColumnIndex = value;
                this.IsCellAnchorDirty = false;
            }
        }
        internal double LeftOffset { get { return LeftCellOffset; } set { LeftCellOffset = value; } }

        internal int TopRow
        {
            get
            {
                if (this.IsCellAnchorDirty)
                {
                    ApplyTopLeftAnchor();
                }
                return this.TopRowIndex;
            }
            set
            {
                this.TopRowIndex = value;
                this.IsCellAnchorDirty = false;
            }
        }

        internal double TopOffset { get { return TopCellOffset; } set { TopCellOffset = value; } }

        internal int RightColumn
        {
            get
            {
                // Same lazy pattern for the bottom-right anchor, refreshed through
                // RecalculateBottomRight, which reads the position getters and so may refresh the
                // points as well.
                if (this.IsCellRangeDirty)
                {
                    RecalculateBottomRight();
                }
                return this.RightColumnIndex;
            }
            set
            {
                this.RightColumnIndex = value;
                this.IsCellRangeDirty = false;
            }
        }

        internal double RightOffset { get { return RightCellOffset; } set { RightCellOffset = value; } }

        internal int BottomRow
        {
            get
            {
                if (this.IsCellRangeDirty)
                {
                    RecalculateBottomRight();
                }
                return this.BottomRowIndex;
            }
            set
            {
                this.BottomRowIndex = value;
                this.IsCellRangeDirty = false;
            }
        }

        internal double BottomOffset { get { return BottomCellOffset; } set { BottomCellOffset = value; } }

        internal bool IsLinkedShape { get { return this.IsLinked; } }

        bool roundTripped;
        public bool IsRoundTripped { get { return roundTripped; } set { roundTripped = value; } }
        bool duplicating;
        public bool IsDuplicating { get { return duplicating; } set { duplicating = value; } }
        #endregion

        #region methods
        /// <summary>
        /// シートから図形を削除します。
        /// </summary>
        public virtual void Delete(bool a = true)
        {
            // Links held by the shape are released before it leaves its collection. These are the
            // sheet Names entry kept for a shape with a Tag, the linked picture's formula, and the
            // text formula link.
            if (this.Tag != null)
            {
                (this.Sheet as Worksheet2)?.Names.Remove(this);
            }
            if (IsLinkedPicture && this.PictureFormat != null)
            {
                (this.PictureFormat as PictureFormat).ReleaseFormulaLink();
            }
            if (this.FormulaCell != null)
            {
                this.ReleaseFormulaCell();
            }
            // Picture shapes belong to a drawing group rather than a sheet collection. With no
            // group, nothing is removed and OnDeleted is not raised.
            if (IsPictureShape)
            {
                if (DrawingGroup != null)
                {
                    DrawingGroup.RemoveSeries(this);
                    this.OnDeleted();
                }
            }
            else
            {
                // Background pictures live in a separate collection from ordinary shapes, chosen
                // by the same IsBackground test as SetZOrder.
                if (this.PictureFormat != null
                    && this.PictureFormat.IsBackground)
                {
                    Sheet.BackgroundPictures.RemoveShape(this);
                }
                else
                {
                    Sheet.Shapes.RemoveShape(this);
                }

                this.OnDeleted();
            }
        }

        /// <summary>
        /// 図形を複製します。
        /// </summary>
        /// <returns>複製した図形</returns>
        public virtual Shape2 Duplicate()
        {
            // OwnerSheet.aan is cleared before and after the copy, so the copy starts and ends
            // with it empty. The area spans the anchored cells; columns 2..4, for example, give a
            // count of 4 - 2 + 1 = 3. The target is one past the anchor start in each direction,
            // and GetShapeIndex supplies a 1-based position, or 0 when the name is not found.
            OwnerSheet.aan.Clear();
            RenderArea cq = new RenderArea(LeftColumn, TopRow, RightColumn - LeftColumn + 1, BottomRow - TopRow + 1);
            int cr = this.GetShapeIndex();
            Shape2 cs = CopyTo(cq, LeftColumn + 1, TopRow + 1, Sheet, cr);
            if (cs != null)
            {
                if (IsPictureShape)
                {
                    cs.IsPictureShape = IsPictureShape;
                    cs.DrawingGroup = DrawingGroup;
                    DrawingGroup.AddSeries(cs);
                }
                else
                {
                    // A copy of a decorative picture keeps the layout, decorative flag and z-order
                    // and is placed in BackgroundPictures. Every other non-picture-shape copy goes
                    // to Shapes. OnDuplicated runs after the copy is inserted.
                    if (cs is PictureShape cx && PictureFormat is PictureFormat cu && cu.Decorative)
                    {
                        PictureFormat cv = (PictureFormat)cx.PictureFormat;
                        cv.Layout = cu.Layout;
                        cv.Decorative = cu.Decorative;
                        cv.ZOrder = cu.ZOrder;
                        Sheet.BackgroundPictures.AddShapeInternal(cx);
                    }
                    else
                    {
                        Sheet.Shapes.AddShapeInternal(cs);
                    }
                }
                cs.OnDuplicated();
            }
            OwnerSheet.aan.Clear();
            return cs;
        }

        internal virtual void OnDuplicated()
        {
        }

        /// <summary>
        /// 図形を移動およびサイズ変更します。
        /// </summary>
        /// <param name="a">左上を基点とする左端までの距離 [pt]</param>
        /// <param name="b">左上を基点とする上端までの距離 [pt]</param>
        /// <param name="c">幅 [pt]</param>
        /// <param name="d">高さ [pt]</param>
        public void SetBounds(double a, double b, double c, double d)
        {
            // The four raw setters run first and clear the dirty flags, then the anchors are
            // computed once. Going through Top, Left, Width and Height instead would recompute the
            // anchors four times and scale any picture crop.
            TopInPoints = b;
            LeftInPoints = a;
            WidthInPoints = c;
            HeightInPoints = d;
            UpdateAnchor();
        }
        #endregion
        internal virtual Shape2 CloneForSheet(IDrawingHost a)
        {
            return null;
        }

        internal void DeleteIfIntersects(IEnumerable<RenderArea> a)
        {
            // Deletes the shape when any range fully covers its anchored cells, using the test in
            // IntersectsAnyRange.
            if (IntersectsAnyRange(a))
            {
                this.Delete();
            }
        }

        internal bool IsBracketShape()
        {
            // Outline-like shapes whose default text is dark rather than light: Dark1 in
            // CreateDefaultTextFrame and tx1 in CreateMinorFontTheme.
            return this.AutoShapeType == AutoShapeType.Arc
                   || this.AutoShapeType == AutoShapeType.DoubleBracket
                   || this.AutoShapeType == AutoShapeType.DoubleBrace
                   || this.AutoShapeType == AutoShapeType.LeftBracket
                   || this.AutoShapeType == AutoShapeType.RightBracket
                   || this.AutoShapeType == AutoShapeType.LeftBrace
                   || this.AutoShapeType == AutoShapeType.RightBrace
                   || this.AutoShapeType == AutoShapeType.LineInverse;
        }

        internal bool IsArcShape()
        {
            if (this.AutoShapeType == AutoShapeType.Arc)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        internal void InitializeFormats()
        {
            // The style reference comes first because the fill and line formats wrap its fill and
            // line parts. The 3D format inherits from the parent group's 3D format when there is a
            // parent. Calling this again replaces every format object and drops earlier settings.
            this.styleReference = this.CreateStyleReference();
            FillFormat = new ExtendedFillFormat(this, this.styleReference.FillFormat, null, this);
            this.LineFormat = new LineFormat(this, this.styleReference.LineFormat, null);
            TextFrameBody = new TextFrameAdapter(this, null, null);
            this.ThreeDFormat = new ThreeDFormat(this, this.ParentGroup != null ? this.ParentGroup.ThreeD as ThreeDFormat : null);
            this.shadowFormat = new ShapeShadow(this, null);
            this.glowFormat = new ShapeGlow(this, null);
            this.softEdgeFormat = new ShapeSoftEdge();
            this.reflectionFormat = new ShapeReflection(this, null);
        }

        internal Box ComputeBounds(Box a, Box b)
        {
            // An ungrouped shape only gets the sideways swap from AdjustBoundsForRotation. A shape
            // whose own or parent's model is a relative anchor uses the anchor box as it is.
            if (ParentGroup == null)
            {
                return AdjustBoundsForRotation(a, Rotation);
            }
            if (ShapeModel is RelativeAnchor || ParentGroup != null && ParentGroup.ShapeModel is RelativeAnchor)
            {
                return a;
            }
            // From here the point box b is converted to EMU and walked up the group chain. cy
            // starts true when neither the parent nor this shape is sideways; the first loop pass
            // then breaks at once, and the anchor box a is returned.
            double dc = b.jbd;
            double cq = b.jbe;
            double cr = b.jbf;
            double cs = b.jbg;
            double ct = FormulaDecoder.PointsToEmu(dc);
            double cu = FormulaDecoder.PointsToEmu(cq);
            double cv = FormulaDecoder.PointsToEmu(cr);
            double cw = FormulaDecoder.PointsToEmu(cs);
            Shape2 cx = ParentGroup;
            bool cy = !this.IsSidewaysRotation(cx.Rotation) && !this.IsSidewaysRotation(Rotation);
            // For each ancestor with a container, the EMU box is rescaled while this shape or that
            // ancestor is sideways. At a top-level ancestor the box is shifted by the difference
            // between its point box and its ScreenBounds and scaled by their size ratio. Otherwise
            // it subtracts cz.b.n.j, multiplies by ScaleX/ScaleY (set to the n.i over n.k ratios)
            // and adds cz.b.n.h.
            while (cx != null && ((ShapeGroup)cx).IsTextBoxShape != null)
            {
                GroupContainer cz = ((ShapeGroup)cx).IsTextBoxShape;
                if (!this.IsSidewaysRotation(cx.Rotation) && !this.IsSidewaysRotation(Rotation))
                {
                    cy = true;
                    break;
                }
                else
                {
                    Box da = new Box(cx.Left, cx.Top, cx.Width, cx.Height);
                    if (cz.b.n.j != null)
                    {
                        this.ScaleX = (double)cz.b.n.i.c / cz.b.n.k.c;
                        this.ScaleY = (double)cz.b.n.i.d / cz.b.n.k.d;
                        if (cx.ParentGroup == null)
                        {
                            ct = (ct - FormulaDecoder.PointsToEmu(da.e)) + FormulaDecoder.PointsToEmu(cx.ScreenBounds.e);
                            cu = (cu - FormulaDecoder.PointsToEmu(da.g)) + FormulaDecoder.PointsToEmu(cx.ScreenBounds.g);
                            cv = (cv / FormulaDecoder.PointsToEmu(da.jbf)) * FormulaDecoder.PointsToEmu(cx.ScreenBounds.jbf);
                            cw = (cw / FormulaDecoder.PointsToEmu(da.jbg)) * FormulaDecoder.PointsToEmu(cx.ScreenBounds.jbg);
                        }
                        else
                        {
                            ct = ((ct - cz.b.n.j.c) * ScaleX) + cz.b.n.h.c;
                            cu = ((cu - cz.b.n.j.d) * ScaleY) + cz.b.n.h.d;
                            cv = (cv / cz.b.n.k.c) * cz.b.n.i.c;
                            cw = (cw / cz.b.n.k.d) * cz.b.n.i.d;
                        }
                    }
                }
                cx = cx.ParentGroup;
            }
            // When the walk ends without the break, the converted EMU box goes back to points. The
            // long casts truncate any fractional EMU.
            if (cy)
            {
                return a;
            }
            else
            {
                double dg = FormulaDecoder.EmuToPoints((long)ct);
                cq = FormulaDecoder.EmuToPoints((long)cu);
                cr = FormulaDecoder.EmuToPoints((long)cv);
                cs = FormulaDecoder.EmuToPoints((long)cw);
                return new Box(dg, cq, cr, cs);
            }
        }

        /// <summary>
        /// Maps the four corners through this shape's flips and rotation about its own centre. It
        /// then applies each ancestor group's flips and rotation about that group's ScreenBounds
        /// centre, innermost first, and returns the axis-aligned box around the results. Example:
        /// box (0, 0, 100, 50) turned 90 degrees about (50, 25) maps (0, 0) to (75, -25) and (100,
        /// 50) to (25, 75), giving (25, -25, 50, 100).
        /// </summary>
        internal Box TransformCorners(Box a)
        {
            Shape2 cq = this;
            var cr = new Vector2[4];
            cr[0] = new Vector2((float)a.jbd, (float)a.jbe);
            cr[1] = new Vector2((float)a.jbd, (float)(a.jbe + a.jbg));
            cr[2] = new Vector2((float)(a.jbd + a.jbf), (float)a.jbe);
            cr[3] = new Vector2((float)(a.jbd + a.jbf), (float)(a.jbe + a.jbg));

            Vector2 cs = new Vector2();
            cs.X = (float)(a.jbd + (a.jbf * 0.5));
            cs.Y = (float)(a.jbe + (a.jbg * 0.5));

            if (cq.IsFlippedHorizontal)
            {
                for (int ct = 0; ct < cr.Length; ct++)
                {
                    // x' = -x + 2 * centreX mirrors across the vertical centre line. With centre
                    // 50, x = 10 becomes 90.
                    cr[ct] = Vector2.Transform(cr[ct], new Matrix3x2(-1f, 0, 0f, 1, cs.X * 2, 0));
                }
            }

            if (cq.IsFlippedVertical)
            {
                for (int cu = 0; cu < cr.Length; cu++)
                {
                    cr[cu] = Vector2.Transform(cr[cu], new Matrix3x2(1f, 0, 0f, -1, 0, cs.Y * 2));
                }
            }

            if (cq.Rotation != 0)
            {
                for (int cv = 0; cv < cr.Length; cv++)
                {
                    cr[cv] = Vector2.Transform(cr[cv], Matrix3x2.CreateRotation((float)FormulaDecoder.DegreesToRadians(cq.Rotation), cs));
                }
            }

            while (true)
            {
                if (cq.ParentGroup == null)
                {
                    break;
                }

                cq = cq.ParentGroup;
                Box cw = cq.ScreenBounds;
                Vector2 cx = new Vector2();
                cx.X = (float)(cw.jbd + (cw.jbf * 0.5));
                cx.Y = (float)(cw.jbe + (cw.jbg * 0.5));

                if (cq.IsFlippedHorizontal)
                {
                    for (int cy = 0; cy < cr.Length; cy++)
                    {
                        cr[cy] = Vector2.Transform(cr[cy], new Matrix3x2(-1f, 0, 0f, 1, cx.X * 2, 0));
                    }
                }

                if (cq.IsFlippedVertical)
                {
                    for (int cz = 0; cz < cr.Length; cz++)
                    {
                        cr[cz] = Vector2.Transform(cr[cz], new Matrix3x2(1f, 0, 0f, -1, 0, cx.Y * 2));
                    }
                }

                if (cq.Rotation != 0)
                {
                    for (int da = 0; da < cr.Length; da++)
                    {
                        cr[da] = Vector2.Transform(cr[da], Matrix3x2.CreateRotation((float)FormulaDecoder.DegreesToRadians(cq.Rotation), cx));
                    }
                }
            }

            // The extremes start at the opposite float limits, so the first corner always replaces
            // them.
            float ct_ = float.MaxValue;
            float cu_ = float.MinValue;
            float cv_ = float.MaxValue;
            float cw_ = float.MinValue;
            for (int cx = 0; cx < cr.Length; cx++)
            {
                Vector2 cy = cr[cx];
                if (cy.X < ct_)
                {
                    ct_ = cy.X;
                }
                if (cy.X > cu_)
                {
                    cu_ = cy.X;
                }
                if (cy.Y < cv_)
                {
                    cv_ = cy.Y;
                }
                if (cy.Y > cw_)
                {
                    cw_ = cy.Y;
                }
            }
            double cz_ = ((double)ct_);
            double da_ = ((double)cu_);
            double db = ((double)cv_);
            double dc = ((double)cw_);
            return new Box(cz_, db, da_ - cz_, dc - db);
        }

        /// <summary>
        /// A single flip reverses the turning direction, so the angle becomes 360 - b; for example
        /// 100 becomes 260, which is still sideways. Two flips cancel out. An ungrouped sideways
        /// shape has its width and height swapped about the centre: (0, 0, 100, 50) becomes (25,
        /// -25, 50, 100).
        /// </summary>
        public Box AdjustBoundsForRotation(Box a, double b)
        {
            if (!(this.IsFlippedHorizontal && this.IsFlippedVertical) && (this.IsFlippedHorizontal || this.IsFlippedVertical))
            {
                b = 360 - b;
            }

            if (ParentGroup == null && this.IsSidewaysRotation(b))
            {
                var cq = a.jbe;
                var cr = a.jbf;
                var cs = a.jbg;
                var ct = a.jbd;
                double cu = (ct + (cr * 0.5)) - (cs * 0.5);
                double cw = (cq + (cs * 0.5)) - (cr * 0.5);
                double cv = cs;
                double cx = cr;
                return new Box(cu, cw, cv, cx);
            }
            return a;
        }

        /// <summary>
        /// Both caches are cleared together because RotatedBounds is derived from ScreenBounds.
        /// </summary>
        void ResetBoundsCache()
        {
            this.cachedScreenBounds = null;
            this.cachedRotatedBounds = null;
        }

        internal double ComputeTopEdge()
        {
            double cq = 0d;
            double cr = 0d;
            // TopRow holds a column (the names are crossed: ResolveTopRow walks 16384). When the
            // column is not hidden, the offset is clamped to the cell size cs. It is then scaled by
            // cq, the ratio of the column's Pdf width to cs, so it matches the units of the running
            // total. Otherwise the column adds nothing beyond its start.
            if (!Sheet.IsHiddenAt(TopRow, false))
            {
                var cs = FormulaDecoder.PointsToPixels(Sheet.avf(RenderTarget.Screen, TopRow), -1);
                cq = Sheet.GetColumnWidthInUnits(RenderTarget.Pdf, TopRow, 1, false) / cs;
                cr = Math.Min(this.TopCellOffset, cs);
            }

            return Sheet.GetColumnWidthInUnits(RenderTarget.Pdf, 0, TopRow, false) + (cr * cq);
        }

        /// <summary>
        /// GetRowSum of all entries before LeftColumn, plus the offset clamped to the anchored
        /// entry's size. A hidden entry adds no offset. Example: 60 before, entry size 20 and
        /// offset 25 give 60 + 20 = 80.
        /// </summary>
        internal double ComputeLeftEdge()
        {
            double cq = 0f;
            if (!Sheet.IsHiddenAt(LeftColumn, true))
            {
                cq = Math.Min(Sheet.GetRowSum(LeftColumn, 1, false), this.LeftCellOffset);
            }
            return Sheet.GetRowSum(0, LeftColumn, false) + (cq);
        }

        /// <summary>
        /// Same construction as ComputeTopEdge, applied to BottomRow and BottomCellOffset.
        /// ComputeHeight therefore subtracts two values in the same units.
        /// </summary>
        internal double ComputeBottomEdge()
        {
            double r = 0d;
            double cr = 0d;
            if (!Sheet.IsHiddenAt(BottomRow, false))
            {
                var cs = FormulaDecoder.PointsToPixels(Sheet.avf(RenderTarget.Screen, BottomRow), -1);
                r = Sheet.GetColumnWidthInUnits(RenderTarget.Pdf, BottomRow, 1, false) / cs;
                cr = Math.Min(this.BottomCellOffset, cs);
            }

            return Sheet.GetColumnWidthInUnits(RenderTarget.Pdf, 0, BottomRow, false) + (cr * r);
        }

        /// <summary>
        /// Same construction as ComputeLeftEdge, applied to RightColumn and RightCellOffset, for
        /// ComputeWidth.
        /// </summary>
        internal double ComputeRightEdge()
        {
            double cq = 0f;
            if (!Sheet.IsHiddenAt(RightColumn, true))
            {
                cq = Math.Min(Sheet.GetRowSum(RightColumn, 1, false), this.RightCellOffset);
            }
            return Sheet.GetRowSum(0, RightColumn, false) + (cq);
        }

        internal double ComputeHeight()
        {
            return (this.ComputeBottomEdge() - ComputeTopEdge());
        }

        internal double ComputeWidth()
        {
            return this.ComputeRightEdge() - this.ComputeLeftEdge();
        }

        /// <summary>
        /// Turns points into anchors by walking the size arrays. The span LeftPoints..LeftPoints +
        /// WidthPoints walks a through ResolveTopRow and ResolveBottomRow, and the span
        /// TopPoints..TopPoints + HeightPoints walks b through the column resolvers. RecalculateAll
        /// then rebuilds the point fields from the new anchors, so the stored points match the
        /// sheet's own measurements.
        /// </summary>
        internal void RecomputeAnchors(AnchorCollection<double> a, AnchorCollection<double> b)
        {
            this.ResolveTopRow(LeftPoints, a);
            this.ResolveBottomRow(LeftPoints + WidthPoints, a);
            this.ResolveLeftColumn(TopPoints, b);
            this.ResolveRightColumn(TopPoints + HeightPoints, b);
            this.RecalculateAll();
        }

        /// <summary>
        /// Sums the positive entries of a before RightColumn, then adds the in-cell offset
        /// converted with PixelsToPoints. Zero or negative entries add nothing. Example: entries
        /// 10, 0, 15 with RightColumn 3 and a zero offset give 25.
        /// </summary>
        internal double SumColumnWidthsToRightEdge(AnchorCollection<double> a)
        {
            double cq = 0;
            for (int cr = 0; cr < this.RightColumn; cr++)
            {
                var cs = a.GetValue(cr);
                if (cs > 0)
                {
                    cq += (double)cs;
                }
            }
            cq += FormulaDecoder.PixelsToPoints(this.RightCellOffset);
            return cq;
        }

        /// <summary>
        /// Same sum as SumColumnWidthsToRightEdge, taken up to LeftColumn with LeftCellOffset.
        /// </summary>
        internal double SumColumnWidthsToLeft(AnchorCollection<double> a)
        {
            double cq = 0;
            for (int cr = 0; cr < this.LeftColumn; cr++)
            {
                var cs = a.GetValue(cr);
                if (cs > 0)
                {
                    cq += (double)cs;
                }
            }
            cq += FormulaDecoder.PixelsToPoints(this.LeftCellOffset);
            return cq;
        }

        /// <summary>
        /// Same sum taken up to TopRow with TopCellOffset.
        /// </summary>
        internal double SumRowHeightsToTop(AnchorCollection<double> a)
        {
            double cq = 0;
            for (int cr = 0; cr < this.TopRow; cr++)
            {
                var cs = a.GetValue(cr);
                if (cs > 0)
                {
                    cq += (double)cs;
                }
            }
            cq += FormulaDecoder.PixelsToPoints(this.TopCellOffset);
            return cq;
        }

        /// <summary>
        /// Same sum taken up to BottomRow with BottomCellOffset.
        /// </summary>
        internal double SumRowHeightsToBottom(AnchorCollection<double> a)
        {
            double cq = 0;
            for (int cr = 0; cr < this.BottomRow; cr++)
            {
                var cs = a.GetValue(cr);
                if (cs > 0)
                {
                    cq += (double)cs;
                }
            }
            cq += FormulaDecoder.PixelsToPoints(this.BottomCellOffset);
            return cq;
        }

        /// <summary>
        /// Subtracts each positive entry of b from a until a goes negative. That index becomes
        /// TopRow, and the remainder inside the entry (a + cr) becomes the offset after
        /// PointsToPixels. Example: entries 10, 0, 15 with a = 18 leave 8 after entry 0, skip entry
        /// 1 and reach -7 at entry 2, so TopRow = 2 with the offset taken from 8. A = 10 lands at
        /// offset 0 of the next positive entry. If a outruns the first 16384 entries, the anchor is
        /// left unchanged.
        /// </summary>
        protected void ResolveTopRow(double a, AnchorCollection<double> b)
        {
            for (int cq = 0; cq < 16384; cq++)
            {
                double cr = b.GetValue(cq);
                if (cr <= 0)
                {
                    continue;
                }
                a -= cr;
                if (a < 0)
                {
                    this.TopRow = cq;
                    this.TopCellOffset = FormulaDecoder.PointsToPixels(a + cr, -1);
                    return;
                }
            }
        }

        /// <summary>
        /// Same walk as ResolveTopRow, writing BottomRow and BottomCellOffset.
        /// </summary>
        protected void ResolveBottomRow(double a, AnchorCollection<double> b)
        {
            for (int cq = 0; cq < 16384; cq++)
            {
                double cr = b.GetValue(cq);
                if (cr <= 0)
                {
                    continue;
                }
                a -= cr;
                if (a < 0)
                {
                    this.BottomRow = cq;
                    this.BottomCellOffset = FormulaDecoder.PointsToPixels(a + cr, -1);
                    return;
                }
            }
        }

        /// <summary>
        /// Same walk over up to 1048576 entries, writing RightColumn and RightCellOffset.
        /// </summary>
        protected void ResolveRightColumn(double a, AnchorCollection<double> b)
        {
            for (int cq = 0; cq < 1048576; cq++)
            {
                double cr = b.GetValue(cq);
                if (cr <= 0)
                {
                    continue;
                }
                a -= cr;
                if (a < 0)
                {
                    this.RightColumn = cq;
                    this.RightCellOffset = FormulaDecoder.PointsToPixels(a + cr, -1);
                    return;
                }
            }
        }

        /// <summary>
        /// Same walk over up to 1048576 entries, writing LeftColumn and LeftCellOffset. Assigning
        /// through the property also clears IsCellAnchorDirty.
        /// </summary>
        protected void ResolveLeftColumn(double a, AnchorCollection<double> b)
        {
            for (int cq = 0; cq < 1048576; cq++)
            {
                double cr = b.GetValue(cq);
                if (cr <= 0)
                {
                    continue;
                }
                a -= cr;
                if (a < 0)
                {
                    this.LeftColumn = cq;
                    this.LeftCellOffset = FormulaDecoder.PointsToPixels(a + cr, -1);
                    return;
                }
            }
        }

        /// <summary>
        /// Appends _1, _2, and so on until the name is not in the sheet's aak set, then records the
        /// result so later calls skip it. Example: with "Rect" and "Rect_1" taken, the result is
        /// "Rect_2".
        /// </summary>
        public string MakeUniqueName(string a)
        {
            var cq = OwnerSheet.aak;
            var cr = a;
            int cs = 0;
            while (cq.Contains(cr))
            {
                cs++;
                cr = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", a, cs);
            }
            cq.Add(cr);
            return cr;
        }

        /// <summary>
        /// Reads the raw fields, not the *InPoints getters, so current values must already be
        /// stored. The setters that call it write them first.
        /// </summary>
        internal void UpdateAnchor()
        {
            this.UpdateAnchorFromBounds(this.TopPoints, this.LeftPoints, this.HeightPoints, this.WidthPoints);
        }

        internal void UpdateAnchorFromBounds(double top, double left, double height, double width)
        {
            this.SetTopLeftCell(top, left);
            this.SetBottomRightCell(top + height, left + width);
        }

        internal virtual void RecalculateBottomRight()
        {
            this.SetBottomRightCell(this.TopInPoints + this.HeightPoints, this.LeftInPoints + this.WidthPoints);
        }

        internal void ApplyTopLeftAnchor()
        {
            this.SetTopLeftCell(this.TopPoints, this.LeftPoints);
        }

        /// <summary>
        /// The host's ahw and ahx lookups turn a point into an index and write the in-cell offset
        /// straight into the offset field. For a sideways shape, a and b are ignored. The corner is
        /// taken instead from rotating the current top-left 90 degrees about the box centre, since
        /// the anchor follows the on-screen box. Both bounds caches are reset and the range flag is
        /// cleared.
        /// </summary>
        internal void SetBottomRightCell(double a, double b)
        {
            if (Sheet == null)
            {
                return;
            }

            double cq = a;
            double cr = b;
            if (IsQuarterTurn(RotationAngle))
            {
                double cs = this.LeftInPoints;
                double ct = this.TopInPoints;
                double cu = this.HeightInPoints;
                double cv = this.WidthInPoints;
                Box cw = RotatePoint(cs, ct, cs + (cv * 0.5), ct + (cu * 0.5), 90.0);
                cq = cw.g;
                cr = cw.e + cu;
            }
            this.RightColumnIndex = this.Sheet.ahw(cq, RenderTarget.Screen, out this.RightCellOffset);
            this.BottomRowIndex = this.Sheet.ahx(cr, RenderTarget.Screen, out this.BottomCellOffset);

            this.ResetBoundsCache();
            this.IsCellRangeDirty = false;
        }

        /// <summary>
        /// Top-left counterpart of SetBottomRightCell. It uses the same 90-degree rotation for
        /// sideways shapes and clears IsCellAnchorDirty.
        /// </summary>
        internal void SetTopLeftCell(double a, double b)
        {
            if (Sheet == null)
            {
                return;
            }

            double cq = a;
            double cr = b;
            if (IsQuarterTurn(RotationAngle))
            {
                double cs = this.LeftInPoints;
                double ct = this.TopInPoints;
                double cu = this.HeightInPoints;
                double cv = this.WidthInPoints;
                Box cw = RotatePoint(cs, ct, cs + (cv * 0.5), ct + (cu * 0.5), 90.0);
                cr = cw.e;
                cq = cw.g - cv;
            }
            this.LeftColumnIndex = this.Sheet.ahw(cq, RenderTarget.Screen, out this.LeftCellOffset);
            this.TopRowIndex = this.Sheet.ahx(cr, RenderTarget.Screen, out this.TopCellOffset);

            this.ResetBoundsCache();
            this.IsCellAnchorDirty = false;
        }

        /// <summary>
        /// Converts the top-left anchor back to points: the ColumnToPoints value is stored in
        /// TopPoints and the RowToPoints value in LeftPoints. The far edges come from the stored
        /// sizes when size is current and the shape is upright, otherwise from the bottom-right
        /// anchor. For a sideways shape the box is turned 270 degrees about its centre, undoing the
        /// 90 degrees used when the anchors were set.
        /// </summary>
        internal virtual void RecalculatePositionFromAnchors()
        {
            if (Sheet == null)
            {
                return;
            }

            double cq = this.ColumnToPoints(LeftColumnIndex, LeftCellOffset);
            double cr = this.RowToPoints(TopRowIndex, TopCellOffset);
            double cs, ct;
            bool cu = IsQuarterTurn(RotationAngle);
            if (!IsSizeDirty && !cu)
            {
                cs = cq + HeightPoints;
                ct = cr + WidthPoints;
            }
            else
            {
                cs = this.ColumnToPoints(RightColumnIndex, RightCellOffset);
                ct = this.RowToPoints(BottomRowIndex, BottomCellOffset);
            }

            if (cu)
            {
                Box cv = RotatePoint(cr, cq, (cr + ct) * 0.5, (cq + cs) * 0.5, 270);
                cr = cv.jbd - (cs - cq);
                cq = cv.jbe;
            }

            this.TopPoints = cq;
            this.LeftPoints = cr;

            this.ResetBoundsCache();
            this.IsPositionDirty = false;
        }

        /// <summary>
        /// Start of entry a from GetRowSum, plus the offset clamped to that entry's size. A
        /// zero-size entry ignores the offset. Example: 45 before, entry size 15 and offset 20 give
        /// 45 + 15 = 60.
        /// </summary>
        internal double ColumnToPoints(int a, double b)
        {
            double cq = this.Sheet.GetRowSum(0, a, false);
            double cr = this.Sheet.GetRowSum(a, 1, false);
            if (cr > 0f)
            {
                cq += Math.Min(b, cr);
            }

            return cq;
        }

        /// <summary>
        /// Both the avf total and the entry size pass through PointsToPixels before the offset is
        /// clamped and added, so the offset is compared in the same units as the stored cell
        /// offsets.
        /// </summary>
        internal double RowToPoints(int a, double b)
        {
            double cq = FormulaDecoder.PointsToPixels(this.Sheet.avf(RenderTarget.Screen, 0, a), -1);
            double cr = this.Sheet.avf(RenderTarget.Screen, a, 1);
            if (cr > 0f)
            {
                double cs = FormulaDecoder.PointsToPixels(cr, -1);
                cq += Math.Min(b, cs);
            }

            return cq;
        }

        /// <summary>
        /// Position goes before size because size is measured from the freshly stored TopPoints and
        /// LeftPoints.
        /// </summary>
        internal virtual void RecalculateAll()
        {
            RecalculatePositionFromAnchors();
            RecalculateSizeFromAnchors();
        }

        /// <summary>
        /// Measures the anchor box and stores its extents as absolute differences from TopPoints
        /// and LeftPoints, which must already be current. RecalculateAll and the getters refresh
        /// position first. Math.Abs keeps the sizes non-negative even if a far edge computes before
        /// the start.
        /// </summary>
        internal virtual void RecalculateSizeFromAnchors()
        {
            if (Sheet == null)
            {
                return;
            }

            double cq = this.ColumnToPoints(LeftColumnIndex, LeftCellOffset);
            double cr = this.RowToPoints(TopRowIndex, TopCellOffset);
            double cs = this.ColumnToPoints(this.RightColumnIndex, this.RightCellOffset);
            double ct = this.RowToPoints(this.BottomRowIndex, this.BottomCellOffset);

            if (IsQuarterTurn(this.RotationAngle))
            {
                Box cu = RotatePoint(ct, cs, (cr + ct) * 0.5, (cq + cs) * 0.5, 270.0);
                ct = cu.jbd + (cs - cq);
                cs = cu.jbe;
            }

            this.HeightPoints = Math.Abs(cs - this.TopPoints);
            this.WidthPoints = Math.Abs(ct - this.LeftPoints);

            this.ResetBoundsCache();
            this.IsSizeDirty = false;
        }

        /// <summary>
        /// Handles whole-row deletions (ColumnCount == int.MaxValue) and whole-column deletions
        /// (RowCount == int.MaxValue); any other range is ignored. Changes go through the anchor
        /// properties, which may first refresh a stale anchor and then mark it current. Both bounds
        /// caches are reset at the end.
        /// </summary>
        internal virtual void AdjustForDeletedRanges(List<RenderArea> a, Placement b)
        {
            foreach (var cr in a)
            {
                if (cr.ColumnCount == int.MaxValue)
                {
                    // A block with o at or before TopRow whose q - 1 is above TopRow shifts the
                    // whole shape by RowCount. For example, o = 3, q = 6 and RowCount 3 move rows
                    // 10..15 to 7..12. If q - 1 falls inside the shape, the top snaps to FirstRow
                    // with zero offset and only the bottom shifts.
                    if (cr.o <= this.TopRow)
                    {
                        if (cr.q - 1 < this.TopRow)
                        {
                            this.TopRow = this.TopRow - cr.RowCount;
                            this.BottomRow = this.BottomRow - cr.RowCount;
                        }
                        else if (cr.q - 1 >= this.TopRow && cr.q - 1 < this.BottomRow)
                        {
                            this.TopRow = cr.FirstRow;
                            this.TopCellOffset = 0f;
                            this.BottomRow = this.BottomRow - cr.RowCount;
                        }
                    }
                    else if (b == Placement.MoveAndSize && cr.o > this.TopRow && cr.o <= this.BottomRow)
                    {
                        // A block starting inside the shape changes it only for MoveAndSize. If q
                        // - 1 is before BottomRow, RowCount is subtracted from the bottom;
                        // otherwise the bottom is pinned at o with zero offset.
                        if (cr.q - 1 < this.BottomRow)
                        {
                            this.BottomRow = this.BottomRow - cr.RowCount;
                        }
                        else
                        {
                            this.BottomRow = cr.o;
                            this.BottomCellOffset = 0f;
                        }
                    }
                }
                else if (cr.RowCount == int.MaxValue)
                {
                    // Column deletions follow the same rules, using p, r, LeftColumn and
                    // RightColumn.
                    if (cr.p <= this.LeftColumn)
                    {
                        if (cr.r - 1 < this.LeftColumn)
                        {
                            this.LeftColumn = this.LeftColumn - cr.ColumnCount;
                            this.RightColumn = this.RightColumn - cr.ColumnCount;
                        }
                        else if (cr.r - 1 >= this.LeftColumn && cr.r - 1 < this.RightColumn)
                        {
                            this.LeftColumn = cr.FirstColumn;
                            this.LeftCellOffset = 0f;
                            this.RightColumn = this.RightColumn - cr.ColumnCount;
                        }
                    }
                    else if (b == Placement.MoveAndSize && cr.p > this.LeftColumn && cr.p <= this.RightColumn)
                    {
                        if (cr.r - 1 < this.RightColumn)
                        {
                            this.RightColumn = this.RightColumn - cr.ColumnCount;
                        }
                        else
                        {
                            this.RightColumn = cr.p;
                            this.RightCellOffset = 0f;
                        }
                    }
                }
            }

            ResetBoundsCache();
        }

        /// <summary>
        /// Whole-row and whole-column insertions. An insertion at or before the start moves the
        /// shape, and one inside it stretches the far edge for MoveAndSize only. Example: 2 rows at
        /// FirstRow 5 move a shape on rows 5..8 to 7..10. At FirstRow 6 with MoveAndSize the shape
        /// becomes 5..10; with Move it stays put.
        /// </summary>
        internal virtual void AdjustForInsertedRanges(List<RenderArea> a, Placement b)
        {
            foreach (var cr in a)
            {
                if (cr.ColumnCount == int.MaxValue)
                {
                    if (cr.FirstRow <= this.TopRow)
                    {
                        this.TopRow = this.TopRow + cr.RowCount;
                        this.BottomRow = this.BottomRow + cr.RowCount;
                    }
                    else if (b == Placement.MoveAndSize && cr.FirstRow > this.TopRow && cr.FirstRow <= this.BottomRow)
                    {
                        this.BottomRow = this.BottomRow + cr.RowCount;
                    }
                }
                else if (cr.RowCount == int.MaxValue)
                {
                    if (cr.FirstColumn <= this.LeftColumn)
                    {
                        this.LeftColumn = this.LeftColumn + cr.ColumnCount;
                        this.RightColumn = this.RightColumn + cr.ColumnCount;
                    }
                    else if (b == Placement.MoveAndSize && cr.FirstColumn > this.LeftColumn && cr.FirstColumn <= this.RightColumn)
                    {
                        this.RightColumn = this.RightColumn + cr.ColumnCount;
                    }
                }
            }

            ResetBoundsCache();
        }

        /// <summary>
        /// With b true, rows shift by RowCount only when the block's columns cover the shape
        /// (FirstColumn at or before LeftColumnIndex and r beyond RightColumnIndex). With b false,
        /// columns shift only when the block's rows cover it. The raw index fields are edited
        /// directly, so no lazy anchor refresh runs and the dirty flags are left as they were.
        /// </summary>
        internal virtual void ShiftForInsert(RenderArea a, bool b, Placement c)
        {
            if (b)
            {
                if (a.FirstColumn <= this.LeftColumnIndex && a.r > this.RightColumnIndex)
                {
                    if (a.FirstRow <= this.TopRowIndex)
                    {
                        this.TopRowIndex = this.TopRowIndex + a.RowCount;
                        this.BottomRowIndex = this.BottomRowIndex + a.RowCount;
                    }
                    else if (c == Placement.MoveAndSize && a.FirstRow > this.TopRowIndex && a.FirstRow <= this.BottomRowIndex)
                    {
                        this.BottomRowIndex = this.BottomRowIndex + a.RowCount;
                    }
                }
            }
            else
            {
                if (a.FirstRow <= this.TopRowIndex && a.q > this.BottomRowIndex)
                {
                    if (a.FirstColumn <= this.LeftColumnIndex)
                    {
                        this.LeftColumnIndex = this.LeftColumnIndex + a.ColumnCount;
                        this.RightColumnIndex = this.RightColumnIndex + a.ColumnCount;
                    }
                    else if (c == Placement.MoveAndSize && a.FirstColumn > this.LeftColumnIndex && a.FirstColumn <= this.RightColumnIndex)
                    {
                        this.RightColumnIndex = this.RightColumnIndex + a.ColumnCount;
                    }
                }
            }
            this.ResetBoundsCache();
        }

        /// <summary>
        /// Applies the deletion rules of AdjustForDeletedRanges to the raw index fields, under the
        /// same covering condition as ShiftForInsert.
        /// </summary>
        internal virtual void ShiftForDelete(RenderArea a, bool b, Placement c)
        {
            if (b)
            {
                if (a.FirstColumn <= this.LeftColumnIndex && a.r > this.RightColumnIndex)
                {
                    if (a.o <= this.TopRowIndex)
                    {
                        if (a.q - 1 < this.TopRowIndex)
                        {
                            this.TopRowIndex = this.TopRowIndex - a.RowCount;
                            this.BottomRowIndex = this.BottomRowIndex - a.RowCount;
                        }
                        else if (a.q - 1 >= this.TopRowIndex && a.q - 1 < this.BottomRowIndex)
                        {
                            this.TopRowIndex = a.FirstRow;
                            this.TopCellOffset = 0f;
                            this.BottomRowIndex = this.BottomRowIndex - a.RowCount;
                        }
                    }
                    else if (c == Placement.MoveAndSize && a.o > this.TopRowIndex && a.o <= this.BottomRowIndex)
                    {
                        if (a.q - 1 < this.BottomRowIndex)
                        {
                            this.BottomRowIndex = this.BottomRowIndex - a.RowCount;
                        }
                        else
                        {
                            this.BottomRowIndex = a.o;
                            this.BottomCellOffset = 0f;
                        }
                    }
                }
            }
            else
            {
                if (a.FirstRow <= this.TopRowIndex && a.q > this.BottomRowIndex)
                {
                    if (a.p <= this.LeftColumnIndex)
                    {
                        if (a.r - 1 < this.LeftColumnIndex)
                        {
                            this.LeftColumnIndex = this.LeftColumnIndex - a.ColumnCount;
                            this.RightColumnIndex = this.RightColumnIndex - a.ColumnCount;
                        }
                        else if (a.r - 1 >= this.LeftColumnIndex && a.r - 1 < this.RightColumnIndex)
                        {
                            this.LeftColumnIndex = a.FirstColumn;
                            this.LeftCellOffset = 0f;
                            this.RightColumnIndex = this.RightColumnIndex - a.ColumnCount;
                        }
                    }
                    else if (c == Placement.MoveAndSize && a.p > this.LeftColumnIndex && a.p <= this.RightColumnIndex)
                    {
                        if (a.r - 1 < this.RightColumnIndex)
                        {
                            this.RightColumnIndex = this.RightColumnIndex - a.ColumnCount;
                        }
                        else
                        {
                            this.RightColumnIndex = a.p;
                            this.RightCellOffset = 0f;
                        }
                    }
                }
            }

            this.ResetBoundsCache();
        }

        protected virtual void ThrowIfNameTaken(string a)
        {
            // Throws ArgumentException naming the shape and the sheet when IsNameAvailable rejects
            // a.
            if (!this.IsNameAvailable(a))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, ResourceStrings.ExceptionInvalidArgumentDuplicateName2, "shape", a, this.Sheet.Name));
            }
        }

        /// <summary>
        /// A shape without a sheet accepts any name. Picture shapes are checked against
        /// DrawingGroup.SeriesNames and other shapes against the sheet's ShapeNameList. A null list
        /// accepts the name.
        /// </summary>
        protected bool IsNameAvailable(string a)
        {
            if (this.Sheet == null)
            {
                return true;
            }

            List<string> cq = null;
            if (IsPictureShape)
            {
                cq = this.DrawingGroup.SeriesNames;
            }
            else
            {
                cq = this.Sheet.Shapes.ShapeNameList;
            }

            if (cq != null
                && cq.Contains(a))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the shape's 1-based position in Sheet.Shapes by name, so a shape sharing its name
        /// with an earlier one reports that earlier position. Returns 0 when no name matches.
        /// </summary>
        int GetShapeIndex()
        {
            for (int cq = 0; cq < Sheet.Shapes.Count; cq++)
            {
                if (this.NameValue == Sheet.Shapes[cq].Name)
                {
                    return cq + 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Picks the geometry whose guides seed the adjustments. A connector uses the preset for
        /// its connector kind, a GenericShape with no AutoShapeType uses its own geometry, and
        /// everything else uses the AutoShapeType preset. The existing AdjustmentList object is
        /// reused; with no guides its values become an empty list.
        /// </summary>
        void LoadAdjustments()
        {
            CustomGeometry cq = new CustomGeometry();
            if (this.Connector)
            {
                PresetShapeType cs = LineDashConverter.ToConnectorPreset(((TextBoxShape)this).ConnectorFormat.Kind, ((TextBoxShape)this).ConnectorKind);
                cq = PresetGeometryDefaults.Default.ForPreset(cs);
            }
            else if (this.AutoShapeType == AutoShapeType.None && this is GenericShape cu)
            {
                cq = cu.OwnGeometry;
            }
            else
            {
                cq = PresetGeometryDefaults.Default.ForAutoShape(this.AutoShapeType);
            }
            List<ShapeGuide> cr = null;
            if (cq != null && cq.g != null)
            {
                cr = cq.g.c;
            }

            if (this.adjustments == null)
            {
                this.adjustments = new AdjustmentList();
            }

            if (cr != null)
            {
                ParseAdjustments(this.adjustments, cr);
            }
            else
            {
                this.adjustments.c = new List<double>();
            }
        }

        /// <summary>
        /// Each guide formula must be two space-separated tokens such as "val 50000". The second
        /// token is parsed with the invariant culture and divided by 60000 for angle adjustments or
        /// 100000 otherwise, so 50000 gives 0.5 and an angle 5400000 gives 90. A guide with another
        /// token count adds no value, but its name is still recorded.
        /// </summary>
        void ParseAdjustments(AdjustmentList a, List<ShapeGuide> b)
        {
            List<double> cq = new List<double>();
            List<string> cr = new List<string>();
            for (int cs = 0; cs < b.Count; cs++)
            {
                string[] ct = b[cs].d.Split(' ');
                int cu = (LineDashConverter.IsAngleAdjustment(ShapeGeometry, cs) ? 60000 : 100000);
                if (ct.Length == 2)
                {
                    double cv = (double)double.Parse(ct[1], CultureInfo.InvariantCulture) / cu;
                    cq.Add(cv);
                }
                cr.Add(b[cs].c);
            }
            a.c = cq;
            a.d = cr;
        }

        protected virtual FormatBase CreateStyleReference()
        {
            return new FormatBase(this, 1, 2, 0);
        }

        /// <summary>
        /// Returns true for the first range whose p and o are at or before the top-left cell's aac
        /// and aad and whose r and q lie beyond the bottom-right cell's. A shape lacking either
        /// cell never matches, and an empty sequence gives false.
        /// </summary>
        internal virtual bool IntersectsAnyRange(IEnumerable<RenderArea> a)
        {
            foreach (var cr in a)
            {
                if (this.TopLeftCell != null && cr.p <= this.TopLeftCell.aac && cr.o <= this.TopLeftCell.aad && this.BottomRightCell != null && cr.r > this.BottomRightCell.aac && cr.q > this.BottomRightCell.aad)
                {
                    return true;
                }
            }

            return false;
        }

        protected virtual void OnDeleted()
        {
        }

        /// <summary>
        /// Stores the model and reads its anchor. The kind of anchor decides whether the cell
        /// anchors or the point fields are read directly, and the dirty flags mark the other side
        /// for lazy recomputation. The flags shared by every anchor kind, and the locks, are read
        /// at the end.
        /// </summary>
        public virtual void LoadFromModel(OOModels.DrawingAnchor a, RenderContext b)
        {
            this.ShapeModel = a;
            if (this.ShapeModel == null)
            {
                return;
            }

            // Two-cell anchor: both markers are copied and placement comes from the edit-as value.
            // The points are left stale so they are rebuilt from the anchors on first read.
            if (this.ShapeModel is AnchorBase)
            {
                AnchorBase cq = (AnchorBase)this.ShapeModel;
                this.ApplyTwoCellAnchor(cq);
                this.PlacementMode = LineDashConverter.ToPlacement(cq.f);
                this.IsSizeDirty = true;
                this.IsPositionDirty = true;
            }
            else if (this.ShapeModel is OneCellAnchorShape)
            {
                // One-cell anchor: the far corner is derived from the extent, and the placement is
                // fixed to Move.
                OneCellAnchorShape cr = (OneCellAnchorShape)this.ShapeModel;
                this.ApplyOneCellAnchor(cr);
                this.IsPositionDirty = true;
                this.IsSizeDirty = true;
                this.PlacementMode = Placement.Move;
            }
            else if (this.ShapeModel is AbsoluteAnchorShape)
            {
                // When OwnerSheet.zi is set, the shape is flagged as a text box, which makes
                // BuildModel write a fixed origin and the default canvas extent. Absolute points
                // are read as is, and the cell anchors are left stale for lazy recomputation.
                if (OwnerSheet.zi)
                {
                    this.textBoxShape = true;
                }
                AbsoluteAnchorShape cs = (AbsoluteAnchorShape)this.ShapeModel;
                if (cs.a != null)
                {
                    this.TopPoints = FormulaDecoder.EmuToPoints(cs.a.d);
                    this.LeftPoints = FormulaDecoder.EmuToPoints(cs.a.c);
                    this.LeftCellOffset = 0f;
                    this.TopCellOffset = 0f;
                }

                if (cs.b != null)
                {
                    this.WidthPoints = FormulaDecoder.EmuToPoints(cs.b.c);
                    this.HeightPoints = FormulaDecoder.EmuToPoints(cs.b.d);
                }

                this.PlacementMode = Placement.FreeFloating;

                this.IsCellAnchorDirty = true;
                this.IsCellRangeDirty = true;
            }
            else if (this.ShapeModel is RelativeAnchor)
            {
                // Relative anchor: fractions of the container (or default canvas) size, minus the
                // 4-point inset. Example: a fraction of 0.25 on a 400-point container gives 100 -
                // 4 = 96. Width and height are the differences of the two fractions times the
                // size, with no inset.
                RelativeAnchor ct = this.ShapeModel as RelativeAnchor;
                double cu = this.DrawingGroup.Container == null ? FormulaDecoder.EmuToPoints(Shape2.DefaultCanvasWidthEmu) : this.DrawingGroup.Container.Width;
                double cv = this.DrawingGroup.Container == null ? FormulaDecoder.EmuToPoints(Shape2.DefaultCanvasHeightEmu) : this.DrawingGroup.Container.Height;
                if (ct.c != null)
                {
                    this.LeftPoints = (ct.c.c * cu) - ((Shape2.HorizontalInset + Shape2.VerticalInset) * 0.5);
                    this.TopPoints = (ct.c.d * cv) - ((Shape2.HorizontalInset + Shape2.VerticalInset) * 0.5);
                }
                if (ct.d != null)
                {
                    this.WidthPoints = (ct.d.c - ct.c.c) * cu;
                    this.HeightPoints = (ct.d.d - ct.c.d) * cv;
                }
            }

            // These flags apply to every anchor kind, and the lock settings are read from the
            // model's x options.
            this.MoveWithCells = this.ShapeModel.m;
            this.SizeWithCells = this.ShapeModel.n;
            this.JsonData = this.ShapeModel.q;
            this.ExtensionData = this.ShapeModel.r;
            this.PrintFlag = this.ShapeModel.o;
            this.TransparentFlag = this.ShapeModel.p;
            this.LoadLocks(this.ShapeModel.x);
        }

        internal void LoadPlaceholderFormula(OOModels.DrawingAnchor a)
        {
            if (a == null)
            {
                return;
            }

            this.LoadFormulaFromModel(a.a);
        }

        internal void LoadFormulaFromModel(GroupNode a)
        {
            if (a == null)
            {
                return;
            }
            // The cast requires a shape (sp) node. The link is created only while calculation is
            // enabled, so formulas loaded with calculation off are not kept here.
            string cq = ((ShapeBody)a).p;
            if (!string.IsNullOrEmpty(cq)
                && this.Sheet.Workbook.EnableCalculation)
            {
                this.FormulaCell = CreateFormulaLink(cq);
            }
        }

        /// <summary>
        /// Reads the from-marker and the extent. ct is the ColumnToPoints start plus the second
        /// extent value, and cu is the RowToPoints start plus the first. ahw and ahx turn those
        /// into the right and bottom anchors. The point fields are not written, so callers mark
        /// them dirty.
        /// </summary>
        protected void ApplyOneCellAnchor(OneCellAnchorShape a)
        {
            this.LeftColumnIndex = a.b.g;
            this.LeftCellOffset = FormulaDecoder.EmuToPoints(a.b.h);
            this.TopRowIndex = a.b.e;
            this.TopCellOffset = FormulaDecoder.EmuToPoints(a.b.f);

            double cq = FormulaDecoder.EmuToPoints(a.d.c);
            double cr = FormulaDecoder.EmuToPoints(a.d.d);

            double cs = this.ColumnToPoints(LeftColumnIndex, LeftCellOffset);
            double cv = this.RowToPoints(TopRowIndex, TopCellOffset);
            double ct = cs + cr;
            double cu = cv + cq;
            this.RightColumnIndex = this.Sheet.ahw(ct, RenderTarget.Screen, out this.RightCellOffset);
            this.BottomRowIndex = this.Sheet.ahx(cu, RenderTarget.Screen, out this.BottomCellOffset);
        }

        /// <summary>
        /// Copies both markers as they are and converts the offsets with EmuToPoints. The point
        /// fields are untouched, so callers set the dirty flags.
        /// </summary>
        protected void ApplyTwoCellAnchor(AnchorBase a)
        {
            this.LeftColumnIndex = a.c.g;
            this.LeftCellOffset = FormulaDecoder.EmuToPoints(a.c.h);
            this.TopRowIndex = a.c.e;
            this.TopCellOffset = FormulaDecoder.EmuToPoints(a.c.f);
            this.RightColumnIndex = a.e.g;
            this.RightCellOffset = FormulaDecoder.EmuToPoints(a.e.h);
            this.BottomRowIndex = a.e.e;
            this.BottomCellOffset = FormulaDecoder.EmuToPoints(a.e.f);
        }

        public virtual OOModels.DrawingAnchor BuildModel(RenderContext a, bool b = true)
        {
            OOModels.DrawingAnchor cq = null;
            // With b true, the shape's own model is updated in place and returned. With b false,
            // which CopyTo uses, a fresh instance of the same anchor type is made, so the copy
            // never shares it.
            if (b && this.ShapeModel != null)
            {
                cq = this.ShapeModel;
            }
            else if (this.ShapeModel != null)
            {
                if (this.ShapeModel is RelativeAnchor)
                {
                    cq = new RelativeAnchor();
                }
                else if (this.ShapeModel is AbsoluteAnchor)
                {
                    cq = new AbsoluteAnchor();
                }
                else if (this.ShapeModel is AnchorBase)
                {
                    cq = new AnchorBase();
                }
                else if (this.ShapeModel is OneCellAnchorShape)
                {
                    cq = new OneCellAnchorShape();
                }
                else if (this.ShapeModel is AbsoluteAnchorShape)
                {
                    cq = new AbsoluteAnchorShape();
                }
            }
            else
            {
                // With no model, the anchor kind comes from the flags: a picture shape gets a
                // relative anchor, a text box an absolute one, a linked picture an
                // AlternateTwoCellAnchor, and anything else a two-cell anchor.
                if (pictureShape)
                {
                    cq = new RelativeAnchor();
                }
                else if (textBoxShape)
                {
                    cq = new AbsoluteAnchorShape();
                }
                else if (IsLinkedPicture)
                {
                    cq = new AlternateTwoCellAnchor();
                }
                else
                {
                    cq = new AnchorBase();
                }
            }
            if (cq is AnchorBase)
            {
                AnchorBase cr = (AnchorBase)cq;
                this.WriteTwoCellAnchor(cr);
            }
            else if (cq is OneCellAnchorShape)
            {
                OneCellAnchorShape cs = (OneCellAnchorShape)cq;
                this.WriteOneCellAnchor(cs);
            }
            else if (cq is AbsoluteAnchorShape)
            {
                // A text box is written at origin 0,0 with the default canvas extent. Other
                // absolute anchors write the current points, refreshed through the *InPoints
                // getters.
                if (this.IsTextBoxShape)
                {
                    ((AbsoluteAnchorShape)cq).a = new PointOffset() { c = 0, d = 0 };
                    ((AbsoluteAnchorShape)cq).b = new SizeExtent() { c = Shape2.DefaultCanvasWidthEmu, d = Shape2.DefaultCanvasHeightEmu };
                }
                else
                {
                    ((AbsoluteAnchorShape)cq).a = new PointOffset() { c = FormulaDecoder.PointsToEmu(this.LeftInPoints), d = FormulaDecoder.PointsToEmu(this.TopInPoints) };
                    ((AbsoluteAnchorShape)cq).b = new SizeExtent() { c = FormulaDecoder.PointsToEmu(this.WidthInPoints), d = FormulaDecoder.PointsToEmu(this.HeightInPoints) };
                }
            }
            else if (cq is RelativeAnchor)
            {
                // Inverse of the read in LoadFromModel: the inset is added back before dividing,
                // and each fraction is clamped to [0, 1]. Example: LeftPoints 96 on a 400-point
                // container gives (96 + 4) / 400 = 0.25, while 500 gives 1.26, clamped to 1.
                double cu = this.DrawingGroup.Container == null ? FormulaDecoder.EmuToPoints(Shape2.DefaultCanvasWidthEmu) : this.DrawingGroup.Container.Width;
                double cv = this.DrawingGroup.Container == null ? FormulaDecoder.EmuToPoints(Shape2.DefaultCanvasHeightEmu) : this.DrawingGroup.Container.Height;
                double cw = ((this.LeftPoints) + ((Shape2.HorizontalInset + Shape2.VerticalInset) * 0.5)) / cu;
                cw = cw < 1f ? (cw > 0f ? cw : 0f) : 1f;
                double cr = ((this.TopPoints) + (HorizontalInset + VerticalInset) * 0.5) / cv;
                cr = cr < 1f ? (cr > 0f ? cr : 0f) : 1f;
                ((RelativeAnchor)cq).c = new Point2D() { c = cw, d = cr };
                double cx = ((this.LeftPoints + this.WidthPoints) + (HorizontalInset + VerticalInset) * 0.5) / cu;
                cx = cx < 1f ? (cx > 0f ? cx : 0f) : 1f;
                double cy = ((this.TopPoints + this.HeightPoints) + (HorizontalInset + VerticalInset) * 0.5) / cv;
                cy = cy < 1f ? (cy > 0f ? cy : 0f) : 1f;
                ((RelativeAnchor)cq).d = new Point2D() { c = cx, d = cy };
            }
            // With b true, the model's existing lock options are reused, so other settings on that
            // object survive.
            cq.x = this.SaveLocks(b);

            // Keys in the JSON payload that the shape's own settings now replace are dropped:
            // "text" once the text is overridden, and "line" when the outline is hidden.
            if (this.JsonData != null)
            {
                JObject cz = this.JsonData as JObject;
                if (this.TextOverridden && cz.ContainsKey("text"))
                {
                    cz.Remove("text");
                }
                if (!this.Line.Visible && cz.ContainsKey("line"))
                {
                    cz.Remove("line");
                }
            }
            cq.q = this.JsonData;
            cq.m = this.MoveWithCells;
            cq.n = this.SizeWithCells;
            cq.p = this.TransparentFlag;
            if (this.ExtensionData != null)
            {
                cq.r = this.ExtensionData;
            }
            cq.o = this.PrintFlag;
            return cq;
        }

        /// <summary>
        /// Reading LeftColumn and TopRow refreshes a stale anchor, and WidthInPoints and
        /// HeightInPoints refresh stale points. Offsets go out through PointsToEmu, the reverse of
        /// the EmuToPoints used in ApplyOneCellAnchor.
        /// </summary>
        protected void WriteOneCellAnchor(OneCellAnchorShape a)
        {
            a.b = new AnchorMarker() { g = this.LeftColumn, e = this.TopRow, h = FormulaDecoder.PointsToEmu(this.LeftCellOffset), f = FormulaDecoder.PointsToEmu(this.TopCellOffset) };
            a.d = new SizeExtent() { c = FormulaDecoder.PointsToEmu(this.WidthInPoints), d = FormulaDecoder.PointsToEmu(this.HeightInPoints) };
        }

        /// <summary>
        /// The from-marker and to-marker are written through the lazy getters, and the edit-as
        /// value is mapped from PlacementMode.
        /// </summary>
        protected void WriteTwoCellAnchor(AnchorBase a)
        {
            a.c = new AnchorMarker() { g = this.LeftColumn, e = this.TopRow, h = FormulaDecoder.PointsToEmu(this.LeftCellOffset), f = FormulaDecoder.PointsToEmu(this.TopCellOffset) };
            a.e = this.CreateToAnchor();
            a.f = LineDashConverter.ToEditAs(this.PlacementMode);
        }

        /// <summary>
        /// Bottom-right marker; reading RightColumn and BottomRow may first run
        /// RecalculateBottomRight.
        /// </summary>
        protected AnchorMarker CreateToAnchor()
        {
            return new AnchorMarker() { g = this.RightColumn, e = this.BottomRow, h = FormulaDecoder.PointsToEmu(this.RightCellOffset), f = FormulaDecoder.PointsToEmu(this.BottomCellOffset) };
        }

        internal virtual void ClearModel()
        {
            this.ShapeModel = null;
        }

        internal virtual void OnFormulaLoaded(GroupNode a, RenderContext b)
        {
        }
        internal virtual GroupNode SaveFormula(RenderContext a, bool b = true)
        {
            return null;
        }

        /// <summary>
        /// Reads the transform first, so rotation and flips are known before geometry is parsed.
        /// Fill slots are tried in a fixed order, and only the first one present is loaded.
        /// </summary>
        protected void LoadShapeProperties(AxisStyle a, RenderContext b)
        {
            if (a == null)
            {
                return;
            }

            this.LoadTransform(a.q);
            if (a.u != null)
            {
                this.FillFormat.LoadFromModel(a.u, b);
            }
            else if (a.x != null)
            {
                this.FillFormat.LoadFromModel(a.x, b);
            }
            else if (a.w != null)
            {
                this.FillFormat.LoadFromModel(a.w, b);
            }
            else if (a.v != null)
            {
                this.FillFormat.LoadFromModel(a.v, b);
            }
            else if (a.afw != null)
            {
                this.FillFormat.LoadFromModel(a.afw, b);
            }
            else if (a.t != null)
            {
                // The t slot alone means no fill: the fill becomes Solid with colour type None.
                this.FillFormat.Color.ColorType = SolidColorType.None;
                this.FillFormat.Type = FillType.Solid;
            }

            if (a.y != null)
            {
                this.LineFormat.LoadFromModel(a.y, b);
            }

            if (a.s != null)
            {
                // The geometry preset sets AutoShapeType, and any guides in it overwrite the
                // adjustments. With no geometry the type becomes None.
                AutoShapeType = LineDashConverter.ToAutoShapeType(a.s.d);
                if (a.s.c?.c != null
                    && a.s.c.c.Count > 0)
                {
                    if (this.adjustments == null)
                    {
                        this.adjustments = new AdjustmentList();
                    }

                    ParseAdjustments(this.adjustments, a.s.c.c);
                }
            }
            else
            {
                AutoShapeType = AutoShapeType.None;
            }

            // 3D is loaded before the effects; a null effect list clears every effect format.
            this.LoadThreeD(a, b);
            this.LoadEffects(a.z, b);
        }

        protected AxisStyle WriteShapeProperties(PresetShapeType a, AxisStyle b, RenderContext c, bool d = true, bool e = true)
        {
            // All fill slots are cleared first, so at most one fill is written even when the model
            // is reused.
            b.q = this.SaveTransform();
            if (d)
            {
                b.s = this.CreatePresetGeometry(a, b.s);
            }
            b.ad = new ExtensionList();
            b.u = null;
            b.x = null;
            b.w = null;
            b.v = null;
            b.afw = null;
            b.t = null;

            if (this.FillFormat.IsSet(true))
            {
                ShapeFillBase cu = this.FillFormat.ToModel(c, e);
                if (this.FillFormat.Visible)
                {
                    if (cu is ColorReference)
                    {
                        b.u = cu as ColorReference;
                    }
                    else if (cu is GradientFillModel)
                    {
                        b.w = cu as GradientFillModel;
                    }
                    else if (cu is GradientFillProperties)
                    {
                        b.v = cu as GradientFillProperties;
                    }
                    else if (cu is BlipFill)
                    {
                        b.afw = cu as BlipFill;
                    }
                    else if (cu is GroupFill)
                    {
                        b.x = new GroupFill();
                    }
                    else if (cu is AxisLineFormat)
                    {
                        b.t = cu as AxisLineFormat;
                    }
                }
                else
                {
                    // A hidden fill is written as an empty t slot, with the real fill kept in a
                    // hidden-fill extension so that it is still stored.
                    b.t = new AxisLineFormat();
                    b.ad.b.Add(this.CreateHiddenFillExtension(cu));
                }
            }
            if (this.LineFormat.IsSet(true))
            {
                AxisStyleSettings cs = this.LineFormat.ToModel(c, e);
                if (this.LineFormat.Visible)
                {
                    b.y = cs;
                }
                else
                {
                    // A hidden outline keeps an empty q line format in y and stores the real line
                    // in a hidden-line extension.
                    b.y = new AxisStyleSettings();
                    b.y.q = new AxisLineFormat();
                    b.ad.b.Add(new HiddenLineExtension() { d = "{91240B29-F687-4F45-9708-019B960494DF}", a = cs });
                }
            }

            b.z = this.SaveEffects(c, e);

            // Visible 3D goes into ab and ac directly; hidden 3D goes into the extensions that
            // LoadThreeD reads back.
            ShapeAltText cq = this.ThreeDFormat.ToModel(c, e);
            if (this.ThreeDFormat.Visible)
            {
                b.ab = cq.e;
                b.ac = cq.f;
            }
            else
            {
                ExtensionList ct = this.CreateHidden3DExtensions(cq);
                b.ad.b.AddRange(ct.b);
            }

            return b;
        }

        /// <summary>
        /// Puts the fill into the FillProperties slot matching its type. A type not listed leaves
        /// every slot empty.
        /// </summary>
        private HiddenFillExtension CreateHiddenFillExtension(ShapeFillBase a)
        {
            HiddenFillExtension cq = new HiddenFillExtension();
            cq.d = "{909E8E84-426E-40DD-AFC4-6F175D3DCCD1}";
            cq.a = new FillProperties();

            if (a is ColorReference)
            {
                cq.a.h = a as ColorReference;
            }
            else if (a is GradientFillModel)
            {
                cq.a.k = a as GradientFillModel;
            }
            else if (a is GradientFillProperties)
            {
                cq.a.i = a as GradientFillProperties;
            }
            else if (a is BlipFill)
            {
                cq.a.j = a as BlipFill;
            }
            else if (a is GroupFill)
            {
                cq.a.l = new GroupFill();
            }
            else if (a is AxisLineFormat)
            {
                cq.a.g = a as AxisLineFormat;
            }

            return cq;
        }

        /// <summary>
        /// Adds one extension for each non-null part, so an empty ShapeAltText gives an empty list.
        /// </summary>
        private ExtensionList CreateHidden3DExtensions(ShapeAltText a)
        {
            ExtensionList cq = new ExtensionList();
            if (a.e != null)
            {
                AltTextExtension cs = new AltTextExtension();
                cs.d = "{31F19639-BCED-4A60-ADC4-E9642A236FB7}";
                cs.a = a.e;
                cq.b.Add(cs);
            }
            if (a.f != null)
            {
                HiddenShape3DExtension cr = new HiddenShape3DExtension();
                cr.d = "{E45631CC-5BF2-4C18-A39C-3461C7D3F71A}";
                cr.a = a.f;
                cq.b.Add(cr);
            }

            return cq;
        }

        private ExtensionList CreateEmptyExtensionList()
        {
            ExtensionList cq = new ExtensionList();
            return cq;
        }

        /// <summary>
        /// A null list clears all four effect formats, and SaveEffects then writes no list at all.
        /// Shadows are tried in the order l, m, n; with none present the shadow is loaded from
        /// null.
        /// </summary>
        protected void LoadEffects(EffectList a, RenderContext b)
        {
            if (a == null)
            {
                this.shadowFormat = null;
                this.glowFormat = null;
                this.softEdgeFormat = null;
                this.reflectionFormat = null;
                return;
            }
            if (a.l != null)
            {
                this.shadowFormat.baf(a.l, b);
            }
            else if (a.m != null)
            {
                this.shadowFormat.baf(a.m, b);
            }
            else if (a.n != null)
            {
                this.shadowFormat.baf(a.n, b);
            }
            else
            {
                this.shadowFormat.baf(null, b);
            }
            this.glowFormat.baf(a.k, b);
            this.softEdgeFormat.baf(a.p, b);
            this.reflectionFormat.baf(a.o, b);
        }

        /// <summary>
        /// Returns null only when every effect format is null, which LoadEffects causes for a model
        /// without an effect list. A shadow model of an unlisted type is not written.
        /// </summary>
        protected EffectList SaveEffects(RenderContext a, bool b = true)
        {
            if (this.shadowFormat == null && this.glowFormat == null && this.softEdgeFormat == null && this.reflectionFormat == null)
            {
                return null;
            }

            EffectList cq = new EffectList();
            if (this.shadowFormat != null)
            {
                ShadowEffectBase cs = this.shadowFormat.bai(a, b);
                if (cs is OuterShadowModel)
                {
                    cq.m = cs as OuterShadowModel;
                }
                else if (cs is InnerShadowModel)
                {
                    cq.l = cs as InnerShadowModel;
                }
                else if (cs is PresetShadowModel)
                {
                    cq.n = cs as PresetShadowModel;
                }
            }

            if (this.glowFormat != null)
            {
                cq.k = this.glowFormat.bai(a, b);
            }
            if (this.softEdgeFormat != null)
            {
                cq.p = this.softEdgeFormat.bai(a, b);
            }
            if (this.reflectionFormat != null)
            {
                cq.o = this.reflectionFormat.bai(a, b);
            }

            return cq;
        }

        /// <summary>
        /// Direct 3D properties win. Otherwise the hidden extensions are searched, and if any is
        /// found the 3D format is marked unwritten and visible-dirty. The format is loaded in
        /// either case, even from an empty ShapeAltText.
        /// </summary>
        private void LoadThreeD(AxisStyle a, RenderContext b)
        {
            ShapeAltText cq = new ShapeAltText();
            if (a.ab != null || a.ac != null)
            {
                cq.e = a.ab;
                cq.f = a.ac;
            }
            else if (a.ad != null && a.ad.b.Count != 0)
            {
                foreach (BlipFillItem cs in a.ad.b)
                {
                    if (cs is AltTextExtension)
                    {
                        cq.e = ((AltTextExtension)cs).a;
                    }
                    else if (cs is HiddenShape3DExtension)
                    {
                        cq.f = ((HiddenShape3DExtension)cs).a;
                    }
                }

                if (cq.e != null || cq.f != null)
                {
                    this.ThreeDFormat.IsWritten = false;
                    this.ThreeDFormat.Dirty(ShapeState.Visible);
                }
            }
            this.ThreeDFormat.LoadFromModel(cq, b);
        }

        /// <summary>
        /// Rotation is stored in 60000ths of a degree, so 5400000 gives 90. Ungrouped shapes stop
        /// after rotation and flips, because their position comes from the anchor.
        /// </summary>
        protected void LoadTransform(Transform2D a)
        {
            if (a == null)
            {
                return;
            }

            this.RotationAngle = a.h / 60000.0;
            this.FlipHorizontalFlag = a.i;
            this.FlipVerticalFlag = a.j;

            if (this.ParentGroup == null)
            {
                return;
            }

            // Grouped shapes scale the model's EMU values by the group's point size over its
            // container's n.k extent. Positions are measured from n.j and added to the group's
            // Left and Top. Assigning through Left, Top, Width and Height recomputes the anchors
            // on each step.
            this.ScaleX = (double)FormulaDecoder.PointsToEmu(this.parentGroup.Width) / this.parentGroup.IsTextBoxShape.b.n.k.c;
            this.ScaleY = (double)FormulaDecoder.PointsToEmu(this.parentGroup.Height) / this.parentGroup.IsTextBoxShape.b.n.k.d;
            if (!this.IsSidewaysRotation(this.Rotation))
            {
                if (a.f != null)
                {
                    this.Left = FormulaDecoder.EmuToPoints((long)((a.f.c - parentGroup.IsTextBoxShape.b.n.j.c) * ScaleX)) + this.parentGroup.Left;
                    this.Top = FormulaDecoder.EmuToPoints((long)((a.f.d - parentGroup.IsTextBoxShape.b.n.j.d) * ScaleY)) + this.parentGroup.Top;
                }

                if (a.g != null)
                {
                    this.Width = FormulaDecoder.EmuToPoints((long)(a.g.c * this.ScaleX));
                    this.Height = FormulaDecoder.EmuToPoints((long)(a.g.d * this.ScaleY));
                }
            }
            else
            {
                // Sideways children swap the scales and shift the model offset by half the size
                // difference before and after scaling, so the upright box is centred where the
                // rotated one was.
                this.Width = FormulaDecoder.EmuToPoints((long)(a.g.c * this.ScaleY));
                this.Height = FormulaDecoder.EmuToPoints((long)(a.g.d * this.ScaleX));
                double cq = FormulaDecoder.EmuToPoints(Convert.ToInt64((a.f.c - (a.g.d - a.g.c) / 2d - this.parentGroup.IsTextBoxShape.b.n.j.c) * this.ScaleX)) + this.parentGroup.Left;
                double cr = FormulaDecoder.EmuToPoints(Convert.ToInt64((a.f.d + (a.g.d - a.g.c) / 2d - this.parentGroup.IsTextBoxShape.b.n.j.d) * this.ScaleY)) + this.parentGroup.Top;
                this.Left = cq + (this.Height - this.Width) / 2d;
                this.Top = cr - (this.Height - this.Width) / 2d;
            }
        }

        protected Transform2D SaveTransform()
        {
            // Rotation is multiplied by 60000 and truncated, so 45.5 degrees gives 2730000. The
            // offset and extent come from the lazy Left, Top, Width and Height getters.
            return new Transform2D() { i = this.FlipHorizontalFlag, j = this.FlipVerticalFlag, h = (int)(this.Rotation * 60000), f = this.CreateOffsetModel(this.Left, this.Top), g = this.CreateExtentModel(this.Width, this.Height) };
        }

        protected bool IsSidewaysRotation(double a)
        {
            return IsQuarterTurn(a);
        }

        /// <summary>
        /// Multiplies by the current ScaleX and ScaleY, which LoadTransform or ComputeBounds must
        /// already have set. Assigning through Width and Height updates the anchors.
        /// </summary>
        protected void LoadSize(SizeExtent a)
        {
            if (a == null)
            {
                return;
            }

            this.Width = FormulaDecoder.EmuToPoints((long)(a.c * this.ScaleX));
            this.Height = FormulaDecoder.EmuToPoints((long)(a.d * this.ScaleY));
        }

        protected SizeExtent CreateExtentModel(double a, double b)
        {
            return new SizeExtent() { c = FormulaDecoder.PointsToEmu(a), d = FormulaDecoder.PointsToEmu(b) };
        }

        /// <summary>
        /// Goes through Left and Top, so each assignment recomputes the anchors.
        /// </summary>
        protected void LoadOffset(PointOffset a)
        {
            if (a == null)
            {
                return;
            }

            this.Left = FormulaDecoder.EmuToPoints(a.c);
            this.Top = FormulaDecoder.EmuToPoints(a.d);
        }

        protected PointOffset CreateOffsetModel(double a, double b)
        {
            return new PointOffset() { c = FormulaDecoder.PointsToEmu(a), d = FormulaDecoder.PointsToEmu(b) };
        }

        /// <summary>
        /// Reuses b when given, and rewrites its guide list only when adjustments exist. Each value
        /// is multiplied back and written as "val N", so 0.5 gives "val 50000" and an angle of 90
        /// gives "val 5400000". The name is read from Adjustments.d at the same index.
        /// </summary>
        private PresetGeometry2 CreatePresetGeometry(PresetShapeType a, PresetGeometry2 b)
        {
            PresetGeometry2 cq = b != null ? b : new PresetGeometry2();
            cq.d = a;

            if (this.Adjustments.Count > 0)
            {
                cq.c = new GuideList() { c = new List<ShapeGuide>() };
                int cr = 0;
                for (int cs = 0; cs < Adjustments.Count; cs++)
                {
                    ShapeGuide ct = new ShapeGuide();
                    int cu = (LineDashConverter.IsAngleAdjustment(ShapeGeometry, cs) ? 60000 : 100000);
                    ct.c = Adjustments.d[cr];
                    ct.d = string.Format(CultureInfo.InvariantCulture, "val {0}", Convert.ToInt64(Adjustments[cs] * cu));
                    cq.c.c.Add(ct);
                    cr++;
                }
            }

            return cq;
        }

        protected void LoadStyleFormat(ShapeStyle2 a, RenderContext b)
        {
            // With no style model, the style's line and fill colours are set to None, so nothing
            // is inherited from the defaults made in CreateStyleReference.
            if (!(a == null))
            {
                this.styleReference.ApplyModel(a, b);
            }
            else
            {
                this.styleReference.LineFormat.Color.ColorType = SolidColorType.None;
                this.styleReference.FillFormat.Color.ColorType = SolidColorType.None;
            }
        }

        /// <summary>
        /// Returns null when the style has no changes. Otherwise a missing fill reference is filled
        /// with accent1 at index 0 and no modifier.
        /// </summary>
        protected ShapeStyle2 CreateStyleModel(RenderContext a, bool b = true)
        {
            if (!this.styleReference.HasChanges(false))
            {
                return null;
            }

            ShapeStyle2 cq = this.styleReference.BuildModel(a, b);
            if (cq.g == null)
            {
                cq.g = this.CreateFillWithAccent(0, PresetColorName.accent1, -1);
            }

            return cq;
        }

        /// <summary>
        /// Dark tx1 for bracket-like shapes and light lt1 otherwise, matching
        /// CreateDefaultTextFrame.
        /// </summary>
        public virtual FontReference CreateMinorFontTheme()
        {
            FontReference cq = new FontReference() { t = FontCollectionIndex.minor };
            if (this.IsBracketShape())
            {
                cq.s = new OutlineColorChoice() { afo = new PresetColor() { bf = PresetColorName.tx1 } };
            }
            else
            {
                cq.s = new OutlineColorChoice() { afo = new PresetColor() { bf = PresetColorName.lt1 } };
            }

            return cq;
        }

        /// <summary>
        /// c == -1 means no factor transform is added; any other value is stored as a percentage
        /// factor.
        /// </summary>
        protected ColorReference2 CreateFillWithAccent(int a, PresetColorName b, int c)
        {
            ColorReference2 cq = new ColorReference2();
            cq.c = (uint)a;
            cq.d = new OutlineColorChoice();
            cq.d.afo = new PresetColor();
            cq.d.afo.bf = b;
            if (c != -1)
            {
                cq.d.afo.ai.Add(new FactorTransform() { b = new PercentageValue() { b = c } });
            }

            return cq;
        }

        protected void LoadNonVisualProperties(BodyModel a)
        {
            if (a == null)
            {
                return;
            }

            // Names go through RenameShape, so the name list tracks the change. Visibility is the
            // inverse of the model's hidden flag, and the hyperlink becomes the Tag.
            this.ShapeId = a.m;
            this.RenameShape(a.n);
            this.Visible = !a.q;
            this.Description = a.o;
            this.AlternativeText = a.p;
            this.tag = this.CreateTagFromModel(a.j);
            this.IsDecorative = this.ReadDecorativeFlag(a.l);
        }

        /// <summary>
        /// Returns the flag from the first DecorativeExtension that has a value, or null when there
        /// is no extension list or none carries one.
        /// </summary>
        protected bool? ReadDecorativeFlag(ExtensionList a)
        {
            if (a?.b == null)
            {
                return null;
            }

            foreach (var cs in a.b.OfType<DecorativeExtension>())
            {
                if (cs.a != null)
                {
                    return cs.a.b;
                }
            }

            return null;
        }

        protected BodyModel SaveNonVisualProperties(BodyModel a)
        {
            a.m = this.ShapeId;
            a.n = this.NameValue;
            a.q = !this.Visible;
            a.o = this.Description;
            a.p = this.AlternativeText;
            a.j = this.CreateModelFromTag(tag);

            // Linked pictures get a new extension list holding a creation id made from a fresh
            // GUID each save, in braced upper-case form.
            if (this.IsLinkedPicture)
            {
                a.l = new ExtensionList();
                a.l.b.Add(new CreationIdExtension() { d = "{FF2B5EF4-FFF2-40B4-BE49-F238E27FC236}", a = new ShapeIdentifier() { b = Guid.NewGuid().ToString("B").ToUpperInvariant() } });
            }

            WriteDecorativeFlag(a);

            return a;
        }

        /// <summary>
        /// Writes nothing when the flag is unset. Otherwise it reuses an existing decorative
        /// extension, creating the list, the extension or its flag only as needed.
        /// </summary>
        protected void WriteDecorativeFlag(BodyModel a)
        {
            var value = this.IsDecorative;
            if (value.HasValue)
            {
                if (a.l == null)
                {
                    a.l = new ExtensionList();
                }

                var hiddenExt = a.l.b.OfType<DecorativeExtension>().FirstOrDefault();
                if (hiddenExt == null)
                {
                    hiddenExt = new DecorativeExtension { d = "{C183D7F6-B498-43B3-948B-1728B52AA6E4}", a = new BooleanFlag { b = value.Value } };
                    a.l.b.Add(hiddenExt);
                }
                else
                {
                    if (hiddenExt.a == null)
                    {
                        hiddenExt.a = new BooleanFlag();
                    }
                    hiddenExt.a.b = value.Value;
                }
            }
        }

        /// <summary>
        /// Splits the address at '#': "target#place" gives target "target" and location "place". An
        /// address with more than one '#' keeps only the first part and no location. The new entry
        /// is registered in Sheet.py.nn before it is returned.
        /// </summary>
        protected ImagePart2 CreateTagFromModel(Hyperlink2 a)
        {
            if (a?.o == null)
            {
                return null;
            }

            string[] cq = a.o.Split('#');
            string cr = cq[0];
            string cs = null;
            if (cq.Length == 2)
            {
                cs = cq[1];
            }

            ImagePart2 ct = new ImagePart2();
            ct.nb = cr;
            ct.nj = true;
            ct.nd = cr;
            ct.ni = a.v;
            ct.ng = a.r;
            ct.nh = cs;
            ct.nf = this;
            Sheet.py.nn.Add(ct);
            return ct;
        }

        /// <summary>
        /// Rebuilds the address by appending "#" and the location only when the location is
        /// non-empty.
        /// </summary>
        protected Hyperlink2 CreateModelFromTag(ImagePart2 a)
        {
            if (a == null)
            {
                return null;
            }
            Hyperlink2 cr = new Hyperlink2();
            string cq = a.nb;
            if (!string.IsNullOrEmpty(a.nh))
            {
                cq += "#" + a.nh;
            }
            cr.o = cq;
            cr.r = a.ng;
            cr.v = a.ni;
            return cr;
        }

        private void LoadLocks(ControlOptions a)
        {
            if (a == null)
            {
                return;
            }
            // Leaves the defaults (both true) when the model has no options.
            this.locked = a.c;
            this.textLocked = a.d;
        }

        protected ControlOptions SaveLocks(bool a = true)
        {
            // With a true, the model's existing options object is reused, so its other values are
            // kept.
            ControlOptions cq = a && this.ShapeModel != null && this.ShapeModel.x != null ? this.ShapeModel.x : new ControlOptions();
            cq.c = this.locked;
            cq.d = this.textLocked;
            return cq;
        }

        /// <summary>
        /// RGB colors are converted directly. Theme and other colors need a host implementing
        /// IDrawingHost2, and fall back to the empty colour without one.
        /// </summary>
        public ColorValue ResolveColor(ThemeColor2 a)
        {
            switch (a.noz)
            {
                case ColorMode.RGB:
                    return ColorValue.b(a.npa);
                default:
                    IDrawingHost2 cq = this.Worksheet as IDrawingHost2;
                    if (cq != null)
                    {
                        return cq.ResolveColor(a);
                    }
                    else
                    {
                        return ColorValue.Empty;
                    }
            }
        }

        public string ResolveThemeFont(ThemeFont a)
        {
            // Without an IDrawingHost2 host the theme font resolves to an empty string.
            IDrawingHost2 cq = this.Worksheet as IDrawingHost2;
            if (cq != null)
            {
                return cq.ResolveThemeFont(a);
            }
            else
            {
                return "";
            }
        }

        public IStreamProvider ResolveTheme()
        {
            // Without an IDrawingHost2 host there is no theme to return.
            IDrawingHost2 cq = this.Worksheet as IDrawingHost2;
            if (cq != null)
            {
                return cq.ResolveTheme();
            }
            else
            {
                return null;
            }
        }

        public virtual ShapeCategory ObjectKind
        {
            get
            {
                return ShapeCategory.Shape;
            }
        }

        internal IDrawingHost OwnerSheet
        {
            get
            {
                return Sheet;
            }
        }

        internal virtual Shape2 CopyTo(RenderArea a, int b, int c, IDrawingHost d, int e, bool f = false)
        {
            int cq = b - a.FirstColumn;
            int cr = c - a.FirstRow;

            // The model is built with b false, so it is a fresh object, while IsDuplicating is
            // set. The earlier flag is restored in finally even if building throws. The column and
            // row shifts are target minus area start.
            var v = this.IsDuplicating;
            OOModels.DrawingAnchor cs;
            try
            {
                this.IsDuplicating = true;
                cs = BuildModel(d.Workbook, false);
            }
            finally
            {
                this.IsDuplicating = v;
            }
            // Moving within the same sheet applies the shift to this shape and returns null
            // instead of a copy.
            if (f && d == this.Sheet)
            {
                ApplyModelOffset(cs, cq, cr);
                return null;
            }
            Shape2 ct = CreateCopy(d, f, cq, cr);

            // The copy shares the source's drawing group. The model's markers are shifted and
            // loaded into the copy under the same IsDuplicating guard, then OnCopied runs.
            if (this.DrawingGroup != null && ct != null)
            {
                ct.DrawingGroup = this.DrawingGroup;
            }

            OffsetModel(cs, cq, cr);
            if (ct != null)
            {
                var v2 = ct.IsDuplicating;
                try
                {
                    ct.IsDuplicating = true;
                    ct.LoadFromModel(cs, d.Workbook);
                    ct.OnCopied();
                }
                finally
                {
                    ct.IsDuplicating = v2;
                }
            }
            return ct;
        }

        internal virtual Shape2 CreateCopy(IDrawingHost a, bool b = false, int c = 0, int d = 0)
        {
            return null;
        }

        /// <summary>
        /// Two-cell anchors have both markers shifted, and one-cell anchors only the from-marker.
        /// Absolute and relative anchors are not moved.
        /// </summary>
        internal void OffsetModel(OOModels.DrawingAnchor a, int b, int c)
        {
            if (a == null)
            {
                return;
            }

            if (a is AnchorBase)
            {
                AnchorBase cq = (AnchorBase)a;
                cq.c.g = cq.c.g + b;
                cq.c.e = cq.c.e + c;
                cq.e.g = cq.e.g + b;
                cq.e.e = cq.e.e + c;
            }
            else if (a is OneCellAnchorShape)
            {
                OneCellAnchorShape cs = (OneCellAnchorShape)a;
                cs.b.g = cs.b.g + b;
                cs.b.e = cs.b.e + c;
            }
        }

        /// <summary>
        /// Uses the model's marker indices plus the shift, keeping this shape's own offsets.
        /// Two-cell anchors then rebuild position and size; one-cell anchors rebuild only the
        /// position.
        /// </summary>
        internal virtual void ApplyModelOffset(OOModels.DrawingAnchor a, int b, int c)
        {
            if (a == null)
            {
                return;
            }

            if (a is AnchorBase)
            {
                AnchorBase cq = (AnchorBase)a;
                this.LeftColumnIndex = cq.c.g + b;
                this.TopRowIndex = cq.c.e + c;
                this.RightColumnIndex = cq.e.g + b;
                this.BottomRowIndex = cq.e.e + c;
                this.RecalculateAll();
            }
            else if (a is OneCellAnchorShape)
            {
                OneCellAnchorShape cr = (OneCellAnchorShape)a;
                this.LeftColumnIndex = cr.b.g + b;
                this.TopRowIndex = cr.b.e + c;
                this.RecalculatePositionFromAnchors();
            }
        }

        internal virtual void OnCopied()
        {
        }

        protected void RebuildGeometry()
        {
            LoadAdjustments();
        }

        public virtual bool IsConnectorLocked { get { return false; } }

        public virtual bool CanCopy { get { return true; } }

        internal bool IsLinkedPicture
        {
            // Recomputed on every read. True only for shapes that support a picture fill and whose
            // picture has a non-empty Reference.
            get
            {
                if (!this.SupportsPictureFill)
                {
                    return false;
                }
                this.UpdateLinkedPictureState();
                return this.linkedPicture;
            }
        }

        public virtual bool SupportsPictureFill => false;

        void UpdateLinkedPictureState()
        {
            if (PictureFormat != null && !string.IsNullOrEmpty(PictureFormat.Reference))
            {
                this.linkedPicture = true;
            }
            else
            {
                this.linkedPicture = false;
            }
        }

        /// <summary>
        /// Replaces the old name in the relevant list only when the old name is present in it;
        /// otherwise only NameValue changes. Picture shapes use the drawing group's series names
        /// and other shapes the sheet's name list.
        /// </summary>
        protected void RenameShape(string a)
        {
            List<string> cq = null;
            if (this.IsPictureShape)
            {
                cq = this.DrawingGroup.SeriesNames;
            }
            else
            {
                cq = this.Sheet.Shapes.ShapeNameList;
            }

            if (cq != null
                && cq.Contains(this.NameValue))
            {
                cq.Remove(this.NameValue);
                cq.Add(a);
            }

            this.NameValue = a;
        }
    }
}
