/*
 * Draws a cell as a drop-down editor: the displayed text, or a rich-text list shape, followed by a
 * small downward triangle in a 10-unit strip at the right edge. The displayed text is chosen by
 * the editor value type. Text mode formats the raw value with the invariant culture. Value mode
 * looks the value up among the style's list entries. Index mode picks an entry by position. The
 * style must be non-null, because the constructor and GetValueType dereference it.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace GrapeCity.Documents.Excel.ViewModel
{
	internal class ComboBoxCellRenderer : CellIconRenderer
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

		/// <summary>
		/// A missing aj means Text, which shows the raw value.
		/// </summary>
		private EditorValueType GetValueType()
		{
			if (!this.style.aj.HasValue)
			{
				return EditorValueType.Text;
			}
			return (EditorValueType)this.style.aj.Value;
		}

		/// <summary>
		/// Width of the arrow strip. Both the text bounds and the AdjustBoundsForAlignment result
		/// give this much up on the right.
		/// </summary>
		private readonly double buttonWidth = 10.0;

		public ComboBoxCellRenderer(AutoIo.Styles.CellStyle style, CellContext context, PageSettings pageSettings)
			: base(context, pageSettings)
		{
			// Calls e() on the style before keeping it, so a null style throws here.
			style.e();
			this.style = style;
		}

		private IReadOnlyList<ListEntry> GetItems()
		{
			if (this.style.bb != null)
			{
				return this.style.bb;
			}
			// Returns an empty list rather than null, so callers can enumerate and count without a
			// null check.
			return new List<ListEntry>();
		}

		protected override void RenderCellShapes()
		{
			DeferredTransform container = new DeferredTransform();
			// Rich-text values go to CreateListShape. All other values become a single TextShape
			// that uses the cell's alignment, with General treated as Left.
			if (!(((CellContentBase)this).CellValue is List<RichTextSegment>))
			{
				CellFormat format = this.Format;
				if (format == null)
				{
					format = Book.bx_.bf(0);
				}
				string text = this.GetDisplayText();
				SheetModel.cu(text, format.nqu, null, false, 0.0, null);
				MeasuredSize fontSize = this.CreateFontMetrics(format.nqu);
				HorizontalAlignment horizontalAlignment = HorizontalAlignment.General;
				VerticalAlignment verticalAlignment = VerticalAlignment.Bottom;
				if (format.nqx != null)
				{
					horizontalAlignment = format.nqx.nol;
					verticalAlignment = format.nqx.nom;
				}
				if (horizontalAlignment == HorizontalAlignment.General)
				{
					horizontalAlignment = HorizontalAlignment.Left;
				}
				RectF bounds = ((LayoutBase)this).e;
				bounds = this.ApplyConditionalFormats(container, bounds, this);
				bounds = this.OffsetByMargins(bounds);
				this.AddBackgroundText(container);
				bounds.i(0.0, 0.0, -this.buttonWidth, 0.0);
				RectF textBounds = bounds;
				textBounds.g(-fontSize.jbb / 4.0);
				TextShape item = new TextShape
				{
					Text = text,
					Frame = textBounds,
					Body = CellContentBase.CreateFontSettings(format.nqu),
					FontSize = format.nqu.r,
					Color = this.ApplyBlackAndWhite(Book.bx_.ag(format.nqu.nqk)),
					HorizontalAlign = horizontalAlignment,
					VerticalAlign = verticalAlignment,
					AltFrame = new RectF?(bounds)
				};
				container.Children.Add(item);
			}
			else
			{
				RectF bounds = new RectF(((CellContentBase)this).Left, ((CellContentBase)this).Top, ((LayoutBase)this).l - RightInset, ((LayoutBase)this).m);
				bounds = this.ApplyConditionalFormats(container, bounds, this);
				bounds = this.OffsetByMargins(bounds);
				container.Children.Add(this.CreateListShape(this));
			}
			MeasuredSize arrowSize = new MeasuredSize(5.0, 5.0);
			// The arrow box is 5 by 5. It is centred horizontally in the button strip, at Left
			// plus l minus RightInset minus 5 minus 2.5. Vertically it sits at (m - 5) / 2, which
			// does not add Top.
			RectF arrowBounds = new RectF(((CellContentBase)this).Left + ((LayoutBase)this).l - RightInset - this.buttonWidth / 2.0 - arrowSize.jbb / 2.0, (((LayoutBase)this).m - arrowSize.jbc) / 2.0, arrowSize.jbb, arrowSize.jbc);
			// The triangle's points are the two top corners (e, g) and the bottom midpoint at h.
			Point2D[] points = new Point2D[3]
			{
				new Point2D
				{
					jaz = arrowBounds.e,
					jba = arrowBounds.g
				},
				new Point2D
				{
					jaz = (arrowBounds.e + arrowBounds.f) / 2.0,
					jba = arrowBounds.h
				},
				new Point2D
				{
					jaz = arrowBounds.f,
					jba = arrowBounds.g
				}
			};
			PolygonElement arrow = new PolygonElement(points, ColorValue.w);
			container.Children.Add(arrow);
			this.fq_ = container;
		}

		/// <summary>
		/// Value mode falls back to the value's ToString when no entry matches. Index mode applies
		/// only to double values; Convert.ToInt32 rounds half to even, so 1.5 selects entry 2 and
		/// 2.5 also selects entry 2. An index outside the list, such as 3.0 with three entries,
		/// shows "3".
		/// </summary>
		private string GetDisplayText()
		{
			EditorValueType editorValueType = this.GetValueType();
			if (editorValueType == EditorValueType.Text)
			{
				return ComboBoxCellRenderer.FormatInvariant(((CellContentBase)this).CellValue);
			}
			if (editorValueType == EditorValueType.Value)
			{
				// Returns the text of the first entry whose value string equals the
				// invariant-formatted cell value; later duplicates are never reached.
				string text = this.FindTextByValue();
				if (text != null)
				{
					return text;
				}
			}
			else if (editorValueType == EditorValueType.Index && ((CellContentBase)this).CellValue is double)
			{
				int index = Convert.ToInt32(((CellContentBase)this).CellValue);
				if (this.GetItems() != null && index >= 0 && this.GetItems().Count > index)
				{
					ListEntry entry = this.GetItems()[index];
					if (entry != null)
					{
						return entry.g?.b;
					}
					if (this.style.bb[index] != null)
					{
						return this.style.bb[index].ToString();
					}
				}
			}
			if (((CellContentBase)this).CellValue != null)
			{
				return ((CellContentBase)this).CellValue.ToString();
			}
			return null;
		}

		private string FindTextByValue()
		{
			string valueText = ComboBoxCellRenderer.FormatInvariant(((CellContentBase)this).CellValue);
			if (valueText == null)
			{
				return null;
			}
			foreach (ListEntry current in this.GetItems())
			{
				string text = ComboBoxCellRenderer.GetItemValue(current);
				if (text != null && text == valueText)
				{
					return current?.g?.b;
				}
			}
			return null;
		}

		/// <summary>
		/// Prefers the entry's string value d. Otherwise a present numeric c is formatted
		/// invariantly, so 1.5 compares as "1.5" in every culture.
		/// </summary>
		private static string GetItemValue(ListEntry entry)
		{
			AutoIo.CellStyleExtension value = entry?.g?.c;
			if (value == null)
			{
				return null;
			}
			if (value.d != null)
			{
				return value.d;
			}
			if (value.c.HasValue)
			{
				return ComboBoxCellRenderer.FormatInvariant(value.c);
			}
			return null;
		}

		/// <summary>
		/// IFormattable values use the invariant culture, so a double shows "1.5" even where the
		/// current culture writes "1,5".
		/// </summary>
		private static string FormatInvariant(object value)
		{
			if (value == null)
			{
				return null;
			}
			if (value is IFormattable)
			{
				return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
			}
			return value.ToString();
		}

		private object NormalizeNumber(object value)
		{
			if (Convert.GetTypeCode(value) >= TypeCode.Char && Convert.GetTypeCode(value) <= TypeCode.DateTime)
			{
				return Convert.ToDouble(value);
			}
			return value;
		}

		/// <summary>
		/// Applies the same i(0, 0, -buttonWidth, 0) call to the base result that RenderCellShapes
		/// applies to its text bounds, so both paths treat the arrow strip alike.
		/// </summary>
		protected override RectF AdjustBoundsForAlignment(RectF bounds, MeasuredSize size, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, double angle, int indent, bool hasMode)
		{
			RectF result = base.AdjustBoundsForAlignment(bounds, size, horizontalAlignment, verticalAlignment, angle, indent, hasMode);
			result.i(0.0, 0.0, -this.buttonWidth, 0.0);
			return result;
		}
	}
}
