/*
 * Shows a cell comment's box as a drawing shape and converts it to and from the VML comment model.
 * ApplyModel reads a ShapeContainer in two steps. ApplyVmlModel first sets name, visibility,
 * colors, line, anchor, fill and margins from the shape and keeps the model in vmlModel, and then
 * the text runs are loaded into the text frame. The explicit BuildModel writes the same pieces
 * back, editing vmlModel in place when reuse is true. New comments get default text, font, colors
 * and an anchor from ComputeAnchor, while copy methods build a model from this shape and apply it
 * to a comment shape on the target sheet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel.Drawing
{
    internal class CommentShape2 : Shape2, FormatConverter<ShapeContainer>
    {
        /// <summary>
        /// The comment this box belongs to. Its Location drives the anchor, the hit test, the size
        /// sums and the visibility updates.
        /// </summary>
        private CellComment comment;
        /// <summary>
        /// The visibility stored in the comment's anchor data. On unhide, UpdateVisibility shows
        /// the box again only when this is true.
        /// </summary>
        private bool initiallyVisible;
        /// <summary>
        /// Column and row are read from the anchor data on apply, but BuildAnchor writes the
        /// comment's location instead of these values.
        /// </summary>
        private int column;
        private int row;
        /// <summary>
        /// The last applied VML model. Builds with reuse edit it, and ModelFill and RestoreBounds
        /// read it, so both need ApplyVmlModel to have run first.
        /// </summary>
        private CommentShape vmlModel;

        public override ShapeType Type
        {
            get { return ShapeType.Comment; }
        }

        internal bool InitiallyVisible
        {
            get { return this.initiallyVisible; }
            set { this.initiallyVisible = value; }
        }

        internal int AnchorColumn
        {
            get => column;
            set
            {
                column = value;
            }
        }

        internal int AnchorRow
        {
            get => row;
            set
            {
                row = value;
            }
        }

        /// <summary>
        /// The prefix searched for in shape ids; ApplyShapeId parses the number that follows it.
        /// </summary>
        private readonly string str_Comment = "_x0000_s";

        internal CellComment Comment
        {
            get { return this.comment; }
            set { this.comment = value; }
        }

        internal string ModelFill
        {
            get { return this.vmlModel.FillColor; }
        }

        /// <summary>
        /// Wraps an existing comment. Fill and line have no color until a model is applied.
        /// </summary>
        public CommentShape2(IDrawingAnchor sheet, CellComment comment)
            : base(sheet)
        {
            this.comment = comment;

            this.Fill.Color.ColorType = SolidColorType.None;
            this.Line.Color.ColorType = SolidColorType.None;
            this.ConfigCommentDefault();
        }

        public CommentShape2(IDrawingAnchor sheet, string name, CellComment comment, string textFrameText)
            : base(sheet)
        {
            // Steps run in this order: clearing the text, the text, then font, anchor, then the
            // line default.
            this.PlacementOption = Placement.FreeFloating;
            this.SetName(name);
            this.comment = comment;

            this.ClearText();
            this.AddCommentText(textFrameText);
            // New comment boxes start hidden.
            base.isVisible = false;

            Fill.Color.RGB = (System.Drawing.Color)ColorValue.FromValue(0xffffe1); //fillcolor="#ffffe1"
            Line.Color.RGB = (System.Drawing.Color)ColorValue.FromValue(0x000000);

            this.ConfigCommentTextBox();
            this.ComputeAnchor();
            this.ConfigCommentDefault();
        }

        protected override void OnDeleted()
        {
            // A shape without a comment has nothing to remove from the sheet's comments.
            if (this.comment == null)
                return;
            ((CommentCollection)this.AnchorSheet.Comments).RemoveComment(this.comment.h);
        }

        /// <summary>
        /// Returns true as soon as any area holds the comment's cell; an empty set gives false.
        /// </summary>
        internal override bool IntersectsAnyRange(IEnumerable<RenderArea> ranges)
        {
            foreach (RenderArea range in ranges)
            {
                if (Shape2.AreaHoldsCell(range, this.comment.Location))
                    return true;
            }
            return false;
        }

        protected override void ThrowIfNameTaken(string typeName)
        {
            // Throws ArgumentException with the word comment, the name and the sheet name when the
            // name is not available.
            if (!IsNameAvailable(typeName))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, ResourceStrings.ExceptionInvalidArgumentDuplicateName2, "comment", typeName, this.sheet.Name));
        }

        private void ConfigCommentTextBox()
        {
            // New comment text uses Tahoma at 9 pt in black.
            IFontFormat font = base.TextFrameInternal.TextRange.Font;
            font.Name = "Tahoma";
            font.Size = 9d;
            font.Color.RGB = (System.Drawing.Color)ColorValue.Black;
        }

        internal void ClearText()
        {
            ((TextFrame)base.TextFrameInternal).Body.UpdateText("");
        }

        private void AddCommentText(string text)
        {
            // The text is added as a paragraph. When the comment has an author, the author plus a
            // newline is inserted at position 0 and made bold, so the author sits on its own bold
            // line above the text.
            TextRangeFormatter paragraph = ((TextFrame)base.TextFrameInternal).Body.Paragraphs.Add(text, -1);
            string author = ((CommentCollection)this.AnchorSheet.Comments).e[this.comment.i];
            if (!string.IsNullOrEmpty(author))
            {
                paragraph.Insert(string.Concat(author, "\n"), 0).Font.Bold = true;
            }
        }

        public void ComputeAnchor()
        {
            // The box starts one row above and one column right of the cell (as the threaded
            // comment's box does); the row and its offset are clamped at zero below. The shape
            // keeps its top row in fromColumn and its left column in fromRow (the shape measures
            // LeftColumnIndex down the row heights), as ApplyShapeAnchor and BuildShapeAnchor do.
            this.fromColumn = Comment.Location.Row - 1;
            this.fromRow = Comment.Location.Column + 1;
            // A row above row 0 takes that row's height (in pixels, as the offsets are kept) minus
            // 7.5 as its offset; row 0 uses a fixed 1.5.
            if (this.fromColumn > 0)
                this.fromColumnOffset = FontMetrics.PointsToPixels(this.sheet.GetRowSum(this.fromColumn, 1), -1) - 7.5;
            else
                this.fromColumnOffset = 1.5;
            // fromRowOffset, the left-column offset under the swap described above, is fixed at
            // 15.
            this.fromRowOffset = 15d;

            // For a comment at row 3, column 2, fromColumn is 2, fromRow is 3, and the offset is
            // row 2's pixel height minus 7.5 (a 20 px row gives 12.5). At row 0, fromColumn is -1
            // and the offset is 1.5, and the clamp moves the row to 0.
            if (this.fromColumn < 0)
                this.fromColumn = 0;
            if (this.fromColumnOffset < 0d)
                this.fromColumnOffset = 0d;

            // Bounds are computed from the start cell before the fixed 108 by 59 size is set. The
            // end cells are then marked to be derived from the start and the size.
            this.CalculateBounds();
            this.boundsWidth = 108d;
            this.boundsHeight = 59d;
            this.deriveToColumn = true;
            this.deriveToRow = true;
        }

        /// <summary>
        /// Default config
        /// </summary>
        private void ConfigCommentDefault()
        {
            this.Line.Weight = 1d;
        }

        /// <summary>An empty comment shape on a sheet for the same comment; a copy loads its model into it.</summary>
        public override Shape2 CopyTo(IDrawingHost host)
        {
            return new CommentShape2((IDrawingAnchor)host, this.Comment);
        }

        // The base passes the target column, then the target row.
        internal override Shape2 CopyTo(RenderArea source, int column, int row, IDrawingHost host, int index, bool keepName = false)
        {
            IDrawingAnchor target = (IDrawingAnchor)host;
            CellRange5 location = Comment.Location;
            // The comment's location is shifted by the distance the copied area moved. A comment
            // must already exist at that spot on the target; if none does, the method returns
            // null.
            int rowDelta = row - source.Row;
            int columnDelta = column - source.Column;
            location.Offset(columnDelta, rowDelta);

            CommentShape2 dest = this.FindComment(target, location) as CommentShape2;
            if (dest == null)
                return null;

            // A clone of this shape's model has its anchor start moved by the deltas and is
            // applied to the destination. The destination's text frame is then reset and refilled
            // from this shape's runs.
            CommentShape model = BuildVmlModel(true).Clone();
            model.ClientData.Anchor.FromColumn += rowDelta;
            model.ClientData.Anchor.FromRow += columnDelta;
            dest.ApplyVmlModel(model);
            dest.ResetTextFrame();

            IList<Anchor> runs = BuildTextRuns(target.Workbook, true);
            dest.ApplyTextRuns(runs, target.Workbook);
            // The copy keeps the applied name only when keepName is set.
            if (!keepName)
                dest.Name = target.Shapes.GenerateCommentName();

            // Size is set last, so the destination takes this shape's width and height whatever
            // its applied model gave.
            dest.Width = Width;
            dest.Height = Height;
            return dest;
        }

        /// <summary>
        /// Scans every comment and keeps the last one whose location equals the given one. The
        /// result is a new wrapper, not a shape already on the sheet.
        /// </summary>
        internal Shape2 FindComment(IDrawingAnchor target, CellRange5 location)
        {
            CellComment found = null;
            foreach (CellComment item in target.Comments)
            {
                if (location.Equals(item.Location))
                    found = item;
            }
            if (found == null)
                return null;
            return new CommentShape2(target, found);
        }

        public void ApplyModel(ShapeContainer container, DrawingContext2 context)
        {
            // The VML shape part is applied before the text runs, which clear the frame and refill
            // it.
            ApplyVmlModel(container.Shape);
            ApplyTextRuns(container.Anchors, context);
        }

        ShapeContainer FormatConverter<ShapeContainer>.BuildModel(DrawingContext2 context, bool reuse)
        {
            return new ShapeContainer() { Shape = BuildVmlModel(reuse), Anchors = BuildTextRuns(context, reuse) };
        }

        private void ApplyVmlModel(CommentShape model)
        {
            // The model is kept first, so later builds with reuse edit this same object.
            this.vmlModel = model;
            ApplyShapeId(model.Id);
            this.ApplyBounds(model.Bounds);
            ApplyFillColor(model.FillColor);
            ApplyLine(model);
            ApplyAnchor(model.ClientData, model.Bounds);
            this.ApplyFill(model.FillSettings);
            this.ApplyMargins(model.Margins);
        }

        /// <summary>
        /// With reuse, the kept model is edited in place, or a new one is made when none was
        /// applied. Without reuse a new model is filled, so the kept one stays untouched.
        /// </summary>
        private CommentShape BuildVmlModel(bool reuse = true)
        {
            CommentShape model = null;
            if (reuse)
                model = this.vmlModel != null ? this.vmlModel : new CommentShape();
            else
                model = new CommentShape();

            model.Id = BuildShapeId();
            model.Bounds = this.BuildBounds(reuse);
            model.FillColor = BuildFillColor(reuse);
            SaveLine(model, reuse);
            model.ClientData = BuildAnchor(reuse);
            model.FillSettings = this.BuildFill(reuse);
            // Margins are written only when the text frame's margins differ from the defaults, and
            // InsetMode is then cleared.
            if (base.TextFrameInternal != null && !(base.TextFrameInternal as TextFrame).UsesDefaultMargins)
            {
                model.Margins = this.BuildMargins();
                model.InsetMode = null;
            }
            return model;
        }

        private void ApplyShapeId(string id)
        {
            // Ids that have the prefix and a numeric tail map to a display name: _x0000_s1025
            // gives Comment 1 and _x0000_s1030 gives Comment 6. Any other id is used as the name,
            // with each _x0020_ turned into a space.
            int index = id.IndexOf(this.str_Comment, StringComparison.Ordinal);
            if (index >= 0)
            {
                int number;
                if (int.TryParse(id.Substring(index + this.str_Comment.Length), out number))
                {
                    this.SetName("Comment " + (number - 1025 + 1).ToString());
                    return;
                }
                this.SetName(id.Replace("_x0020_", " "));
                return;
            }
            this.SetName(id.Replace("_x0020_", " "));
        }

        private string BuildShapeId()
        {
            // Writes the name back with spaces encoded, so Comment 1 becomes Comment_x0020_1.
            return Name.Replace(" ", "_x0020_");
        }

        private void ApplyTextRuns(IList<Anchor> runs, DrawingContext2 context)
        {
            // The frame is cleared and the text runs are then applied.
            this.ClearText();
            (base.TextFrameInternal as FormatConverter<IList<Anchor>>).ApplyModel(runs, context);
        }

        private IList<Anchor> BuildTextRuns(DrawingContext2 context, bool reuse = true)
        {
            return (base.TextFrameInternal as FormatConverter<IList<Anchor>>).BuildModel(context, reuse);
        }

        internal double GetHorizontalExtent(AnchorCollection<double> sizes)
        {
            // The extent is the right-edge sum of the given size table minus the sum of the sizes
            // leading up to the comment.
            double end = this.SumColumnWidthsToRightEdge(sizes);
            double start = SumLeadingSizes(sizes);
            return end - start;
        }

        internal double GetVerticalExtent(AnchorCollection<double> sizes)
        {
            // The extent runs from the inclusive leading sum to the bottom sum of the given size
            // table.
            double end = SumRowHeightsToBottom(sizes);
            double start = SumLeadingSizesInclusive(sizes);
            return end - start;
        }

        private double SumLeadingSizesInclusive(AnchorCollection<double> sizes)
        {
            double total = 0d;
            // Sums sizes 0 through the comment's column inclusive; a column of 2 adds sizes 0, 1
            // and 2. SetLeft and SetRight add this sum to their positions.
            for (int i = 0; i <= this.comment.Location.Column; i++)
                total += sizes.GetSize(i);
            return total;
        }

        private double SumLeadingSizes(AnchorCollection<double> sizes)
        {
            double total = 0d;
            // Sums the sizes before the comment's row: a row of 0 gives 0 and a row of 3 adds
            // sizes 0, 1 and 2. SetTop and SetBottom add this sum to their positions.
            for (int i = 0; i < this.comment.Location.Row; i++)
                total += sizes.GetSize(i);
            return total;
        }

        private void ApplyLine(CommentShape model)
        {
            ApplyLineColor(model.StrokeColor);
            // A zero or negative stroke weight keeps the current weight, and a model without a
            // line style is treated as a default one.
            if (model.StrokeWeight.Value > 0d)
                Line.Weight = model.StrokeWeight.Value;
            ApplyLineStyle(model.LineStyle ?? default(LineStyleData));
        }

        private void SaveLine(CommentShape model, bool reuse = true)
        {
            if (Line == null)
                return;
            if (Line.Color.ColorType != SolidColorType.None)
                model.StrokeColor = BuildLineColor(reuse);
            if (Line.Weight > 0d)
                model.StrokeWeight.Value = Line.Weight;
            model.LineStyle = BuildLineStyle(reuse);
        }

        private void ApplyLineStyle(LineStyleData style)
        {
            // Only members that differ from their defaults, and a positive opacity, are applied,
            // so missing attributes keep the line's current values.
            if (style.Style != default)
                Line.Style = AnchorFlagsConverter.ToLineStyle(style.Style);
            if (style.DashStyle != default)
                Line.DashStyle = AnchorFlagsConverter.ToDashStyle(style.DashStyle);
            if (style.Opacity > 0)
                Line.Transparency = AnchorFlagsConverter.ToTransparency(style.Opacity);
        }

        private LineStyleData BuildLineStyle(bool reuse = true)
        {
            LineStyleData style;
            // When reusing, the build starts from the kept model's style, so attributes this shape
            // never set are written back as they were read.
            if (reuse)
                style = this.vmlModel == null ? default(LineStyleData) : this.vmlModel.LineStyle ?? default(LineStyleData);
            else
                style = default(LineStyleData);

            if (Line.Transparency > 0d)
                style.Opacity = AnchorFlagsConverter.FromTransparency(Line.Transparency);

            LineFormatImpl line = Line as LineFormatImpl;
            // Dash style and style are written only when they were set explicitly on the line.
            // With neither set, only the opacity change goes out.
            if (!line.IsPropertySet(LinePropertyKind.DashStyle, false) && !line.IsPropertySet(LinePropertyKind.Style, false))
                return style;
            if (line.IsPropertySet(LinePropertyKind.DashStyle, false))
                style.DashStyle = AnchorFlagsConverter.FromDashStyle(Line.DashStyle);
            if (line.IsPropertySet(LinePropertyKind.Style, false))
                style.Style = AnchorFlagsConverter.FromLineStyle(Line.Style);
            return style;
        }

        private void ApplyLineColor(string color)
        {
            if (!string.IsNullOrEmpty(color))
            {
                // Accepts a color that starts with #, starts with rgb, or whose first word matches
                // a NamedColor name in any case. Anything else, including null or empty, gives
                // black.
                if (color[0] == '#' || color.StartsWith("rgb", StringComparison.Ordinal)
                    || Enum.GetNames(typeof(NamedColor)).Any(name => name.ToLowerInvariant().Equals(color.Split(' ')[0].ToLowerInvariant())))
                {
                    Line.Color.RGB = (System.Drawing.Color)ParseColor(color);
                    return;
                }
            }
            Line.Color.RGB = (System.Drawing.Color)ColorValue.Black;
        }

        public ColorValue ParseColor(string color)
        {
            // Only the text before the first space is parsed, so later words of a VML color value
            // are dropped.
            if (color != null && color.Contains(' '))
                color = color.Split(' ')[0];
            return ThemeColor2.ParseColor(color);
        }

        private string ToHexColor(ColorValue color)
        {
            return "#" + ColorValue.Resolve(color).ToRgb().ToString("X6");
        }

        private static string FormatRgb(ColorValue color)
        {
            // Each channel is masked to 0 to 255 and written as two hex digits, giving a #RRGGBB
            // string.
            int red = color.R & 255;
            int green = color.G & 255;
            int blue = color.B & 255;
            return string.Format("#{0:X2}{1:X2}{2:X2}", red, green, blue);
        }

        private static string FormatPosition(double position)
        {
            // Positions are clamped, so 0 or less gives 0 and 1 or more gives 1. Other positions
            // are scaled by 65536 and get an f suffix: 0.25 gives 16384f and 0.5 gives 32768f.
            if (position <= 0d)
                return "0";
            if (position >= 1d)
                return "1";
            return ((int)Math.Round(position * 65536d)).ToString() + "f";
        }

        private void ApplyFillColor(string color)
        {
            if (!string.IsNullOrEmpty(color))
            {
                // Uses the same test as ApplyLineColor, but an unrecognised color falls back to
                // the default comment fill instead of black.
                if (color[0] == '#' || color.StartsWith("rgb", StringComparison.Ordinal)
                    || Enum.GetNames(typeof(NamedColor)).Any(name => name.Equals(color.Split(' ')[0], StringComparison.OrdinalIgnoreCase)))
                {
                    Fill.Color.RGB = (System.Drawing.Color)ParseColor(color);
                    return;
                }
            }
            Fill.Color.RGB = (System.Drawing.Color)ColorValue.FromValue(0xffffe1);
        }

        private string BuildFillColor(bool reuse = true)
        {
            string color = "";
            if (reuse)
                color = this.vmlModel != null ? this.vmlModel.FillColor : "";

            if (Fill != null)
            {
                // A gradient that is not one-color writes its first stop's color. Otherwise the
                // solid color is written, and with no color the result is the kept model's fill
                // color on reuse, or an empty string.
                if (Fill.Type == FillType.Gradient && ((ShapeFill)Fill).ColorMode != GradientColorMode.OneColor)
                {
                    IGradientStops stops = ((ShapeFill)Fill).GradientStops;
                    if (stops != null && stops.Count > 0)
                    {
                        IGradientStop first = stops[0];
                        if (first.Color.ColorType != SolidColorType.None)
                            return FormatRgb((ColorValue)first.Color.RGB);
                    }
                }
                if (Fill.Color.ColorType != SolidColorType.None)
                    return FormatRgb((ColorValue)Fill.Color.RGB);
            }
            return color;
        }

        private string BuildLineColor(bool reuse = true)
        {
            string color = "";
            if (reuse)
                color = this.vmlModel != null ? this.vmlModel.StrokeColor : "";

            // Any line color other than None is written as hex. Otherwise the result is the kept
            // model's stroke color on reuse, or an empty string.
            if (Line != null && Line.Color.ColorType != SolidColorType.None)
                return ToHexColor((ColorValue)Line.Color.RGB);
            return color;
        }

        private void ApplyAnchor(AnchorData anchor, PlacementData bounds)
        {
            this.initiallyVisible = anchor.Visible;
            AnchorColumn = anchor.Column.GetValueOrDefault();
            AnchorRow = anchor.Row.GetValueOrDefault();
            base.isLocked = anchor.Locked;
            this.ApplyPlacement(anchor);

            // A missing shape anchor leaves the end cells to be derived. Missing bounds leave left
            // and top to be derived; otherwise the stored bounds are taken as they are.
            bool hasAnchor = anchor.Anchor != null;
            bool hasBounds = bounds != null;
            if (hasAnchor)
            {
                this.ApplyShapeAnchor(anchor.Anchor);
            }
            else
            {
                this.deriveToColumn = true;
                this.deriveToRow = true;
            }

            if (hasBounds)
            {
                this.ApplyBoundsSize(bounds);
                return;
            }
            this.deriveLeft = true;
            this.deriveTop = true;
        }

        private AnchorData BuildAnchor(bool reuse = true)
        {
            AnchorData anchor = null;
            if (reuse)
                anchor = this.vmlModel != null && this.vmlModel.ClientData != null ? this.vmlModel.ClientData : new AnchorData();
            else
                anchor = new AnchorData();

            anchor.Visible = this.initiallyVisible;
            anchor.Column = Comment.Location.Row;
            anchor.Row = Comment.Location.Column;
            anchor.Locked = base.isLocked;
            // MoveAndSize sets both flags, Move sets only MoveWithCells, and FreeFloating sets
            // neither.
            anchor.MoveWithCells = base.placement != Placement.FreeFloating;
            anchor.SizeWithCells = base.placement == Placement.MoveAndSize;
            anchor.Anchor = this.BuildShapeAnchor();
            return anchor;
        }

        private void ApplyShapeAnchor(ShapeAnchor2 anchor)
        {
            // Offsets are converted from the model's points to the pixels the shape keeps;
            // BuildShapeAnchor converts them back.
            this.fromRow = anchor.FromRow;
            this.fromRowOffset = FontMetrics.PointsToPixels(anchor.FromRowOffset, -1);
            this.fromColumn = anchor.FromColumn;
            this.fromColumnOffset = FontMetrics.PointsToPixels(anchor.FromColumnOffset, -1);
            this.toRow = anchor.ToRow;
            this.toRowOffset = FontMetrics.PointsToPixels(anchor.ToRowOffset, -1);
            this.toColumn = anchor.ToColumn;
            this.toColumnOffset = FontMetrics.PointsToPixels(anchor.ToColumnOffset, -1);
        }

        private void ApplyBoundsSize(PlacementData bounds)
        {
            this.boundsLeft = bounds.Left.Value;
            this.boundsTop = bounds.Top.Value;
            this.boundsWidth = bounds.Width.Value;
            this.boundsHeight = bounds.Height.Value;
        }

        private ShapeAnchor2 BuildShapeAnchor()
        {
            return new ShapeAnchor2()
            {
                FromRow = TopRowIndex,
                FromRowOffset = FontMetrics.PixelsToPoints(TopCellOffset),
                FromColumn = LeftColumnIndex,
                FromColumnOffset = FontMetrics.PixelsToPoints(LeftCellOffset),
                ToRow = BottomRowIndex,
                ToRowOffset = FontMetrics.PixelsToPoints(BottomCellOffset),
                ToColumn = RightColumnIndex,
                ToColumnOffset = FontMetrics.PixelsToPoints(RightCellOffset)
            };
        }

        private void ApplyPlacement(AnchorData anchor)
        {
            // MoveWithCells off with SizeWithCells on matches no case and leaves the placement as
            // it was.
            if (anchor.MoveWithCells && anchor.SizeWithCells)
            {
                base.placement = Placement.MoveAndSize;
                return;
            }
            if (anchor.MoveWithCells && !anchor.SizeWithCells)
            {
                base.placement = Placement.Move;
                return;
            }
            if (!anchor.MoveWithCells && !anchor.SizeWithCells)
                base.placement = Placement.FreeFloating;
        }

        private MarginData BuildMargins()
        {
            // Each margin is written in points using the invariant culture, so 7.2 becomes 7.2pt.
            // The inset values are carried over from the kept model.
            return new MarginData()
            {
                Bottom = string.Concat(base.TextFrameInternal.MarginBottom.ToString(CultureInfo.InvariantCulture), "pt"),
                Left = string.Concat(base.TextFrameInternal.MarginLeft.ToString(CultureInfo.InvariantCulture), "pt"),
                Right = string.Concat(base.TextFrameInternal.MarginRight.ToString(CultureInfo.InvariantCulture), "pt"),
                Top = string.Concat(base.TextFrameInternal.MarginTop.ToString(CultureInfo.InvariantCulture), "pt"),
                Inset = this.vmlModel?.Margins.Inset,
                AutoInset = this.vmlModel?.Margins.AutoInset
            };
        }

        private FillData BuildFill(bool reuse = true)
        {
            FillData fill = null;
            if (reuse)
                fill = this.vmlModel != null && this.vmlModel.FillSettings != null ? this.vmlModel.FillSettings : new FillData();
            else
                fill = new FillData();

            // Only a positive transparency writes an opacity; otherwise the reused value, if any,
            // stays.
            if (Fill.Transparency > 0d)
                fill.Opacity = AnchorFlagsConverter.FromTransparency(Fill.Transparency);

            // Picture and texture fills write their image with relationship id rid1; a texture is
            // tiled and rotated, while a picture is framed. Without image data the fill type is
            // left as it was.
            if (Fill.Type == FillType.Picture)
            {
                PictureData picture = ((ShapeFill)Fill).Picture;
                if (picture != null && picture.Fill != null)
                {
                    fill.Type = FillKind.frame;
                    fill.Image = new ImageSource2() { Data = picture.Fill, ContentType = ChartConverter.GetContentType(picture.Type) };
                    fill.RelationshipId = "rid1";
                }
            }
            else if (Fill.Type == FillType.Textured)
            {
                PictureData texture = ((ShapeFill)Fill).Picture;
                if (texture != null && texture.Fill != null)
                {
                    fill.Type = FillKind.tile;
                    fill.Rotate = true;
                    fill.Image = new ImageSource2() { Data = texture.Fill, ContentType = ChartConverter.GetContentType(texture.Type) };
                    fill.RelationshipId = "rid1";
                }
            }
            else if (Fill.Type == FillType.Patterned)
            {
                ShapeFill patternFill = (ShapeFill)Fill;
                byte[] image = null;
                ImageType imageType = ImageType.PNG;
                // A pattern image is used only for a non-default pattern. Without one, nothing
                // pattern-related is written.
                if (patternFill.Pattern != default(PatternType))
                    image = PatternImages.GetPatternBytes(patternFill.Pattern);

                if (image != null)
                {
                    fill.Type = FillKind.pattern;
                    fill.Recolor = true;
                    if (patternFill.PatternColor != null && patternFill.PatternColor.ColorType != SolidColorType.None)
                        fill.Color2 = ToHexColor((ColorValue)patternFill.PatternColor.RGB);
                    fill.Image = new ImageSource2() { Data = image, ContentType = ChartConverter.GetContentType(imageType) };
                    fill.RelationshipId = "rid1";
                }
            }
            else if (Fill.Type == FillType.Gradient)
            {
                ShapeFill gradientFill = (ShapeFill)Fill;
                IGradientStops stops = gradientFill.GradientStops;
                if (stops != null && stops.Count > 0)
                {
                    GradientStyle style = gradientFill.GradientStyle;
                    // FromCenter and FromCorner become a radial gradient focused at the middle.
                    // Linear styles map Vertical to -90, DiagonalUp to -135 and DiagonalDown to
                    // -45 degrees, and any other style sets no angle.
                    bool radial = style == GradientStyle.FromCenter || style == GradientStyle.FromCorner;
                    GradientColorMode mode = gradientFill.ColorMode;

                    if (radial)
                    {
                        fill.Type = FillKind.gradientRadial;
                        fill.FocusPosition = ".5,.5";
                        fill.FocusSize = "";
                    }
                    else
                    {
                        fill.Type = FillKind.gradient;
                        switch (gradientFill.GradientStyle)
                        {
                            case GradientStyle.Vertical:
                                fill.Angle = -90d;
                                break;
                            case GradientStyle.DiagonalUp:
                                fill.Angle = -135d;
                                break;
                            case GradientStyle.DiagonalDown:
                                fill.Angle = -45d;
                                break;
                        }
                    }

                    // Variants 1, 3 and 4 set focus to 100%, 50% and -50%; any other variant
                    // leaves focus unset.
                    switch (gradientFill.GradientVariant)
                    {
                        case 1:
                            fill.Focus = "100%";
                            break;
                        case 3:
                            fill.Focus = "50%";
                            break;
                        case 4:
                            fill.Focus = "-50%";
                            break;
                    }

                    fill.Recolor = true;
                    fill.Rotate = true;

                    // A one-color gradient darkens the fill. For example, GradientDegree 0.5 gives
                    // 127 (127.5 truncated), so Color2 becomes fill darken(127).
                    if (mode == GradientColorMode.OneColor)
                    {
                        int degree = (int)(gradientFill.GradientDegree * 255d);
                        fill.Color2 = "fill darken(" + degree.ToString() + ")";
                        fill.Method = ShadowType.linear_sigma;
                    }
                    else
                    {
                        fill.Method = ShadowType.none;
                        // With more than two stops, every stop is listed as a position and a
                        // color, separated by semicolons, for example 0 #FF0000;32768f #00FF00;1
                        // #0000FF. The end color is always the last stop.
                        if (stops.Count > 2)
                        {
                            StringBuilder colors = new StringBuilder();
                            for (int i = 0; i < stops.Count; i++)
                            {
                                IGradientStop stop = stops[i];
                                if (i > 0)
                                    colors.Append(';');
                                colors.Append(FormatPosition(stop.Position));
                                colors.Append(' ');
                                colors.Append(FormatRgb((ColorValue)stop.Color.RGB));
                            }
                            fill.Colors = colors.ToString();
                        }
                        IGradientStop last = stops[stops.Count - 1];
                        fill.Color2 = FormatRgb((ColorValue)last.Color.RGB);
                    }
                }
            }
            return fill;
        }

        private void ApplyFill(FillData fill)
        {
            // An opacity of -1 leaves the transparency unchanged.
            if (fill.Opacity != -1)
                Fill.Transparency = AnchorFlagsConverter.ToTransparency(fill.Opacity);
        }

        private void ApplyMargins(MarginData margins)
        {
            // A model without a text box (BuildVmlModel writes one only for margins that differ
            // from the defaults) keeps the default margins.
            if (margins == null)
                return;
            // Each margin that is present is parsed with its unit; absent margins keep their
            // current values.
            if (margins.Bottom != null)
                base.TextFrameInternal.MarginBottom = (float)FontMetrics.ParseNumberWithUnit(margins.Bottom);
            if (margins.Left != null)
                base.TextFrameInternal.MarginLeft = (float)FontMetrics.ParseNumberWithUnit(margins.Left);
            if (margins.Right != null)
                base.TextFrameInternal.MarginRight = (float)FontMetrics.ParseNumberWithUnit(margins.Right);
            if (margins.Top != null)
                base.TextFrameInternal.MarginTop = (float)FontMetrics.ParseNumberWithUnit(margins.Top);
        }

        private void ApplyBounds(PlacementData bounds)
        {
            // Only visibility is taken from the bounds here; position and size come through
            // ApplyAnchor.
            base.isVisible = bounds.Visible;
        }

        private PlacementData BuildBounds(bool reuse = true)
        {
            PlacementData bounds = null;
            if (reuse)
                bounds = this.vmlModel != null && this.vmlModel.Bounds != null ? this.vmlModel.Bounds : new PlacementData();
            else
                bounds = new PlacementData();

            // The current position, size and visibility overwrite whatever the reused bounds held.
            bounds.Left.Value = Left;
            bounds.Top.Value = Top;
            bounds.Width.Value = Width;
            bounds.Height.Value = Height;
            bounds.Visible = base.isVisible;
            return bounds;
        }

        internal override void OnCopied()
        {
            // Gives a copied comment a generated name only when its current name is already used
            // on the sheet.
            ShapeCollection shapes = this.sheet.Shapes;
            if (shapes == null)
                return;
            if (shapes.FindShapeByName(this.Name) == null)
                return;
            this.SetName(shapes.GenerateCommentName());
        }

        internal void RestoreBounds()
        {
            // Puts position and size back to the kept model's bounds and recomputes the anchor, so
            // a model must have been applied first.
            LeftValue = this.vmlModel.Bounds.Left.Value;
            TopValue = this.vmlModel.Bounds.Top.Value;
            base.widthValue = this.vmlModel.Bounds.Width.Value;
            base.heightValue = this.vmlModel.Bounds.Height.Value;
            this.UpdateAnchor();
        }

        internal void ResizeAnchor(int column, int row, double width, double height, AnchorCollection<double> columnSizes, AnchorCollection<double> rowSizes)
        {
            // Positions are offsets from the comment's cell. Each side's offset is added to the
            // matching leading sum, resolved to a cell, and then bounds are recomputed. For
            // example, with columns 10 wide and a comment in column 1, the inclusive sum is 20. A
            // column argument of 5 then puts the left side at 25, and a width of 30 puts the right
            // side at 55.
            this.SetLeft(column, columnSizes);
            this.SetRight(column + width, columnSizes);
            this.SetTop(row, rowSizes);
            this.SetBottom(row + height, rowSizes);
            this.UpdateBounds();
        }

        private void SetBottom(double position, AnchorCollection<double> sizes)
        {
            this.ResolveBottomRow(position + SumLeadingSizes(sizes), sizes);
        }

        private void SetTop(double position, AnchorCollection<double> sizes)
        {
            this.ResolveTopRow(position + SumLeadingSizes(sizes), sizes);
        }

        private void SetRight(double position, AnchorCollection<double> sizes)
        {
            this.ResolveRightColumn(position + SumLeadingSizesInclusive(sizes), sizes);
        }

        private void SetLeft(double position, AnchorCollection<double> sizes)
        {
            this.ResolveLeftColumn(position + SumLeadingSizesInclusive(sizes), sizes);
        }

        internal void UpdateVisibility(List<CellReference> ranges, VisibilityChange change)
        {
            // Nothing happens unless some range contains the comment's cell.
            bool affected = false;
            foreach (CellReference range in ranges)
            {
                if (range.ContainsRange(this.comment.Location))
                {
                    affected = true;
                    break;
                }
            }
            if (!affected)
                return;

            // Hiding only turns off a visible box. Unhiding only turns the box on when it was
            // stored as initially visible.
            if (change == VisibilityChange.Hidden && base.isVisible)
            {
                base.isVisible = false;
                return;
            }
            if (change == VisibilityChange.UnHidden && this.initiallyVisible)
                base.isVisible = true;
        }

        internal override Shape2 CloneForSheet(IDrawingHost host)
        {
            IDrawingAnchor target = (IDrawingAnchor)host;
            // Starts from a memberwise copy and points it at the target. The copy then gets its
            // own comment clone, a reset text frame, and a model and text runs built from this
            // shape.
            var dest = (CommentShape2)MemberwiseClone();

            dest.sheet = target;
            ((ChartBase)dest).Link = null;
            if (this.comment != null)
                dest.comment = this.comment.Clone();

            dest.ResetTextFrame();
            dest.ConfigCommentDefault();

            CommentShape model = BuildVmlModel(true).Clone();
            dest.ApplyVmlModel(model);
            IList<Anchor> runs = BuildTextRuns(this.Sheet.Workbook, true);
            dest.ApplyTextRuns(runs, target.Workbook);

            // Within the same workbook the copy always gets a generated name. Across workbooks it
            // gets one only when its name is already taken on the target.
            if (ReferenceEquals(this.Sheet.Workbook, target.Workbook))
                dest.Name = target.Shapes.GenerateCommentName();
            else if (target.Shapes.FindShapeByName(dest.Name) != null)
                dest.Name = target.Shapes.GenerateCommentName();

            return dest;
        }
    }
}
