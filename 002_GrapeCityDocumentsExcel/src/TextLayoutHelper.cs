/*
 * Measures the text items of a style and arranges them in a grid to find the space they need.
 * ComputeHeight sizes each item from its text, its leading box and any button inset. It then
 * passes the widths and the tallest item height to LayoutColumns, which sets column widths in a,
 * the row count in b, the total width in c and the height in d. BalanceWrap and SplitIntoGroups
 * decide which items share a column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
	internal static class TextLayoutHelper
	{
		private const double ItemBorder = 1.0;

		private const double IconTextGap = 4.0;

		private const int DefaultIconSize = 12;

		private const int DefaultPaddingTop = 5;

		private const int DefaultPaddingBottom = 20;

		public static double ComputeHeight(CellStyle style, TextMeasurerBase config, FontInfo2 font, double maxWidth)
		{
			IReadOnlyList<ValueEntry> entries = style.Items;
			if (entries == null || entries.Count == 0)
			{
				return 0.0;
			}
			SizeD fontMetrics = config.MeasureText(font.FontName, font.Size, font.Bold, font.Italic);
			double paddingTop = GetPaddingTop(style);
			double paddingBottom = GetPaddingBottom(style);
			bool isButtonStyle = style.bh == "13";
			SizeD leading = GetLeadingSize(style, fontMetrics, isButtonStyle);
			Thickness inset = GetTextInset(style, isButtonStyle);
			double maxHeight = 0.0;
			List<double> widths = new List<double>();
			foreach (ValueEntry item in entries)
			{
				string text = item?.g?.Text ?? "";
				SizeD textMetrics = config.MeasureTextWithOptions(text, font, null, false, 0.0);
				// Every item is laid out at the tallest height. A non-button item's width is
				// leading + 4 + text + insets, so a 12 box with 30 of text and no inset gives 46.
				double height = Math.Max(leading.Height, textMetrics.Height) + inset.Top + inset.Bottom;
				double width = isButtonStyle ? (textMetrics.Width + inset.Left + inset.Right) : (leading.Width + 4.0 + textMetrics.Width + inset.Left + inset.Right);
				if (height > maxHeight)
				{
					maxHeight = height;
				}
				widths.Add(width);
			}
			if (maxHeight == 0.0)
			{
				return 0.0;
			}
			// The GetPaddingBottom value goes in as the column gap and the GetPaddingTop value as
			// the row gap, with no height limit.
			return LayoutColumns(style, widths, maxHeight, maxWidth, null, paddingBottom, paddingTop).d;
		}

		public static LayoutResult LayoutColumns(CellStyle style, IList<double> widths, double itemHeight, double maxWidth, double? maxHeight, double columnGap, double rowGap)
		{
			if (widths.Count == 0)
			{
				return new LayoutResult
				{
					a = new List<double>(),
					b = 0,
					d = 0.0,
					c = 0.0
				};
			}
			int orientation = style.Direction.GetValueOrDefault();
			bool autoFit = style.IsFlowLayout.GetValueOrDefault(defaultValue: true);
			int fixedGroupCount = style.MaxRowCount.HasValue ? Convert.ToInt32(style.MaxRowCount) : 1;
			int fixedColumnCount = style.MaxColumnCount.HasValue ? Convert.ToInt32(style.MaxColumnCount) : 1;
			LayoutResult result = default(LayoutResult);
			// Orientation 0 fixes columns first. With MaxColumnCount 2 and 5 items, each column
			// takes ceil(5/2) = 3 items, so SplitIntoGroups yields 2 widths and the row count is
			// ceil(5/2) = 3.
			if (orientation == 0)
			{
				if (autoFit)
				{
					result.a = BalanceWrap(widths, maxWidth, columnGap);
				}
				else
				{
					int cellCount = (int)Math.Ceiling((double)widths.Count / (double)fixedColumnCount);
					result.a = SplitIntoGroups(widths, cellCount);
				}
				result.b = (int)Math.Ceiling((double)widths.Count / (double)result.a.Count);
			}
			else
			{
				if (autoFit)
				{
					if (maxHeight.HasValue && itemHeight > 0.0)
					{
						// Counts one gap fewer than rows: a height of 100, a gap of 5 and items of
						// 20 give floor(105/25) = 4 rows, and at least one row is always kept.
						// Without a limit, every item stacks in one column.
						result.b = (int)Math.Floor((maxHeight.Value + rowGap) / (itemHeight + rowGap));
						if (result.b <= 0)
						{
							result.b = 1;
						}
					}
					else
					{
						result.b = widths.Count;
					}
				}
				else
				{
					result.b = fixedGroupCount;
				}
				result.a = SplitIntoGroups(widths, result.b);
			}
			if (result.b <= 0)
			{
				result.b = 1;
			}
			// Both sizes add 1, and gaps fall only between columns or rows: 3 rows of 20 with a
			// gap of 6 give 1 + 60 + 12 = 73.
			result.c = 1.0 + Sum(result.a) + columnGap * (result.a.Count - 1);
			result.d = 1.0 + itemHeight * result.b + rowGap * (result.b - 1);
			return result;
		}

		/// <summary>
		/// Falls back to 5 points when no vertical spacing is set, and either value goes through
		/// PointsToPixels.
		/// </summary>
		public static double GetPaddingTop(CellStyle style)
		{
			if (style.ItemSpacing == null || !style.ItemSpacing.Vertical.HasValue)
			{
				return FormulaDecoder.PointsToPixels(5.0, -1);
			}
			return FormulaDecoder.PointsToPixels(Convert.ToInt32(style.ItemSpacing.Vertical.Value), -1);
		}

		public static double GetPaddingBottom(CellStyle style)
		{
			if (style.ItemSpacing == null || !style.ItemSpacing.Horizontal.HasValue)
			{
				return FormulaDecoder.PointsToPixels(20.0, -1);
			}
			return FormulaDecoder.PointsToPixels(Convert.ToInt32(style.ItemSpacing.Horizontal.Value), -1);
		}

		/// <summary>
		/// Button styles get no leading box. "auto" makes a square as tall as the font; otherwise
		/// the square uses the written size, or 12 points when none is set.
		/// </summary>
		public static SizeD GetLeadingSize(CellStyle style, SizeD fontMetrics, bool isButtonStyle)
		{
			if (isButtonStyle)
			{
				return new SizeD(0.0, 0.0);
			}
			if (style.BoxSize != null && style.BoxSize.d == "auto")
			{
				return new SizeD(fontMetrics.Height, fontMetrics.Height);
			}
			double size = FormulaDecoder.PointsToPixels((style.BoxSize != null) ? Convert.ToInt32(BoxSizeInfo.GetWrittenValue(style.BoxSize)) : 12, -1);
			return new SizeD(size, size);
		}

		/// <summary>
		/// Only button styles get an inset. Empty padding falls back to 5 on each side, which
		/// Thickness.Parse reads as points.
		/// </summary>
		public static Thickness GetTextInset(CellStyle style, bool isButtonStyle)
		{
			if (!isButtonStyle)
			{
				return new Thickness(0);
			}
			if (string.IsNullOrEmpty(style.Padding))
			{
				return Thickness.Parse("5 5 5 5");
			}
			return Thickness.Parse(style.Padding);
		}

		/// <summary>
		/// Greedily fills one row with as many widths as fit, then treats later items as wrapping
		/// under column index % count and widens a column when a wider item lands in it. If
		/// widening would overflow, the last column is dropped and the scan restarts at index =
		/// column count. An item wider than the limit makes it return every width. Widths 30, 40,
		/// 20, 50 with a max of 100 and a gap of 10 give 30 and 50.
		/// </summary>
		public static List<double> BalanceWrap(IList<double> widths, double maxWidth, double gap)
		{
			List<double> list = new List<double>();
			int index = 0;
			bool filled = false;
			while (index < widths.Count)
			{
				double width = widths[index];
				if (width > maxWidth)
				{
					list.Clear();
					foreach (double item in widths)
					{
						list.Add(item);
					}
					break;
				}
				double used = Sum(list) + gap * list.Count;
				if (!filled && width + used <= maxWidth)
				{
					list.Add(width);
					used = Sum(list) + gap * list.Count;
					if (index == widths.Count - 1 || widths[index + 1] + used > maxWidth)
					{
						filled = true;
					}
					index++;
				}
				else
				{
					int column = index % list.Count;
					if (width > list[column])
					{
						if (Sum(list) + gap * (list.Count - 1) - list[column] + width <= maxWidth)
						{
							list[column] = width;
						}
						else
						{
							list.RemoveAt(list.Count - 1);
							index = list.Count;
						}
					}
					else
					{
						index++;
					}
				}
			}
			if (list.Count == 0)
			{
				list.Add((widths.Count > 0) ? widths[0] : 0.0);
			}
			return list;
		}

		/// <summary>
		/// Cuts the widths into consecutive runs of groupSize and keeps each run's maximum: 10, 30,
		/// 20, 5, 8 in runs of 2 give 30, 20, 8.
		/// </summary>
		public static List<double> SplitIntoGroups(IList<double> widths, int groupSize)
		{
			List<double> list = new List<double>();
			int groupCount = (int)Math.Ceiling((double)widths.Count / (double)groupSize);
			for (int i = 0; i < groupCount; i++)
			{
				double max = 0.0;
				int start = i * groupSize;
				int end = Math.Min(start + groupSize, widths.Count);
				for (int j = start; j < end; j++)
				{
					max = Math.Max(max, widths[j]);
				}
				list.Add(max);
			}
			return list;
		}

		private static double Sum(List<double> values)
		{
			double total = 0.0;
			foreach (double item in values)
			{
				total += item;
			}
			return total;
		}
	}
}
