/*
 * Reads cell values, styles and display text for a worksheet, and works out which cell text may
 * spill into neighbouring cells when drawn. The value readers fetch from Pivots and, when
 * convertDates is set, pass doubles through ConvertNumericDates or ToDateValue. These turn a
 * number of days into a TimeSpan or DateTime, using the cell's entry in Tables.DataTypes or, when
 * that entry is Unknown, its number format. The text helpers try TryGetValue first and otherwise
 * use a formatter from Tables.Formats built from the format code and a culture. GetOverflowCells
 * runs BuildOverflowRegions, then ProcessOverflowSpans with its two Collect helpers to fill the
 * caller's items and rotatedItems lists, then CollectOverflowItems to filter and align what was
 * gathered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Core;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel
{
	internal partial class Worksheet : SheetBase, IWorksheet2, IRangeHost, IWorksheetContext, IDrawingHost, IDrawingHost2, FilterContext
	{
		/// <summary>
		/// Rewrites, in place, the double entries of values whose cells lie inside a data-type
		/// interval of the range. values is indexed relative to (row, column), so values[0,0] is
		/// that cell. Cells outside every interval are left as read, with no format-based
		/// conversion either.
		/// </summary>
		private void ConvertNumericDates(int row, int column, int rowCount, int columnCount, object[,] values)
		{
			CellRange range = new CellRange(row, column, rowCount, columnCount);
			IntervalSet<int> dataTypes = Tables.DataTypes;
			// Quick reject: when no data-type entries overlap the range, nothing is converted.
			if (dataTypes.Intersects(range))
			{
				// Clone before intersecting so the set held by Tables is not cut down to this
				// range.
				IntervalSet<int> cells = dataTypes.Clone();
				cells.IntersectWith(range);
				cells.Compact();
				for (int i = 0; i < cells.Count; i++)
				{
					ValuedRange<int> block = cells[i];
					// Each block covers rows [Start, End), and its Content lists column runs
					// [Start, End) within those rows. Example: with the range at row 5, column 2,
					// a block row of 7 and an entry column of 3 write values[2,1].
					for (int r = block.Start; r < block.End; r++)
					{
						int rowOffset = r - range.Row;
						for (int k = 0; k < block.Content.Count; k++)
						{
							PositionEntry<int> entry = block.Content[k];
							for (int c = entry.Start; c < entry.End; c++)
							{
								int columnOffset = c - range.Column;
								double number;
								object value = values[rowOffset, columnOffset];
								if (value is double)
								{
									number = (double)value;
									// Doubles at or beyond these bounds skip the type lookup and
									// stay the same number.
									if (number >= 2958466.0 || number <= -657435.0)
									{
										values[rowOffset, columnOffset] = number;
										continue;
									}
									// An explicit type decides the conversion. Example: 1.5 under
									// TimeSpan becomes 1 day 12 hours, while under DateTime it
									// goes through DateConversion.ToDateTime.
									switch ((CellReference)dataTypes.GetValue(r, c))
									{
									case CellReference.TimeSpan:
										values[rowOffset, columnOffset] = TimeSpan.FromDays(number);
										continue;
									case CellReference.DateTime:
										values[rowOffset, columnOffset] = DateConversion.ToDateTime(number);
										continue;
									}
									// Any other known type keeps the number; only Unknown falls
									// through to the number-format test.
									if ((CellReference)dataTypes.GetValue(r, c) != CellReference.Unknown)
									{
										continue;
									}
									// The cell's format code is parsed with the book culture. The
									// time test runs before the date test, so a format that passes
									// both yields a TimeSpan.
									string formatCode = Pivots.GetFormatCode(r, c);
									NumberFormat format = Tables.Formats.GetFormatter(formatCode, Book.Culture).ToNumberFormat();
									if (format.IsTime(number))
									{
										values[rowOffset, columnOffset] = TimeSpan.FromDays(number);
									}
									else if (format.IsDate(number))
									{
										values[rowOffset, columnOffset] = DateConversion.ToDateTime(number);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Single-cell form of ConvertNumericDates, with the same bounds and the same order of
		/// checks: the recorded type first, then the number format when the type is Unknown. When
		/// no conversion applies, the input double is returned boxed, so the result is never null.
		/// </summary>
		public object ToDateValue(int row, int column, double value)
		{
			if (value >= 2958466.0 || value <= -657435.0)
			{
				return value;
			}
			switch ((CellReference)Tables.DataTypes.GetValue(row, column))
			{
			case CellReference.TimeSpan:
				return TimeSpan.FromDays(value);
			case CellReference.DateTime:
				return DateConversion.ToDateTime(value);
			case CellReference.Unknown:
			{
				string formatCode = Pivots.GetFormatCode(row, column);
				NumberFormat format = Tables.Formats.GetFormatter(formatCode, Book.Culture).ToNumberFormat();
				if (format.IsTime(value))
				{
					return TimeSpan.FromDays(value);
				}
				if (format.IsDate(value))
				{
					return DateConversion.ToDateTime(value);
				}
				break;
			}
			}
			return value;
		}

		/// <summary>
		/// Reads one cell through Pivots.GetValue, passing evaluate along. Only doubles are offered
		/// to ToDateValue, and only when convertDates is true; strings, booleans and errors come
		/// back as read.
		/// </summary>
		public object GetCellValue(int row, int column, bool convertDates = false, bool evaluate = true)
		{
			object value = Pivots.GetValue(row, column, evaluate);
			if (value is double && convertDates)
			{
				value = ToDateValue(row, column, (double)value);
			}
			return value;
		}

		/// <summary>
		/// Reads the stored CellValue from Cache.Values directly instead of through Pivots. A
		/// formula cell yields its cached result from Cache.GetFormulaResult rather than the
		/// formula, and a cell with no entry yields null.
		/// </summary>
		public object GetRawValue(int row, int column, bool flag = false)
		{
			CellValue cell = Cache.Values.Get(row, column, false);
			if (cell == null)
			{
				return null;
			}
			if (cell.Kind == CellValueKind.Formula)
			{
				return Cache.GetFormulaResult(row, column);
			}
			return cell.GetValue();
		}

		public CellEntry GetCell(int row, int column)
		{
			return Pivots.GetCell(row, column);
		}

		/// <summary>
		/// Lazily yields values range by range, each flattened from GetValueArray in row-major
		/// order, because foreach over a two-dimensional array varies the last index fastest. No
		/// cell is read until the caller enumerates.
		/// </summary>
		public IEnumerable<object> GetObjects(IEnumerable<CellRange> ranges, bool convertDates = false)
		{
			foreach (CellRange range in ranges)
			{
				foreach (object value in GetValueArray(range.Row, range.Column, range.RowCount, range.ColumnCount, convertDates))
				{
					yield return value;
				}
			}
		}

		/// <summary>
		/// Returns the rowCount by columnCount block starting at (row, column). With convertDates
		/// set, dates are converted in that same array before it is returned.
		/// </summary>
		public object[,] GetValueArray(int row, int column, int rowCount, int columnCount, bool convertDates = false)
		{
			object[,] values = Pivots.GetValues(row, column, rowCount, columnCount);
			if (convertDates)
			{
				ConvertNumericDates(row, column, rowCount, columnCount, values);
			}
			return values;
		}

		/// <summary>
		/// Unlike GetValueArray, this asks RowSpans for column runs and ColumnSpans for row runs
		/// within the range. It reads only those runs through Pivots.GetValuesIn.
		/// </summary>
		public object[,] GetValues(int row, int column, int rowCount, int columnCount, bool convertDates = false)
		{
			IEnumerable<IndexRange> columns = RowSpans.GetRanges(column, columnCount, false);
			IEnumerable<IndexRange> rows = ColumnSpans.GetRanges(row, rowCount, false);
			object[,] values = Pivots.GetValuesIn(columns, rows);
			if (convertDates)
			{
				ConvertNumericDates(row, column, rowCount, columnCount, values);
			}
			return values;
		}

		/// <summary>
		/// Sizes the grid as the summed length of the row runs by the summed length of the column
		/// runs, so cells outside the runs get no slot. Example: column runs of 2 and 3 give a
		/// width of 5. MatchRanges yields blocks along columns, each holding row entries that carry
		/// a style index. Styles are laid left to right per block and top to bottom per entry, and
		/// slots not covered stay null.
		/// </summary>
		public CellStyle[,] GetCellStyles(int row, int column, int rowCount, int columnCount)
		{
			IList<IndexRange> columns = RowSpans.GetRanges(column, columnCount, false).ToList();
			IList<IndexRange> rows = ColumnSpans.GetRanges(row, rowCount, false).ToList();
			List<IndexRange> columnList = columns.ToList();
			List<IndexRange> rowList = rows.ToList();
			int width = columnList.Sum((IndexRange range) => range.Length);
			CellStyle[,] styles = new CellStyle[rowList.Sum((IndexRange range) => range.Length), width];
			IntervalSet<int> matched = MatchRanges(columns, rows, false);
			if (!matched.IsEmpty)
			{
				int columnOffset = 0;
				int rowOffset = 0;
				foreach (ValuedRange<int> block in matched)
				{
					// rowOffset restarts for each column block, because every block lists its row
					// entries from the top again.
					rowOffset = 0;
					foreach (PositionEntry<int> entry in block.Content)
					{
						CellStyle style = Book.GetStyle(entry.Value);
						for (int r = 0; r < entry.Length; r++)
						{
							for (int c = 0; c < block.Length; c++)
							{
								styles[rowOffset + r, columnOffset + c] = style;
							}
						}
						rowOffset += entry.Length;
					}
					columnOffset += block.Length;
				}
			}
			return styles;
		}

		/// <summary>
		/// Restricts a FilterRangeCollection built from the spans to the inclusive interval [start,
		/// end] and returns its Count. The length passed is end - start + 1, so start 3 and end 7
		/// passes 5.
		/// </summary>
		private int GetSpanLength(int start, int end, IList<IndexRange> spans)
		{
			FilterRangeCollection ranges = new FilterRangeCollection(spans);
			ranges.Restrict(start, end - start + 1);
			return ranges.Count;
		}

		public string GetDisplayText(int row, int column, int rowCount, int columnCount)
		{
			return GetFormattedText(row, column, rowCount, columnCount, false);
		}

		/// <summary>
		/// Produces one string for the whole range from its top-left value, read without date
		/// conversion. Null, shape, sparkline, blank and CellValue2 values give an empty string.
		/// </summary>
		public string GetFormattedText(int row, int column, int rowCount, int columnCount, bool rawText)
		{
			object value = GetCellValue(row, column, false);
			if (value == null || value is ShapeValue || value is SparklineBase || FormulaDecoder.IsBlank(value) || value is CellValue2)
			{
				return string.Empty;
			}
			// With rawText set, a non-numeric value is returned by ToString and skips the equality
			// check, error text and number formats; doubles still go through formatting.
			if (rawText && !(value is double))
			{
				return value.ToString();
			}
			// A multi-cell range gets text only when every cell equals the top-left value by
			// object.Equals; one differing cell makes the result empty.
			if (rowCount > 1 || columnCount > 1)
			{
				object[,] values = GetValueArray(row, column, rowCount, columnCount);
				for (int r = 0; r < rowCount; r++)
				{
					for (int c = 0; c < columnCount; c++)
					{
						if (!object.Equals(values[r, c], value))
						{
							return string.Empty;
						}
					}
				}
			}
			// Errors map to their text through ErrorText, whatever the number format.
			if (value is CalcError)
			{
				return ErrorText.GetText((CalcError)value);
			}
			// A zero is hidden when SheetView.ShowZeros is off; -0.0 also compares equal to 0.0
			// here.
			if (value is double && (double)value == 0.0 && !SheetView.ShowZeros)
			{
				return string.Empty;
			}
			// format starts as GetSharedString(0) and is replaced by the first stored number
			// format. If any group in the range has a different key, format becomes null, and the
			// next line then falls back to General.
			IntervalSet<string> formats = GetNumberFormats(new CellRange(row, column, rowCount, columnCount));
			string format = GetSharedString(0);
			if (!formats.IsEmpty)
			{
				format = formats[0].Content[0].Value;
				foreach (KeyValuePair<string, CellRange3> group in formats.GetGroups())
				{
					if (format != group.Key)
					{
						format = null;
						break;
					}
				}
			}
			string formatCode = ((!string.IsNullOrEmpty(format)) ? format : "General");
			// Only the first column's measure is used, even when the range spans several columns.
			double width = GetScaledHeight(RenderTarget.Screen, column);
			return FormatValue(formatCode, value, width);
		}

		/// <summary>
		/// Returns rowCount lists of columnCount strings. Null cells give an empty string; every
		/// other cell is formatted with the number format of its computed style, and book style 0
		/// stands in where ComputeStyles has none. Values are not date-converted first, and no
		/// width is passed, unlike in GetFormattedText.
		/// </summary>
		public List<List<string>> GetDisplayTextGrid(int row, int column, int rowCount, int columnCount)
		{
			List<List<string>> result = new List<List<string>>();
			object[,] values = GetValueArray(row, column, rowCount, columnCount);
			CellRange3 area = new CellRange3();
			area.Add(new CellRange(row, column, rowCount, columnCount));
			CellStyle defaultStyle = Book.GetStyle(0);
			RangeMap<CellStyle> styles = ComputeStyles(area, true, true, true, true, true, true);
			for (int r = 0; r < rowCount; r++)
			{
				List<string> line = new List<string>();
				for (int c = 0; c < columnCount; c++)
				{
					if (values[r, c] == null)
					{
						line.Add("");
						continue;
					}
					CellStyle style = styles.GetValue(row + r, column + c);
					if (style == null)
					{
						style = defaultStyle;
					}
					string formatCode = ((!string.IsNullOrEmpty(style.NumberFormat)) ? style.NumberFormat : "General");
					line.Add(SetValueByName(formatCode, values[r, c]));
				}
				result.Add(line);
			}
			return result;
		}

		/// <summary>
		/// TryGetValue gets the first chance, so values it accepts become text without the format
		/// code. Only when it declines is the value formatted at the given width, using the
		/// formatter for the code and the book culture.
		/// </summary>
		public string FormatValue(string format, object value, double width)
		{
			if (TryGetValue(format, value, out var text))
			{
				return text;
			}
			return Tables.Formats.GetFormatter(format, Book.Culture).Format(value, width);
		}

		/// <summary>
		/// Succeeds only for values that CalcHelper.IsPlainValue accepts. Arrays become
		/// comma-joined text through ArrayToText, and anything else goes through Convert.ToString.
		/// An exception from those calls is swallowed and reported as false with text null, so the
		/// caller falls back to the number formatter.
		/// </summary>
		public bool TryGetValue(string format, object value, out string text)
		{
			if (CalcHelper.IsPlainValue(value))
			{
				try
				{
					if (value != null && value.GetType().IsArray)
					{
						text = ArrayToText(value);
						return true;
					}
					text = Convert.ToString(value);
					return true;
				}
				catch (Exception)
				{
				}
			}
			text = null;
			return false;
		}

		/// <summary>
		/// Flattens an array into one comma-separated string. Arrays of rank above one are walked
		/// by AppendArray, nested arrays are flattened recursively, booleans are lowercased and
		/// null items add no text. Example: {1, true, null} gives "1,true," and the 2x2 array
		/// {{1,2},{3,4}} gives "1,2,3,4". A null value gives an empty string.
		/// </summary>
		public static string ArrayToText(object value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			Array array = (Array)value;
			StringBuilder builder = new StringBuilder();
			if (array.Rank > 1)
			{
				// One indices array is shared by the whole walk; AppendArray fills one slot per
				// dimension as it recurses.
				int[] indices = new int[array.Rank];
				AppendArray(array, indices, 0, builder);
			}
			else
			{
				for (int i = 0; i < array.Length; i++)
				{
					object item = array.GetValue(i);
					if (item != null && item.GetType().IsArray)
					{
						string nested = ArrayToText(item);
						// A nested array with empty text adds nothing, not even a separator.
						if (!string.IsNullOrEmpty(nested))
						{
							if (builder.Length > 0)
							{
								builder.Append(',');
							}
							builder.Append(nested);
						}
					}
					else
					{
						// The comma depends on the builder already holding text, so leading empty
						// items leave no trace: {null, 1} gives "1", while {1, null} gives "1,".
						if (builder.Length > 0)
						{
							builder.Append(',');
						}
						if (item is bool)
						{
							builder.Append(item.ToString().ToLower());
						}
						else
						{
							StringBuilder target = builder;
							string text = ((item != null) ? item.ToString() : null);
							if (text == null)
							{
								text = "";
							}
							target.Append(text);
						}
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Sets indices[dimension] before going one dimension deeper and appends only at the last
		/// dimension, so elements come out with the last index varying fastest. Unlike the rank-one
		/// path, the comma is added before the item is examined, so a nested array with empty text
		/// still leaves its separator.
		/// </summary>
		private static void AppendArray(Array array, int[] indices, int dimension, StringBuilder builder)
		{
			int length = array.GetLength(dimension);
			for (int i = 0; i < length; i++)
			{
				indices[dimension] = i;
				if (dimension == array.Rank - 1)
				{
					if (builder.Length > 0)
					{
						builder.Append(',');
					}
					object item = array.GetValue(indices);
					if (item != null && item.GetType().IsArray)
					{
						builder.Append(ArrayToText(item));
					}
					else if (item is bool)
					{
						builder.Append(item.ToString().ToLower());
					}
					else
					{
						StringBuilder target = builder;
						string text = ((item != null) ? item.ToString() : null);
						if (text == null)
						{
							text = "";
						}
						target.Append(text);
					}
				}
				else
				{
					AppendArray(array, indices, dimension + 1, builder);
				}
			}
		}

		/// <summary>
		/// Takes the format code from the index-th entry of Book.Styles.NumberFormats.Items, then
		/// formats as FormatValue does, at the given width.
		/// </summary>
		public string FormatWithIndex(int index, object value, double width)
		{
			string format = Book.Styles.NumberFormats.Items[index].Code;
			return FormatValue(format, value, width);
		}

		/// <summary>
		/// Formats with the book culture and no width, and returns the text.
		/// </summary>
		public string SetValueByName(string format, object value)
		{
			FormatContext culture = Book.Culture;
			return FormatWithCulture(format, value, culture);
		}

		/// <summary>
		/// Follows the same order as FormatValue, with TryGetValue first. The fallback formatter is
		/// built for the culture passed in and is called without a width.
		/// </summary>
		public string FormatWithCulture(string format, object value, FormatContext culture)
		{
			if (TryGetValue(format, value, out var text))
			{
				return text;
			}
			return Tables.Formats.GetFormatter(format, culture).Format(value);
		}

		/// <summary>
		/// Resolves the code from the index-th entry of Book.Styles.NumberFormats.Items, then
		/// formats with the book culture as SetValueByName does.
		/// </summary>
		public string SetValueByIndex(int index, object value)
		{
			string format = Book.Styles.NumberFormats.Items[index].Code;
			return SetValueByName(format, value);
		}

		public bool IsInside(int row, int column, int rowCount, int columnCount)
		{
			return Pivots.Contains(row, column, rowCount, columnCount);
		}

		/// <summary>
		/// Returns the icon outcome of conditional formatting for one cell. It collects the
		/// positions of every rule in Cache2.Rules that is an IconSetRule or has ShowsIcon set.
		/// When there are none, it returns null without reading the cell. Otherwise the cell value,
		/// read without date conversion, is evaluated against those rules only, and the outcome is
		/// returned if it has one, else null.
		/// </summary>
		public object GetValueAt(int row, int column)
		{
			IList<int> ruleIndexes = new List<int>();
			int count;
			int index = 0;
			for (count = Cache2.Rules.Count; index < count; index++)
			{
				ConditionalFormatRule rule = Cache2.Rules[index];
				if (rule is IconSetRule || rule.ShowsIcon)
				{
					ruleIndexes.Add(index);
				}
			}
			if (ruleIndexes.Count == 0)
			{
				return null;
			}
			object value = GetCellValue(row, column);
			PivotCell result = Cache2.Evaluate(ruleIndexes, row, column, value);
			if (result.Outcome.HasValue)
			{
				return result.Outcome.Value;
			}
			return null;
		}

		/// <summary>
		/// Works on rows [row, row + rowCount) across 16384 columns from column 0, in this order:
		/// blocked cells and regions, styles for that strip, the CenterContinuous cells, candidate
		/// items from region edges, then filtering into the returned list. items and rotatedItems
		/// are appended to, not cleared. A rowCount of zero or less returns an empty list and
		/// leaves hasCenterContinuous and both lists untouched.
		/// </summary>
		public List<OverflowItem> GetOverflowCells(bool flag, int row, int rowCount, List<OverflowItem> items, List<OverflowItem> rotatedItems, ref bool hasCenterContinuous)
		{
			if (rowCount <= 0)
			{
				return new List<OverflowItem>();
			}
			BuildOverflowRegions(flag, row, rowCount, out var blocked, out var regions);
			CellRange3 area = new CellRange3();
			area.Add(new CellRange(row, 0, rowCount, 16384));
			RangeMap<CellStyle> styles = ComputeStyles(area, true, true, true, true, true, true);
			CellRange3 centerBlocks = GetCenterContinuousBlocks(styles);
			hasCenterContinuous = !centerBlocks.IsEmpty;
			ProcessOverflowSpans(hasCenterContinuous, regions, centerBlocks, styles, items, rotatedItems);
			return CollectOverflowItems(flag, blocked, centerBlocks, items, styles);
		}

		/// <summary>
		/// Filters the candidates into a new list. Items are dropped when
		/// Pivots.GetBlockedCells(flag) covers their cell, when their style is rotated, or when
		/// their text is empty. Items kept take their style, font, indent and alignment.
		/// </summary>
		private List<OverflowItem> CollectOverflowItems(bool flag, IntervalSet<int> blocked, CellRange3 centerBlocks, List<OverflowItem> items, RangeMap<CellStyle> styles)
		{
			IntervalSet<int> spillCells = Pivots.GetBlockedCells(flag);
			RangeMap<CellStyle> styleMap = styles;
			List<OverflowItem> result = new List<OverflowItem>();
			foreach (OverflowItem item in items)
			{
				CellRange cell = new CellRange(item.Row, item.Column, 1, 1);
				if (spillCells.Intersects(cell))
				{
					continue;
				}
				CellStyle style = styleMap.GetValue(item.Row, item.Column);
				if (style == null)
				{
					style = Book.GetStyle(0);
				}
				if ((style.Alignment != null && style.Alignment.Rotation != 0.0) || string.IsNullOrEmpty(item.Text))
				{
					continue;
				}
				item.Style = style;
				item.Font = style.Font;
				HorizontalAlignment horizontal = HorizontalAlignment.Left;
				VerticalAlignment vertical = VerticalAlignment.Bottom;
				bool centerContinuous = false;
				bool overflow = Book.FitMode == NumbersFitMode.Overflow;
				// A missing alignment is filled in on the style object itself, so the style from
				// the map or from Book.GetStyle(0) keeps the new AlignmentFormat afterwards.
				if (style.Alignment == null)
				{
					style.Alignment = new AlignmentFormat();
				}
				AlignmentFormat alignment = style.Alignment;
				// NoOverflow marks numbers outside Overflow fit mode, wrapped or shrunk text, and
				// vertical Justify or Distributed; it is set even on items that are kept.
				item.NoOverflow = item.Value is double && !overflow || alignment.WrapText || alignment.ShrinkToFit || alignment.Vertical == VerticalAlignment.Justify || alignment.Vertical == VerticalAlignment.Distributed;
				switch (alignment.Horizontal)
				{
				// Under General alignment, numbers go to the right only in Overflow fit mode;
				// everything else goes to the left.
				case HorizontalAlignment.General:
					if (item.Value is double && overflow)
					{
						horizontal = HorizontalAlignment.Right;
					}
					else
					{
						horizontal = HorizontalAlignment.Left;
					}
					break;
				case HorizontalAlignment.Left:
					horizontal = HorizontalAlignment.Left;
					break;
				case HorizontalAlignment.Center:
					horizontal = HorizontalAlignment.Center;
					break;
				case HorizontalAlignment.Right:
					horizontal = HorizontalAlignment.Right;
					break;
				case HorizontalAlignment.CenterContinuous:
					horizontal = HorizontalAlignment.CenterContinuous;
					centerContinuous = true;
					break;
				// Horizontal values not listed above, such as Justify and Distributed, drop the
				// item here.
				default:
					continue;
				}
				// Wrapped, shrunk, justified or distributed text is dropped unless it is
				// CenterContinuous.
				if (!centerContinuous && (alignment.WrapText || alignment.ShrinkToFit || alignment.Horizontal == HorizontalAlignment.Justify || alignment.Horizontal == HorizontalAlignment.Distributed || alignment.Vertical == VerticalAlignment.Justify || alignment.Vertical == VerticalAlignment.Distributed))
				{
					continue;
				}
				vertical = alignment.Vertical;
				item.Indent = alignment.Indent;
				item.Horizontal = horizontal;
				item.Vertical = vertical;
				// A left item is kept only if its end lies past the anchor, and it then starts at
				// the anchor. A right item is kept only if its start lies before the anchor, and
				// it then ends there. Centered items are always kept.
				if (horizontal == HorizontalAlignment.Left)
				{
					if (item.EndColumn > item.AnchorColumn)
					{
						item.StartColumn = item.AnchorColumn;
						result.Add(item);
					}
				}
				else if (horizontal == HorizontalAlignment.Right)
				{
					if (item.StartColumn < item.AnchorColumn)
					{
						item.EndColumn = item.AnchorColumn;
						result.Add(item);
					}
				}
				else
				{
					// A CenterContinuous item spans right until FindSpillWidth meets a cell that
					// is not CenterContinuous or is blocked.
					if (centerContinuous)
					{
						int span = FindSpillWidth(blocked, centerBlocks, item);
						item.SpanCount = span;
						item.IsExtended = true;
					}
					result.Add(item);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the first offset to the right of the item's column whose cell is outside
		/// centerBlocks or is blocked. Example: if the next two columns are CenterContinuous and
		/// free and the third is not, the result is 3. If all 16383 offsets pass, it returns 1.
		/// </summary>
		private static int FindSpillWidth(IntervalSet<int> blocked, CellRange3 centerBlocks, OverflowItem item)
		{
			for (int offset = 1; offset < 16384; offset++)
			{
				CellRange cell = new CellRange(item.Row, item.Column + offset, 1, 1);
				if (!centerBlocks.Contains(cell))
				{
					return offset;
				}
				if (blocked.Intersects(cell))
				{
					return offset;
				}
			}
			return 1;
		}

		/// <summary>
		/// Walks each region block, whose Content holds column runs tagged with a value. Unless
		/// CenterContinuous cells exist, only runs tagged 2, 32 or 128, or tagged 1 in Overflow fit
		/// mode, are examined.
		/// </summary>
		private void ProcessOverflowSpans(bool hasCenterContinuous, IntervalSet<int> regions, CellRange3 centerBlocks, RangeMap<CellStyle> styles, List<OverflowItem> items, List<OverflowItem> rotatedItems)
		{
			foreach (ValuedRange<int> block in regions)
			{
				for (int i = 0; i < block.Content.Count; i++)
				{
					PositionEntry<int> entry = block.Content[i];
					if (!hasCenterContinuous && (entry.Value != 1 || Book.FitMode != NumbersFitMode.Overflow) && entry.Value != 2 && entry.Value != 32 && entry.Value != 128)
					{
						continue;
					}
					bool handled = false;
					// A run not joined to the previous one yields candidates from its first
					// column. A run not joined to the next one yields candidates from its last
					// column, unless the first call set handled.
					if (i == 0 || entry.Start != block.Content[i - 1].End)
					{
						CollectRightOverflow(hasCenterContinuous, centerBlocks, styles, items, rotatedItems, block, i, ref entry, ref handled);
					}
					if (!handled && (i == block.Content.Count - 1 || entry.End != block.Content[i + 1].Start))
					{
						CollectLeftOverflow(hasCenterContinuous, centerBlocks, styles, items, rotatedItems, block, i, entry);
					}
				}
			}
		}

		/// <summary>
		/// For each row of the block, builds candidates anchored at the run's last position, which
		/// RowSpans.GetIndex maps to the sheet column used to read the cell. AnchorColumn,
		/// StartColumn and EndColumn stay in region positions, while Column holds the sheet column.
		/// </summary>
		private void CollectLeftOverflow(bool hasCenterContinuous, CellRange3 centerBlocks, RangeMap<CellStyle> styles, List<OverflowItem> items, List<OverflowItem> rotatedItems, ValuedRange<int> block, int index, PositionEntry<int> entry)
		{
			int position = entry.End - 1;
			int column = RowSpans.GetIndex(position);
			for (int row = block.Start; row < block.End; row++)
			{
				CellComment comment = Charts2.Store.Get(row, column);
				// Cells whose CellComment is Suppressed make no candidate.
				if (comment != null && comment.Suppressed)
				{
					continue;
				}
				bool inCenterBlock = hasCenterContinuous && centerBlocks.Contains(new CellRange(row, column, 1, 1));
				string text;
				object value = GetCellValue(row, column);
				string secondaryText = GetCellText2(row, column);
				// Text comes from GetCellNote when the cell is CenterContinuous, when it is not a
				// number, boolean or error, or when the book is in Overflow fit mode. Otherwise
				// the value is cast as string, which gives null for those types, so no item is
				// made.
				bool formatted = inCenterBlock || (!(value is double) && !(value is bool) && !(value is CalcError)) || Book.FitMode == NumbersFitMode.Overflow;
				if (formatted)
				{
					text = GetCellNote(row, column);
				}
				else
				{
					text = value as string;
				}
				if (text != null)
				{
					OverflowItem item = new OverflowItem();
					item.Text = text;
					item.Row = row;
					item.Column = column;
					item.AnchorColumn = entry.End - 1;
					item.StartColumn = item.AnchorColumn;
					int valueId = Pivots.GetValueId(row, column);
					if (!string.IsNullOrEmpty(secondaryText))
					{
						item.SecondaryText = secondaryText;
					}
					if (Book.RichValues.Contains(valueId))
					{
						item.Value = Book.RichValues.Get(valueId);
					}
					else if (formatted)
					{
						item.Value = value;
					}
					else
					{
						item.Value = text;
					}
					// The item may extend to just before the next run, or to 16383 when this is
					// the last run.
					if (index == block.Content.Count - 1)
					{
						item.EndColumn = 16383;
					}
					else
					{
						item.EndColumn = block.Content[index + 1].Start - 1;
					}
					items.Add(item);
				}
				CellStyle style = styles.GetValue(row, column);
				// A rotated item is built only for rotations strictly between 0 and 90 or strictly
				// between 90 and 180. Example: 45 passes, while 0 and 90 stop here.
				if (style == null || style.Alignment == null || (!(style.Alignment.Rotation > 0.0) || !(style.Alignment.Rotation < 90.0)) && (!(style.Alignment.Rotation > 90.0) || !(style.Alignment.Rotation < 180.0)))
				{
					continue;
				}
				bool overflow = Book.FitMode == NumbersFitMode.Overflow;
				// In Overflow fit mode, a number is formatted with the number format of its cell's
				// Tables style; otherwise only string values give rotated text.
				text = ((!overflow || !(value is double)) ? (value as string) : Book.GetFormatter(Tables.GetStyle(row, column).NumberFormat).Format(GetCellValue(row, column)));
				if (text == null)
				{
					continue;
				}
				OverflowItem rotated = new OverflowItem();
				rotated.Text = text;
				rotated.Row = row;
				rotated.Column = column;
				rotated.AnchorColumn = position;
				rotated.Style = style;
				rotated.Font = style.Font;
				rotated.IsExtended = true;
				if (style.Alignment != null)
				{
					AlignmentFormat alignment = style.Alignment;
					HorizontalAlignment horizontal = HorizontalAlignment.Left;
					VerticalAlignment vertical = VerticalAlignment.Bottom;
					switch (alignment.Horizontal)
					{
					case HorizontalAlignment.General:
						// Under General alignment, rotations below 90 align left and those above
						// 90 align right.
						if (alignment.Rotation > 0.0 && alignment.Rotation < 90.0)
						{
							horizontal = HorizontalAlignment.Left;
						}
						else
						{
							horizontal = HorizontalAlignment.Right;
						}
						break;
					case HorizontalAlignment.Left:
					case HorizontalAlignment.Distributed:
						horizontal = HorizontalAlignment.Left;
						break;
					case HorizontalAlignment.Center:
					case HorizontalAlignment.CenterContinuous:
						horizontal = HorizontalAlignment.Center;
						break;
					case HorizontalAlignment.Right:
						horizontal = HorizontalAlignment.Right;
						break;
					default:
						continue;
					}
					rotated.Indent = alignment.Indent;
					rotated.Vertical = vertical;
					rotated.Horizontal = horizontal;
					rotated.StartColumn = rotated.AnchorColumn;
					rotated.EndColumn = rotated.AnchorColumn;
					// The span starts and ends at the anchor and widens only at free run edges. At
					// the start, the first run reaches column 0 and a later unjoined run reaches
					// the end of the previous run. At the end, the last run reaches 16383 and an
					// unjoined run reaches just before the next one.
					if (position == entry.Start)
					{
						if (index == 0)
						{
							rotated.StartColumn = 0;
						}
						if (index > 0 && entry.Start != block.Content[index - 1].End)
						{
							rotated.StartColumn = block.Content[index - 1].End;
						}
					}
					if (position == entry.End - 1)
					{
						if (index == block.Content.Count - 1)
						{
							rotated.EndColumn = 16383;
						}
						else if (entry.End != block.Content[index + 1].Start)
						{
							rotated.EndColumn = block.Content[index + 1].Start - 1;
						}
					}
					// Left alignment then pins the start to the anchor, and right alignment pins
					// the end, so the span extends to one side only.
					if (horizontal == HorizontalAlignment.Left)
					{
						if (rotated.EndColumn >= rotated.AnchorColumn)
						{
							rotated.StartColumn = rotated.AnchorColumn;
						}
					}
					else if (horizontal == HorizontalAlignment.Right && rotated.StartColumn <= rotated.AnchorColumn)
					{
						rotated.EndColumn = rotated.AnchorColumn;
					}
				}
				if (!string.IsNullOrEmpty(secondaryText))
				{
					rotated.SecondaryText = secondaryText;
				}
				int rotatedId = Pivots.GetValueId(row, column);
				if (Book.RichValues.Contains(rotatedId))
				{
					rotated.Value = Book.RichValues.Get(rotatedId);
				}
				else if (overflow && value is double)
				{
					rotated.Value = value;
				}
				else
				{
					rotated.Value = text;
				}
				rotatedItems.Add(rotated);
			}
		}

		/// <summary>
		/// Counterpart of CollectLeftOverflow for the run's first position. StartColumn reaches
		/// back to the end of the previous run when there is one. EndColumn stays at the anchor
		/// unless the run is one column with nothing joined after it; then the end reaches the next
		/// run or 16383, and handled is set so the caller skips the last-column pass.
		/// </summary>
		private void CollectRightOverflow(bool hasCenterContinuous, CellRange3 centerBlocks, RangeMap<CellStyle> styles, List<OverflowItem> items, List<OverflowItem> rotatedItems, ValuedRange<int> block, int index, ref PositionEntry<int> entry, ref bool handled)
		{
			int position = entry.Start;
			int column = RowSpans.GetIndex(position);
			for (int row = block.Start; row < block.End; row++)
			{
				CellComment comment = Charts2.Store.Get(row, column);
				if (comment != null && comment.Suppressed)
				{
					continue;
				}
				bool inCenterBlock = hasCenterContinuous && centerBlocks.Contains(new CellRange(row, column, 1, 1));
				string text;
				object value = GetCellValue(row, column);
				bool formatted = inCenterBlock || (!(value is double) && !(value is bool) && !(value is CalcError)) || Book.FitMode == NumbersFitMode.Overflow;
				string secondaryText = GetCellText2(row, column);
				if (formatted)
				{
					text = GetCellNote(row, column);
				}
				else
				{
					text = value as string;
				}
				if (text != null)
				{
					OverflowItem item = new OverflowItem();
					item.Text = text;
					item.Row = row;
					item.Column = column;
					item.AnchorColumn = entry.Start;
					if (!string.IsNullOrEmpty(secondaryText))
					{
						item.SecondaryText = secondaryText;
					}
					int valueId = Pivots.GetValueId(row, column);
					if (Book.RichValues.Contains(valueId))
					{
						item.Value = Book.RichValues.Get(valueId);
					}
					else if (inCenterBlock || !(value is double) || Book.FitMode == NumbersFitMode.Overflow)
					{
						// The stored value is read again through GetCellValue instead of reusing
						// value.
						item.Value = GetCellValue(row, column);
					}
					else
					{
						item.Value = text;
					}
					if (index > 0)
					{
						item.StartColumn = block.Content[index - 1].End;
					}
					if (entry.Length == 1 && (index == block.Content.Count - 1 || entry.End != block.Content[index + 1].Start))
					{
						handled = true;
						if (index == block.Content.Count - 1)
						{
							item.EndColumn = 16383;
						}
						else
						{
							item.EndColumn = block.Content[index + 1].Start - 1;
						}
					}
					else
					{
						item.EndColumn = item.AnchorColumn;
					}
					items.Add(item);
				}
				// Rotated items follow the same rotation range, text choice and span rules as in
				// CollectLeftOverflow.
				CellStyle style = styles.GetValue(row, column);
				if (style == null || style.Alignment == null || (!(style.Alignment.Rotation > 0.0) || !(style.Alignment.Rotation < 90.0)) && (!(style.Alignment.Rotation > 90.0) || !(style.Alignment.Rotation < 180.0)))
				{
					continue;
				}
				bool overflow = Book.FitMode == NumbersFitMode.Overflow;
				text = ((!overflow || !(value is double)) ? (value as string) : Book.GetFormatter(Tables.GetStyle(row, column).NumberFormat).Format(GetCellValue(row, column)));
				if (text == null)
				{
					continue;
				}
				OverflowItem rotated = new OverflowItem();
				rotated.Text = text;
				rotated.Row = row;
				rotated.Column = column;
				rotated.AnchorColumn = position;
				rotated.Style = style;
				rotated.Font = style.Font;
				rotated.IsExtended = true;
				if (style.Alignment != null)
				{
					AlignmentFormat alignment = style.Alignment;
					HorizontalAlignment horizontal = HorizontalAlignment.Left;
					VerticalAlignment vertical = VerticalAlignment.Bottom;
					switch (alignment.Horizontal)
					{
					case HorizontalAlignment.General:
						if (alignment.Rotation > 0.0 && alignment.Rotation < 90.0)
						{
							horizontal = HorizontalAlignment.Left;
						}
						else
						{
							horizontal = HorizontalAlignment.Right;
						}
						break;
					case HorizontalAlignment.Left:
					case HorizontalAlignment.Distributed:
						horizontal = HorizontalAlignment.Left;
						break;
					case HorizontalAlignment.Center:
					case HorizontalAlignment.CenterContinuous:
						horizontal = HorizontalAlignment.Center;
						break;
					case HorizontalAlignment.Right:
						horizontal = HorizontalAlignment.Right;
						break;
					default:
						continue;
					}
					rotated.Indent = alignment.Indent;
					rotated.Vertical = vertical;
					rotated.Horizontal = horizontal;
					rotated.StartColumn = rotated.AnchorColumn;
					rotated.EndColumn = rotated.AnchorColumn;
					if (position == entry.Start)
					{
						if (index == 0)
						{
							rotated.StartColumn = 0;
						}
						if (index > 0 && entry.Start != block.Content[index - 1].End)
						{
							rotated.StartColumn = block.Content[index - 1].End;
						}
					}
					if (position == entry.End - 1)
					{
						if (index == block.Content.Count - 1)
						{
							rotated.EndColumn = 16383;
						}
						else if (entry.End != block.Content[index + 1].Start)
						{
							rotated.EndColumn = block.Content[index + 1].Start - 1;
						}
					}
					if (horizontal == HorizontalAlignment.Left)
					{
						if (rotated.EndColumn >= rotated.AnchorColumn)
						{
							rotated.StartColumn = rotated.AnchorColumn;
						}
					}
					else if (horizontal == HorizontalAlignment.Right && rotated.StartColumn <= rotated.AnchorColumn)
					{
						rotated.EndColumn = rotated.AnchorColumn;
					}
				}
				if (!string.IsNullOrEmpty(secondaryText))
				{
					rotated.SecondaryText = secondaryText;
				}
				int rotatedId = Pivots.GetValueId(row, column);
				if (Book.RichValues.Contains(rotatedId))
				{
					rotated.Value = Book.RichValues.Get(rotatedId);
				}
				else if (overflow && value is double)
				{
					rotated.Value = value;
				}
				else
				{
					rotated.Value = text;
				}
				rotatedItems.Add(rotated);
			}
		}

		/// <summary>
		/// blocked starts from Pivots.GetOccupiedCells. Tag 10 is then set on the ranges from
		/// Pivots.GetBlockedRanges, on every cell in CellFormats.Store.Map, on cells whose
		/// CellComment has items or attachments, and on every cell in Filters.Store.Map.
		/// </summary>
		private void BuildOverflowRegions(bool flag, int row, int rowCount, out IntervalSet<int> blocked, out IntervalSet<int> regions)
		{
			blocked = Pivots.GetOccupiedCells();
			regions = new IntervalSet<int>(0, true);
			foreach (CellRange range in Pivots.GetBlockedRanges(flag))
			{
				blocked.Set(range, 10);
			}
			if (!CellFormats.Store.Map.IsEmpty)
			{
				CellRange3 formatted = CellFormats.Store.Map.ToRangeSet();
				blocked.SetAll(formatted, 10);
			}
			if (!Charts2.Store.Map.IsEmpty)
			{
				CellRange3 commented = new CellRange3();
				foreach (ValuedRange<int> block in Charts2.Store.Map)
				{
					foreach (PositionEntry<int> entry in block.Content)
					{
						CellComment comment = Charts2.Store.GetItem(entry.Value);
						// Comments with no items and no attachments do not block.
						if (comment != null && ((comment.Items != null && comment.Items.Count > 0) || (comment.Attachments != null && comment.Attachments.Count > 0)))
						{
							commented.Add(new CellRange(block.Start, entry.Start, block.Length, entry.Length));
						}
					}
				}
				if (!commented.IsEmpty)
				{
					blocked.SetAll(commented, 10);
				}
			}
			if (!Filters.Store.Map.IsEmpty)
			{
				CellRange3 filtered = Filters.Store.Map.ToRangeSet();
				blocked.SetAll(filtered, 10);
			}
			// regions keeps blocked cut to the row and column runs, with columns shifted so the
			// runs sit side by side from 0. Example: column runs 0-4 and 10-11 map sheet column 10
			// to position 5. Rows are not shifted.
			IList<IndexRange> rowRanges = ColumnSpans.GetRanges(row, rowCount, false).ToList();
			List<IndexRange> columnRanges = RowSpans.GetRanges(0, Pivots.GetColumnCount(), false).ToList();
			int offset = 0;
			foreach (IndexRange columnRange in columnRanges)
			{
				foreach (IndexRange rowRange in rowRanges)
				{
					IntervalSet<int> part = blocked.Clone();
					part.IntersectWith(new CellRange(rowRange.Start, columnRange.Start, rowRange.Length, columnRange.Length));
					if (!part.IsEmpty)
					{
						part.Offset(0, offset - columnRange.Start);
						regions.AddAll(part);
					}
				}
				offset += columnRange.Length;
			}
			regions.Compact();
		}

		/// <summary>
		/// Unions the cell sets of every computed style whose horizontal alignment is
		/// CenterContinuous. Null styles, missing alignments and null sets are skipped, so the
		/// result is empty when no style qualifies.
		/// </summary>
		private static CellRange3 GetCenterContinuousBlocks(RangeMap<CellStyle> styles)
		{
			KeyValuePair<CellStyle, CellRange3>[] entries = styles.GetEntries();
			CellRange3 result = new CellRange3();
			KeyValuePair<CellStyle, CellRange3>[] array = entries;
			for (int i = 0; i < array.Length; i++)
			{
				KeyValuePair<CellStyle, CellRange3> pair = array[i];
				CellStyle style = pair.Key;
				if (style == null)
				{
					continue;
				}
				AlignmentFormat alignment = style.Alignment;
				if (alignment != null && alignment.Horizontal == HorizontalAlignment.CenterContinuous)
				{
					CellRange3 cells = pair.Value;
					if (cells != null)
					{
						result.AddAll(cells);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns one rectangle for each pair of a row run and a column run inside range, all held
		/// in a single CellRange3. Example: two row runs and three column runs give six rectangles.
		/// </summary>
		private CellRange3 BuildSpanMask(CellRange range)
		{
			CellRange3 result = new CellRange3();
			List<IndexRange> rowRanges = ColumnSpans.GetRanges(range.Row, range.RowSpan, false).ToList();
			IList<IndexRange> columnRanges = RowSpans.GetRanges(range.Column, range.ColumnSpan, false).ToList();
			foreach (IndexRange rowRange in rowRanges)
			{
				foreach (IndexRange columnRange in columnRanges)
				{
					result.Add(new CellRange(rowRange.Start, columnRange.Start, rowRange.Length, columnRange.Length));
				}
			}
			return result;
		}
	}
}
