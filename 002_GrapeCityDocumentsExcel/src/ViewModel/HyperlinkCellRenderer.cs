/*
 * Draws a cell's text as an underlined link in a colour taken from the style, with "blue" as the
 * default. The text comes from the style's bf, or else from the cell's own text; empty text draws
 * nothing beyond the conditional formats and background text. RenderLink then chooses one of four
 * layouts: wrapped text, text that fits, shrunk text, or overflowing single-line text with
 * explicit left and right edges. Each layout emits one TextShape into the container that
 * RenderCellShapes stores in fq_.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using System;

#nullable enable

namespace GrapeCity.Documents.Excel.ViewModel
{
	internal class HyperlinkCellRenderer : CellIconRenderer
	{
		private AutoIo.Styles.CellStyle style;

		public AutoIo.Styles.CellStyle Style
		{
			get
			{
				return this.style;
			}
			set
			{
				this.style = value;
			}
		}

		public HyperlinkCellRenderer(AutoIo.Styles.CellStyle style, CellContext context, PageSettings pageSettings) : base(context, pageSettings)
		{
			this.style = style;
		}

		protected override void RenderCellShapes()
		{
			DeferredTransform container = new DeferredTransform();
			this.RenderLink(this, container);
			this.fq_ = container;
		}

		/// <summary>
		/// Conditional formats and background text are added before the empty-text checks, so they
		/// appear even when no link text is drawn.
		/// </summary>
		private void RenderLink(CellIconRenderer cell, DeferredTransform container)
		{
			string text = this.style.bf;
			RectF bounds = new RectF(((CellContentBase)this).Left, ((CellContentBase)this).Top, ((LayoutBase)this).l - RightInset, ((LayoutBase)this).m);
			bounds = this.ApplyConditionalFormats(container, bounds, this);
			bounds = this.OffsetByMargins(bounds);
			this.AddBackgroundText(container);
			if (string.IsNullOrEmpty(text))
			{
				text = cell.Text;
				if (string.IsNullOrEmpty(text))
				{
					return;
				}
			}
			// A non-string cell value leaves FormatText null. The TextShapes below read it back
			// through cell.FormatText, and cell is this renderer.
			this.FormatText = (((CellContentBase)this).CellValue as string);
			// Clones the resolved format so that forcing the underline and colour does not change
			// the format the cell resolved.
			CellFormat format = this.ResolveFormat(cell).Clone();
			format.nqu.j = UnderlineType.Single;
			string linkColor = this.style.an;
			if (string.IsNullOrEmpty(linkColor))
			{
				linkColor = "blue";
			}
			format.nqu.nqk = ColorParser.f(linkColor);
			MeasuredSize fontSize = this.CreateFontMetrics(format.nqu);
			double fontWidth = fontSize.jbb;
			int indent = 0;
			double angle = 0.0;
			if (format.nqx != null)
			{
				indent = format.nqx.non;
				angle = format.nqx.g;
			}
			HorizontalAlignment horizontalAlignment = this.ResolveHorizontalAlignment(cell, format.nqz, text);
			VerticalAlignment verticalAlignment = ResolveVerticalAlignment(cell);
			RectF textBounds = this.AdjustBoundsForAlignment(bounds, fontSize, horizontalAlignment, verticalAlignment, angle, indent, cell.Mode.HasValue);
			bool wraps = false;
			// Fill never wraps; it only turns Distributed or Justify vertical alignment into
			// Bottom. For other alignments, the wrap flag in nqx, or Distributed or Justify on
			// either axis, selects the wrapped layout.
			if (horizontalAlignment == HorizontalAlignment.Fill)
			{
				if (verticalAlignment == VerticalAlignment.Distributed || verticalAlignment == VerticalAlignment.Justify)
				{
					verticalAlignment = VerticalAlignment.Bottom;
				}
			}
			else
			{
				wraps = ((format.nqx != null && format.nqx.noo) || horizontalAlignment == HorizontalAlignment.Distributed || horizontalAlignment == HorizontalAlignment.Justify || verticalAlignment == VerticalAlignment.Distributed || verticalAlignment == VerticalAlignment.Justify);
			}
			if (wraps)
			{
				TextShape item = new TextShape
				{
					Text = text,
					Body = CellContentBase.CreateFontSettings(format.nqu),
					FontSize = format.nqu.r,
					Color = this.ApplyBlackAndWhite(Book.bx_.ag(format.nqu.nqk)),
					FontName = cell.FormatText,
					HorizontalAlign = horizontalAlignment,
					VerticalAlign = verticalAlignment,
					Frame = textBounds,
					AltFrame = new RectF?(bounds),
					IsBold = true
				};
				if (format.nqx != null)
				{
					item.IsItalic = format.nqx.f;
					item.Angle = format.nqx.g;
				}
				container.Children.Add(item);
				return;
			}
			// The single-line layouts drop newlines. Text made only of newlines therefore draws
			// nothing.
			text = text.Replace("\n", "");
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			MeasuredSize textSize = SheetModel.cu(text, format.nqu, null, false, 0.0, null);
			bool isVertical = false;
			// A format whose nqm string starts with "@" is treated as vertical. The fit test then
			// compares against jbc times the character count instead of the text's jbb.
			if (format.nqu.nqm.StartsWith("@", StringComparison.Ordinal))
			{
				isVertical = true;
			}
			// Angle 255 fits when the frame's jbg exceeds jbc × 1.1 × length; for example, jbc 10
			// and 5 characters need more than 55. Angles from 0 to below 90 and from above 90 to
			// below 180 compare against the frame's jbf, while exactly 90 or 180 compare against
			// jbg. Angles outside these ranges never pass this test.
			if ((angle == 255.0 && textBounds.jbg > textSize.jbc * 1.1 * (double)text.Length) || (!isVertical && angle >= 0.0 && angle < 90.0 && textBounds.jbf > textSize.jbb) || (!isVertical && angle == 90.0 && textBounds.jbg > textSize.jbb) || (!isVertical && angle > 90.0 && angle < 180.0 && textBounds.jbf > textSize.jbb) || (!isVertical && angle == 180.0 && textBounds.jbg > textSize.jbb) || (isVertical && angle >= 0.0 && angle < 90.0 && textBounds.jbf > textSize.jbc * (double)text.Length) || (isVertical && angle == 90.0 && textBounds.jbg > textSize.jbc * (double)text.Length) || (isVertical && angle > 90.0 && angle < 180.0 && textBounds.jbf > textSize.jbc * (double)text.Length) || (isVertical && angle == 180.0 && textBounds.jbg > textSize.jbc * (double)text.Length))
			{
				TextShape fitting = new TextShape
				{
					Text = text,
					Body = CellContentBase.CreateFontSettings(format.nqu),
					FontSize = format.nqu.r,
					Color = this.ApplyBlackAndWhite(Book.bx_.ag(format.nqu.nqk)),
					FontName = cell.FormatText,
					HorizontalAlign = horizontalAlignment,
					VerticalAlign = verticalAlignment,
					Frame = textBounds,
					AltFrame = new RectF?(bounds),
					Angle = angle
				};
				container.Children.Add(fitting);
				return;
			}
			// Shrinking scales the font by the ratio of space available to space needed. For
			// example, a frame jbf of 50 against a text jbb of 100 gives 0.5, so font size 11
			// becomes 5.5. A zero frame dimension blanks the text instead of dividing by zero.
			if (format.nqx != null && format.nqx.f && horizontalAlignment != HorizontalAlignment.Fill)
			{
				TextShape shrunk = new TextShape();
				shrunk.Text = text;
				shrunk.Body = CellContentBase.CreateFontSettings(format.nqu);
				double scale = 1.0;
				if (format.nqx.g == 255.0)
				{
					if (textBounds.jbg == 0.0)
					{
						shrunk.Text = string.Empty;
					}
					else
					{
						// The 255 case uses a 1.5 factor per character here, while the fit test
						// above uses 1.1.
						scale = textBounds.jbg / (textSize.jbc * 1.5 * (double)text.Length);
					}
				}
				else if (format.nqx.g == 90.0 || format.nqx.g == 180.0)
				{
					if (textBounds.jbf == 0.0)
					{
						shrunk.Text = string.Empty;
					}
					else if (isVertical)
					{
						scale = textBounds.jbg / (textSize.jbc * (double)text.Length);
					}
					else
					{
						scale = textBounds.jbg / textSize.jbb;
					}
				}
				else if (textBounds.jbf == 0.0)
				{
					shrunk.Text = string.Empty;
				}
				else if (isVertical)
				{
					scale = textBounds.jbf / (textSize.jbc * (double)text.Length);
				}
				else
				{
					scale = textBounds.jbf / textSize.jbb;
				}
				shrunk.FontSize = format.nqu.r * scale;
				shrunk.Color = this.ApplyBlackAndWhite(Book.bx_.ag(format.nqu.nqk));
				shrunk.FontName = cell.FormatText;
				shrunk.HorizontalAlign = horizontalAlignment;
				shrunk.VerticalAlign = verticalAlignment;
				shrunk.Frame = textBounds;
				shrunk.AltFrame = new RectF?(bounds);
				shrunk.Angle = format.nqx.g;
				container.Children.Add(shrunk);
				return;
			}
			double left = textBounds.e;
			double right = left + textSize.jbb;
			// With a positive frame jbf, the text's left and right come from the frame and the
			// chosen alignment, and the frame itself is kept.
			if (textBounds.jbf > 0.0)
			{
				if (horizontalAlignment == HorizontalAlignment.Right)
				{
					right = textBounds.f;
					left = right - textSize.jbb;
				}
				else if (horizontalAlignment == HorizontalAlignment.Center || horizontalAlignment == HorizontalAlignment.CenterContinuous)
				{
					left = (textBounds.e + textBounds.f) / 2.0 - textSize.jbb / 2.0;
					right = left + textSize.jbb;
				}
			}
			else
			{
				// Otherwise the frame is rebuilt from the cell bounds. Left and right edges are
				// inset by a quarter of the font's jbb plus EmWidth per indent level; for example,
				// a font jbb of 8 with indent 2 gives 2 + 2 × EmWidth.
				if (horizontalAlignment == HorizontalAlignment.Right)
				{
					right = bounds.f - fontWidth / 4.0 - EmWidth * (double)indent;
					left = right - textSize.jbb;
				}
				else if (horizontalAlignment == HorizontalAlignment.Center || horizontalAlignment == HorizontalAlignment.CenterContinuous)
				{
					left = (bounds.e + bounds.f) / 2.0 - textSize.jbb / 2.0;
					right = left + textSize.jbb;
				}
				else
				{
					left = bounds.e + fontWidth / 4.0 + EmWidth * (double)indent;
					right = left + textSize.jbb;
				}
				textBounds = new RectF(left, bounds.g, right - left, bounds.jbg);
			}
			double clipLeft = bounds.e;
			double clipRight = bounds.f;
			double clipTop = bounds.g;
			double clipBottom = bounds.h;
			TextShape label = new TextShape();
			label.Text = text;
			label.Body = CellContentBase.CreateFontSettings(format.nqu);
			label.FontSize = format.nqu.r;
			label.Color = this.ApplyBlackAndWhite(Book.bx_.ag(format.nqu.nqk));
			label.FontName = cell.FormatText;
			label.HorizontalAlign = horizontalAlignment;
			label.VerticalAlign = verticalAlignment;
			label.Frame = textBounds;
			// The alternate frame is always the full cell bounds, whatever left and right were
			// computed above.
			label.AltFrame = new RectF?(new RectF(clipLeft, clipTop, clipRight - clipLeft, clipBottom - clipTop));
			label.Angle = angle;
			container.Children.Add(label);
		}
	}
}
