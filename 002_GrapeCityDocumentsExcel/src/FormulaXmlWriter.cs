/*
 * Writes the formula and cached value of one spreadsheet cell as XML fragments: an <f> element
 * followed by a <v> element. The constructor walks the context's formula keys once. It records,
 * per cell range, whether a formula is written alone, as a member of a numbered shared block, or
 * as part of an array range. ResolveFormula turns a single cell into a range index code, formula
 * text and reference range. Both write methods call it first, then emit pre-encoded byte fragments
 * to a BufferedXmlWriter, and all lookups are by row and column of the sheet taken from the
 * context.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Core;
namespace GrapeCity.Documents.Excel
{
	internal class FormulaXmlWriter
	{
		/// <summary>
		/// Markup pieces are encoded to UTF-8 once in static fields, so every write reuses the same
		/// byte arrays instead of encoding strings again.
		/// </summary>
		private static readonly byte[] FormulaStart = System.Text.Encoding.UTF8.GetBytes("<f");
		private static readonly byte[] SharedType = System.Text.Encoding.UTF8.GetBytes(" t=\"shared\"");
		private static readonly byte[] ArrayType = System.Text.Encoding.UTF8.GetBytes(" t=\"array\"");
		private static readonly byte[] SharedIndexStart = System.Text.Encoding.UTF8.GetBytes(" si=\"");
		private static readonly byte[] RefStart = System.Text.Encoding.UTF8.GetBytes(" ref=\"");
		private static readonly byte[] FormulaEnd = System.Text.Encoding.UTF8.GetBytes("</f>");
		private static readonly byte[] Quote = System.Text.Encoding.UTF8.GetBytes("\"");
		private static readonly byte[] TagClose = System.Text.Encoding.UTF8.GetBytes(">");
		private static readonly byte[] ValueStart = System.Text.Encoding.UTF8.GetBytes("<v>");
		private static readonly byte[] ValueOpen = System.Text.Encoding.UTF8.GetBytes("<v");
		private static readonly byte[] ValueEnd = System.Text.Encoding.UTF8.GetBytes("</v>");
		private static readonly byte[] SelfClose = System.Text.Encoding.UTF8.GetBytes("/>");
		private static readonly byte[] PreserveSpace = System.Text.Encoding.UTF8.GetBytes(" xml:space=\"preserve\"");
		/// <summary>
		/// Number of shared blocks created so far. Each block is added to sharedRanges at the same
		/// moment, so the count is also the block's index there, and that index becomes the si
		/// attribute.
		/// </summary>
		private readonly int sharedFormulaCount;
		/// <summary>
		/// Per range, a pair whose First is a shared block index (or -1 for a formula written on
		/// its own) and whose Second is the formula key later passed to ToText.
		/// </summary>
		private readonly RangeMap<IntPair> formulaMap;
		private readonly List<CellRange5> sharedRanges;
		/// <summary>
		/// The sheet's RangeGroups, holding a list of array ranges per formula key; it may be null,
		/// and then array handling is skipped.
		/// </summary>
		private readonly System.Collections.Generic.IDictionary<int, List<CellRange5>> arrayRanges;
		private readonly QueryResult queryResult;
		private readonly IFormulaContext formulaContext;
		/// <summary>
		/// Maps an array range to (formula key, position of the range in that key's list in
		/// arrayRanges); ResolveFormula treats a negative component as the cell being in no array.
		/// </summary>
		private readonly RangeMap<(int r, int c)> arrayIndexMap = new RangeMap<(int, int)>((-1, -1), true);
		/// <summary>
		/// The casts require context to be a WorkbookContext3 whose Sheet is a Worksheet4;
		/// otherwise they throw InvalidCastException.
		/// </summary>
		public FormulaXmlWriter(IFormulaContext context, bool xlsx)
		{
			formulaMap = new RangeMap<IntPair>();
			sharedRanges = new List<CellRange5>();
			formulaContext = context;
			IWorksheet3 contextSheet = ((WorkbookContext3)context).Sheet;
			ICalcEngine calcEngine = contextSheet.Workbook.cz;
			arrayRanges = ((Worksheet4)contextSheet).RangeGroups;
			// queryResult may be null, in which case ResolveFormula skips its array override.
			queryResult = contextSheet.GetPrintSettings();
			// Keys with a table reference that is not full-column, or that is also full-row,
			// become single or shared formulas; every other key, including one with no table
			// reference, is checked for array ranges.
			foreach (KeyValuePair<int, CalcOperand> current in context.ColumnIndexes.ay())
			{
				ITableReference table = calcEngine.GetTableReference(current.Key);
				if (table != null && (!table.IsFullColumn || table.IsFullRow))
				{
					CalcOperand value = current.Value;
					for (int i = 0; i < value.i; i++)
					{
						CellRun run = value[i];
						for (int j = 0; j < run.e.SpanCount; j++)
						{
							IndexSpan span = run.e[j];
							// Entries are mapped with First = -1 when xlsx is false, when the
							// range is 1 by 1, or when the table has no data, so ResolveFormula
							// gives each of their cells its own formula text.
							if (!xlsx || ((run.d <= 1 && span.c <= 1) || !table.HasData))
							{
								formulaMap.ac(new CellRange5(span.iux, run.ivk, span.c, run.d), new IntPair
								{
									First = -1,
									Second = current.Key
								});
								continue;
							}
							// Longer spans are cut along span.c into blocks of at most 64,
							// rounding up: span.iux 10 and span.c 150 give num 3, with blocks
							// starting at 10, 74 and 138 and lengths 64, 64 and 22.
							int num = (span.c + 64 - 1) / 64;
							for (int k = 0; k < num; k++)
							{
								int num2 = span.iux + 64 * k;
								int num3 = 64;
								// Only the last block takes the remainder, so the block lengths
								// always add up to span.c.
								if (k == num - 1)
								{
									num3 = span.iux + span.c - num2;
								}
								CellRange5 sharedRange = new CellRange5(num2, run.ivk, num3, run.d);
								sharedRanges.Add(sharedRange);
								formulaMap.ac(sharedRange, new IntPair
								{
									First = sharedFormulaCount,
									Second = current.Key
								});
								sharedFormulaCount++;
							}
						}
					}
				}
				else
				{
					// Each array range of the key is recorded with its list position, so
					// ResolveFormula can index straight back into arrayRanges[key][position].
					int num4 = current.Key;
					if (arrayRanges != null && arrayRanges.ContainsKey(num4))
					{
						List<CellRange5> list = arrayRanges[num4];
						int num5 = 0;
						int count = list.Count;
						while (num5 < count)
						{
							CellRange5 arrayRange = list[num5];
							arrayIndexMap.ac(arrayRange, (num4, num5));
							num5++;
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns rangeIndex -2 with a range for array formulas, a block index for shared cells,
		/// and -1 otherwise; formula is null for cells whose text belongs to a block or array
		/// anchor.
		/// </summary>
		public void ResolveFormula(int row, int col, out int rangeIndex, out string formula, out CellRange5 range)
		{
			IntPair entry;
			// Array membership is checked first and returns early, so array cells skip both the
			// shared lookup and the queryResult override below.
			if (arrayRanges != null)
			{
				(int, int) tuple = arrayIndexMap.c(row, col);
				int item = tuple.Item1;
				int item2 = tuple.Item2;
				if (item >= 0 && item2 >= 0)
				{
					CellRange5 arrayRange = arrayRanges[item][item2];
					// Only the top-left cell of an array range carries the formula and ref; every
					// other cell in it gets rangeIndex -1 and a null formula, so no <f> is written
					// for it.
					if (row == arrayRange.StartRow && col == arrayRange.StartColumn)
					{
						rangeIndex = -2;
						range = arrayRange;
						formula = formulaContext.ToText(item, row, col, false, OutputFormat.File, true, false);
						return;
					}
					rangeIndex = -1;
					formula = null;
					range = default(CellRange5);
					return;
				}
			}
			entry = formulaMap.c(row, col);
			// The bounds check rejects a First of -1 as well as any index past the shared blocks.
			if (entry.First >= 0 && entry.First < sharedRanges.Count)
			{
				range = sharedRanges[entry.First];
				// The first cell of a shared block gets the text and block range; other cells keep
				// only the block index and are written as a self-closing shared reference.
				if (row == range.Row && col == range.Column)
				{
					formula = formulaContext.ToText(entry.Second, row, col, false, OutputFormat.File, true, false);
				}
				else
				{
					formula = null;
					range = default(CellRange5);
				}
				rangeIndex = entry.First;
			}
			else
			{
				// Unshared cells get their own formula text and no range.
				formula = formulaContext.ToText(entry.Second, row, col, false, OutputFormat.File, true, false);
				range = default(CellRange5);
				rangeIndex = -1;
			}
			// A hit in queryResult turns the cell into an array formula over
			// queryResult.Entries[value]. It also fills in text that a non-anchor shared cell had
			// left null.
			if (queryResult != null)
			{
				bool found = false;
				int value = queryResult.Counts.b(row, col, out found);
				if (found)
				{
					if (string.IsNullOrEmpty(formula))
					{
						formula = formulaContext.ToText(entry.Second, row, col, false, OutputFormat.File, true, false);
					}
					range = queryResult.Entries[value];
					rangeIndex = -2;
				}
			}
		}
		/// <summary>
		/// Writes the same output as WriteCellFormula with three differences. The &lt;f&gt; element
		/// is also skipped when sheet.BoolCells.a returns true. Connect and Blocked errors become
		/// the Value error too. User-defined values whose lookup is ItemProperties write the Value
		/// error.
		/// </summary>
		public void WriteCellFormulaChecked(int row, int col, CellValue3 value, Worksheet2 sheet, SpreadsheetDocument document, BufferedXmlWriter writer, bool xlsx)
		{
			ResolveFormula(row, col, out var rangeIndex, out var formula, out var range);
			if (!xlsx && !sheet.BoolCells.a(row, col, false))
			{
				if (formula != null)
				{
					// TextDecoder.Escape runs first, then line breaks become \r\n, then EscapeXml.
					formula = TextDecoder.Escape(formula);
					formula = EscapeXml(formula.Replace("\n", "\r\n"));
					if (rangeIndex >= 0)
					{
						// Rows are written 1-based with an inclusive end, so Row 4 with RowCount 2
						// gives rows 5 and 6; a 1-by-1 block still gets the start:end form.
						string str = VisibilityConverter.ColumnLetters(range.Column)
							+ (range.Row + 1).ToString(FormatContext.e)
							+ ":"
							+ VisibilityConverter.ColumnLetters(range.Column + range.ColumnCount - 1)
							+ (range.Row + range.RowCount).ToString(FormatContext.e);
						writer.WriteBytes(FormulaStart);
						writer.WriteBytes(SharedType);
						writer.WriteBytes(SharedIndexStart);
						writer.WriteString(rangeIndex.ToString(FormatContext.e));
						writer.WriteBytes(Quote);
						writer.WriteBytes(RefStart);
						writer.WriteString(str);
						writer.WriteBytes(Quote);
						writer.WriteBytes(TagClose);
						writer.WriteString(formula);
						writer.WriteBytes(FormulaEnd);
					}
					else if (rangeIndex == -2)
					{
						// Array formulas carry no si attribute and use FormatRangeReference, so a
						// single-cell array ref has no colon.
						writer.WriteBytes(FormulaStart);
						writer.WriteBytes(ArrayType);
						writer.WriteBytes(RefStart);
						writer.WriteString(FormatRangeReference(range));
						writer.WriteBytes(Quote);
						writer.WriteBytes(TagClose);
						writer.WriteString(formula);
						writer.WriteBytes(FormulaEnd);
					}
					else
					{
						// A plain formula is written as <f>text</f> with no attributes.
						writer.WriteBytes(FormulaStart);
						writer.WriteBytes(TagClose);
						writer.WriteString(formula);
						writer.WriteBytes(FormulaEnd);
					}
				}
				else if (rangeIndex >= 0)
				{
					// A shared cell that is not the block's first cell only points at the block
					// through si, with no formula text.
					writer.WriteBytes(FormulaStart);
					writer.WriteBytes(SharedType);
					writer.WriteBytes(SharedIndexStart);
					writer.WriteString(rangeIndex.ToString(FormatContext.e));
					writer.WriteBytes(Quote);
					writer.WriteBytes(SelfClose);
				}
			}
			// The cached value is written only for the Valid or Interative state; in any other
			// state the cell gets at most its <f> element.
			if (value.State == CalcState.Valid || value.State == CalcState.Interative)
			{
				if (value.ValueKind == CellValueType2.Array)
				{
					// An array result is replaced by what sheet.ChartObjects.GetFormulaCell
					// returns for this cell, and the switch below uses that value's kind.
					value = sheet.ChartObjects.GetFormulaCell(row, col, true, false);
				}
				switch (value.ValueKind)
				{
				case CellValueType2.Number:
					writer.WriteBytes(ValueStart);
					writer.WriteString(value.GetNumber().ToString(FormatContext.e));
					writer.WriteBytes(ValueEnd);
					break;
				case CellValueType2.Logical:
					writer.WriteBytes(ValueStart);
					writer.WriteString((value.GetLogical() ? "1" : "0"));
					writer.WriteBytes(ValueEnd);
					break;
				case CellValueType2.Text:
				{
					writer.WriteBytes(ValueOpen);
					// Text passes through document.CellMap.fd and TextDecoder.Escape before the
					// space check, so NeedsSpacePreserve sees the spacing that is actually
					// written.
					string str2 = document.CellMap.fd(value.GetText());
					str2 = TextDecoder.Escape(str2);
					if (VisibilityConverter.NeedsSpacePreserve(str2))
					{
						writer.WriteBytes(PreserveSpace);
					}
					writer.WriteBytes(TagClose);
					writer.WriteString(EscapeXml(str2));
					writer.WriteBytes(ValueEnd);
					break;
				}
				case CellValueType2.Error:
				{
					writer.WriteBytes(ValueStart);
					CalcError errCode = value.GetError();
					// These four error codes are written as the Value error text instead of their
					// own.
					if (errCode == CalcError.Spill || errCode == CalcError.Calc || errCode == CalcError.Connect || errCode == CalcError.Blocked)
					{
						errCode = CalcError.Value;
					}
					writer.WriteString(CalcErrors.GetErrorText(errCode));
					writer.WriteBytes(ValueEnd);
					break;
				}
				case CellValueType2.UserDefined:
				{
					// Any other user-defined value writes no <v> at all.
					if (sheet.Book.CellMap.fe(value.GetUserDefined()) is ItemProperties)
					{
						writer.WriteBytes(ValueStart);
						writer.WriteString(CalcErrors.GetErrorText(CalcError.Value));
						writer.WriteBytes(ValueEnd);
					}
					break;
				}
				}
			}
		}
		/// <summary>
		/// A single cell gives only its start reference; larger ranges give start:end, with the end
		/// column at Column + ColumnCount - 1 and rows 1-based.
		/// </summary>
		private static string FormatRangeReference(CellRange5 m)
		{
			if (m.RowCount == 1 && m.ColumnCount == 1)
			{
				return VisibilityConverter.ColumnLetters(m.Column) + (m.Row + 1).ToString(FormatContext.e);
			}
			return VisibilityConverter.ColumnLetters(m.Column)
				+ (m.Row + 1).ToString(FormatContext.e)
				+ ":"
				+ VisibilityConverter.ColumnLetters(m.Column + m.ColumnCount - 1)
				+ (m.Row + m.RowCount).ToString(FormatContext.e);
		}
		/// <summary>
		/// Ampersands are replaced first so the &amp;gt; and &amp;lt; added next are not escaped
		/// again: "a&lt;b" becomes "a&amp;lt;b", whereas replacing &amp; last would give
		/// "a&amp;amp;lt;b".
		/// </summary>
		private string EscapeXml(string text)
		{
			return text.Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;");
		}
		/// <summary>
		/// Writes the &lt;f&gt; element only when xlsx is false, then the cached value. Spill and
		/// Calc errors become the Value error, and user-defined values write nothing.
		/// </summary>
		public void WriteCellFormula(int row, int col, CellValue3 value, Worksheet2 sheet, SpreadsheetDocument document, BufferedXmlWriter writer, bool xlsx)
		{
			ResolveFormula(row, col, out var rangeIndex, out var formula, out var range);
			if (!xlsx && formula != null)
			{
				formula = TextDecoder.Escape(formula);
				formula = EscapeXml(formula.Replace("\n", "\r\n"));
				if (rangeIndex >= 0)
				{
					string str = VisibilityConverter.ColumnLetters(range.Column)
						+ (range.Row + 1).ToString(FormatContext.e)
						+ ":"
						+ VisibilityConverter.ColumnLetters(range.Column + range.ColumnCount - 1)
						+ (range.Row + range.RowCount).ToString(FormatContext.e);
					writer.WriteBytes(FormulaStart);
					writer.WriteBytes(SharedType);
					writer.WriteBytes(SharedIndexStart);
					writer.WriteString(rangeIndex.ToString(FormatContext.e));
					writer.WriteBytes(Quote);
					writer.WriteBytes(RefStart);
					writer.WriteString(str);
					writer.WriteBytes(Quote);
					writer.WriteBytes(TagClose);
					writer.WriteString(formula);
					writer.WriteBytes(FormulaEnd);
				}
				else if (rangeIndex == -2)
				{
					// Unlike WriteCellFormulaChecked, the array ref here always has the start:end
					// form, even for a single cell.
					string arText = VisibilityConverter.ColumnLetters(range.Column)
					                + (range.Row + 1).ToString(FormatContext.e)
					                + ":"
					                + VisibilityConverter.ColumnLetters(range.Column + range.ColumnCount - 1)
					                + (range.Row + range.RowCount).ToString(FormatContext.e);
					writer.WriteBytes(FormulaStart);
					writer.WriteBytes(ArrayType);
					writer.WriteBytes(RefStart);
					writer.WriteString(arText);
					writer.WriteBytes(Quote);
					writer.WriteBytes(TagClose);
					writer.WriteString(formula);
					writer.WriteBytes(FormulaEnd);
				}
				else
				{
					writer.WriteBytes(FormulaStart);
					writer.WriteBytes(TagClose);
					writer.WriteString(formula);
					writer.WriteBytes(FormulaEnd);
				}
			}
			else if (!xlsx && rangeIndex >= 0)
			{
				writer.WriteBytes(FormulaStart);
				writer.WriteBytes(SharedType);
				writer.WriteBytes(SharedIndexStart);
				writer.WriteString(rangeIndex.ToString(FormatContext.e));
				writer.WriteBytes(Quote);
				writer.WriteBytes(SelfClose);
			}
			if (value.State != CalcState.Valid && value.State != CalcState.Interative)
			{
				return;
			}
			if (value.ValueKind == CellValueType2.Array)
			{
				value = sheet.ChartObjects.GetFormulaCell(row, col, true, false);
			}
			switch (value.ValueKind)
			{
			case CellValueType2.Number:
				writer.WriteBytes(ValueStart);
				writer.WriteString(value.GetNumber().ToString(FormatContext.e));
				writer.WriteBytes(ValueEnd);
				break;
			case CellValueType2.Logical:
				writer.WriteBytes(ValueStart);
				writer.WriteString((value.GetLogical() ? "1" : "0"));
				writer.WriteBytes(ValueEnd);
				break;
			case CellValueType2.Text:
			{
				writer.WriteBytes(ValueOpen);
				string str2 = document.CellMap.fd(value.GetText());
				str2 = TextDecoder.Escape(str2);
				if (VisibilityConverter.NeedsSpacePreserve(str2))
				{
					writer.WriteBytes(PreserveSpace);
				}
				writer.WriteBytes(TagClose);
				writer.WriteString(EscapeXml(str2));
				writer.WriteBytes(ValueEnd);
				break;
			}
			case CellValueType2.Error:
			{
				writer.WriteBytes(ValueStart);
				CalcError errCode = value.GetError();
				if (errCode == CalcError.Spill || errCode == CalcError.Calc)
				{
					errCode = CalcError.Value;
				}
				writer.WriteString(CalcErrors.GetErrorText(errCode));
				writer.WriteBytes(ValueEnd);
				break;
			}
			}
		}
	}
}
