/*
 * Builds the drawing items for one worksheet cell: background fill, cell buttons and their icons,
 * a data bar, an icon set, a sparkline, outline images and a check box, placeholder text, a
 * background image and the formatted value. RenderCellShapes is the entry point and collects
 * everything into one DeferredTransform stored in fq_: BuildShapes first (skipped for
 * black-and-white or draft pages), then placeholder text, the background picture and the value
 * shape. The steps share inherited layout state: button layout moves base.Left and sets
 * RightInset, and DrawOutlineControls grows BottomInset, which BuildValueShape later uses to move
 * its text frame. Value text is picked by value type and then kept, shrunk, repositioned or
 * replaced by '#' characters.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// Cell view model used to render.
    /// </summary>
    internal class CellIconRenderer : CellContentBase
    {
        private Point2D lineSize;

        private const double CheckBoxSize = 9d;
        private const int PointCount = 12;
        private const int MarkerPadding = 3;
        private const double TriangleWidth = 3.75;
        private const double TriangleHeight = 3.75;
        private const double LineWidth = 1d;
        private const int QuarterArc = 5400000;

        /// <summary>
        /// Both spans start at 1 in the constructor; the bool Left property turns true as soon as
        /// either exceeds 1.
        /// </summary>
        public int RowSpan;
        public int ColumnSpan;
        public int RowIndex;
        public int ColumnIndex;
        /// <summary>
        /// Visible row count
        /// </summary>
        public int FillRowCount;
        /// <summary>
        /// Visible column count
        /// </summary>
        public int FillColumnCount;
        /// <summary>
        /// Data bar settings read by DrawDataBar; BuildShapes calls DrawDataBar only when this is
        /// non-null, and a c value of exactly 1 still draws nothing.
        /// </summary>
        public byu CellBorder;
        /// <summary>
        /// Sparkline vm
        /// </summary>
        public bld Sparkline;
        private bool cellValueFlag;
        /// <summary>
        /// The original text used at the time of rendering.
        /// </summary>
        public string Text;
        /// <summary>
        /// Settings for DrawOutlineControls; BuildShapes skips that step when this is null, and its
        /// members decide which images, triangle and check box are drawn.
        /// </summary>
        public OutlineColumnInfo IconOptions;

        private bool columnFlag;

        /// <summary>
        /// Hides the inherited CellValue with a plain flag. The inherited object value is still
        /// reached as base.CellValue; this flag, when true, stops RenderCellShapes from adding the
        /// value text and lets DrawIconSet apply horizontal alignment to the icon.
        /// </summary>
        public new bool CellValue
        {
            get => this.cellValueFlag;
            set => this.cellValueFlag = value;
        }

        /// <summary>
        /// Hides the inherited Column with a stored flag only; every position lookup in this class
        /// reads base.Column, so setting this flag does not change which cell is addressed.
        /// </summary>
        public new bool Column
        {
            get => this.columnFlag;
            set => this.columnFlag = value;
        }

        private Point2D HalfLineSize
        {
            get
            {
                if (this.lineSize.jaz == 0d)
                {
                    double size = Book.bx_.af(SheetModel.p) / 4d;
                    if ((int)SheetModel.p == 0)
                    {
                        size = Math.Ceiling(size);
                    }
                    this.lineSize.jaz = size;
                    this.lineSize.jba = size;
                }
                return this.lineSize;
            }
        }

        /// <summary>
        /// Hides the inherited numeric Left with a span test: true when RowSpan or ColumnSpan is
        /// above 1, e.g. a 2 by 1 span gives true. Layout code in this class reads base.Left for
        /// the position instead.
        /// </summary>
        public new bool Left
        {
            get => this.RowSpan > 1 || this.ColumnSpan > 1;
        }

        #region Constructor

        /// <summary>
        /// Create cell view model
        /// </summary>
        /// <param name="pos">cell position</param>
        /// <param name="pageSettings">page setting</param>
        public CellIconRenderer(CellContext pos, PageSettings pageSettings)
        {
            // Spans and visible counts start at 1; RenderCellShapes returns no drawing when either
            // visible count is below 1, so leaving them at 0 would hide the cell.
            this.RowSpan = 1;
            this.ColumnSpan = 1;
            this.FillRowCount = 1;
            this.FillColumnCount = 1;
            // Owner and PageOptions must be set before rendering: PageOptions supplies
            // BlackAndWhite, Draft and PrintErrors, and Owner is walked in CreateCellBlock to find
            // the default font size.
            base.Owner = pos;
            base.PageOptions = pageSettings;
        }
        #endregion

        /// <summary>
        /// Set cell text
        /// </summary>
        /// <param name="value">cell value</param>
        public void SetText(string value)
        {
            // Writes the text into the workbook range at this cell, then reads the stored value
            // back so base.CellValue holds what the range kept rather than the raw string; Text
            // keeps the raw string, which CreateListShape measures.
            Book.Range[base.Row, base.Column].Value = value;
            base.CellValue = Book.Range[base.Row, base.Column].Value;
            this.Text = value;
            base.b();
        }

        /// <summary>
        /// Collects the decorations drawn under the value text into one container, in paint order:
        /// gradient background, buttons, data bar, icon set, sparkline and outline controls. Button
        /// layout runs early because it narrows r and moves base.Left and RightInset, which the
        /// later steps and the value text depend on.
        /// </summary>
        public RenderItem BuildShapes()
        {
            DeferredTransform ckyFill = new DeferredTransform();
            // Starting rectangle from base.Left and base.Top; its third argument is l minus
            // RightInset, so any inset left by an earlier layout pass narrows it.
            RectF r = new RectF(base.Left, base.Top, ((LayoutBase)this).l - base.RightInset, ((LayoutBase)this).m);

            // Background
            if (base.Format != null && base.Format.nqv is bzh)
            {
                // Only a bzh fill is passed on from here; ApplyFillPattern turns it into a
                // GradientFill over r before any buttons are laid out.
                this.ApplyFillPattern(ckyFill, r, base.Format.nqv);
            }

            // Buttons
            r = this.ApplyConditionalFormats(ckyFill, r, this);
            // Border insets are removed after the buttons, so button strips use the full rectangle
            // while the data bar, icon set and sparkline use the inner one.
            r = this.OffsetByMargins(r);

            if (this.CellBorder != null)
            {
                this.DrawDataBar(ckyFill, r, this);
            }

            // The icon set is drawn only when there is no format, no nqx, or nqx.g equals 0; e.g.
            // an nqx.g of 45 skips the icon set.
            bool isHorizontal = base.Format == null || (base.Format.nqx == null || base.Format.nqx.g == 0d);

            // Icon set
            if (base.Mode.HasValue && isHorizontal)
            {
                this.DrawIconSet(ckyFill, r, this);
            }

            if (this.Sparkline != null)
            {
                this.AddSparkline(ckyFill, r, this);
            }

            if (this.IconOptions != null)
            {
                this.DrawOutlineControls(ckyFill, this);
            }

            // An empty container is reported as null so RenderCellShapes adds nothing for a cell
            // with no decorations.
            if (ckyFill.Children.Count == 0)
            {
                return null;
            }

            return ckyFill;
        }

        /// <summary>
        /// Lays out the cell's buttons from Border.aa on both sides of bounds. A null Border or a
        /// null button list returns bounds unchanged and leaves base.Left and RightInset as they
        /// were.
        /// </summary>
        public RectF ApplyConditionalFormats(DeferredTransform shapes, RectF bounds, CellIconRenderer cell)
        {
            if (cell.Border == null || cell.Border.aa == null)
            {
                return bounds;
            }

            bool existAnySelect = false;

            // Tests whether this cell lies in any selected range: region.g <= Row < region.g +
            // region.i and region.h <= Column < region.h + region.j. The result is passed on for
            // buttons that appear only on selection.
            foreach (CellRange region in cell.Book.ca_.Selection.d)
            {
                if (base.Row >= region.g && base.Row < region.g + region.i && base.Column >= region.h && base.Column < region.h + region.j)
                {
                    existAnySelect = true;
                    break;
                }
            }

            List<dmp> buttons = cell.Border.aa;

            // Left-side buttons are laid out in list order, each taking a strip from the left of
            // bounds.
            RectF left = this.LayoutButtons(shapes, bounds, cell, true, buttons, existAnySelect);
            // Reversing makes the last right-side button in the list take the rightmost strip, so
            // right-side buttons still read left to right in list order. The list is reversed back
            // afterwards because it is the same object held by cell.Border.aa.
            buttons.Reverse();
            RectF right = this.LayoutButtons(shapes, bounds, cell, false, buttons, existAnySelect);
            // restore to keep the same order.
            buttons.Reverse();

            // Example: l = 100, left.jbf = 70, right.jbf = 60. The sum 130 exceeds 100, so
            // RightInset = (100 - 70) + (100 - 60) = 70. When the sum is at most l, RightInset is
            // set to l itself.
            if (left.jbf + right.jbf > ((LayoutBase)this).l)
            {
                base.RightInset = ((LayoutBase)this).l - left.jbf + ((LayoutBase)this).l - right.jbf;
            }
            else
            {
                base.RightInset = ((LayoutBase)this).l;
            }

            // The two narrowed rectangles are combined with right.e(left) to give the area left
            // for cell content.
            return right.e(left);
        }

        /// <summary>
        /// Draws every button whose side matches isLeft and cuts its strip out of bounds, returning
        /// the narrowed bounds. A strip is adx wide when set; otherwise the icon width + 2, plus 4
        /// when adv is true, plus title width + 2 when adl has text. Example: icon 16, adv true,
        /// title 30 gives 16 + 2 + 4 + 30 + 2 = 54.
        /// </summary>
        private RectF LayoutButtons(DeferredTransform shapes, RectF bounds, CellIconRenderer cell, bool isLeft, List<dmp> buttons, bool isSelected)
        {
            foreach (dmp button in buttons)
            {
                // An adu of 0 places the button in the left pass; any other adu value goes to the
                // right pass.
                if ((button.adu == 0) == isLeft)
                {
                    double width, xsizeOfIcon, ysizeOfIcon, iconWidth;

                    width = 0d;
                    // A button with adt 1 gets no icon size unless ads holds a data:image URI, so
                    // at most its title is drawn; any other button without an adr size falls back
                    // to MathUtil.h(16, -1).
                    if (button.adt == 1 && (string.IsNullOrEmpty(button.ads) || !button.ads.StartsWith("data:image", StringComparison.Ordinal)))
                    {
                        xsizeOfIcon = 0d;
                    }
                    else if (button.adr == null || !button.adr.c.HasValue)
                    {
                        xsizeOfIcon = MathUtil.h(16d, -1);
                    }
                    else
                    {
                        xsizeOfIcon = MathUtil.h((double)button.adr.c.Value, -1);
                    }

                    // The vertical icon size follows the same rule as xsizeOfIcon, reading adr.d
                    // instead of adr.c.
                    if (button.adt == 1 && (string.IsNullOrEmpty(button.ads) || !button.ads.StartsWith("data:image", StringComparison.Ordinal)))
                    {
                        ysizeOfIcon = 0d;
                    }
                    else if (button.adr == null || !button.adr.d.HasValue)
                    {
                        ysizeOfIcon = MathUtil.h(16d, -1);
                    }
                    else
                    {
                        ysizeOfIcon = MathUtil.h((double)button.adr.d.Value, -1);
                    }

                    // The title width is measured with the font of style bf(0), not the cell's own
                    // font; an empty adl leaves width at 0.
                    if (!string.IsNullOrEmpty(button.adl))
                    {
                        width = Book.bx_.v_.cu(button.adl, Book.bx_.bf(0).nqu, null, false, 0d, null).jbb;
                    }

                    if (button.adx.HasValue)
                    {
                        iconWidth = MathUtil.h(button.adx.Value, -1);
                    }
                    else
                    {
                        iconWidth = xsizeOfIcon + 2d;
                        if (button.adv.GetValueOrDefault())
                        {
                            iconWidth += 4d;
                        }
                        if (!string.IsNullOrEmpty(button.adl))
                        {
                            iconWidth += width + 2d;
                        }
                    }

                    // Nothing is drawn or reserved once bounds has no positive jbf left, so later
                    // buttons in the same pass are skipped too.
                    if (bounds.jbf > 0d)
                    {
                        // hidden unless always shown or shown on selection
                        if (button.adw.HasValue && button.adw != 0 && !(button.adw == 1 && isSelected))
                        {
                            continue;
                        }

                        // w keeps the unclamped width for the button rectangle, while iconWidth is
                        // clamped to bounds.jbf for the strip cut from bounds; e.g. iconWidth 54
                        // with jbf 40 cuts 41, the 40 plus the 1 gap.
                        double w = iconWidth;
                        iconWidth = iconWidth > bounds.jbf ? bounds.jbf : iconWidth;
                        // depends if drawing left or right icon
                        RectF cellRect;
                        cellRect = default(RectF);
                        if (isLeft)
                        {
                            cellRect = new RectF(bounds.e, bounds.g, w, bounds.jbg);
                            // Left buttons cut iconWidth + 1 from bounds and move base.Left by the
                            // same amount, so later layout and the value text start after the
                            // button; e.g. iconWidth 20 moves base.Left by 21.
                            bounds.i(-iconWidth - 1d, 0d, 0d, 0d);
                            base.Left = base.Left + (iconWidth + 1d);
                        }
                        else
                        {
                            // Right buttons are placed at bounds.f minus iconWidth and cut
                            // iconWidth + 1 from the other side of bounds; base.Left is not
                            // touched.
                            cellRect = new RectF(bounds.f - iconWidth, bounds.g, w, bounds.jbg);
                            bounds.i(0d, 0d, -iconWidth - 1d, 0d);
                        }

                        // The button rectangle is shrunk through cellRect.i with -1 and -2 amounts
                        // before the title and icon are placed inside it.
                        cellRect.i(-1d, -2d, -1d, -2d);
                        // First holds the title rectangle and Second the icon rectangle; either is
                        // null when that part has nothing to draw.
                        IconLayout imgRects = LayoutButtonParts(cellRect, button, width, xsizeOfIcon, ysizeOfIcon);

                        // save title with icon
                        TextShape titleWithIcon = imgRects.First.HasValue ? this.CreateTitleText(cell, imgRects.First.Value, button) : null;

                        // draw icon rectangle and background
                        this.DrawButton(button, cellRect, titleWithIcon, shapes, cell, xsizeOfIcon, ysizeOfIcon, imgRects);
                    }
                }
            }

            return bounds;
        }

        /// <summary>
        /// With adv set, the background depends on ado. When ado is not false it is the gradient or
        /// the adk colour; when ado is false it is adk or ColorValue.cg. A 0.5 grey border
        /// follows in either case. Without adv, an adk colour also gets the border; otherwise the
        /// fill is a borderless ColorValue.ey. Title and icon share one DeferredTransform whose
        /// Bounds is the button rectangle.
        /// </summary>
        private void DrawButton(dmp img, RectF imgR, TextShape titleWithIcon,
            DeferredTransform shapes, CellIconRenderer cell, double xsizeOfIcon, double ysizeOfIcon, IconLayout imageRectangles)
        {
            // fill background and draw border.
            if (img.adv.GetValueOrDefault())
            {
                if (img.ado != false)
                {
                    if (img.adk == null)
                    {
                        shapes.Children.Add(this.CreateGradientFill(imgR));
                    }
                    else
                    {
                        shapes.Children.Add(new PathShape(imgR, Book.bx_.ag(ThemeColor2.h(img.adk)), new RectF?()));
                    }
                }
                else if (img.adk != null)
                {
                    shapes.Children.Add(new PathShape(imgR, Book.bx_.ag(ThemeColor2.h(img.adk)), new RectF?()));
                }
                else
                {
                    shapes.Children.Add(new PathShape(imgR, ColorValue.cg, new RectF?()));
                }

                shapes.Children.Add(new BorderCommand(imgR, ColorValue.d(255, 110, 110, 110), 0.5));
            }
            else if (img.adk != null)
            {
                shapes.Children.Add(new PathShape(imgR, Book.bx_.ag(ThemeColor2.h(img.adk)), new RectF?()));
                shapes.Children.Add(new BorderCommand(imgR, ColorValue.d(255, 110, 110, 110), 0.5));
            }
            else
            {
                shapes.Children.Add(new PathShape(imgR, ColorValue.ey, new RectF?()));
            }

            // title
            DeferredTransform titleRcs = new DeferredTransform();
            // Title and icon shapes are added to titleRcs rather than shapes, so they follow the
            // background and border in paint order.
            titleRcs.Bounds = new RectF?(imgR);

            // whether the title is displayed.
            if (titleWithIcon != null)
            {
                titleRcs.Children.Add(titleWithIcon);
            }

            // draw an icon in its rectangle
            RectF? iconRect = imageRectangles?.Second;
            // The icon is drawn only when LayoutButtonParts produced a rectangle with positive jbf
            // and jbg and adt is set; adt values outside the listed kinds draw nothing.
            if (iconRect.HasValue && iconRect.Value.jbf > 0d && iconRect.Value.jbg > 0d)
            {
                if (img.adt.HasValue)
                {
                    RectF imgGeom = iconRect.Value;
                    switch ((CellButtonKind)img.adt.Value)
                    {
                        case CellButtonKind.cancel: DrawCancelIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.clear: DrawClearIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.custom: DrawCustomIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.Dropdown: DrawDropDownIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.ellipsis: DrawEllipsisIcon(img, imgGeom, titleRcs, cell, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.left: DrawLeftIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.right: DrawRightIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.minus: DrawMinusIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.plus: DrawPlusIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.Ok: DrawOkIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.redo: DrawRedoIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.undo: DrawUndoIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.search: DrawSearchIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.separator: DrawSeparatorIcon(img, imgGeom, titleRcs, cell, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.spinLeft: DrawSpinLeftIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.spinRight: DrawSpinRightIcon(imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        // Collapse and expand also receive the full button rectangle imgR, from
                        // which they build a frame around the icon.
                        case CellButtonKind.collapse: this.DrawCollapseIcon(imgR, imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        case CellButtonKind.expand: this.DrawExpandIcon(imgR, imgGeom, img, titleRcs, xsizeOfIcon, ysizeOfIcon); break;
                        default: break;
                    }
                }
            }

            shapes.Children.Add(titleRcs);
        }

        /// <summary>
        /// Gradient used for buttons with adv set and no adk colour: ColorValue.ey at 0 to
        /// (212, 221, 236) at 1, at angle 90.
        /// </summary>
        internal GradientFill CreateGradientFill(RectF rc)
        {
            List<GradientStop2> grad = new List<GradientStop2>();
            GradientStop2 start = new GradientStop2(ColorValue.ey, 0d);
            GradientStop2 end = new GradientStop2(ColorValue.d(255, 212, 221, 236), 1d);
            grad.Add(start);
            grad.Add(end);
            return new GradientFill(rc, grad, GradientFillType.Linear) { Angle = 90d };
        }

        #region Bullets

        /// <summary>
        /// Draws two strokes through BuildCrossPath: a horizontal one from x - 0.3·space to x +
        /// 2.1·space and a vertical one at x + 0.9·space reaching 1.2·depth each way, then a coz
        /// frame. space and depth are two ninths of the icon size; e.g. width 18 gives space 4 and
        /// a horizontal stroke 9.6 long.
        /// </summary>
        private void DrawCollapseIcon(RectF imgR, RectF imgGeometry, dmp img, DeferredTransform titleRcs, double width, double height)
        {
            double space = width / 3d / 3d * 2d;
            double depth = height / 3d / 3d * 2d;
            float x = CenterX(imgGeometry) - (float)space;
            float centerY = CenterY(imgGeometry);
            // When the icon is taller than eleven twelfths of imgR.jbg, the centre moves to imgR.g
            // + imgR.jbg/24 + height/2; e.g. jbg 24 and height 24 give imgR.g + 13, and one is
            // subtracted just below.
            if (height > imgR.jbg / 12d * 11d)
            {
                centerY = (float)(imgR.g + imgR.jbg / 24d + height / 2d);
            }

            centerY--;
            System.Drawing.PointF[] p = new System.Drawing.PointF[4];
            p[0] = new System.Drawing.PointF(x - (float)(space * 0.3), centerY);
            p[1] = new System.Drawing.PointF(x + (float)(space * 2.1), centerY);
            p[2] = new System.Drawing.PointF(x + (float)(space * 0.9), centerY - (float)(depth * 1.2));
            p[3] = new System.Drawing.PointF(x + (float)(space * 0.9), centerY + (float)(depth * 1.2));
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeometry;
            triangle.gj = BuildCrossPath(p);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(img);
            triangle.gl = 0.75;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Solid();
            triangle.ak.Color.RGB = GetIconColor(img);
            titleRcs.Children.Add(triangle);

            // The coz frame uses the icon's stroke colour and ColorValue.ey, placed at imgR.jbd +
            // 1 and imgR.jbe + 1 with jbf and jbg each reduced by 2.
            coz rect = new coz(1d, 0.5, (ColorValue)triangle.gk.Color.RGB, ColorValue.ey);
            rect.k = 1d;
            rect.n = imgR.jbd + 1d;
            rect.o = imgR.jbe + 1d;
            rect.p = imgR.jbf - 2d;
            rect.q = imgR.jbg - 2d;
            titleRcs.Children.Add(rect.a());
        }

        /// <summary>
        /// Same layout as DrawCollapseIcon with only the horizontal stroke, drawn through
        /// BuildPolylinePath, inside the same coz frame.
        /// </summary>
        private void DrawExpandIcon(RectF imgR, RectF imgGeometry, dmp img, DeferredTransform titleRcs, double width, double height)
        {
            double space = width / 3d / 3d * 2d;
            float x = CenterX(imgGeometry) - (float)space;
            float centerY = CenterY(imgGeometry);
            if (height > imgR.jbg / 12d * 11d)
            {
                centerY = (float)(imgR.g + imgR.jbg / 24d + height / 2d);
            }

            centerY--;
            System.Drawing.PointF[] p = new System.Drawing.PointF[2];
            p[0] = new System.Drawing.PointF(x - (float)(space * 0.3), centerY);
            p[1] = new System.Drawing.PointF(x + (float)(space * 2.1), centerY);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeometry;
            triangle.gj = BuildPolylinePath(p);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(img);
            triangle.gl = 0.75;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Solid();
            triangle.ak.Color.RGB = GetIconColor(img);
            titleRcs.Children.Add(triangle);

            coz rect = new coz(1d, 0.5, (ColorValue)triangle.gk.Color.RGB, ColorValue.ey);
            rect.k = 1d;
            rect.n = imgR.jbd + 1d;
            rect.o = imgR.jbe + 1d;
            rect.p = imgR.jbf - 2d;
            rect.q = imgR.jbg - 2d;
            titleRcs.Children.Add(rect.a());
        }

        // draws cancel icon
        private void DrawCancelIcon(RectF imgGeom, dmp icon, DeferredTransform titleRcs, double width, double height)
        {
            // Both extents are eleven eighteenths of the icon size (eleven twelfths, then two
            // thirds); e.g. 18 gives 11. The path starts at r.e of a rectangle of that size
            // centred in imgGeom, at imgGeom's vertical centre.
            double len = width / 12d * 11d / 3d * 2d;
            double depth = height / 12d * 11d / 3d * 2d;
            RectF r = CenterRect(imgGeom, len, depth);
            float x = (float)r.e;
            float centerY = CenterY(imgGeom);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeom;
            // Stroke and fill are both set to GetIconColor with mitred joins, for the circle and
            // the cross outline alike.
            triangle.gj = this.BuildCancelPath(x, centerY, len, depth);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(icon);
            triangle.gk.JoinStyle = GrapeCity.Documents.Excel.Drawing.LineJoinStyle.Miter;
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Solid();
            triangle.ak.Color.RGB = GetIconColor(icon);
            titleRcs.Children.Add(triangle);
        }

        // draws clear icon
        private void DrawClearIcon(RectF imgGeom, dmp icon, DeferredTransform titleRcs, double width, double height)
        {
            // Same sizing as the cancel icon, but the vertical centre comes from the centred
            // rectangle r and moves up when height exceeds five sixths of imgGeom.jbg; one is then
            // subtracted.
            double len = width / 12d * 11d / 3d * 2d;
            double depth = height / 12d * 11d / 3d * 2d;
            RectF r = CenterRect(imgGeom, len, depth);
            float x = (float)r.e;
            float centerY = CenterY(r);
            if (height > imgGeom.jbg / 6d * 5d)
            {
                centerY = (float)(imgGeom.g + imgGeom.jbg / 12d + height / 2d);
            }

            centerY--;
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeom;
            triangle.gj = this.BuildClearPath(x, centerY, len, depth);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(icon);
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Solid();
            triangle.ak.Color.RGB = GetIconColor(icon);
            titleRcs.Children.Add(triangle);
        }

        // draws custom icon.
        private static void DrawCustomIcon(RectF imgGeom, dmp icon, DeferredTransform titleRcs, double width, double height)
        {
            // Only an ads value starting with data:image draws anything. The text after the first
            // comma is decoded as base64, so a value with no comma or with invalid base64 throws
            // here.
            if (icon.ads != null && icon.ads.StartsWith("data:image", StringComparison.Ordinal))
            {
                byte[] data = Convert.FromBase64String(icon.ads.Split(',', StringSplitOptions.None)[1]);
                RectF r = CenterRect(imgGeom, width, height);
                // An image taller than imgGeom.jbg is pinned to imgGeom.g through r.jbe instead of
                // being centred.
                if (height > imgGeom.jbg)
                {
                    r.jbe = imgGeom.g;
                }

                // The image keeps the full requested width and height even when that exceeds
                // imgGeom.
                ImageShape bp = new ImageShape(new RectF(r.jbd, r.jbe, width, height));
                bp.fa = data;
                titleRcs.Children.Add(bp);
            }
        }

        // draws drop down icon
        private void DrawDropDownIcon(RectF imgGeom, dmp icon, DeferredTransform titleRcs, double width, double height)
        {
            // Builds a filled, closed triangle. space is two ninths of width and topDepth 8/45 of
            // height; e.g. 18 by 18 gives space 4 and topDepth 3.2, so the points are (x, y), (x +
            // 8, y) and (x + 4, y + 6.4).
            double space = width / 3d / 3d * 2d;
            double topDepth = height / 3d / 3d * 2d / 5d * 4d;
            RectF r = CenterRect(imgGeom, space * 2d, topDepth * 2d);
            float x = (float)r.e;
            float y = (float)r.g;

            // title has large height, top align.
            if (height > imgGeom.jbg / 6d * 5d)
            {
                // Icons taller than five sixths of imgGeom.jbg start at imgGeom.g + jbg/12 + 2.5/9
                // of the height instead of the centred rectangle's g.
                y = (float)(imgGeom.g + imgGeom.jbg / 12d + height / 9d * 2.5);
            }

            System.Drawing.PointF[] p = new System.Drawing.PointF[3];
            p[0] = new System.Drawing.PointF(x, y);
            p[1] = new System.Drawing.PointF(x + (float)space * 2f, y);
            p[2] = new System.Drawing.PointF(x + (float)space, y + (float)topDepth * 2f);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeom;
            triangle.gj = BuildClosedTrianglePath(x, y, space, topDepth, p);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(icon);
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Solid();
            triangle.ak.Color.RGB = GetIconColor(icon);
            titleRcs.Children.Add(triangle);
        }

        // draws ellipsis icon.
        private void DrawEllipsisIcon(dmp img, RectF imgGeometry, DeferredTransform titleRcs, CellIconRenderer cell, double xsizeOfIcon, double ysizeOfIcon)
        {
            // The ellipsis is text, not geometry: CreateSymbolText averages two thirds of each
            // icon extent into the font size, e.g. 16 by 16 gives about 10.67.
            double width = xsizeOfIcon / 3d * 2d;
            double height = ysizeOfIcon / 3d * 2d;
            imgGeometry.a(0d, -imgGeometry.jbg / 5d);
            TextShape titleWithIcon = CreateSymbolText(cell, imgGeometry, "...", img, width, height);
            titleRcs.Children.Add(titleWithIcon);
        }

        // draws left icon.
        private void DrawLeftIcon(RectF imgGeom, dmp icon, DeferredTransform titleRcs, double width, double height)
        {
            // Builds an open chevron from (x, y) to a tip at (x - space, y + topDepth) and back to
            // (x, y + 2·topDepth), with x taken from r.f. The fill is made invisible so only the
            // stroke shows.
            double space = width / 3d / 3d * 2d;
            double topDepth = height / 3d / 3d * 2d;
            RectF r = CenterRect(imgGeom, space, topDepth * 2d);
            float x = (float)r.f;
            float y = (float)r.g;
            if (height > imgGeom.jbg / 6d * 5d)
            {
                y = (float)(imgGeom.g + imgGeom.jbg / 12d + height / 9d * 2.5);
            }

            y--;
            System.Drawing.PointF[] p = new System.Drawing.PointF[3];
            p[0] = new System.Drawing.PointF(x, y);
            p[1] = new System.Drawing.PointF(x - (float)space, y + (float)topDepth);
            p[2] = new System.Drawing.PointF(x, y + (float)topDepth * 2f);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeom;
            triangle.gj = BuildPolylinePath(p);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(icon);
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Visible = false;
            titleRcs.Children.Add(triangle);
        }

        // draws right icon.
        private void DrawRightIcon(RectF imgGeom, dmp icon, DeferredTransform titleRcs, double width, double ysizeOfIcon)
        {
            // Mirror of DrawLeftIcon: x comes from r.e and the tip is space to the right. The
            // local named height here is two ninths of ysizeOfIcon, while the tall-icon test reads
            // ysizeOfIcon itself.
            double space = width / 3d / 3d * 2d;
            double height = ysizeOfIcon / 3d / 3d * 2d;
            RectF r = CenterRect(imgGeom, space, height * 2d);
            float x = (float)r.e;
            float y = (float)r.g;
            if (ysizeOfIcon > imgGeom.jbg / 6d * 5d)
            {
                y = (float)(imgGeom.g + imgGeom.jbg / 12d + ysizeOfIcon / 9d * 2.5);
            }

            y--;
            System.Drawing.PointF[] p = new System.Drawing.PointF[3];
            p[0] = new System.Drawing.PointF(x, y);
            p[1] = new System.Drawing.PointF(x + (float)space, y + (float)height);
            p[2] = new System.Drawing.PointF(x, y + (float)height * 2f);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeom;
            triangle.gj = BuildPolylinePath(p);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(icon);
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Visible = false;
            titleRcs.Children.Add(triangle);
        }

        private void DrawMinusIcon(RectF imgGeom, dmp icon, DeferredTransform titleRcs, double xsizeOfIcon, double ysizeOfIcon)
        {
            // draw Minus
            double space = xsizeOfIcon / 3d / 3d * 2d;
            // A single horizontal stroke 2·space long around CenterX; e.g. xsizeOfIcon 18 gives
            // space 4 and a stroke from CenterX - 4 to CenterX + 4.
            float x = CenterX(imgGeom) - (float)space;
            float centerY = CenterY(imgGeom);
            if (ysizeOfIcon > imgGeom.jbg / 12d * 11d)
            {
                centerY = (float)(imgGeom.g + imgGeom.jbg / 24d + ysizeOfIcon / 2d);
            }

            centerY--;
            System.Drawing.PointF[] p = new System.Drawing.PointF[2];
            p[0] = new System.Drawing.PointF(x, centerY);
            p[1] = new System.Drawing.PointF(x + (float)space * 2f, centerY);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeom;
            triangle.gj = BuildPolylinePath(p);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(icon);
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Solid();
            triangle.ak.Color.RGB = GetIconColor(icon);
            titleRcs.Children.Add(triangle);
        }

        // Plus icon
        private void DrawPlusIcon(RectF r, dmp icon, DeferredTransform titleRcs, double width, double height)
        {
            // Two strokes through BuildCrossPath: p[0] to p[1] at y and p[2] to p[3] at x + space,
            // which equals CenterX, each 2·space or 2·topDepth long.
            double space = width / 3d / 3d * 2d;
            double topDepth = height / 3d / 3d * 2d;
            float x = CenterX(r) - (float)space;
            float y = CenterY(r);
            if (height > r.jbg / 12d * 11d)
            {
                y = (float)(r.g + r.jbg / 24d + height / 2d);
            }

            y--;
            System.Drawing.PointF[] p = new System.Drawing.PointF[4];
            p[0] = new System.Drawing.PointF(x, y);
            p[1] = new System.Drawing.PointF(x + (float)space * 2f, y);
            p[2] = new System.Drawing.PointF(x + (float)space, y - (float)topDepth);
            p[3] = new System.Drawing.PointF(x + (float)space, y + (float)topDepth);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = r;
            triangle.gj = BuildCrossPath(p);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(icon);
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Solid();
            triangle.ak.Color.RGB = GetIconColor(icon);
            titleRcs.Children.Add(triangle);
        }

        // draws ok icon.
        private void DrawOkIcon(RectF imgGeom, dmp icon, DeferredTransform titleRcs, double xsizeOfIcon, double ysizeOfIcon)
        {
            // Open three-point polyline through (x, y), (x + width, y + height) and (x + 2·width,
            // y - height), with width and height two ninths of the icon size.
            double width = xsizeOfIcon / 3d / 3d * 2d;
            double height = ysizeOfIcon / 3d / 3d * 2d;
            float x = CenterX(imgGeom) - (float)width;
            float y = CenterY(imgGeom);
            if (ysizeOfIcon > imgGeom.jbg / 12d * 11d)
            {
                y = (float)(imgGeom.g + imgGeom.jbg / 24d + ysizeOfIcon / 2d);
            }

            y--;
            System.Drawing.PointF[] p = new System.Drawing.PointF[3];
            p[0] = new System.Drawing.PointF(x, y);
            p[1] = new System.Drawing.PointF(x + (float)width, y + (float)height);
            p[2] = new System.Drawing.PointF(x + (float)width * 2f, y - (float)height);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeom;
            triangle.gj = BuildPolylinePath(p);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(icon);
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Visible = false;
            titleRcs.Children.Add(triangle);
        }

        // draws redo icon.
        private void DrawRedoIcon(RectF imgGeom, dmp icon, DeferredTransform titleRcs, double xsizeOfIcon, double ysizeOfIcon)
        {
            // Draws an arc plus an arrow line from (x, centerY - 2·height) to (x + width, same y),
            // with head lines from p[2] and p[3] meeting at p[1]; tall icons move centerY to
            // imgGeom.g + jbg/24 + 6.5/9 of ysizeOfIcon.
            double width = xsizeOfIcon / 3d / 3d * 2d;
            double height = ysizeOfIcon / 3d / 3d * 2d;
            float x = CenterX(imgGeom);
            float centerY = CenterY(imgGeom) + (float)height;
            if (ysizeOfIcon > imgGeom.jbg / 12d * 11d)
            {
                centerY = (float)(imgGeom.g + imgGeom.jbg / 24d + ysizeOfIcon / 9d * 6.5);
            }

            System.Drawing.PointF[] p = new System.Drawing.PointF[4];
            p[0] = new System.Drawing.PointF(x, centerY - (float)height * 2f);
            p[1] = new System.Drawing.PointF(x + (float)width, centerY - (float)height * 2f);
            p[2] = new System.Drawing.PointF(x + (float)width / 2f, p[1].Y - (float)height / 2f);
            p[3] = new System.Drawing.PointF(x + (float)width / 2f, p[1].Y + (float)height / 2f);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeom;
            // An i of 1 gives arc start values 90 and 180 in BuildArrowArcPath; DrawUndoIcon
            // passes 3 for 270 and 0.
            triangle.gj = this.BuildArrowArcPath(p, width, height, x, centerY, 1);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(icon);
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Visible = false;
            titleRcs.Children.Add(triangle);
        }

        // draws undo icon.
        private void DrawUndoIcon(RectF imgGeom, dmp icon, DeferredTransform titleRcs, double xsizeOfIcon, double ysizeOfIcon)
        {
            // Undo mirrors redo: centerY is moved up by height instead of down, and the arrow line
            // runs from x to x - width with its head meeting at p[1].
            double width = xsizeOfIcon / 3d / 3d * 2d;
            double height = ysizeOfIcon / 3d / 3d * 2d;
            float x = CenterX(imgGeom);
            float centerY = CenterY(imgGeom) - (float)height;
            if (ysizeOfIcon > imgGeom.jbg / 12d * 11d)
            {
                centerY = (float)(imgGeom.g + imgGeom.jbg / 24d + ysizeOfIcon / 9d * 2.5);
            }

            System.Drawing.PointF[] p = new System.Drawing.PointF[4];
            p[0] = new System.Drawing.PointF(x, centerY);
            p[1] = new System.Drawing.PointF(x - (float)width, centerY);
            p[2] = new System.Drawing.PointF(x - (float)width / 2f, p[1].Y - (float)height / 2f);
            p[3] = new System.Drawing.PointF(x - (float)width / 2f, p[1].Y + (float)height / 2f);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeom;
            triangle.gj = this.BuildArrowArcPath(p, width, height, x, centerY, 3);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(icon);
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Visible = false;
            titleRcs.Children.Add(triangle);
        }

        // draws search image
        private void DrawSearchIcon(RectF imgGeometry, dmp img, DeferredTransform titleRcs, double width, double height)
        {
            // The lens size is one sixth of each icon extent; e.g. width 18 gives space 3. The
            // handle starts at startX + space + space/√2 and runs a further (space, topDepth).
            double space = width / 4d / 3d * 2d;
            double topDepth = height / 4d / 3d * 2d;
            float startX = CenterX(imgGeometry) - (float)space;
            float y = CenterY(imgGeometry) - (float)topDepth / 2f;

            // title has large height, top align.
            if (height > imgGeometry.jbg / 6d * 5d)
            {
                y = (float)(imgGeometry.g + imgGeometry.jbg / 12d + height / 24d * 10d);
            }

            y--;
            System.Drawing.PointF[] p = new System.Drawing.PointF[2];
            p[0] = new System.Drawing.PointF(startX + (float)space + (float)space / (float)Math.Sqrt(2d), y + (float)topDepth / (float)Math.Sqrt(2d));
            p[1] = new System.Drawing.PointF(p[0].X + (float)space, p[0].Y + (float)topDepth);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeometry;
            triangle.gj = this.BuildSearchPath(p, space, topDepth, startX, y);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(img);
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Visible = false;
            titleRcs.Children.Add(triangle);
        }

        private void DrawSeparatorIcon(dmp img, RectF imgGeometry, DeferredTransform titleRcs, CellIconRenderer cell, double width, double height)
        {
            // The separator is the text ]|[ drawn by CreateSymbolText, with a font size averaging
            // two thirds of each icon extent.
            double space = width / 3d * 2d;
            double topDepth = height / 3d * 2d;
            imgGeometry.a(0d, 1d);
            TextShape titleWithIcon = CreateSymbolText(cell, imgGeometry, "]|[", img, space, topDepth);
            titleRcs.Children.Add(titleWithIcon);
        }

        private void DrawSpinLeftIcon(RectF imgGeom, dmp icon, DeferredTransform titleRcs, double xsizeOfIcon, double ysizeOfIcon)
        {
            double space = xsizeOfIcon / 3d / 3d * 2d;
            double height = ysizeOfIcon / 3d / 3d * 2d;
            // Filled triangle with its vertical side at CenterX + space from y to y + 2·height and
            // its third corner 2·space to the left at y + height.
            float x = CenterX(imgGeom) + (float)space;
            float y = CenterY(imgGeom) - (float)height;
            if (ysizeOfIcon > imgGeom.jbg / 6d * 5d)
            {
                y = (float)(imgGeom.g + imgGeom.jbg / 12d + ysizeOfIcon / 9d * 2.5);
            }

            y--;
            System.Drawing.PointF[] p = new System.Drawing.PointF[3];
            p[0] = new System.Drawing.PointF(x, y);
            p[1] = new System.Drawing.PointF(x, y + (float)height * 2f);
            p[2] = new System.Drawing.PointF(x - (float)space * 2f, y + (float)height);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeom;
            triangle.gj = BuildClosedTrianglePath(x, y, space, height, p);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(icon);
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Solid();
            triangle.ak.Color.RGB = GetIconColor(icon);
            titleRcs.Children.Add(triangle);
        }

        private void DrawSpinRightIcon(RectF imgGeom, dmp img, DeferredTransform titleRcs, double width, double height)
        {
            double space = width / 3d / 3d * 2d;
            double topDepth = height / 3d / 3d * 2d;
            // Mirror of DrawSpinLeftIcon: the vertical side is at CenterX - space and the third
            // corner 2·space to the right.
            float x = CenterX(imgGeom) - (float)space;
            float y = CenterY(imgGeom) - (float)topDepth;
            if (height > imgGeom.jbg / 6d * 5d)
            {
                y = (float)(imgGeom.g + imgGeom.jbg / 12d + height / 9d * 2.5);
            }

            y--;
            System.Drawing.PointF[] p = new System.Drawing.PointF[3];
            p[0] = new System.Drawing.PointF(x, y);
            p[1] = new System.Drawing.PointF(x, y + (float)topDepth * 2f);
            p[2] = new System.Drawing.PointF(x + (float)space * 2f, y + (float)topDepth);
            CustomGeometryModel triangle = new CustomGeometryModel();
            triangle.h = imgGeom;
            triangle.gj = BuildClosedTrianglePath(x, y, space, topDepth, p);
            cpa pen = new cpa();
            triangle.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            triangle.gk.Solid();
            triangle.gk.Color.RGB = GetIconColor(img);
            triangle.gl = 1d;
            triangle.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            triangle.ak.Solid();
            triangle.ak.Color.RGB = GetIconColor(img);
            titleRcs.Children.Add(triangle);
        }

        /// <summary>
        /// One path: a MoveTo at (startX, y), four ArcTo commands with start values 180, 270, 0 and
        /// 90 for the lens, then a separate MoveTo and LnTo from p[0] to p[1]. width and height
        /// must be non-null, since .Value throws otherwise.
        /// </summary>
        private List<GeometryPathModel> BuildSearchPath(System.Drawing.PointF[] p, double? width, double? height, float startX, float y)
        {
            var docShapes = new List<GeometryPathModel>();
            var path = new GeometryPathModel();
            List<PathCommandModel> commands = path.e;

            // lens
            commands.Add(new PointCommandModel { b = MathUtil.i(startX), c = MathUtil.i(y), a = PathCommand.MoveTo });
            commands.Add(new ArcCommandModel { e = MathUtil.i(width.Value), f = MathUtil.i(height.Value), g = MathUtil.j(180d), h = 5.4e+06, a = PathCommand.ArcTo });
            commands.Add(new ArcCommandModel { e = MathUtil.i(width.Value), f = MathUtil.i(height.Value), g = MathUtil.j(270d), h = 5.4e+06, a = PathCommand.ArcTo });
            commands.Add(new ArcCommandModel { e = MathUtil.i(width.Value), f = MathUtil.i(height.Value), g = MathUtil.j(0d), h = 5.4e+06, a = PathCommand.ArcTo });
            commands.Add(new ArcCommandModel { e = MathUtil.i(width.Value), f = MathUtil.i(height.Value), g = MathUtil.j(90d), h = 5.4e+06, a = PathCommand.ArcTo });

            // handle
            commands.Add(new PointCommandModel { b = MathUtil.i(p[0].X), c = MathUtil.i(p[0].Y), a = PathCommand.MoveTo });
            commands.Add(new PointCommandModel { b = MathUtil.i(p[1].X), c = MathUtil.i(p[1].Y), a = PathCommand.LnTo });
            docShapes.Add(path);
            return docShapes;
        }

        /// <summary>
        /// Two ArcTo commands from (startX, centerY), then a line p[0] to p[1] and a head p[2] to
        /// p[1] to p[3]. The arc start values are 90·i and 90·(i + 1) modulo 360; e.g. i = 3 gives
        /// 270 and 0.
        /// </summary>
        private List<GeometryPathModel> BuildArrowArcPath(System.Drawing.PointF[] p, double? width, double? height, float startX, float centerY, int i)
        {
            var docShapes = new List<GeometryPathModel>();
            var path = new GeometryPathModel();
            List<PathCommandModel> commands = path.e;

            commands.Add(new PointCommandModel { b = MathUtil.i(startX), c = MathUtil.i(centerY), a = PathCommand.MoveTo });
            commands.Add(new ArcCommandModel { e = MathUtil.i(width.Value), f = MathUtil.i(height.Value), g = MathUtil.j(90d * i % 360d), h = 5.4e+06, a = PathCommand.ArcTo });
            commands.Add(new ArcCommandModel { e = MathUtil.i(width.Value), f = MathUtil.i(height.Value), g = MathUtil.j(90d * (i + 1) % 360d), h = 5.4e+06, a = PathCommand.ArcTo });

            // arrow head
            commands.Add(new PointCommandModel { b = MathUtil.i(p[0].X), c = MathUtil.i(p[0].Y), a = PathCommand.MoveTo });
            commands.Add(new PointCommandModel { b = MathUtil.i(p[1].X), c = MathUtil.i(p[1].Y), a = PathCommand.LnTo });
            commands.Add(new PointCommandModel { b = MathUtil.i(p[2].X), c = MathUtil.i(p[2].Y), a = PathCommand.MoveTo });
            commands.Add(new PointCommandModel { b = MathUtil.i(p[1].X), c = MathUtil.i(p[1].Y), a = PathCommand.LnTo });
            commands.Add(new PointCommandModel { b = MathUtil.i(p[3].X), c = MathUtil.i(p[3].Y), a = PathCommand.LnTo });
            docShapes.Add(path);
            return docShapes;
        }

        /// <summary>
        /// Two separate segments, p[0] to p[1] and p[2] to p[3], in one open path; p needs at least
        /// four points.
        /// </summary>
        private List<GeometryPathModel> BuildCrossPath(System.Drawing.PointF[] p)
        {
            var docShapes = new List<GeometryPathModel>();
            var path = new GeometryPathModel();
            List<PathCommandModel> commands = path.e;

            commands.Add(new PointCommandModel { b = MathUtil.i(p[0].X), c = MathUtil.i(p[0].Y), a = PathCommand.MoveTo });
            commands.Add(new PointCommandModel { b = MathUtil.i(p[1].X), c = MathUtil.i(p[1].Y), a = PathCommand.LnTo });
            commands.Add(new PointCommandModel { b = MathUtil.i(p[2].X), c = MathUtil.i(p[2].Y), a = PathCommand.MoveTo });
            commands.Add(new PointCommandModel { b = MathUtil.i(p[3].X), c = MathUtil.i(p[3].Y), a = PathCommand.LnTo });
            docShapes.Add(path);
            return docShapes;
        }

        /// <summary>
        /// Open path through every point in order; an empty array throws at p[0].
        /// </summary>
        private List<GeometryPathModel> BuildPolylinePath(System.Drawing.PointF[] p)
        {
            var docShapes = new List<GeometryPathModel>();
            var path = new GeometryPathModel();
            List<PathCommandModel> commands = path.e;

            commands.Add(new PointCommandModel { b = MathUtil.i(p[0].X), c = MathUtil.i(p[0].Y), a = PathCommand.MoveTo });
            for (var i = 1; i < p.Length; i++)
            {
                commands.Add(new PointCommandModel { b = MathUtil.i(p[i].X), c = MathUtil.i(p[i].Y), a = PathCommand.LnTo });
            }

            docShapes.Add(path);
            return docShapes;
        }
        #endregion

        /// <summary>
        /// Returns text c centred in b, using the cell's number format unless it is empty or
        /// General, a fixed font name, and a font size equal to the average of width and height.
        /// Returns null for a null c or when formatting yields nothing.
        /// </summary>
        private TextShape CreateSymbolText(CellIconRenderer a, RectF b, string c, dmp img, double? width, double? height)
        {
            string value = c;
            if (value == null)
            {
                return null;
            }

            CellFormat bzsValue = this.ResolveFormat(a);
            string formatedValue = null;
            if (!string.IsNullOrEmpty(bzsValue.nqz) && string.Compare(bzsValue.nqz, "General", StringComparison.OrdinalIgnoreCase) != 0)
            {
                formatedValue = Book.bx_.bi(bzsValue.nqz).akr((object)value);
                if (string.IsNullOrEmpty(formatedValue))
                {
                    return null;
                }
            }
            else
            {
                formatedValue = value;
            }

            MeasuredSize elementsize = this.CreateFontMetrics(bzsValue.nqu);
            int hinden = 0;
            double cubound = 0d;
            HorizontalAlignment ha = HorizontalAlignment.Center;
            VerticalAlignment va = VerticalAlignment.Center;
            RectF rec = b;
            // Both the angle and indent arguments are 0 here, where other callers take them from
            // nqx, so only the font metrics and the icon-set flag shape the frame.
            RectF inputRec = this.AdjustBoundsForAlignment(rec, elementsize, ha, va, cubound, hinden, ((CellContentBase)a).Mode.HasValue);
            TextShape rt = new TextShape();
            rt.FontSize = ((float)width.Value + (float)height.Value) / 2f;
            CellFontInfo font = new CellFontInfo();
            font.nqm = "Microsoft YaHei";
            rt.Body = CellContentBase.CreateFontSettings(font);
            rt.Color = this.ApplyBlackAndWhite(ColorValue.d(255, 110, 110, 110));
            // When ado is false the text colour becomes ColorValue.ap instead of the 110 grey;
            // both pass through ApplyBlackAndWhite.
            if (img.ado == false)
            {
                rt.Color = this.ApplyBlackAndWhite(ColorValue.ap);
            }

            rt.HorizontalAlign = ha;
            rt.VerticalAlign = va;
            rt.Frame = inputRec;
            rt.Text = formatedValue;
            return rt;
        }

        /// <summary>
        /// Closed triangle from (x, y) through p[1] and p[2]; the start point comes from x and y,
        /// which each caller also stores in p[0].
        /// </summary>
        private List<GeometryPathModel> BuildClosedTrianglePath(float x, float y, double? width, double? height, System.Drawing.PointF[] p)
        {
            var docShapes = new List<GeometryPathModel>();
            var path = new GeometryPathModel();
            List<PathCommandModel> commands = path.e;

            commands.Add(new PointCommandModel { b = MathUtil.i(x), c = MathUtil.i(y), a = PathCommand.MoveTo });
            for (var i = 1; i < 3; i++)
            {
                commands.Add(new PointCommandModel { b = MathUtil.i(p[i].X), c = MathUtil.i(p[i].Y), a = PathCommand.LnTo });
            }

            commands.Add(new CloseSegment { a = PathCommand.Close });
            docShapes.Add(path);
            return docShapes;
        }

        /// <summary>
        /// Twelve-point closed outline of an X centred at (x + w/2, y). With w = h = 24, q[0] = (x
        /// + 5, y - 5), q[1] = (x + 7, y - 7) and q[2] = (x + 12, y - 2).
        /// </summary>
        private List<GeometryPathModel> BuildClearPath(float x, float y, double? w, double? h)
        {
            var docShapes = new List<GeometryPathModel>();
            var path = new GeometryPathModel();
            List<PathCommandModel> commands = path.e;

            System.Drawing.PointF[] q = new System.Drawing.PointF[PointCount];
            q[0] = new System.Drawing.PointF((float)(x + w.Value / 24d * 5d), (float)(y - h.Value / 24d * 5d));
            q[1] = new System.Drawing.PointF((float)(x + w.Value / 24d * 7d), (float)(y - h.Value / 24d * 7d));
            q[2] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d), (float)(y - h.Value / 24d * 2d));
            q[3] = new System.Drawing.PointF((float)(x + w.Value / 24d * 17d), (float)(y - h.Value / 24d * 7d));
            q[4] = new System.Drawing.PointF((float)(x + w.Value / 24d * 19d), (float)(y - h.Value / 24d * 5d));
            q[5] = new System.Drawing.PointF((float)(x + w.Value / 24d * 14d), (float)y);
            q[6] = new System.Drawing.PointF((float)(x + w.Value / 24d * 19d), (float)(y + h.Value / 24d * 5d));
            q[7] = new System.Drawing.PointF((float)(x + w.Value / 24d * 17d), (float)(y + h.Value / 24d * 7d));
            q[8] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d), (float)(y + h.Value / 24d * 2d));
            q[9] = new System.Drawing.PointF((float)(x + w.Value / 24d * 7d), (float)(y + h.Value / 24d * 7d));
            q[10] = new System.Drawing.PointF((float)(x + w.Value / 24d * 5d), (float)(y + h.Value / 24d * 5d));
            q[11] = new System.Drawing.PointF((float)(x + w.Value / 24d * 10d), (float)y);

            commands.Add(new PointCommandModel { b = MathUtil.i(q[0].X), c = MathUtil.i(q[0].Y), a = PathCommand.MoveTo });
            for (var i = 1; i < PointCount; i++)
            {
                commands.Add(new PointCommandModel { b = MathUtil.i(q[i].X), c = MathUtil.i(q[i].Y), a = PathCommand.LnTo });
            }

            commands.Add(new CloseSegment { a = PathCommand.Close });
            docShapes.Add(path);
            return docShapes;
        }

        /// <summary>
        /// One path holding a circle and a twelve-point X outline, both closed. With w = h = 24 the
        /// X is centred at (x + 12, y), with q[0] = (x + 2, y - 4) and q[1] = (x + 8, y - 10).
        /// </summary>
        private List<GeometryPathModel> BuildCancelPath(float x, float y, double? w, double? h)
        {
            var docShapes = new List<GeometryPathModel>();
            var path = new GeometryPathModel();

            // circle
            path.e.Add(new PointCommandModel { b = MathUtil.i(x), c = MathUtil.i(y), a = PathCommand.MoveTo });
            path.e.Add(new ArcCommandModel { e = MathUtil.i(w.Value / 2d), f = MathUtil.i(h.Value / 2d), g = MathUtil.j(180d), h = 5.4e+06, a = PathCommand.ArcTo });
            path.e.Add(new ArcCommandModel { e = MathUtil.i(w.Value / 2d), f = MathUtil.i(h.Value / 2d), g = MathUtil.j(270d), h = 5.4e+06, a = PathCommand.ArcTo });
            path.e.Add(new ArcCommandModel { e = MathUtil.i(w.Value / 2d), f = MathUtil.i(h.Value / 2d), g = MathUtil.j(0d), h = 5.4e+06, a = PathCommand.ArcTo });
            path.e.Add(new ArcCommandModel { e = MathUtil.i(w.Value / 2d), f = MathUtil.i(h.Value / 2d), g = MathUtil.j(90d), h = 5.4e+06, a = PathCommand.ArcTo });
            path.e.Add(new CloseSegment { a = PathCommand.Close });

            // cross
            System.Drawing.PointF[] q = new System.Drawing.PointF[PointCount];
            q[0] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d - w.Value / 24d * 10d), (float)(y - h.Value / 24d * 4d));
            q[1] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d - w.Value / 24d * 4d), (float)(y - h.Value / 24d * 10d));
            q[2] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d - 0d), (float)(y - h.Value / 24d * 6d));
            q[3] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d + w.Value / 24d * 4d), (float)(y - h.Value / 24d * 10d));
            q[4] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d + w.Value / 24d * 10d), (float)(y - h.Value / 24d * 4d));
            q[5] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d + w.Value / 24d * 6d), (float)y);
            q[6] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d + w.Value / 24d * 10d), (float)(y + h.Value / 24d * 4d));
            q[7] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d + w.Value / 24d * 4d), (float)(y + h.Value / 24d * 10d));
            q[8] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d + 0d), (float)(y + h.Value / 24d * 6d));
            q[9] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d - w.Value / 24d * 4d), (float)(y + h.Value / 24d * 10d));
            q[10] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d - w.Value / 24d * 10d), (float)(y + h.Value / 24d * 4d));
            q[11] = new System.Drawing.PointF((float)(x + w.Value / 24d * 12d - w.Value / 24d * 6d), (float)y);

            path.e.Add(new PointCommandModel { b = MathUtil.i(q[0].X), c = MathUtil.i(q[0].Y), a = PathCommand.MoveTo });
            for (var i = 1; i < PointCount; i++)
            {
                path.e.Add(new PointCommandModel { b = MathUtil.i(q[i].X), c = MathUtil.i(q[i].Y), a = PathCommand.LnTo });
            }

            path.e.Add(new CloseSegment { a = PathCommand.Close });
            docShapes.Add(path);
            return docShapes;
        }

        /// <summary>
        /// Splits a button rectangle into a title rectangle (First) and an icon rectangle (Second),
        /// centred as a group. hasTitle needs non-empty adl and a measured width above 0; hasIcons
        /// needs adt set and both icon sizes above 0; with neither, both parts are null.
        /// </summary>
        private static IconLayout LayoutButtonParts(RectF cellRect, dmp img,
            double width, double xsizeOfIcon, double ysizeOfIcon)
        {
            bool hasTitle = !string.IsNullOrEmpty(img.adl) && width > 0d;
            bool hasIcons = img.adt.HasValue && xsizeOfIcon > 0d && ysizeOfIcon > 0d;
            if (!hasTitle && !hasIcons)
            {
                // no rendering.
                return new IconLayout(new RectF?(), new RectF?());
            }

            // margin left
            double margin = img.adv.GetValueOrDefault() ? 1 : 0;
            // margin top
            double iconY = img.adv.GetValueOrDefault() ? 2 : 1;
            // adv adds a margin of 1 on each side and a title offset of 2 (1 otherwise); the icon
            // rectangle always uses the full cellRect.jbg.
            double iconX = cellRect.e + margin;
            // for title + icons area, get region.
            double titleWithIconsWidth = Math.Max(0d, cellRect.jbf - margin * 2d);

            // region for title with icon.
            double titleWidth = width + 2d;
            double titleY = cellRect.g + iconY;
            double titleHeight = cellRect.jbg - iconY;

            // return title only.
            if (!hasIcons)
            {
                // Title only: centred in the space left after margins, or flush at iconX when it
                // is wider than that space.
                return new IconLayout(
                            new RectF?(new RectF(iconX + Math.Max(0d, (titleWithIconsWidth - titleWidth) / 2d), titleY, titleWidth, titleHeight)),
                            new RectF?()
                            );
            }

            // return icon only.
            if (!hasTitle)
            {
                // Icon only: the same centring rule applied to xsizeOfIcon.
                double iconX2 = iconX + Math.Max(0d, (titleWithIconsWidth - xsizeOfIcon) / 2d);
                return new IconLayout(
                            new RectF?(),
                            new RectF?(new RectF(iconX2, cellRect.g, xsizeOfIcon, cellRect.jbg))
                            );
            }

            // title and icons.
            double iconsWidth = titleWidth + xsizeOfIcon;
            // Example: cellRect.e 0, jbf 60 and adv true give margin 1 and 58 of space; a title of
            // 30 becomes 32, plus a 16 icon makes 48, so the group starts at 1 + 5 = 6.
            double startX = iconX + Math.Max(0d, (titleWithIconsWidth - iconsWidth) / 2d);

            RectF titleRect, iconRect;
            // An adm of 0 puts the title first and the icon after it; any other adm value puts the
            // icon first.
            if (img.adm == 0)
            {
                titleRect = new RectF(startX, titleY, titleWidth, titleHeight);
                iconRect = new RectF(startX + titleWidth, cellRect.g, xsizeOfIcon, cellRect.jbg);
            }
            else
            {
                iconRect = new RectF(startX, cellRect.g, xsizeOfIcon, cellRect.jbg);
                titleRect = new RectF(startX + xsizeOfIcon, titleY, titleWidth, titleHeight);
            }

            return new IconLayout(new RectF?(titleRect), new RectF?(iconRect));
        }

        // centers a rectangle of the given size.
        private static RectF CenterRect(RectF c, double width, double height)
        {
            // Offsets are clamped at 0, so content larger than c starts at c.e or c.g rather than
            // before it; e.g. jbf 10 and width 16 give x = c.e.
            double x = c.e + Math.Max(0d, (c.jbf - width) / 2d);
            double y = c.g + Math.Max(0d, (c.jbg - height) / 2d);
            return new RectF(x, y, width, height);
        }

        private static float CenterX(RectF rec)
        {
            return (float)(rec.e + rec.jbf / 2d);
        }

        private static float CenterY(RectF rec)
        {
            return (float)(rec.g + rec.jbg / 2d);
        }

        /// <summary>
        /// Icon strokes and fills use DarkGray when ado is false and an opaque (110, 110, 110) grey
        /// otherwise.
        /// </summary>
        private static System.Drawing.Color GetIconColor(dmp img)
        {
            if (img.ado == false)
            {
                return System.Drawing.Color.DarkGray;
            }

            return System.Drawing.Color.FromArgb(255, 110, 110, 110);
        }

        #region Value

        /// <summary>
        /// Builds the TextShape for a button title adl with the same wrap, fit, shrink and overflow
        /// steps as CreateTextShape, but with left alignment and no rich text runs. Returns null
        /// for a null title, an empty formatted result, or text that is empty after removing line
        /// breaks.
        /// </summary>
        private TextShape CreateTitleText(CellIconRenderer a, RectF b, dmp c)
        {
            string value = c.adl;
            if (value == null)
            {
                return null;
            }

            CellFormat bzsValue = this.ResolveFormat(a);
            string formatedValue = null;
            // A number format other than empty or General is applied to the title string; if it
            // produces nothing the title is dropped.
            if (!string.IsNullOrEmpty(bzsValue.nqz) && string.Compare(bzsValue.nqz, "General", StringComparison.OrdinalIgnoreCase) != 0)
            {
                formatedValue = Book.bx_.bi(bzsValue.nqz).akr((object)value);
                if (string.IsNullOrEmpty(formatedValue))
                {
                    return null;
                }
            }
            else
            {
                formatedValue = value;
            }

            MeasuredSize elementsize = this.CreateFontMetrics(bzsValue.nqu);
            double sblem = elementsize.jbb;
            int hinden = 0;
            double cubound = 0d;
            // hinden and cubound take nqx.non and nqx.g; without nqx both stay 0.
            if (bzsValue.nqx != null)
            {
                hinden = bzsValue.nqx.non;
                cubound = bzsValue.nqx.g;
            }

            HorizontalAlignment ha = HorizontalAlignment.Left;
            VerticalAlignment va = VerticalAlignment.Center;
            RectF rec = b;
            RectF inputRec = this.AdjustBoundsForAlignment(rec, elementsize, ha, va, cubound, hinden, ((CellContentBase)a).Mode.HasValue);

            // When nqx.noo is true the text is returned as is, bold, and italic when nqx.f is also
            // set, without any fit test.
            bool isTextWrapped = bzsValue.nqx != null && bzsValue.nqx.noo;

            TextShape title = new TextShape();
            title.Body = CellContentBase.CreateFontSettings(bzsValue.nqu);
            title.FontSize = bzsValue.nqu.r;
            // The title follows the font colour through ApplyBlackAndWhite unless ado is false, in
            // which case ColorValue.ap is used directly.
            title.Color = c.ado != false ? this.ApplyBlackAndWhite(Book.bx_.ag(bzsValue.nqu.nqk)) : ColorValue.ap;
            title.FontName = ((CellContentBase)a).FormatText;
            title.HorizontalAlign = ha;
            title.VerticalAlign = va;
            title.Frame = inputRec;
            title.AltFrame = new RectF?(rec);
            if (bzsValue.nqx != null)
            {
                title.Angle = bzsValue.nqx.g;
            }

            if (a.Border != null)
            {
                title.IsUnderlined = a.Border.w;
            }

            if (isTextWrapped)
            {
                title.Text = formatedValue;
                title.IsBold = true;
                if (bzsValue.nqx != null && bzsValue.nqx.f)
                {
                    title.IsItalic = true;
                }
                return title;
            }

            // Line breaks are removed for single-line layout; text that becomes empty yields no
            // title.
            formatedValue = formatedValue.Replace("\n", "");
            if (string.IsNullOrEmpty(formatedValue))
            {
                return null;
            }

            MeasuredSize chm = SheetModel.cu(formatedValue, bzsValue.nqu, null, false, 0d, null);
            bool kbv = false;
            // A font name starting with @ switches the fit test to per-character measurement,
            // chm.jbc times the string length, instead of chm.jbb.
            if (bzsValue.nqu.nqm.StartsWith("@", StringComparison.Ordinal))
            {
                kbv = true;
            }

            // Text is kept at full size when it fits along the extent the angle value selects: jbf
            // for values from 0 below 90 and between 90 and 180, jbg for exactly 90 or 180, and
            // jbg against 1.1 × jbc per character for 255. Example: angle 0, chm.jbb 80 and
            // inputRec.jbf 100 fits. Other angle values never pass.
            if (cubound == 255d && inputRec.jbg > chm.jbc * 1.1 * formatedValue.Length
                || (!kbv && cubound >= 0d && cubound < 90d && inputRec.jbf > chm.jbb)
                || (!kbv && cubound == 90d && inputRec.jbg > chm.jbb)
                || (!kbv && cubound > 90d && cubound < 180d && inputRec.jbf > chm.jbb)
                || (!kbv && cubound == 180d && inputRec.jbg > chm.jbb)
                || (kbv && cubound >= 0d && cubound < 90d && inputRec.jbf > chm.jbc * formatedValue.Length)
                || (kbv && cubound == 90d && inputRec.jbg > chm.jbc * formatedValue.Length)
                || (kbv && cubound > 90d && cubound < 180d && inputRec.jbf > chm.jbc * formatedValue.Length)
                || (kbv && cubound == 180d && inputRec.jbg > chm.jbc * formatedValue.Length)
                )
            {
                title.Text = formatedValue;
                return title;
            }

            // shrink to fit
            if (bzsValue.nqx != null && bzsValue.nqx.f && ha != HorizontalAlignment.Fill)
            {
                // coef scales the font size by available over needed extent; e.g. angle 0, jbf 50
                // and chm.jbb 100 give coef 0.5, so an 11 font becomes 5.5. A zero available
                // extent empties the text instead.
                title.Text = formatedValue;
                double coef = 1d;
                if (bzsValue.nqx.g == 255d)
                {
                    if (inputRec.jbg == 0d)
                    {
                        title.Text = string.Empty;
                    }
                    else
                    {
                        // For the angle value 255 the needed extent is taken as 1.5 × jbc per
                        // character.
                        coef = inputRec.jbg / (chm.jbc * 1.5 * formatedValue.Length);
                    }
                }
                else if (bzsValue.nqx.g == 90d || bzsValue.nqx.g == 180d)
                {
                    if (inputRec.jbf == 0d)
                    {
                        title.Text = string.Empty;
                    }
                    else if (kbv)
                    {
                        coef = inputRec.jbg / (chm.jbc * formatedValue.Length);
                    }
                    else
                    {
                        coef = inputRec.jbg / chm.jbb;
                    }
                }
                else if (inputRec.jbf == 0d)
                {
                    title.Text = string.Empty;
                }
                else if (kbv)
                {
                    coef = inputRec.jbf / (chm.jbc * formatedValue.Length);
                }
                else
                {
                    coef = inputRec.jbf / chm.jbb;
                }

                title.FontSize = bzsValue.nqu.r * coef;
                return title;
            }

            var left = inputRec.e;
            var right = left + chm.jbb;
            // With no positive frame jbf, the frame is rebuilt from rec.e plus a quarter of sblem
            // and EmWidth times hinden; e.g. sblem 8, EmWidth 7 and hinden 2 give left = rec.e +
            // 16.
            if (inputRec.jbf <= 0d)
            {
                left = rec.e + sblem / 4d + EmWidth * hinden;
                right = left + chm.jbb;
                inputRec = new RectF(left, rec.g, right - left, rec.jbg);
            }

            var cellLeft = rec.e;
            var cellRight = rec.f;
            var cellTop = rec.g;
            var cellBottom = rec.h;
            title.Text = formatedValue;
            title.Frame = inputRec;
            title.AltFrame = new RectF?(new RectF(cellLeft, cellTop, cellRight - cellLeft, cellBottom - cellTop));
            return title;
        }

        #endregion

        /// <summary>
        /// Render background
        /// </summary>
        protected void ApplyFillPattern(DeferredTransform a, RectF b, bzc c)
        {
            // PatternFill
            if (c is bzd)
            {
                // Each listed hatched or grey style becomes a BrushShape built from nqc and a
                // foreground colour; None and Solid draw a plain rectangle only when nqd has an
                // explicit colour.
                var nqvPatternFill = c as bzd;
                if (nqvPatternFill != null)
                {
                    ColorValue graphicColor;

                    switch (nqvPatternFill.nqb)
                    {
                        case BrushData.DarkVertical:
                        case BrushData.DarkUp:
                        case BrushData.DarkHorizontal:
                        case BrushData.DarkGray:
                        case BrushData.MediumGray:
                        case BrushData.LightGray:
                        case BrushData.DarkDown:
                        case BrushData.DarkGrid:
                        case BrushData.DarkTrellis:
                        case BrushData.LightHorizontal:
                        case BrushData.LightVertical:
                        case BrushData.LightDown:
                        case BrushData.LightUp:
                        case BrushData.LightGrid:
                        case BrushData.LightTrellis:
                        case BrushData.Gray125:
                        case BrushData.Gray0625:
                            // An unset or automatic foreground colour falls back to
                            // ColorValue.ey; nqc supplies the other pattern colour.
                            if (nqvPatternFill.nqd.noz == 0 || nqvPatternFill.nqd.noz == ColorMode.Auto)
                            {
                                graphicColor = ColorValue.ey;
                            }
                            else
                            {
                                graphicColor = Book.bx_.ag(nqvPatternFill.nqd);
                            }

                            a.Children.Add(new BrushShape(b, nqvPatternFill.nqb, Book.bx_.ag(nqvPatternFill.nqc), graphicColor));
                            break;
                        case BrushData.None:
                        case BrushData.Solid:
                            // None and Solid are treated alike: an unset or automatic nqd colour
                            // draws nothing, otherwise one PathShape in the nqd colour covers b.
                            // Unlisted pattern values add nothing.
                            if (nqvPatternFill.nqd.noz != 0 && nqvPatternFill.nqd.noz != ColorMode.Auto)
                            {
                                a.Children.Add(new PathShape(b, Book.bx_.ag(nqvPatternFill.nqd), new RectF?()));
                            }
                            break;
                    }
                }
            }
            // GradientFill
            else if (c is bzh)
            {
                var nqvGradientFill = c as bzh;
                if (nqvGradientFill != null)
                {
                    List<GradientStop2> sd = new List<GradientStop2>();

                    // Each bzi stop becomes a GradientStop2 at position nqg with its resolved
                    // colour, keeping the stop order.
                    foreach (bzi stop in nqvGradientFill.n)
                    {
                        sd.Add(new GradientStop2(Book.bx_.ag(stop.nqh), stop.nqg));
                    }

                    GradientFill fillColor = new GradientFill(b, sd, nqvGradientFill.nqf);
                    // The angle is brought into the 0 to 360 range even when negative: -90 becomes
                    // 270 and 450 becomes 90.
                    fillColor.Angle = (nqvGradientFill.a % 360d + 360d) % 360d;
                    fillColor.Origin = new Point2D(nqvGradientFill.c, nqvGradientFill.e);
                    a.Children.Add(fillColor);
                }
            }
        }

        /// <summary>
        /// Draws a bar from CellBorder inside b, inset by 1 and 2 at the start and 3 and 4 in jbf
        /// and jbg. dd.c sets the bar start and dd.b its length as fractions of that width; a dd.d
        /// other than 0 or 1 also adds a dashed axis at that fraction.
        /// </summary>
        private void DrawDataBar(DeferredTransform a, RectF b, CellIconRenderer c)
        {
            if (c.CellBorder == null)
            {
                return;
            }

            byu dd = c.CellBorder;
            // A start fraction of exactly 1 draws nothing, not even the axis.
            if (dd.c == 1d)
            {
                return;
            }

            double axisX = 0d;
            double top = b.jbe;
            double bottom = b.h;
            double x = b.jbd + 1d;
            double y = b.jbe + 2d;
            double width = b.jbf - 3d;
            double height = b.jbg - 4d;
            if (dd.d != 1d && dd.d != 0d)
            {
                width--;
                // Example: b.jbd 0 and b.jbf 103 give x 1 and width 100; dd.d 0.25 drops width to
                // 99 and puts the axis at 1 + 24.75 + 0.5 = 26.25.
                axisX = x + width * dd.d + 0.5;
            }

            // Continuing: dd.c 0.25 moves x to 25.75 and dd.b 0.5 gives width 49.5; Math.Abs keeps
            // a negative dd.b from producing a negative width.
            x += width * dd.c;
            width = Math.Abs(width * dd.b);
            if (width > 0d && height > 0d)
            {
                // With dd.h the bar moves 1 along each axis and loses 1 in each size; the same
                // rectangle later gets a 1-wide BorderCommand in the dd.j colour.
                if (dd.h)
                {
                    x++;
                    y++;
                    width--;
                    height--;
                }

                // When the bar starts exactly at the axis fraction it moves 1 further; in the
                // example x becomes 26.75, past the axis at 26.25.
                if (dd.d != 0d && dd.c == dd.d)
                {
                    x++;
                }

                // dd.e draws a linear gradient from the dd.a colour to a copy tinted with npb 0.9;
                // dd.i swaps the stop positions so the colours run the other way.
                if (dd.e)
                {
                    double x1 = 0d, x2 = 1d;
                    if (dd.i)
                    {
                        x1 = 1d;
                        x2 = 0d;
                    }

                    var stop = new List<GradientStop2>();
                    ThemeColor2 b1;
                    b1 = default(ThemeColor2);
                    b1.npb = 0.9;
                    b1.npa = dd.a.npa;
                    b1.noz = dd.a.noz;
                    b1.npc = dd.a.npc | ColorFlags.Tint;
                    stop.Add(new GradientStop2(Book.bx_.ag(dd.a), x1));
                    stop.Add(new GradientStop2(Book.bx_.ag(b1), x2));

                    a.Children.Add(new GradientFill(new RectF(x, y, width, height), stop, GradientFillType.Linear));
                }
                else
                {
                    a.Children.Add(new PathShape(
                        new RectF(x, y, width, height),
                        Book.bx_.ag(dd.a),
                        new RectF?()
                    ));
                }

                if (dd.h)
                {
                    BorderCommand black = new BorderCommand(new RectF(x, y, width, height), Book.bx_.ag(dd.j), 1d);
                    black.ev = GrapeCity.Documents.Excel.Drawing.LineJoinStyle.Miter;
                    a.Children.Add(black);
                }
            }

            // dd.h also moves the axis by 0.5, applied after the bar so the bar is not affected.
            if (dd.h)
            {
                axisX += 0.5;
            }

            // The axis runs from top to bottom of b in the dd.k colour with dash array 3, 1 and a
            // dash offset of this layout's k modulo 4.
            if (dd.d != 1d && dd.d != 0d)
            {
                var dst = new bza();
                dst.Add(3d);
                dst.Add(1d);
                a.Children.Add(new LineElement(
                    new Point2D(axisX, top),
                    new Point2D(axisX, bottom),
                    1d,
                    Book.bx_.ag(dd.k),
                    dst,
                    ((LayoutBase)this).k % 4d,
                    new RectF?()
                ));
            }
        }

        /// <summary>
        /// Builds only the data bar in a new container from the current base.Left, Top and
        /// RightInset, without removing border insets first as BuildShapes does.
        /// </summary>
        internal RenderItem GetBorderShapes()
        {
            DeferredTransform a = new DeferredTransform();
            RectF b = new RectF(base.Left, base.Top, ((LayoutBase)this).l - base.RightInset, ((LayoutBase)this).m);
            this.DrawDataBar(a, b, this);
            return a;
        }

        /// <summary>
        /// Builds only the sparkline in a new container, from the same rectangle without border
        /// insets removed.
        /// </summary>
        internal RenderItem GetIconSetShapes()
        {
            DeferredTransform a = new DeferredTransform();
            RectF b = new RectF(base.Left, base.Top, ((LayoutBase)this).l - base.RightInset, ((LayoutBase)this).m);
            this.AddSparkline(a, b, this);
            return a;
        }

        /// <summary>
        /// Builds only the outline controls; each call adds to BottomInset again.
        /// </summary>
        internal RenderItem GetCheckBoxShapes()
        {
            DeferredTransform a = new DeferredTransform();
            this.DrawOutlineControls(a, this);
            return a;
        }

        /// <summary>
        /// Builds button strips, the background picture and placeholder text; the rectangle
        /// returned by ApplyConditionalFormats is dropped here, but its changes to base.Left and
        /// RightInset remain.
        /// </summary>
        internal RenderItem BuildFullShapes()
        {
            DeferredTransform a = new DeferredTransform();
            RectF b = new RectF(base.Left, base.Top, ((LayoutBase)this).l - base.RightInset, ((LayoutBase)this).m);
            b = this.OffsetByMargins(b);
            this.ApplyConditionalFormats(a, b, this);
            this.AddBackgroundPicture(a);
            this.AddBackgroundText(a);
            return a;
        }

        #region Icon

        private void DrawIconSet(DeferredTransform a, RectF b, CellIconRenderer c)
        {
            // Nothing is drawn without an icon set mode or for IconNoIcons.
            if (!((CellContentBase)c).Mode.HasValue || ((CellContentBase)c).Mode.Value.a == IconSetType.IconNoIcons)
            {
                return;
            }

            // Icon size follows the font: ee is the font size, at least 10, over 11; the icon is
            // 12·ee square with a 2·ee margin. E.g. size 22 gives a 24 icon with margin 4; size 8
            // is raised to 10 and gives about 10.9.
            var ee = Math.Max(10d, this.ResolveFormat(c).nqu.r) / 11d;
            var fg = 12d * ee;
            var ih = fg;
            var jk = 2d * ee;
            var ml = b.jbd + jk;
            var no = b.jbe + jk;
            var p = new BorderStyle();
            if (((CellContentBase)c).Format != null && ((CellContentBase)c).Format.nqx != null)
            {
                p = ((CellContentBase)c).Format.nqx;
            }

            // Center places the icon at b.jbe + b.jbg/2 - ih/2; Bottom, Distributed and Justify at
            // b.jbe + b.jbg - ih - jk; any other value keeps b.jbe + jk.
            switch (p.nom)
            {
                case VerticalAlignment.Center:
                    no = b.jbe + b.jbg / 2d - ih / 2d;
                    break;
                case VerticalAlignment.Bottom:
                case VerticalAlignment.Distributed:
                case VerticalAlignment.Justify:
                    no = b.jbe + b.jbg - ih - jk;
                    break;
            }

            // Horizontal alignment applies only when the CellValue flag is true: Center uses b.jbd
            // + (b.jbf - fg)/2 and Right b.jbd + b.jbf - fg; otherwise the icon stays at b.jbd +
            // jk.
            if (c.CellValue)
            {
                switch (p.nol)
                {
                    case HorizontalAlignment.Center:
                        ml = b.jbd + (b.jbf - fg) / 2d;
                        break;
                    case HorizontalAlignment.Right:
                        ml = b.jbd + b.jbf - fg;
                        break;
                }
            }

            var rc = new RectF(ml, no, fg, ih);
            IconSetType iconSet = ((CellContentBase)c).Mode.Value.a;
            // ckt.b builds the icon for the set type and the mode's b index into rc.
            DeferredTransform cs = ckt.b(iconSet, ((CellContentBase)c).Mode.Value.b, rc);
            // If rc's e or g is below b's, or its f or h above b's, the icon is wrapped in a
            // DeferredTransform whose Bounds is b; otherwise it is added directly.
            if (rc.e < b.e || rc.f > b.f || rc.g < b.g || rc.h > b.h)
            {
                var icv = new DeferredTransform
                {
                    Bounds = new RectF?(b)
                };
                icv.Children.Add(cs);
                a.Children.Add(icv);
                return;
            }

            a.Children.Add(cs);
        }
        #endregion

        #region Sparkline

        private void AddSparkline(DeferredTransform a, RectF b, CellIconRenderer c)
        {
            if (c.Sparkline == null)
            {
                return;
            }

            this.DrawSparkline(a, b, c.Sparkline);
        }

        internal void DrawSparkline(DeferredTransform a, RectF b, bld c)
        {
            bld bv = c;
            cpg cg;
            // The renderer pair is chosen by spark type: Line and Column have their own, any other
            // type uses the third; each gets Book.bx_.
            if (bv.ah == SparkType.Line)
            {
                cg = new cph(new cpe(bv), Book.bx_);
            }
            else if (bv.ah == SparkType.Column)
            {
                cg = new cpi(new cpd(bv), Book.bx_);
            }
            else
            {
                cg = new cpj(new cpf(bv), Book.bx_);
            }

            // cg.f computes an optional rectangle from b, which is passed with b to cg.awi to add
            // the drawing to a.
            RectF? ms = cg.f(b);
            cg.awi(a, b, ms);
        }
        #endregion

        #region Outline

        /// <summary>
        /// Draws up to three items side by side from IconOptions, using base.BottomInset as the
        /// running offset added to area.jbd. Each item adds its share to BottomInset, and
        /// BuildValueShape later passes that amount, negated, to inputRec.g.
        /// </summary>
        private void DrawOutlineControls(DeferredTransform a, CellIconRenderer b)
        {
            if (b.IconOptions == null)
            {
                return;
            }

            // The area is the cell rectangle after left-aligned, vertically centred indent
            // adjustment, so the items follow the cell's indent.
            RectF area = this.GetIndentedBounds(b);
            if (b.IconOptions.l)
            {
                if (b.IconOptions.m != null)
                {
                    // First item: a 12 by 12 image m centred on area.jbg, or, with no image and n
                    // or o set, a 3.75 triangle that DrawTriangle orients by n.
                    var df = new RectF(area.jbd, area.jbe + (area.jbg - 12d) / 2d, 12d, 12d);
                    this.AddImage(a, df, b.IconOptions.m);
                }
                else if (b.IconOptions.n || b.IconOptions.o)
                {
                    var df2 = new RectF(area.jbd + 1d, area.jbe + (area.jbg - 3.75) / 2d, 3.75, 3.75);
                    this.DrawTriangle(a, df2, b.IconOptions.n);
                }

                // The first item reserves 7.75 when p is set and 15 otherwise, even when neither
                // an image nor a triangle was drawn.
                if (b.IconOptions.p)
                {
                    base.BottomInset = base.BottomInset + 7.75;
                }
                else
                {
                    base.BottomInset = base.BottomInset + 15d;
                }
            }

            if (b.IconOptions.j)
            {
                this.ResolveFormat(b);
                // Second item: a 9 by 9 box in ColorValue.w at the current offset, with a check
                // mark when k is set; it reserves 12.
                var df = new RectF(area.jbd + base.BottomInset, area.jbe + (area.jbg - 9d) / 2d, 9d, 9d);
                BorderCommand rec = new BorderCommand(df, ColorValue.w, 1d);
                a.Children.Add(rec);
                if (b.IconOptions.k)
                {
                    CustomGeometryModel ic = CreateCheckMark(df);
                    a.Children.Add(ic);
                }

                base.BottomInset = base.BottomInset + 12d;
            }

            if (b.IconOptions.q)
            {
                if (b.IconOptions.r != null)
                {
                    // Third item: a 12 by 12 image r; the 15 it reserves is added even when r is
                    // null.
                    var df = new RectF(area.jbd + base.BottomInset, area.jbe + (area.jbg - 12d) / 2d, 12d, 12d);
                    this.AddImage(a, df, b.IconOptions.r);
                }

                base.BottomInset = base.BottomInset + 15d;
            }
        }

        internal static CustomGeometryModel CreateCheckMark(RectF vc)
        {
            double rt46bx = 2.5;
            double rtas8 = 2d;
            // The geometry frame h is a rectangle at the origin with vc's jbf and jbg, while the
            // path points carry the vc.e and vc.g offsets.
            CustomGeometryModel check = new CustomGeometryModel { h = new RectF(0d, 0d, vc.jbf, vc.jbg), gl = 1.8 };
            cpa pen = new cpa();
            check.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            check.gk.Solid();
            check.gk.Color.RGB = (System.Drawing.Color)ColorValue.w;
            check.gk.JoinStyle = GrapeCity.Documents.Excel.Drawing.LineJoinStyle.Miter;
            var paths = new List<GeometryPathModel>();
            var path = new GeometryPathModel();
            // Three points at (2.5, 5), (4.5, 7) and (7.5, 2.5), each scaled by MathUtil.g of vc's
            // jbf or jbg over 13.2, form the two strokes of the mark.
            path.e.Add(new PointCommandModel { b = MathUtil.i(vc.e + (rt46bx + 0d) * MathUtil.g(vc.jbf) / 13.2), c = MathUtil.i(vc.g + (rtas8 + 3d) * MathUtil.g(vc.jbg) / 13.2), a = PathCommand.MoveTo });
            path.e.Add(new PointCommandModel { b = MathUtil.i(vc.e + (rt46bx + 2d) * MathUtil.g(vc.jbf) / 13.2), c = MathUtil.i(vc.g + (rtas8 + 5d) * MathUtil.g(vc.jbg) / 13.2), a = PathCommand.LnTo });
            path.e.Add(new PointCommandModel { b = MathUtil.i(vc.e + (rt46bx + 5d) * MathUtil.g(vc.jbf) / 13.2), c = MathUtil.i(vc.g + (rtas8 + 0.5) * MathUtil.g(vc.jbg) / 13.2), a = PathCommand.LnTo });
            paths.Add(path);
            check.gj = paths;
            return check;
        }

        /// <summary>
        /// Black stroke and black fill over the path from BuildTrianglePath, whose shape depends on
        /// c.
        /// </summary>
        private void DrawTriangle(DeferredTransform a, RectF b, bool c)
        {
            CustomGeometryModel rect = new CustomGeometryModel();
            rect.h = b;
            rect.gj = this.BuildTrianglePath(b, c);
            cpa pen = new cpa();
            rect.gk = new GrapeCity.Documents.Excel.Drawing.ezc(pen, null, null);
            rect.gk.Solid();
            rect.gk.Color.RGB = System.Drawing.Color.Black;
            rect.gl = 1d;
            rect.ak = new GrapeCity.Documents.Excel.Drawing.ExtendedFillFormat(pen, null, null, null);
            rect.ak.Solid();
            rect.ak.Color.RGB = System.Drawing.Color.Black;
            a.Children.Add(rect);
        }

        private List<GeometryPathModel> BuildTrianglePath(RectF a, bool b)
        {
            var br = new List<GeometryPathModel>();
            var path = new GeometryPathModel();
            List<PathCommandModel> commands = path.e;

            // true: corners at (jbd, jbe), (jbd, jbe + jbg) and (jbd + jbf, jbe + jbg/2).
            if (b)
            {
                commands.Add(new PointCommandModel { b = MathUtil.i(a.jbd), c = MathUtil.i(a.jbe), a = PathCommand.MoveTo });
                commands.Add(new PointCommandModel { b = MathUtil.i(a.jbd), c = MathUtil.i(a.jbe + a.jbg), a = PathCommand.LnTo });
                commands.Add(new PointCommandModel { b = MathUtil.i(a.jbd + a.jbf), c = MathUtil.i(a.jbe + a.jbg / 2d), a = PathCommand.LnTo });
                commands.Add(new CloseSegment { a = PathCommand.Close });
            }
            else
            {
                // false: corners at (jbd, jbe + jbg), (jbd + jbf, jbe) and (jbd + jbf, jbe + jbg).
                commands.Add(new PointCommandModel { b = MathUtil.i(a.jbd), c = MathUtil.i(a.jbe + a.jbg), a = PathCommand.MoveTo });
                commands.Add(new PointCommandModel { b = MathUtil.i(a.jbd + a.jbf), c = MathUtil.i(a.jbe), a = PathCommand.LnTo });
                commands.Add(new PointCommandModel { b = MathUtil.i(a.jbd + a.jbf), c = MathUtil.i(a.jbe + a.jbg), a = PathCommand.LnTo });
                commands.Add(new CloseSegment { a = PathCommand.Close });
            }

            br.Add(path);
            return br;
        }

        /// <summary>
        /// The image's ez is taken from PageOptions.BlackAndWhite, so PageOptions must be set
        /// first.
        /// </summary>
        private void AddImage(DeferredTransform a, RectF b, byte[] c)
        {
            ImageShape rect = new ImageShape(b);
            rect.ey = b;
            rect.ez = base.PageOptions.BlackAndWhite;
            rect.fa = c;
            a.Children.Add(rect);
        }

        internal System.IO.Stream GetIconStream(IconSetType a, int b)
        {
            // The resource name is built from the text bcm.a returns for the icon set type and
            // index, and the stream from ResourceStore.OpenStream is handed to the caller as is.
            var icv = bcm.a(new IconSetEntry { a = a, b = b }).ToString();
            var r = $"GrapeCity.Documents.Excel.Resources.ConditionalFormattingIcons.{icv}.png";
            var istream = GrapeCity.Documents.Excel.Resources.ResourceStore.OpenStream(r);
            return istream;
        }
        #endregion

        /// <summary>
        /// Rebuilds fq_ from scratch on each call.
        /// </summary>
        protected override void RenderCellShapes()
        {
            var ckyfPlan = new DeferredTransform();
            // A cell with no visible rows or columns clears fq_ and draws nothing.
            if (this.FillRowCount < 1 || this.FillColumnCount < 1)
            {
                base.fq_ = null;
                return;
            }

            // Black-and-white and draft pages skip BuildShapes, so buttons, data bars, icon sets,
            // sparklines and outline controls are left out and base.Left, RightInset and
            // BottomInset are not adjusted by them.
            if (!base.PageOptions.BlackAndWhite && !base.PageOptions.Draft)
            {
                var border = this.BuildShapes();
                if (border != null)
                {
                    ckyfPlan.Children.Add(border);
                }
            }

            // Placeholder text runs before the value test because AddBackgroundText can put the
            // placeholder into base.CellValue, which the following test then renders as the value.
            this.AddBackgroundText(ckyfPlan);
            AddBackgroundPicture(ckyfPlan);
            // The value is drawn only when base.CellValue is non-null and the CellValue flag is
            // false.
            if (base.CellValue != null && !this.CellValue)
            {
                var icv = this.BuildValueShape();
                if (icv != null)
                {
                    ckyfPlan.Children.Add(icv);
                }
            }
            fq_ = ckyfPlan;
        }

        #region Value(Font)

        /// <summary>
        /// Dispatches by value type: double to BuildCellLayout, a rich text segment list to
        /// CreateListShape, string to CreateStringShape. Any other value, such as a bool or an
        /// error, is formatted here to one line that is kept, shrunk or replaced by '#' characters.
        /// </summary>
        private RenderItem BuildValueShape()
        {
            var value = this;
            if (((CellContentBase)value).CellValue is double)
            {
                return BuildCellLayout();
            }

            if (((CellContentBase)value).CellValue is List<RichTextSegment>)
            {
                return this.CreateListShape(value);
            }

            if (((CellContentBase)value).CellValue is string)
            {
                return this.CreateStringShape(value);
            }

            var bv = this.ResolveFormat(value);
            string hj = null;
            // Errors are rendered per PrintErrors through FormatError; the Blank setting yields an
            // empty string and so no shape.
            if (((CellContentBase)value).CellValue is CalcError error)
            {
                hj = this.FormatError(error);
            }
            else if (!Book.ca_.it(bv.nqz, ((CellContentBase)value).CellValue, out hj))
            {
                // When Book.ca_.it returns false, a non-General number format is applied directly,
                // and a bool without such a format becomes its upper-case text, TRUE or FALSE.
                if (!string.IsNullOrEmpty(bv.nqz) && string.Compare(bv.nqz, "General", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    hj = Book.bx_.bi(bv.nqz).akr(((CellContentBase)value).CellValue);
                }
                else if (((CellContentBase)value).CellValue is bool)
                {
                    hj = ((CellContentBase)value).CellValue.ToString().ToUpperInvariant();
                }
            }

            // No text means no shape; values that none of the branches could format end here.
            if (string.IsNullOrEmpty(hj))
            {
                return null;
            }

            var cz = this.CreateFontMetrics(bv.nqu);
            var sble = cz.jbb;
            // A missing nqx is replaced with a new BorderStyle on bv so the later reads need no
            // null checks.
            if (bv.nqx == null)
            {
                bv.nqx = new BorderStyle();
            }

            var hiden = bv.nqx.non;
            var cbound = bv.nqx.g;
            var ha = this.ResolveHorizontalAlignment(value, bv.nqz, ((CellContentBase)value).CellValue);
            var rva = ResolveVerticalAlignment(value);
            var rec = GetContentBounds();
            var inputRec = this.AdjustBoundsForAlignment(rec, cz, ha, rva, cbound, hiden, ((CellContentBase)value).Mode.HasValue);
            // Space reserved by the outline controls in BottomInset is passed, negated, to
            // inputRec.g.
            if (base.BottomInset > 0d)
            {
                inputRec.g(-base.BottomInset);
            }

            // Wrapping is on when nqx.noo is set or either alignment is Distributed or Justify.
            var isTextWrapped = (bv.nqx != null ? bv.nqx.noo : false)
                || ha == HorizontalAlignment.Distributed || ha == HorizontalAlignment.Justify
                || rva == VerticalAlignment.Distributed || rva == VerticalAlignment.Justify;

            // shrink to fit
            if (bv.nqx != null && bv.nqx.f && ha != HorizontalAlignment.Fill)
            {
                // Shrink-to-fit with wrapping returns the text at full size, bold and italic,
                // without measuring.
                if (isTextWrapped)
                {
                    return new TextShape()
                    {
                        Text = hj,
                        Body = CellContentBase.CreateFontSettings(bv.nqu),
                        FontSize = bv.nqu.r,
                        Color = this.ApplyBlackAndWhite(Book.bx_.ag(bv.nqu.nqk)),
                        HorizontalAlign = ha,
                        VerticalAlign = rva,
                        Frame = inputRec,
                        AltFrame = new RectF?(rec),
                        IsBold = true,
                        Angle = bv.nqx.g,
                        IsItalic = true,
                        FontName = base.FormatText
                    };
                }

                MeasuredSize strSize = SheetModel.cu(hj, bv.nqu, null, false, 0d, null);
                TextShape shrunk = new TextShape();
                shrunk.Text = hj;
                shrunk.Body = CellContentBase.CreateFontSettings(bv.nqu);
                if (strSize.jbb < inputRec.jbf)
                {
                    shrunk.FontSize = bv.nqu.r;
                }
                else
                {
                    // The font is scaled by available over measured width; e.g. width 40 for text
                    // measuring 80 halves an 11 font to 5.5.
                    shrunk.FontSize = bv.nqu.r * inputRec.jbf / strSize.jbb;
                }
                shrunk.Color = this.ApplyBlackAndWhite(Book.bx_.ag(bv.nqu.nqk));
                shrunk.HorizontalAlign = ha;
                shrunk.VerticalAlign = rva;
                shrunk.Frame = inputRec;
                shrunk.AltFrame = new RectF?(rec);
                shrunk.Angle = bv.nqx.g;
                shrunk.FontName = base.FormatText;
                return shrunk;
            }

            // Text narrower than the frame is drawn at full size.
            if (SheetModel.cu(hj, bv.nqu, null, false, 0d, null).jbb < inputRec.jbf)
            {
                TextShape fitted = new TextShape();
                fitted.Text = hj;
                fitted.Body = CellContentBase.CreateFontSettings(bv.nqu);
                fitted.FontSize = bv.nqu.r;
                fitted.Color = this.ApplyBlackAndWhite(Book.bx_.ag(bv.nqu.nqk));
                fitted.HorizontalAlign = ha;
                fitted.VerticalAlign = rva;
                fitted.Frame = inputRec;
                fitted.AltFrame = new RectF?(rec);
                if (bv.nqx != null)
                {
                    fitted.Angle = bv.nqx.g;
                }
                fitted.FontName = base.FormatText;
                return fitted;
            }

            // does not fit: fill with '#'
            RectF recWithoutWarnings = AdjustBoundsForOverflow(rec, sble, ((CellContentBase)value).Mode.HasValue);
            // The frame is filled with as many '#' as whole sble widths fit: e.g. 40 over 7 gives
            // 5, so '#####'; fewer than one gives no shape.
            int numbersOfChars = (int)(recWithoutWarnings.jbf / sble);
            if (numbersOfChars == 0)
            {
                return null;
            }

            hj = new string('#', numbersOfChars);
            TextShape hashes = new TextShape();
            hashes.Text = hj;
            hashes.Body = CellContentBase.CreateFontSettings(bv.nqu);
            hashes.FontSize = bv.nqu.r;
            hashes.Color = this.ApplyBlackAndWhite(Book.bx_.ag(bv.nqu.nqk));
            hashes.HorizontalAlign = ha;
            hashes.VerticalAlign = rva;
            hashes.Frame = recWithoutWarnings;
            hashes.AltFrame = new RectF?(rec);
            if (bv.nqx != null)
            {
                hashes.Angle = bv.nqx.g;
            }
            hashes.FontName = base.FormatText;
            return hashes;
        }

        protected RenderItem CreateStringShape(CellIconRenderer a)
        {
            var value = ((CellContentBase)a).CellValue as string;
            return this.CreateTextShape(a, value);
        }

        /// <summary>
        /// Formats and places string b for this cell, trying wrapped, fitting, shrink-to-fit and
        /// overflow placement in that order. mee is an integer from ogp.aks that ExpandTabs updates
        /// and ApplyRichText receives with the formatter and the raw string.
        /// </summary>
        protected RenderItem CreateTextShape(CellIconRenderer a, string b)
        {
            var cg = this.ResolveFormat(a);
            string hj = null;
            int mee = 0;
            NumberFormatter ogp = null;
            // A non-General format that yields an empty result drops the shape.
            if (!string.IsNullOrEmpty(cg.nqz) && string.Compare(cg.nqz, "General", StringComparison.OrdinalIgnoreCase) != 0)
            {
                ogp = Book.bx_.bi(cg.nqz);
                hj = ogp.akr((object)b);
                mee = ogp.aks(b);
                if (string.IsNullOrEmpty(hj))
                {
                    return null;
                }
            }
            else
            {
                hj = b;
            }

            // Tabs are expanded before measuring; mee is updated by reference and later passed to
            // ApplyRichText.
            hj = CellContentBase.ExpandTabs(hj, ref mee);
            var cz = this.CreateFontMetrics(cg.nqu);
            var sle = cz.jbb;
            var fop = 0;
            double gho = 0d;
            if (cg.nqx != null)
            {
                fop = cg.nqx.non;
                gho = cg.nqx.g;
            }

            var ha = this.ResolveHorizontalAlignment(a, cg.nqz, b);
            var fg = ResolveVerticalAlignment(a);
            var rec = GetContentBounds();
            var inputRec = this.AdjustBoundsForAlignment(rec, cz, ha, fg, gho, fop, ((CellContentBase)a).Mode.HasValue);

            var isTextWrapped = false;
            // Fill alignment never wraps; Distributed or Justify vertical alignment is turned into
            // Bottom for it.
            if (ha == HorizontalAlignment.Fill)
            {
                if (fg == VerticalAlignment.Distributed || fg == VerticalAlignment.Justify)
                {
                    fg = VerticalAlignment.Bottom;
                }
            }
            else
            {
                isTextWrapped = (cg.nqx != null ? cg.nqx.noo : false)
                    || ha == HorizontalAlignment.Distributed || ha == HorizontalAlignment.Justify
                    || fg == VerticalAlignment.Distributed || fg == VerticalAlignment.Justify;
            }

            TextShape shape = new TextShape();
            shape.Body = CellContentBase.CreateFontSettings(cg.nqu);
            shape.FontSize = cg.nqu.r;
            shape.Color = this.ApplyBlackAndWhite(Book.bx_.ag(cg.nqu.nqk));
            shape.FontName = ((CellContentBase)a).FormatText;
            shape.HorizontalAlign = ha;
            shape.VerticalAlign = fg;
            shape.Frame = inputRec;
            shape.AltFrame = new RectF?(rec);
            if (cg.nqx != null)
            {
                shape.Angle = cg.nqx.g;
                shape.IsWrapped = cg.nqx.i;
            }

            if (a.Border != null)
            {
                shape.IsUnderlined = a.Border.w;
            }

            // Wrapped text is returned bold, and italic when nqx.f is set, without a fit test.
            if (isTextWrapped)
            {
                shape.Text = hj;
                shape.IsBold = true;
                if (cg.nqx != null && cg.nqx.f)
                {
                    shape.IsItalic = true;
                }
                this.ApplyRichText(shape, mee, ogp, b);
                return shape;
            }

            // Single-line layout drops line breaks; nothing left means no shape.
            hj = hj.Replace("\n", "");
            if (string.IsNullOrEmpty(hj))
            {
                return null;
            }

            var chm = SheetModel.cu(hj, cg.nqu, null, false, 0d, null);
            var kbv = false;
            if (cg.nqu.nqm.StartsWith("@", StringComparison.Ordinal))
            {
                kbv = true;
            }

            // Same fit test as CreateTitleText: full size when the text fits along the extent the
            // angle value selects.
            if (gho == 255d && inputRec.jbg > chm.jbc * 1.1 * hj.Length
                || (!kbv && gho >= 0d && gho < 90d && inputRec.jbf > chm.jbb)
                || (!kbv && gho == 90d && inputRec.jbg > chm.jbb)
                || (!kbv && gho > 90d && gho < 180d && inputRec.jbf > chm.jbb)
                || (!kbv && gho == 180d && inputRec.jbg > chm.jbb)
                || (kbv && gho >= 0d && gho < 90d && inputRec.jbf > chm.jbc * hj.Length)
                || (kbv && gho == 90d && inputRec.jbg > chm.jbc * hj.Length)
                || (kbv && gho > 90d && gho < 180d && inputRec.jbf > chm.jbc * hj.Length)
                || (kbv && gho == 180d && inputRec.jbg > chm.jbc * hj.Length)
                )
            {
                shape.Text = hj;
                this.ApplyRichText(shape, mee, ogp, b);
                return shape;
            }

            // shrink to fit
            if (cg.nqx != null && cg.nqx.f && ha != HorizontalAlignment.Fill)
            {
                shape.Text = hj;
                double coef = 1d;
                if (cg.nqx.g == 255d)
                {
                    if (inputRec.jbg == 0d)
                    {
                        shape.Text = string.Empty;
                    }
                    else
                    {
                        coef = inputRec.jbg / (chm.jbc * 1.5 * hj.Length);
                    }
                }
                else if (cg.nqx.g == 90d || cg.nqx.g == 180d)
                {
                    if (inputRec.jbf == 0d)
                    {
                        shape.Text = string.Empty;
                    }
                    else if (kbv)
                    {
                        coef = inputRec.jbg / (chm.jbc * hj.Length);
                    }
                    else
                    {
                        coef = inputRec.jbg / chm.jbb;
                    }
                }
                else if (inputRec.jbf == 0d)
                {
                    shape.Text = string.Empty;
                }
                else if (kbv)
                {
                    coef = inputRec.jbf / (chm.jbc * hj.Length);
                }
                else
                {
                    coef = inputRec.jbf / chm.jbb;
                }

                // After the shape's font is scaled, rich text runs are applied and ScaleFontSize
                // is called on shape.Layout with the same coef.
                shape.FontSize = cg.nqu.r * coef;
                this.ApplyRichText(shape, mee, ogp, b);
                CellContentBase.ScaleFontSize(shape.Layout, coef);
                return shape;
            }

            var left = inputRec.e;
            var right = left + chm.jbb;
            // Overflowing text keeps its measured width: Right ends it at inputRec.f, Center
            // centres it on the frame, other alignments start at inputRec.e; e.g. e 0, f 50 and
            // width 80 centred give left -15.
            if (inputRec.jbf > 0d)
            {
                if (ha == HorizontalAlignment.Right)
                {
                    right = inputRec.f;
                    left = right - chm.jbb;
                }
                else if (ha == HorizontalAlignment.Center || ha == HorizontalAlignment.CenterContinuous)
                {
                    left = (inputRec.e + inputRec.f) / 2d - chm.jbb / 2d;
                    right = left + chm.jbb;
                }
            }
            else
            {
                // With no positive frame jbf the positions come from rec instead, offset by a
                // quarter of sle plus EmWidth times fop from the chosen side, and the frame is
                // rebuilt around the text.
                if (ha == HorizontalAlignment.Right)
                {
                    right = rec.f - sle / 4d - EmWidth * fop;
                    left = right - chm.jbb;
                }
                else if (ha == HorizontalAlignment.Center || ha == HorizontalAlignment.CenterContinuous)
                {
                    left = (rec.e + rec.f) / 2d - chm.jbb / 2d;
                    right = left + chm.jbb;
                }
                else
                {
                    left = rec.e + sle / 4d + EmWidth * fop;
                    right = left + chm.jbb;
                }

                inputRec = new RectF(left, rec.g, right - left, rec.jbg);
            }

            var cellLeft = rec.e;
            var cellRight = rec.f;
            var cellTop = rec.g;
            var cellBottom = rec.h;
            shape.Text = hj;
            shape.Frame = inputRec;
            shape.AltFrame = new RectF?(new RectF(cellLeft, cellTop, cellRight - cellLeft, cellBottom - cellTop));
            this.ApplyRichText(shape, mee, ogp, b);
            return shape;
        }

        /// <summary>
        /// Draws Border.ac as placeholder text in a strip at the top or bottom of the cell; returns
        /// null without Border, for a strip with no positive size, or when the text is empty after
        /// removing line breaks.
        /// </summary>
        private RenderItem CreatePlaceholderShape(CellIconRenderer a)
        {
            if (this.Border == null)
            {
                return null;
            }

            CellFormat format = this.ResolveFormat(a);
            string text = this.Border.ac;
            diu style = this.Border.ag;
            if (style == null)
            {
                style = new diu();
            }

            CellFontInfo font = new CellFontInfo();
            // Font choice: style.h when present, at size 11 when its size is not positive, else
            // the format's font, else a fixed font at size 11.
            if (style != null && style.h != null)
            {
                font = style.h.a();
                if (font.r <= 0d)
                {
                    font.r = 11d;
                }
            }
            else if (format.nqu != null)
            {
                font = format.nqu;
            }
            else
            {
                font = new CellFontInfo { r = 11d, nqm = "Calibri" };
            }

            MeasuredSize size = this.CreateFontMetrics(font);
            ThemeColor2 color;
            // Colour comes from style.i or, without it, from the name grey.
            if (style != null && style.i != null)
            {
                color = ThemeColor2.h(style.i);
            }
            else
            {
                color = ThemeColor2.h("grey");
            }

            HorizontalAlignment ha = HorizontalAlignment.Left;
            VerticalAlignment va = VerticalAlignment.Top;
            // style.f picks the position: 1 centre and 2 right at the top, 3 left, 4 centre and 5
            // right at the bottom; any other value keeps top left.
            switch (style.f)
            {
                case 1:
                    ha = HorizontalAlignment.Center;
                    break;
                case 2:
                    ha = HorizontalAlignment.Right;
                    break;
                case 3:
                    va = VerticalAlignment.Bottom;
                    break;
                case 4:
                    va = VerticalAlignment.Bottom;
                    ha = HorizontalAlignment.Center;
                    break;
                case 5:
                    va = VerticalAlignment.Bottom;
                    ha = HorizontalAlignment.Right;
                    break;
            }

            Thickness padding = new Thickness(0);
            if (style != null && style.j != null)
            {
                padding = Thickness.ParseTruncated(style.j);
            }

            Thickness margin = new Thickness(0);
            if (this.Border != null && this.Border.ad != null)
            {
                margin = Thickness.ParseTruncated(this.Border.ad);
            }

            RectF area;
            // A top placement takes a strip margin.Top high from base.Top, a bottom one
            // margin.Bottom high ending at base.Top + m, both minus vertical padding; e.g.
            // margin.Top 20 with padding 2 and 2 gives 16.
            if (va == VerticalAlignment.Top)
            {
                area = new RectF(base.Left + padding.Left, base.Top + padding.Top, ((LayoutBase)this).l - base.RightInset - padding.Left - padding.Right, margin.Top - padding.Top - padding.Bottom);
            }
            else
            {
                area = new RectF(base.Left + padding.Left, base.Top + ((LayoutBase)this).m + padding.Top - margin.Bottom, ((LayoutBase)this).l - base.RightInset - padding.Left - padding.Right, margin.Bottom - padding.Top - padding.Bottom);
            }

            if (area.jbf <= 0d || area.jbg <= 0d)
            {
                return null;
            }

            RectF inputRec = this.AdjustBoundsForAlignment(area, size, ha, va, 0d, 0, ((CellContentBase)a).Mode.HasValue);
            TextShape shape = new TextShape();
            shape.Body = CellContentBase.CreateFontSettings(font);
            shape.FontSize = font.r;
            shape.Color = this.ApplyBlackAndWhite(Book.bx_.ag(color));
            shape.HorizontalAlign = ha;
            shape.VerticalAlign = va;
            shape.Frame = inputRec;
            text = text.Replace("\n", "");
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            SheetModel.cu(text, font, null, false, 0d, null);
            var left = inputRec.e;
            var right = inputRec.f;
            var top = inputRec.g;
            var bottom = inputRec.h;
            shape.Text = text;
            shape.Frame = inputRec;
            shape.AltFrame = new RectF?(new RectF(left, top, right - left, bottom - top));
            return shape;
        }

        /// <summary>
        /// Rich text version of CreateTextShape: the checks and placement measure a.Text, and the
        /// segments are turned into a CellBlock by CreateCellBlock.
        /// </summary>
        protected RenderItem CreateListShape(CellIconRenderer a)
        {
            List<RichTextSegment> segments = ((CellContentBase)a).CellValue as List<RichTextSegment>;
            var cg = this.ResolveFormat(a);
            string hj = a.Text;
            var cz = this.CreateFontMetrics(cg.nqu);
            var sle = cz.jbb;
            var fop = 0;
            double gho = 0d;
            if (cg.nqx != null)
            {
                fop = cg.nqx.non;
                gho = cg.nqx.g;
            }

            var ha = this.ResolveHorizontalAlignment(a, cg.nqz, a.Text);
            var fg = ResolveVerticalAlignment(a);
            var rec = GetContentBounds();
            var inputRec = this.AdjustBoundsForAlignment(rec, cz, ha, fg, gho, fop, ((CellContentBase)a).Mode.HasValue);

            var isTextWrapped = false;
            if (ha == HorizontalAlignment.Fill)
            {
                if (fg == VerticalAlignment.Distributed || fg == VerticalAlignment.Justify)
                {
                    fg = VerticalAlignment.Bottom;
                }
            }
            else
            {
                isTextWrapped = (cg.nqx != null ? cg.nqx.noo : false)
                    || ha == HorizontalAlignment.Distributed || ha == HorizontalAlignment.Justify
                    || fg == VerticalAlignment.Distributed || fg == VerticalAlignment.Justify;
            }

            // Wrapped rich text goes straight to a CellBlock with the full content rectangle.
            if (isTextWrapped)
            {
                return this.CreateCellBlock(segments, cg, rec, inputRec, ha, fg, ((CellContentBase)a).FormatText, gho, isTextWrapped, 0d);
            }

            hj = hj.Replace("\n", "");
            if (string.IsNullOrEmpty(hj))
            {
                return null;
            }

            // Measurement passes the segment list to SheetModel.cu along with the flat text.
            var chm = SheetModel.cu(hj, cg.nqu, ((CellContentBase)a).CellValue, false, 0d, null);
            var kbv = false;
            if (cg.nqu.nqm.StartsWith("@", StringComparison.Ordinal))
            {
                kbv = true;
            }

            if (gho == 255d && inputRec.jbg > chm.jbc * 1.1 * hj.Length
                || (!kbv && gho >= 0d && gho < 90d && inputRec.jbf > chm.jbb)
                || (!kbv && gho == 90d && inputRec.jbg > chm.jbb)
                || (!kbv && gho > 90d && gho < 180d && inputRec.jbf > chm.jbb)
                || (!kbv && gho == 180d && inputRec.jbg > chm.jbb)
                || (kbv && gho >= 0d && gho < 90d && inputRec.jbf > chm.jbc * hj.Length)
                || (kbv && gho == 90d && inputRec.jbg > chm.jbc * hj.Length)
                || (kbv && gho > 90d && gho < 180d && inputRec.jbf > chm.jbc * hj.Length)
                || (kbv && gho == 180d && inputRec.jbg > chm.jbc * hj.Length)
                )
            {
                return this.CreateCellBlock(segments, cg, rec, inputRec, ha, fg, ((CellContentBase)a).FormatText, gho, isTextWrapped, 0d);
            }

            // Shrink-to-fit passes a scale of 1 to CreateCellBlock, so run sizes stay as they are;
            // only a zero available extent drops the shape.
            if (cg.nqx != null && cg.nqx.f && ha != HorizontalAlignment.Fill)
            {
                if (cg.nqx.g == 255d)
                {
                    if (inputRec.jbg == 0d)
                    {
                        hj = string.Empty;
                    }
                }
                else if (cg.nqx.g == 90d || cg.nqx.g == 180d)
                {
                    if (inputRec.jbf == 0d)
                    {
                        hj = string.Empty;
                    }
                }
                else if (inputRec.jbf == 0d)
                {
                    hj = string.Empty;
                }

                if (string.IsNullOrEmpty(hj))
                {
                    return null;
                }

                return this.CreateCellBlock(segments, cg, rec, inputRec, ha, fg, ((CellContentBase)a).FormatText, gho, isTextWrapped, 1d);
            }

            var left = inputRec.e;
            var right = left + chm.jbb;
            if (inputRec.jbf > 0d)
            {
                if (ha == HorizontalAlignment.Right)
                {
                    right = inputRec.f;
                    left = right - chm.jbb;
                }
                else if (ha == HorizontalAlignment.Center || ha == HorizontalAlignment.CenterContinuous)
                {
                    left = (inputRec.e + inputRec.f) / 2d - chm.jbb / 2d;
                    right = left + chm.jbb;
                }
            }
            else
            {
                if (ha == HorizontalAlignment.Right)
                {
                    right = rec.f - sle / 4d - EmWidth * fop;
                    left = right - chm.jbb;
                }
                else if (ha == HorizontalAlignment.Center || ha == HorizontalAlignment.CenterContinuous)
                {
                    left = (rec.e + rec.f) / 2d - chm.jbb / 2d;
                    right = left + chm.jbb;
                }
                else
                {
                    left = rec.e + sle / 4d + EmWidth * fop;
                    right = left + chm.jbb;
                }

                inputRec = new RectF(left, rec.g, right - left, rec.jbg);
            }

            var cellLeft = rec.e;
            var cellRight = rec.f;
            var cellTop = rec.g;
            var cellBottom = rec.h;
            // The overflow path passes the whole content rectangle as c and the repositioned frame
            // as d.
            var rc = new RectF(cellLeft, cellTop, cellRight - cellLeft, cellBottom - cellTop);
            return this.CreateCellBlock(segments, cg, rc, inputRec, ha, fg, ((CellContentBase)a).FormatText, gho, isTextWrapped, 0d);
        }

        /// <summary>
        /// Builds a single-line CellBlock: one CellLine with one CellRun per segment, sharing a
        /// cloned format whose alignments and wrap flag are set from e, f and i. A non-zero j
        /// multiplies every run's font size; e.g. 0.5 turns 11 into 5.5.
        /// </summary>
        private CellBlock CreateCellBlock(List<RichTextSegment> a, CellFormat b, RectF c, RectF d, HorizontalAlignment e, VerticalAlignment f, string g, double h, bool i, double j = 0d)
        {
            CellBlock o = new CellBlock();
            var cy = new CellGroupSettings
            {
                a = h
            };
            // A missing nqx is created on b itself before cloning, so the caller's format object
            // gains it too.
            if (b.nqx == null)
            {
                b.nqx = new BorderStyle();
            }

            cy.b = b.Clone();
            cy.b.nqx.nol = e;
            cy.b.nqx.nom = f;
            cy.b.nqx.noo = i;
            // nqx.f is carried into the group settings as c.
            if (b.nqx != null && b.nqx.f)
            {
                cy.c = true;
            }

            var ckg = new List<CellLine>();
            var dz = new CellLine();
            var face = new RunIndentInfo(cy);
            dz.a = face;
            dz.b = new List<CellRun>();
            foreach (RichTextSegment value in a)
            {
                var duff = new CellRun();
                var cmS = new CellItemStyle(dz.a);
                var fb = value.noi.Clone();
                fb.aqu();
                // Runs with any style flag set get a missing size from the first uh entry reached
                // from Owner and an automatic colour, then all flags are marked set; runs with no
                // flags keep the font CellItemStyle was created with.
                if (fb.nqj != 0)
                {
                    // font size not specified: use the default style size
                    if ((fb.nqj & StyleFlags.Size) != StyleFlags.Size)
                    {
                        fb.r = base.Owner.g.h.w_.kr.sy.uh[0].r;
                        fb.nqj |= StyleFlags.Size;
                    }

                    // font color not specified: automatic
                    if ((fb.nqj & StyleFlags.Color) != StyleFlags.Color)
                    {
                        fb.nqk = default(ThemeColor2);
                        fb.nqk.noz = ColorMode.Auto;
                        fb.nqk.npc = ColorFlags.All;
                        fb.nqj |= StyleFlags.Color;
                    }

                    fb.nqj = StyleFlags.All;
                    cmS.c = fb;
                }

                // Every run's colour passes through ResolveColor, whether or not the flags were
                // filled in.
                cmS.c.nqk = ResolveColor(cmS.c.nqk);
                if (j != 0d)
                {
                    cmS.c.r *= j;
                }

                duff.a = cmS;
                duff.b = value.noh;
                dz.b.Add(duff);
            }

            ckg.Add(dz);
            o.eg = cy;
            o.eh = ckg;
            o.i = new RectF?(c);
            o.h = d;
            o.ac = g;
            o.aj = this.GetRichText();
            return o;
        }
        #endregion

        /// <summary>
        /// Maps PrintErrors to text: Blank to empty, Dash to --, NA to #N/A, and any other setting
        /// to the error's own text from ErrorText.a.
        /// </summary>
        private string FormatError(CalcError a)
        {
            switch (base.PageOptions.PrintErrors)
            {
                case PrintErrors.Blank:
                    return String.Empty;
                case PrintErrors.Dash:
                    return "--";
                case PrintErrors.NA:
                    return "#N/A";
                default:
                    return ErrorText.a(a);
            }
        }

        /// <summary>
        /// Cell rectangle adjusted for left, vertically centred alignment with the format's indent,
        /// angle 0 and no icon-set flag.
        /// </summary>
        private RectF GetIndentedBounds(CellIconRenderer a)
        {
            var bv = this.ResolveFormat(a);
            var cz = this.CreateFontMetrics(bv.nqu);
            var hiden = 0;
            if (bv.nqx != null)
            {
                hiden = bv.nqx.non;
            }

            var rec = new RectF(base.Left, base.Top, ((LayoutBase)this).l - base.RightInset, ((LayoutBase)this).m);
            return this.AdjustBoundsForAlignment(rec, cz, HorizontalAlignment.Left, VerticalAlignment.Center, 0d, hiden, false);
        }

        /// <summary>
        /// Handles Border.ac by the ValueWrapper.i value of the style's g. With no cell value and a
        /// value of 1 or 2, the placeholder becomes the cell value with a Gray font colour, so
        /// RenderCellShapes draws it as the value. A value of 0, or 2 with a cell value, adds a
        /// separate placeholder shape; 1 with a cell value adds nothing.
        /// </summary>
        public void AddBackgroundText(DeferredTransform a)
        {
            if (this.Border != null && !string.IsNullOrEmpty(this.Border.ac))
            {
                diu wyb = this.Border.ag;
                if (wyb == null)
                {
                    wyb = new diu();
                }

                if (base.CellValue == null)
                {
                    if (GrapeCity.Documents.Excel.AutoIo.ValueWrapper.i(wyb.g) == 2 || GrapeCity.Documents.Excel.AutoIo.ValueWrapper.i(wyb.g) == 1)
                    {
                        base.CellValue = this.Border.ac;
                        if (base.Format != null && base.Format.nqu != null)
                        {
                            base.Format.nqu.nqk = ThemeColor2.h("Gray");
                        }
                        return;
                    }
                }

                if ((base.CellValue != null && GrapeCity.Documents.Excel.AutoIo.ValueWrapper.i(wyb.g) == 2) || GrapeCity.Documents.Excel.AutoIo.ValueWrapper.i(wyb.g) == 0)
                {
                    var icv = this.CreatePlaceholderShape(this);
                    if (icv != null)
                    {
                        a.Children.Add(icv);
                    }
                }
            }
        }

        /// <summary>
        /// Adds Border.ah as an image over this layout's e rectangle; nothing is added when ah.e()
        /// returns false.
        /// </summary>
        internal void AddBackgroundPicture(DeferredTransform kywfss)
        {
            if (this.Border != null && this.Border.ah != null)
            {
                if (!this.Border.ah.e())
                {
                    return;
                }

                var pbimage = new ImageShape(((LayoutBase)this).e);
                pbimage.ex = new RectF?(((LayoutBase)this).e);
                if (this.Border.ah.e != null)
                {
                    ImageFormat format = this.Border.ah.d;
                    byte[] data = this.Border.ah.e;
                    // Formats other than ICO and SVG are converted to PNG unless the layout v is 0
                    // or Zoom; converted data is tagged PNG.
                    if (format != ImageFormat.ICO && format != ImageFormat.SVG && this.Border.v != 0 && this.Border.v != BackgroundImageLayout.Zoom)
                    {
                        data = ConvertToPng(data);
                        format = ImageFormat.PNG;
                    }

                    pbimage.fa = data;
                    pbimage.fl = ToImageType(format);
                    pbimage.fk = ToImageLayout(this.Border.v);
                }

                kywfss.Children.Add(pbimage);
            }
        }

        /// <summary>
        /// BMP data is tagged PNG; any unlisted format falls back to JPG.
        /// </summary>
        private static GrapeCity.Documents.Excel.Drawing.ImageType ToImageType(ImageFormat a)
        {
            switch (a)
            {
                case ImageFormat.PNG:
                case ImageFormat.BMP:
                    return GrapeCity.Documents.Excel.Drawing.ImageType.PNG;
                case ImageFormat.JPEG:
                    return GrapeCity.Documents.Excel.Drawing.ImageType.JPEG;
                case ImageFormat.JPG:
                    return GrapeCity.Documents.Excel.Drawing.ImageType.JPG;
                case ImageFormat.GIF:
                    return GrapeCity.Documents.Excel.Drawing.ImageType.GIF;
                case ImageFormat.SVG:
                    return GrapeCity.Documents.Excel.Drawing.ImageType.SVG;
                case ImageFormat.ICO:
                    return GrapeCity.Documents.Excel.Drawing.ImageType.ICO;
                case ImageFormat.EMF:
                    return GrapeCity.Documents.Excel.Drawing.ImageType.EMF;
                case ImageFormat.WMF:
                    return GrapeCity.Documents.Excel.Drawing.ImageType.WMF;
                default:
                    return GrapeCity.Documents.Excel.Drawing.ImageType.JPG;
            }
        }

        /// <summary>
        /// Unlisted layouts fall back to Stretch.
        /// </summary>
        private static GrapeCity.Documents.Excel.Drawing.ImageLayout ToImageLayout(BackgroundImageLayout a)
        {
            switch (a)
            {
                case BackgroundImageLayout.Stretch:
                    return GrapeCity.Documents.Excel.Drawing.ImageLayout.Stretch;
                case BackgroundImageLayout.Center:
                    return GrapeCity.Documents.Excel.Drawing.ImageLayout.Center;
                case BackgroundImageLayout.Zoom:
                    return GrapeCity.Documents.Excel.Drawing.ImageLayout.Zoom;
                case BackgroundImageLayout.None:
                    return GrapeCity.Documents.Excel.Drawing.ImageLayout.None;
                default:
                    return GrapeCity.Documents.Excel.Drawing.ImageLayout.Stretch;
            }
        }

        /// <summary>
        /// Decodes the bytes into a bitmap, sets its DPI from MathUtil.q and re-encodes it as PNG
        /// in a memory stream, returning that stream's bytes.
        /// </summary>
        private static byte[] ConvertToPng(byte[] a)
        {
            GrapeCity.Documents.Imaging.GcBitmap b = GrapeCity.Documents.Drawing.Image.FromBytes(a, 0).ToGcBitmap();
            b.ApplyLicenseKey(GrapeCity.Documents.Excel.Drawing.PictureFormat.LicenseKey);
            b.SetDpi((float)MathUtil.q());
            var c = new System.IO.MemoryStream();
            b.SaveAsPng(c);
            c.Position = 0L;
            var d = c.ToArray();
            c.Dispose();
            return d;
        }

        /// <summary>
        /// Passes each side of GetBorderInsets, negated, to a.i and returns a; BuildShapes calls it
        /// after button layout and BuildFullShapes before it.
        /// </summary>
        public RectF OffsetByMargins(RectF a)
        {
            Thickness insets = GetBorderInsets();
            a.i(-insets.Left, -insets.Top, -insets.Right, -insets.Bottom);
            return a;
        }

        private static readonly Microsoft.Extensions.Logging.ILogger logger = GrapeCity.Documents.Excel.AppLogger.CreateLogger<CellIconRenderer>();
        private static readonly MeasuredSize unitSize = new MeasuredSize(1d, 1d);

        /// <summary>
        /// Immutable pair returned by LayoutButtonParts: First is the title rectangle and Second
        /// the icon rectangle, each null when that part is absent.
        /// </summary>
        private sealed class IconLayout
        {
            private readonly RectF? first;
            private readonly RectF? second;

            public IconLayout(RectF? first, RectF? second)
            {
                this.first = first;
                this.second = second;
            }

            public RectF? First
            {
                get => this.first;
            }

            public RectF? Second
            {
                get => this.second;
            }
        }
    }
}
