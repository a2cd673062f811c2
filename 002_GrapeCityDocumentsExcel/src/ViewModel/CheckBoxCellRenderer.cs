/*
 * Draws a spreadsheet cell as a checkbox with an optional caption, in either a classic or a modern
 * look chosen by the style's ag string. Both looks follow the same pipeline: pick the cell format,
 * measure the caption and the box, combine them with MeasureContent, place the combined block
 * inside the cell with AlignContent, then split it into box and caption rectangles with
 * ArrangeParts. The check state comes from the cell value. Every getter tolerates a null style by
 * falling back to a default. The finished DeferredTransform is stored in fq_.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
	internal class CheckBoxCellRenderer : CellIconRenderer
	{
		/// <summary>
		/// May be null; the getters then return their defaults: box size 12, Right placement,
		/// two-state, no caption.
		/// </summary>
		private AutoIo.Styles.CellStyle style;

		public AutoIo.Styles.CellStyle Style
		{
			get
			{
				return this.style;
			}
		}

		/// <summary>
		/// Falls back to 12 when the style or its ay entry is missing; otherwise the result of
		/// CellStyleExtension.a(ay) is converted with Convert.ToInt32.
		/// </summary>
		private int GetCheckBoxSize()
		{
			if (this.style?.ay == null)
			{
				return 12;
			}
			return Convert.ToInt32(AutoIo.CellStyleExtension.a(this.style.ay));
		}

		/// <summary>
		/// Exact, case-sensitive comparison with "auto"; when true, both looks size the box from
		/// the font rather than from GetCheckBoxSize.
		/// </summary>
		private bool IsAutoSize()
		{
			return this.style?.ay != null && this.style.ay.d == "auto";
		}

		/// <summary>
		/// The stored bg number is cast straight to CheckBoxAlign without a range check.
		/// ArrangeParts handles Left, Right and Top explicitly and sends every other value to its
		/// final branch.
		/// </summary>
		private CheckBoxAlign GetCheckBoxAlign()
		{
			bool hasAlign;
			if (this.style == null)
			{
				hasAlign = false;
			}
			else
			{
				hasAlign = style.bg.HasValue;
			}
			if (!hasAlign)
			{
				return CheckBoxAlign.Right;
			}
			return (CheckBoxAlign)this.style.bg.Value;
		}

		/// <summary>
		/// Only when this returns true does a null cell value become the indeterminate (null) state
		/// in GetCheckState.
		/// </summary>
		private bool IsThreeState()
		{
			bool hasThreeState;
			if (this.style == null)
			{
				hasThreeState = false;
			}
			else
			{
				hasThreeState = style.af.HasValue;
			}
			if (!hasThreeState)
			{
				return false;
			}
			return this.style.af.Value;
		}

		public CheckBoxCellRenderer(AutoIo.Styles.CellStyle style, CellContext context, PageSettings pageSettings)
			: base(context, pageSettings)
		{
			this.style = style;
		}

		/// <summary>
		/// A null, empty or "checkbox" ag selects the classic look, and "modern" selects the modern
		/// look. Any other string also falls back to classic, so an unknown value still draws
		/// something.
		/// </summary>
		protected override void RenderCellShapes()
		{
			string text = this.style?.ag;
			if (string.IsNullOrEmpty(text) || text == "checkbox")
			{
				this.RenderClassic();
				return;
			}
			if (text == "modern")
			{
				this.RenderModern();
				return;
			}
			this.RenderClassic();
		}

		/// <summary>
		/// In the classic look the box border is always drawn. A null state adds a filled square
		/// inside the box, true adds a check mark, and false leaves the box empty.
		/// </summary>
		private void RenderClassic()
		{
			CellFormat format = base.Format;
			if (format == null)
			{
				format = Book.bx_.bf(0);
			}
			string caption = this.GetCaption();
			MeasuredSize textSize = SheetModel.cu(caption, format.nqu, null, false, 0.0, null);
			MeasuredSize fontSize = this.CreateFontMetrics(format.nqu);
			MeasuredSize boxSize;
			if (this.IsAutoSize())
			{
				// In auto mode both sides of the box use the font's jbc, so the box scales with
				// the cell font.
				boxSize = new MeasuredSize(fontSize.jbc, fontSize.jbc);
			}
			else
			{
				boxSize = new MeasuredSize(MathUtil.h(this.GetCheckBoxSize(), -1), MathUtil.h(this.GetCheckBoxSize(), -1));
			}
			MeasuredSize contentSize = this.MeasureContent(boxSize, textSize);
			HorizontalAlignment horizontalAlignment = HorizontalAlignment.General;
			VerticalAlignment verticalAlignment = VerticalAlignment.Bottom;
			if (format.nqx != null)
			{
				horizontalAlignment = format.nqx.nol;
				verticalAlignment = format.nqx.nom;
			}
			// General has no meaning for this layout, so it becomes Left here. The modern look
			// maps it to Center instead.
			if (horizontalAlignment == HorizontalAlignment.General)
			{
				horizontalAlignment = HorizontalAlignment.Left;
			}
			DeferredTransform container = new DeferredTransform();
			RectF bounds = new RectF(((CellContentBase)this).Left, ((CellContentBase)this).Top, ((LayoutBase)this).l - RightInset, ((LayoutBase)this).m);
			bounds = this.ApplyConditionalFormats(container, bounds, this);
			bounds = this.OffsetByMargins(bounds);
			this.AddBackgroundText(container);
			// Adjusts the bounds by a quarter of the box's jbb before alignment; a 12-unit box
			// gives g(-3).
			bounds.g(-boxSize.jbb / 4.0);
			RectF alignedBounds = this.AlignContent(bounds, contentSize, horizontalAlignment, verticalAlignment);
			RectF boxBounds;
			RectF fieldBounds;
			this.ArrangeParts(boxSize, textSize, alignedBounds, horizontalAlignment, verticalAlignment, out boxBounds, out fieldBounds);
			BorderCommand border = new BorderCommand(boxBounds, ColorValue.w, 1.0);
			container.Children.Add(border);
			bool? state = this.GetCheckState();
			if (!state.HasValue)
			{
				// The indeterminate fill is drawn two units inside the border, so the border line
				// stays visible around it.
				boxBounds.g(-2.0);
				PathShape fill = new PathShape(boxBounds, ColorValue.bq, null);
				container.Children.Add(fill);
			}
			else if (state.GetValueOrDefault())
			{
				CustomGeometryModel checkMark = CellIconRenderer.CreateCheckMark(boxBounds);
				container.Children.Add(checkMark);
			}
			TextShape label = new TextShape();
			label.Text = caption;
			label.Frame = fieldBounds;
			label.Body = CellContentBase.CreateFontSettings(format.nqu);
			label.FontSize = format.nqu.r;
			label.Color = this.ApplyBlackAndWhite(Book.bx_.ag(format.nqu.nqk));
			container.Children.Add(label);
			this.fq_ = container;
		}

		/// <summary>
		/// The modern look accepts only bool or null cell values. Any other value type hands the
		/// whole cell back to the base renderer. Line and mark widths scale with the format's r
		/// value, which is also used as the caption's font size.
		/// </summary>
		private void RenderModern()
		{
			bool isBool = ((CellContentBase)this).CellValue is bool;
			if (!isBool && ((CellContentBase)this).CellValue != null)
			{
				base.RenderCellShapes();
				return;
			}
			CellFormat format = base.Format;
			if (format == null)
			{
				format = Book.bx_.bf(0);
			}
			ColorValue color = this.ApplyBlackAndWhite(Book.bx_.ag(format.nqu.nqk));
			// With r = 11 the scale is 1.0; with r = 22 it is 2.0, so lines and marks are 2.0
			// wide.
			double scale = (double)format.nqu.r / 11.0;
			double lineWidth = 1.0 * scale;
			double markWidth = 1.0 * scale;
			string caption = this.GetCaption();
			MeasuredSize textSize = SheetModel.cu(caption, format.nqu, null, false, 0.0, null);
			MeasuredSize boxSize;
			if (this.IsAutoSize())
			{
				boxSize = new MeasuredSize((double)format.nqu.r, (double)format.nqu.r);
			}
			else
			{
				boxSize = new MeasuredSize(MathUtil.h(this.GetCheckBoxSize(), -1), MathUtil.h(this.GetCheckBoxSize(), -1));
			}
			MeasuredSize contentSize = this.MeasureContent(boxSize, textSize);
			HorizontalAlignment horizontalAlignment = HorizontalAlignment.General;
			VerticalAlignment verticalAlignment = VerticalAlignment.Bottom;
			if (format.nqx != null)
			{
				horizontalAlignment = format.nqx.nol;
				verticalAlignment = format.nqx.nom;
			}
			if (horizontalAlignment == HorizontalAlignment.General)
			{
				horizontalAlignment = HorizontalAlignment.Center;
			}
			DeferredTransform container = new DeferredTransform();
			RectF bounds = new RectF(((CellContentBase)this).Left, ((CellContentBase)this).Top, ((LayoutBase)this).l - RightInset, ((LayoutBase)this).m);
			bounds = this.ApplyConditionalFormats(container, bounds, this);
			bounds = this.OffsetByMargins(bounds);
			this.AddBackgroundText(container);
			// Adjusts the bounds by the line width on three sides and by a quarter of the box's
			// jbc on the second side, before the content is aligned.
			bounds.i(-lineWidth, -boxSize.jbc / 4.0, -lineWidth, -lineWidth);
			RectF alignedBounds = this.AlignContent(bounds, contentSize, horizontalAlignment, verticalAlignment);
			RectF boxBounds;
			RectF fieldBounds;
			this.ArrangeParts(boxSize, textSize, alignedBounds, horizontalAlignment, verticalAlignment, out boxBounds, out fieldBounds);
			// Drawing depends on the raw value rather than on GetCheckState. True and false choose
			// drawers a and b. A null value is drawn by c only when the style's bi flag is set;
			// otherwise no box is drawn, although the caption still is.
			object value = ((CellContentBase)this).CellValue;
			if (value is bool)
			{
				bool isChecked = (bool)value;
				if (isChecked)
				{
					CheckBoxDrawer.a(container, boxBounds, color, markWidth);
				}
				else
				{
					CheckBoxDrawer.b(container, boxBounds, color, lineWidth, markWidth);
				}
			}
			else if (this.style != null && this.style.bi)
			{
				CheckBoxDrawer.c(container, boxBounds, color, lineWidth, markWidth, this.IsThreeState());
			}
			TextShape label = new TextShape();
			label.Text = caption;
			label.Frame = fieldBounds;
			label.Body = CellContentBase.CreateFontSettings(format.nqu);
			label.FontSize = format.nqu.r;
			label.Color = color;
			container.Children.Add(label);
			this.fq_ = container;
		}

		/// <summary>
		/// Lays out the box and caption in one row for Left and Right, or in one column for Top and
		/// the final branch, with a fixed 3-unit gap between them. In the row cases each part is
		/// centred vertically on bounds on its own. In the column cases both parts share the
		/// horizontal alignment.
		/// </summary>
		private void ArrangeParts(MeasuredSize boxSize, MeasuredSize textSize, RectF bounds, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, out RectF boxBounds, out RectF textBounds)
		{
			boxBounds = default(RectF);
			textBounds = default(RectF);
			if (this.GetCheckBoxAlign() == CheckBoxAlign.Left)
			{
				// In the Left branch the caption comes first at bounds.e. The box follows and
				// reads textBounds.f, so the caption's jbd and jbf must already be set.
				textBounds.jbd = bounds.e;
				textBounds.jbe = bounds.g + bounds.jbg / 2.0 - textSize.jbc / 2.0;
				textBounds.jbf = textSize.jbb;
				textBounds.jbg = textSize.jbc;
				boxBounds.jbd = textBounds.f + 3.0;
				boxBounds.jbe = bounds.g + bounds.jbg / 2.0 - boxSize.jbc / 2.0;
				boxBounds.jbf = boxSize.jbb;
				boxBounds.jbg = boxSize.jbc;
				return;
			}
			if (this.GetCheckBoxAlign() == CheckBoxAlign.Right)
			{
				// The Right branch mirrors Left: the box starts at bounds.e and the caption
				// follows after the gap.
				boxBounds.jbd = bounds.e;
				boxBounds.jbe = bounds.g + bounds.jbg / 2.0 - boxSize.jbc / 2.0;
				boxBounds.jbf = boxSize.jbb;
				boxBounds.jbg = boxSize.jbc;
				textBounds.jbd = boxBounds.f + 3.0;
				textBounds.jbe = bounds.g + bounds.jbg / 2.0 - textSize.jbc / 2.0;
				textBounds.jbf = textSize.jbb;
				textBounds.jbg = textSize.jbc;
				return;
			}
			if (this.GetCheckBoxAlign() == CheckBoxAlign.Top)
			{
				// The Top branch stacks the caption first and places the box 3 units below
				// textBounds.h.
				textBounds.jbe = bounds.g;
				textBounds.jbf = textSize.jbb;
				textBounds.jbg = textSize.jbc;
				boxBounds.jbe = textBounds.h + 3.0;
				boxBounds.jbf = boxSize.jbb;
				boxBounds.jbg = boxSize.jbc;
				if (horizontalAlignment == HorizontalAlignment.Left)
				{
					boxBounds.jbd = bounds.e;
					textBounds.jbd = bounds.e;
					return;
				}
				if (horizontalAlignment == HorizontalAlignment.Right)
				{
					boxBounds.jbd = bounds.f - boxSize.jbb;
					textBounds.jbd = bounds.f - textSize.jbb;
					return;
				}
				// Center and any other alignment centre each part on its own. For example, with
				// bounds.e = 0, bounds.jbf = 100 and a box jbb of 12, the box's jbd is 44.
				boxBounds.jbd = bounds.e + bounds.jbf / 2.0 - boxSize.jbb / 2.0;
				textBounds.jbd = bounds.e + bounds.jbf / 2.0 - textSize.jbb / 2.0;
				return;
			}
			else
			{
				// The final branch covers Bottom and any unlisted value: the box comes first and
				// the caption goes beneath it.
				boxBounds.jbe = bounds.g;
				boxBounds.jbf = boxSize.jbb;
				boxBounds.jbg = boxSize.jbc;
				textBounds.jbe = boxBounds.h + 3.0;
				textBounds.jbf = textSize.jbb;
				textBounds.jbg = textSize.jbc;
				if (horizontalAlignment == HorizontalAlignment.Left)
				{
					boxBounds.jbd = bounds.e;
					textBounds.jbd = bounds.e;
					return;
				}
				if (horizontalAlignment == HorizontalAlignment.Right)
				{
					boxBounds.jbd = bounds.f - boxSize.jbb;
					textBounds.jbd = bounds.f - textSize.jbb;
					return;
				}
				boxBounds.jbd = bounds.e + bounds.jbf / 2.0 - boxSize.jbb / 2.0;
				textBounds.jbd = bounds.e + bounds.jbf / 2.0 - textSize.jbb / 2.0;
				return;
			}
		}

		/// <summary>
		/// Row placements add the jbb values and take the larger jbc; column placements do the
		/// opposite. The 3-unit gap that ArrangeParts inserts is not included. Placement values
		/// outside the four named cases return a zero size.
		/// </summary>
		private MeasuredSize MeasureContent(MeasuredSize boxSize, MeasuredSize textSize)
		{
			double width = 0.0;
			double height = 0.0;
			if (this.GetCheckBoxAlign() == CheckBoxAlign.Left || this.GetCheckBoxAlign() == CheckBoxAlign.Right)
			{
				width = boxSize.jbb + textSize.jbb;
				height = Math.Max(boxSize.jbc, textSize.jbc);
			}
			if (this.GetCheckBoxAlign() == CheckBoxAlign.Top || this.GetCheckBoxAlign() == CheckBoxAlign.Bottom)
			{
				width = Math.Max(boxSize.jbb, textSize.jbb);
				height = boxSize.jbc + textSize.jbc;
			}
			return new MeasuredSize(width, height);
		}

		/// <summary>
		/// Right places x at bounds.f minus the content's jbb. Any alignment other than Left or
		/// Right centres the content; for example, e = 10, jbf = 100 and jbb = 30 give x = 45.
		/// Vertical placement works the same way: Top uses g, Bottom uses h minus jbc, and all
		/// other values centre.
		/// </summary>
		private RectF AlignContent(RectF bounds, MeasuredSize size, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
		{
			double x = 0.0;
			double y = 0.0;
			if (horizontalAlignment == HorizontalAlignment.Left)
			{
				x = bounds.e;
			}
			else if (horizontalAlignment == HorizontalAlignment.Right)
			{
				x = bounds.f - size.jbb;
			}
			else
			{
				x = bounds.e + bounds.jbf / 2.0 - size.jbb / 2.0;
			}
			if (verticalAlignment == VerticalAlignment.Top)
			{
				y = bounds.g;
			}
			else if (verticalAlignment == VerticalAlignment.Bottom)
			{
				y = bounds.h - size.jbc;
			}
			else
			{
				y = bounds.g + bounds.jbg / 2.0 - size.jbc / 2.0;
			}
			return new RectF(x, y, size.jbb, size.jbc);
		}

		/// <summary>
		/// Chooses the caption by state: ac for true, ae for false, ad for indeterminate. A missing
		/// state caption falls back to ab?.d, and a null style yields null.
		/// </summary>
		private string GetCaption()
		{
			string text = null;
			bool? state = this.GetCheckState();
			if (state != null)
			{
				if (state.Value)
				{
					text = this.style?.ac;
				}
				else
				{
					text = this.style?.ae;
				}
			}
			else
			{
				text = this.style?.ad;
			}
			if (text != null)
			{
				return text;
			}
			return this.style?.ab?.d;
		}

		/// <summary>
		/// A bool is returned as is. A string counts as true when non-empty. A double or int counts
		/// as true when non-zero, so 0.0 and 0 are false. Any other non-null type, such as a
		/// DateTime, counts as true. A null value gives null when three-state and false otherwise.
		/// </summary>
		private bool? GetCheckState()
		{
			if (((CellContentBase)this).CellValue != null)
			{
				object value = ((CellContentBase)this).CellValue;
				if (value is bool)
				{
					bool boolValue = (bool)value;
					return boolValue;
				}
				if (((CellContentBase)this).CellValue is string)
				{
					string stringValue = ((CellContentBase)this).CellValue as string;
					return !string.IsNullOrEmpty(stringValue);
				}
				value = ((CellContentBase)this).CellValue;
				if (value is double)
				{
					double number = (double)value;
					return number != 0.0;
				}
				value = ((CellContentBase)this).CellValue;
				if (value is int)
				{
					int integer = (int)value;
					return integer != 0;
				}
				return true;
			}
			else
			{
				if (this.IsThreeState())
				{
					return null;
				}
				return false;
			}
		}
	}
}
