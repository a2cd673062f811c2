/*
 * Reads spreadsheet JSON into the worksheet model: filter conditions, sort order, selections,
 * default sizes, header tables and the contents of each cell. ReadSheetData, ReadRowData and
 * ReadDataRows walk row and column keys and pass each cell object to ReadCellData. ReadCellData
 * collects the cell's value, formula, array info, style, tag and links, then acts when the object
 * closes: plain values go through WriteCellValue, and formula cells go through ApplyFormula,
 * ApplyArrayFormula or ApplyFormulaToRange. Instance state is shared across calls: ExtraValues,
 * referenceCache, deferredItemsC, arrayFormulaKinds, chartSource and importOptions. ReadSheetData
 * assigns a new ExtraValues before any cell is read.
 */
using GrapeCity.Documents.Excel.Resources;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Drawing;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel
{
	internal partial class SheetSerializer
	{
		/// <summary>
		/// Maps an integer code to a ComparisonOperator: 0 Equal, 1 NotEqual, 2 GreaterThan, 3
		/// GreaterThanOrEqual, 4 LessThan, 5 LessThanOrEqual. Any other code falls through to the
		/// Equal default set before the switch.
		/// </summary>
		internal static ComparisonOperator ToComparisonOperator(int value)
		{
			ComparisonOperator result = ComparisonOperator.Equal;
			switch (value)
			{
				case 0:
					result = ComparisonOperator.Equal;
					break;
				case 2:
					result = ComparisonOperator.GreaterThan;
					break;
				case 3:
					result = ComparisonOperator.GreaterThanOrEqual;
					break;
				case 4:
					result = ComparisonOperator.LessThan;
					break;
				case 5:
					result = ComparisonOperator.LessThanOrEqual;
					break;
				case 1:
					result = ComparisonOperator.NotEqual;
					break;
			}
			return result;
		}

		/// <summary>
		/// Uses the same codes as ToComparisonOperator but mirrors the direction of the ordering
		/// operators, so 2 gives LessThan and 4 gives GreaterThan. Equal and NotEqual are
		/// unchanged, and unknown codes give Equal.
		/// </summary>
		internal static ComparisonOperator ToReversedComparisonOperator(int value)
		{
			ComparisonOperator result = ComparisonOperator.Equal;
			switch (value)
			{
				case 0:
					result = ComparisonOperator.Equal;
					break;
				case 2:
					result = ComparisonOperator.LessThan;
					break;
				case 3:
					result = ComparisonOperator.LessThanOrEqual;
					break;
				case 4:
					result = ComparisonOperator.GreaterThan;
					break;
				case 5:
					result = ComparisonOperator.GreaterThanOrEqual;
					break;
				case 1:
					result = ComparisonOperator.NotEqual;
					break;
			}
			return result;
		}

		/// <summary>
		/// Reads only the "index" and "ascending" properties of a sort object into the ref
		/// arguments and leaves them unchanged if absent. The loop ends at the EndObject seen while
		/// nz equals the value saved on entry.
		/// </summary>
		internal static void ReadSortOrder(JsonTokenReader reader, ref bool ascending, ref int sortOn)
		{
			int Depth = reader.nz;
			while (reader.abq())
			{
				if (reader.nw == JsonTokenType2.EndObject && Depth == reader.nz)
				{
					break;
				}
				if (reader.nw == JsonTokenType2.PropertyName)
				{
					string name;
					if ((name = (reader.nx as string)) != null)
					{
						if (name == "index")
						{
							// abq is called once before nx is converted, so the value read is nx
							// as it stands after that call, not the property name.
							reader.abq();
							sortOn = Convert.ToInt32(reader.nx);
							continue;
						}
						if (name == "ascending")
						{
							reader.abq();
							ascending = !Convert.ToBoolean(reader.nx);
							continue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends every Integer token up to the EndArray that matches the entry nz value. Tokens
		/// of any other type are skipped rather than rejected, and an empty array leaves the list
		/// unchanged.
		/// </summary>
		internal static void ReadIntegerList(JsonTokenReader reader, List<int> listUI)
		{
			int Depth = reader.nz;
			while (reader.abq())
			{
				if (reader.nw == JsonTokenType2.EndArray && Depth == reader.nz)
				{
					break;
				}
				if (reader.nw == JsonTokenType2.Integer)
				{
					// Conversion goes through FormatContext.e rather than the current culture.
					listUI.Add(Convert.ToInt32(reader.nx, FormatContext.e));
				}
			}
		}

		/// <summary>
		/// Builds one RowBatch for each object in the array and adds it to the list before its
		/// properties are read, so a group with no recognised properties still appears. "index" is
		/// stored in RowCount, and "conditions" is handed to ReadConditionList.
		/// </summary>
		internal static void ReadConditionGroups(JsonTokenReader reader, List<RowBatch> listUI)
		{
			int Depth = reader.nz;
			while (reader.abq())
			{
				if (reader.nw == JsonTokenType2.EndArray && Depth == reader.nz)
				{
					break;
				}
				if (reader.nw == JsonTokenType2.StartObject)
				{
					int StartDepth = reader.nz;
					RowBatch item = new RowBatch();
					listUI.Add(item);
					// The inner loop stops at the EndObject matching StartDepth. Without this, it
					// would consume the enclosing array's tokens.
					while (reader.abq() && (reader.nw != JsonTokenType2.EndObject || StartDepth != reader.nz))
					{
						if (reader.nw == JsonTokenType2.PropertyName)
						{
							string name;
							if ((name = (reader.nx as string)) != null)
							{
								if (name == "index")
								{
									reader.abq();
									item.RowCount = Convert.ToInt32(reader.nx, FormatContext.e);
									continue;
								}
								if (name == "conditions")
								{
									reader.abq();
									ReadConditionList(item, reader);
									continue;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each object in the conditions array becomes its own dictionary, filled by
		/// StyleConverter3.ReadPropertiesInto and appended to item.Rows in array order. Non-object
		/// entries are ignored.
		/// </summary>
		internal static void ReadConditionList(RowBatch item, JsonTokenReader reader)
		{
			int Depth = reader.nz;
			while (reader.abq())
			{
				if (reader.nw == JsonTokenType2.EndArray && Depth == reader.nz)
				{
					break;
				}
				if (reader.nw == JsonTokenType2.StartObject)
				{
					Dictionary<string, object> Condition = new Dictionary<string, object>();
					StyleConverter3.ReadPropertiesInto(Condition, reader);
					item.Rows.Add(Condition);
				}
			}
		}

		/// <summary>
		/// Returns true when every condition that has a "conType" key has conType 1 or 2 and a
		/// compareType of 0. Conditions without conType are not checked, and an empty list returns
		/// true. A null list is logged and raised as ArgumentException.
		/// </summary>
		internal static bool ValidateConditions(List<Dictionary<string, object>> items)
		{
			if (items != null)
			{
				foreach (Dictionary<string, object> item in items)
				{
					// The -1 initial value is overwritten by TryGetValue, so it is never used for
					// the test.
					object type = -1;
					if (item.TryGetValue("conType", out type))
					{
						int conType = Convert.ToInt32(type);
						// Example: conType 2 with compareType 0 passes. conType 3, or conType 1
						// with compareType 1, returns false at once, and the remaining items are
						// not checked.
						if ((conType != 1 && conType != 2) || Convert.ToInt32(item["compareType"]) != 0)
						{
							return false;
						}
					}
				}
				return true;
			}
			string errmsg = GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionNullArgument;
			LoggerExtensions.LogError(logger, errmsg, Array.Empty<object>());
			throw new ArgumentException(errmsg);
		}

		/// <summary>
		/// Merges the condition dictionaries into the column's values filter and creates a
		/// ValuesFilter first if the column has none. Keys are applied in enumeration order, so a
		/// later "ignoreBlank" overwrites IncludeBlanks set by an earlier blank "expected".
		/// </summary>
		internal static void ApplyFilterOptions(FilterColumn column, List<Dictionary<string, object>> conditions)
		{
			if (column.Filter == null)
			{
				column.Filter = new ValuesFilter();
			}
			ValuesFilter valuesFilter = column.Filter as ValuesFilter;
			foreach (Dictionary<string, object> dictionary in conditions)
			{
				foreach (KeyValuePair<string, object> keyValuePair in dictionary)
				{
					string key;
					if ((key = keyValuePair.Key) != null)
					{
						if (key == "expected")
						{
							object expected;
							// A whitespace-only string such as "  " is not added to Values. It
							// turns on IncludeBlanks, so blanks are matched instead of a literal
							// blank value.
							if ((expected = keyValuePair.Value) is string && string.IsNullOrWhiteSpace(expected.ToString()))
							{
								valuesFilter.IncludeBlanks = true;
							}
							else
							{
								// Non-string values and non-blank strings are added as they are,
								// duplicates included.
								valuesFilter.Values.Add(keyValuePair.Value);
							}
							continue;
						}
						if (key == "ignoreBlank")
						{
							valuesFilter.IncludeBlanks = Convert.ToBoolean(keyValuePair.Value);
							continue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Turns a text-match type into wildcard text plus an operator. For text "abc": type 2
		/// gives "abc*", type 4 gives "*abc", and type 6 gives "*abc*", all with Equal. Types 3, 5
		/// and 7 give the same text with NotEqual, and type 1 keeps "abc" with NotEqual. Other
		/// types leave the text unchanged with Equal.
		/// </summary>
		internal static ComparisonOperator ResolveTextCriteria(ref string text, int type)
		{
			ComparisonOperator result = ComparisonOperator.Equal;
			if (type == 5)
			{
				result = ComparisonOperator.NotEqual;
				text = "*" + text;
			}
			else if (type == 4)
			{
				text = "*" + text;
			}
			// The three if-chains are independent, but each type matches at most one branch, so
			// text is wrapped at most once.
			if (type == 3)
			{
				result = ComparisonOperator.NotEqual;
				text = text + "*";
			}
			else if (type == 2)
			{
				text = text + "*";
			}
			if (type == 7)
			{
				result = ComparisonOperator.NotEqual;
				text = "*" + text + "*";
			}
			else if (type == 6)
			{
				text = "*" + text + "*";
			}
			if (type == 1)
			{
				result = ComparisonOperator.NotEqual;
			}
			return result;
		}

		/// <summary>
		/// Reads row height and column width into the out values, which stay 0.0 when absent. It
		/// writes two other size properties directly onto the sheet, and unrecognised properties
		/// are skipped.
		/// </summary>
		private void ReadSheetSizes(Worksheet2 sheet, JsonTokenReader reader, out double rowHeight, out double colWidth)
		{
			rowHeight = 0.0;
			colWidth = 0.0;
			int Depth = reader.nz;
			while (reader.abq() && (reader.nw != JsonTokenType2.EndObject || Depth != reader.nz))
			{
				if (reader.nw == JsonTokenType2.PropertyName)
				{
					string name;
					if ((name = (reader.nx as string)) != null)
					{
						if (name == "rowHeight")
						{
							reader.abq();
							rowHeight = Convert.ToDouble(reader.nx, FormatContext.e);
							continue;
						}
						if (name == "colWidth")
						{
							reader.abq();
							colWidth = Convert.ToDouble(reader.nx, FormatContext.e);
							continue;
						}
						if (name == "rowHeaderColWidth")
						{
							reader.abq();
							sheet.DefaultRowHeight = Convert.ToDouble(reader.nx, FormatContext.e);
							continue;
						}
						if (name == "colHeaderRowHeight")
						{
							reader.abq();
							sheet.BaseRowHeight = Convert.ToDouble(reader.nx, FormatContext.e);
							continue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills the sheet's selection from a selection object. Ranges come either from an array,
		/// which ends the loop, or from any unrecognised property, each parsed as a single range.
		/// success is set, and the selection is replaced, only when at least one range was read;
		/// otherwise the sheet's selection is left as it was.
		/// </summary>
		private void ReadSelection(Worksheet2 sheet, JsonTokenReader reader, out bool success)
		{
			success = false;
			int activeSelectedRangeIndex = 0;
			List<CellRange5> selectedRanges = new List<CellRange5>();
			int Depth = reader.nz;
			while (reader.abq() && (reader.nw != JsonTokenType2.EndObject || Depth != reader.nz))
			{
				// Once a range array has been read, the loop breaks without reading the rest of
				// the object.
				if (reader.nw == JsonTokenType2.StartArray)
				{
					this.ReadCellRanges(reader, selectedRanges);
					break;
				}
				if (reader.nw == JsonTokenType2.PropertyName)
				{
					string name;
					if ((name = (reader.nx as string)) != null)
					{
						if (name == "length")
						{
							continue;
						}
						if (name == "selectionPolicy")
						{
							reader.abq();
							sheet.Selection.RangeType = (SelectionType)Convert.ToInt32(reader.nx);
							continue;
						}
						if (name == "selectionUnit")
						{
							reader.abq();
							sheet.Selection.Scope = (CellScope)Convert.ToInt32(reader.nx);
							continue;
						}
						if (name == "activeSelectedRangeIndex")
						{
							reader.abq();
							activeSelectedRangeIndex = Convert.ToInt32(reader.nx);
							continue;
						}
					}
					// Reached for every property name other than the four handled above, so the
					// rest of the token stream there is parsed as a range.
					this.ReadCellRange(sheet, reader, selectedRanges);
				}
			}
			if (selectedRanges.Count > 0)
			{
				success = true;
				// The active cell is taken from the first range's top-left corner, not from the
				// range at activeSelectedRangeIndex.
				sheet.Selection.ActiveCell = new IntPoint
				{
					X = selectedRanges[0].Row,
					Y = selectedRanges[0].Column
				};
				sheet.Selection.ActiveIndex = activeSelectedRangeIndex;
				sheet.Selection.Ranges = selectedRanges;
			}
		}

		/// <summary>
		/// Collects every range object up to the next EndArray. ReadRange results that are null are
		/// dropped, so the list can be shorter than the array.
		/// </summary>
		private void ReadCellRanges(JsonTokenReader reader, List<CellRange5> selectedRanges)
		{
			while (reader.abq())
			{
				if (reader.nw == JsonTokenType2.EndArray)
				{
					break;
				}
				if (reader.nw == JsonTokenType2.StartObject)
				{
					CellRange5? range = StyleConverter3.ReadRange(reader);
					if (range != null)
					{
						selectedRanges.Add(range.Value);
					}
				}
			}
		}

		/// <summary>
		/// Adds a single range read by StyleConverter3.ReadRange and skips it when ReadRange
		/// returns null.
		/// </summary>
		private void ReadCellRange(Worksheet2 sheet, JsonTokenReader reader, List<CellRange5> selectedRanges)
		{
			CellRange5? range = StyleConverter3.ReadRange(reader);
			if (range != null)
			{
				selectedRanges.Add(range.Value);
			}
		}

		/// <summary>
		/// Builds a header table for the sheet, attached as PreviousSheet for column headers or
		/// NextSheet otherwise, and fills it from the JSON's default node, column and row styles,
		/// and data table. Then, if an outline bar position applies, it writes AutoTextIndex
		/// formulas into the empty cells of one header row or column.
		/// </summary>
		public void ReadSheetData(Worksheet2 sheet, JsonTokenReader reader, bool isColTable, List<PendingAttachment> attachments)
		{
			Worksheet2 table = new Worksheet2(isColTable ? HitTestArea.ColumnHeader : HitTestArea.RowHeader);
			if (isColTable)
			{
				sheet.PreviousSheet = table;
			}
			else
			{
				sheet.NextSheet = table;
			}
			// These dictionaries and caches are local, so style names and ranges gathered here are
			// shared only among this table's readers.
			Dictionary<string, StyleReference> namedStyles = new Dictionary<string, StyleReference>();
			Dictionary<string, CacheSet> nameRanges = new Dictionary<string, CacheSet>();
			RangeMap<string> ployCache = new RangeMap<string>();
			IList<JsonError> errors = new List<JsonError>();
			// A fresh ExtraValues makes ReadCellData store cell styles here as raw text instead of
			// resolving them. After the loop, the map is handed to table.Charts.tu.
			this.ExtraValues = new RangeMap<string>();
			int Depth = reader.nz;
			while (reader.abq() && (reader.nw != JsonTokenType2.EndObject || Depth != reader.nz))
			{
				if (reader.nw == JsonTokenType2.PropertyName)
				{
					string name;
					if ((name = (reader.nx as string)) != null)
					{
						if (name == "defaultDataNode")
						{
							table.DefaultDataNode = ReadJsonText(reader);
							continue;
						}
						if (name == "columnDataArray")
						{
							reader.abq();
							this.ReadColumnStyles(table, reader, namedStyles, nameRanges);
							continue;
						}
						if (name == "rowDataArray")
						{
							reader.abq();
							this.ReadRowStyles(table, reader, namedStyles, nameRanges);
							continue;
						}
						if (name == "dataTable")
						{
							reader.abq();
							// The false fromRange argument marks these cells as whole-sheet data
							// rather than a pasted range.
							this.ReadRowData(table, reader, namedStyles, nameRanges, ployCache, errors, attachments, false);
							continue;
						}
					}
				}
			}
			table.Charts.tu = this.ExtraValues;
			// Position rule for column headers: IntOption4 if set and non-negative, otherwise
			// IntOption1 minus one, otherwise 0. Example: IntOption4 unset and IntOption1 = 3
			// gives position 2. Row headers follow the same rule with IntOption6 and IntOption2.
			int outlineBarPosValue = -1;
			int outlineBarPosType = 0;
			if (isColTable)
			{
				// The type defaults to 1 for column tables and 2 for row tables, unless IntOption3
				// or IntOption5 overrides it. A type of 0 skips the fill entirely.
				outlineBarPosType = 1;
				if (sheet.IntOption4.HasValue)
				{
					outlineBarPosValue = sheet.IntOption4.Value;
				}
				if (outlineBarPosValue < 0)
				{
					if (sheet.IntOption1.HasValue)
					{
						outlineBarPosValue = sheet.IntOption1.Value - 1;
					}
					else
					{
						outlineBarPosValue = 0;
					}
				}
				if (sheet.IntOption3.HasValue)
				{
					outlineBarPosType = sheet.IntOption3.Value;
				}
			}
			else
			{
				outlineBarPosType = 2;
				if (sheet.IntOption6.HasValue)
				{
					outlineBarPosValue = sheet.IntOption6.Value;
				}
				if (outlineBarPosValue < 0)
				{
					if (sheet.IntOption2.HasValue)
					{
						outlineBarPosValue = sheet.IntOption2.Value - 1;
					}
					else
					{
						outlineBarPosValue = 0;
					}
				}
				if (sheet.IntOption5.HasValue)
				{
					outlineBarPosType = sheet.IntOption5.Value;
				}
			}
			if (outlineBarPosType != 0)
			{
				if (isColTable)
				{
					string key = null;
					if (outlineBarPosType == 1)
					{
						key = "AutoTextIndex(true, false)";
					}
					else
					{
						key = "AutoTextIndex(true, true)";
					}
					for (int c = 0; c < sheet.ForcedColumns.GetValueOrDefault(); c++)
					{
						// Only cells where GetCellData reports ValueFlags.None are filled, so
						// cells already read from the JSON keep their content.
						if (table.GetCellData(c, outlineBarPosValue) == ValueFlags.None)
						{
							table.SetCellText(c, outlineBarPosValue, key, false, true, default(bool?));
						}
					}
					// Return here keeps the column-table case from falling through into the
					// row-table loop below.
					return;
				}
				string key2 = null;
				if (outlineBarPosType == 1)
				{
					key2 = "AutoTextIndex(false, false)";
				}
				else
				{
					key2 = "AutoTextIndex(false, true)";
				}
				for (int r = 0; r < sheet.DefaultRowHeight2.GetValueOrDefault(); r++)
				{
					// For row tables, a null cell value is the test for emptiness, so any stored
					// value blocks the AutoTextIndex text.
					if (table.GetCellValue(outlineBarPosValue, r, false, true) == null)
					{
						table.SetCellText(outlineBarPosValue, r, key2, false, true, default(bool?));
					}
				}
			}
		}

		/// <summary>
		/// Walks a two-level object: outer property names are row indexes and inner property names
		/// are column indexes. Every token inside a row is passed to ReadCellData, which acts only
		/// on an object. The table's row and column counts grow to fit each index read.
		/// </summary>
		private void ReadRowData(Worksheet2 table, JsonTokenReader reader, Dictionary<string, StyleReference> namedStyles, Dictionary<string, CacheSet> nameRanges, RangeMap<string> ployCache, IList<JsonError> errors, List<PendingAttachment> attachments, bool fromRange)
		{
			int Depth = reader.nz;
			int key = 0;
			int key2 = 0;
			// The outer loop also stops on a Null token, so a null data table reads nothing.
			while (reader.abq() && ((reader.nw != JsonTokenType2.EndObject && reader.nw != JsonTokenType2.Null) || Depth != reader.nz))
			{
				if (reader.nw == JsonTokenType2.PropertyName)
				{
					key = Convert.ToInt32(reader.nx);
					if (key >= table.Data.RowCount)
					{
						// Example: with RowCount 5, row key 7 raises RowCount to 8, so the cell
						// fits before it is written.
						table.Data.RowCount = key + 1;
					}
					int InnerDepth = reader.nz;
					reader.abq();
					while (reader.abq() && (reader.nw != JsonTokenType2.EndObject || InnerDepth != reader.nz))
					{
						if (reader.nw == JsonTokenType2.PropertyName)
						{
							key2 = Convert.ToInt32(reader.nx);
							if (key2 >= table.Data.Columns.Count)
							{
								table.Data.ColumnCount = key2 + 1;
							}
						}
						this.ReadCellData(table, reader, namedStyles, nameRanges, ployCache, errors, key, key2, false, fromRange, attachments);
					}
				}
			}
		}

		/// <summary>
		/// Reads a block of rows into the given range, rebasing the JSON's own indexes so that the
		/// first row key lands on range.Row and the first column key on range.Column. Reading stops
		/// at the first index outside the range. Queued style assignments in deferredItemsC are
		/// then appended to formulas.
		/// </summary>
		internal void ReadDataRows(CellRange5 range, Worksheet2 sheet, JsonTokenReader reader, List<StyleRangeSelector> formulas, Dictionary<string, StyleReference> namedStyles, Dictionary<string, CacheSet> nameRanges, RangeMap<string> ployCache, List<PendingAttachment> attachments)
		{
			int Depth = reader.nz;
			int key = -1;
			int firstColumn = -1;
			int key2 = -1;
			int firstRow = -1;
			bool done = false;
			while (!done && reader.abq() && (reader.nw != JsonTokenType2.EndObject || Depth != reader.nz))
			{
				if (reader.nw == JsonTokenType2.PropertyName)
				{
					key = Convert.ToInt32(reader.nx);
					if (firstColumn == -1)
					{
						firstColumn = key;
					}
					// Example: first key 10 and range.Row 3 put key 12 at row 5. Any key that maps
					// below 0 or at or past range.EndRow ends the read.
					key = key - firstColumn + range.Row;
					if (key < 0 || key >= range.EndRow)
					{
						break;
					}
					if (key >= sheet.Data.RowCount)
					{
						sheet.Data.RowCount = key + 1;
					}
					int InnerDepth = reader.nz;
					reader.abq();
					while (reader.abq() && (reader.nw != JsonTokenType2.EndObject || InnerDepth != reader.nz))
					{
						if (reader.nw == JsonTokenType2.PropertyName)
						{
							key2 = Convert.ToInt32(reader.nx);
							if (firstRow == -1)
							{
								firstRow = key2;
							}
							// The first column key seen is the column offset for every later row.
							// A row that starts at a different column is shifted by that same
							// offset.
							key2 = key2 - firstRow + range.Column;
							if (key2 < 0 || key2 >= range.EndColumn)
							{
								// done makes the outer loop stop too, so one out-of-range column
								// ends the whole block rather than just this row.
								done = true;
								break;
							}
							if (key2 >= sheet.Data.Columns.Count)
							{
								sheet.Data.ColumnCount = key2 + 1;
							}
						}
						// normalizeAI is true and errors is null here, so formula errors from
						// pasted ranges are logged but not collected.
						this.ReadCellData(sheet, reader, namedStyles, nameRanges, ployCache, null, key, key2, true, false, attachments);
					}
				}
			}
			formulas.AddRange(this.deferredItemsC);
		}

		/// <summary>
		/// Collects one cell object's properties, then writes the cell once at the closing
		/// EndObject. Its order matters: "value", "formula" and "arrayInfo" may come in any order
		/// because nothing is written until the end. Style, tag, altText, bindingPath, hyperlink
		/// and fileGUID are applied as soon as they are read.
		/// </summary>
		private void ReadCellData(Worksheet2 sheet, JsonTokenReader reader, Dictionary<string, StyleReference> namedStyles, Dictionary<string, CacheSet> nameRanges, RangeMap<string> ployCache, IList<JsonError> errors, int i, int j, bool normalizeAI, bool fromRange, List<PendingAttachment> attachments)
		{
			if (reader.nw == JsonTokenType2.StartObject)
			{
				int depth = reader.nz;
				string formula = null;
				int arrayValueBaseRow = -1;
				object value = null;
				Dictionary<string, object> arrayInfo = new Dictionary<string, object>();
				// ployRange collects this cell's range when its style has a non-General format
				// code. It is later passed to ployCache.am and to WriteCellValue.
				CalcOperand ployRange = new CalcOperand();
				while (reader.abq())
				{
					if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
					{
						// A cell with no formula and no shared index takes the plain-value path.
						// When importOptions.ShowFormats is set, a formula cell takes this path
						// too, and its formula is not applied.
						if ((string.IsNullOrEmpty(formula) && arrayValueBaseRow < 0) || (this.importOptions != null && this.importOptions.ShowFormats))
						{
							SparklineImage imageValue = value as SparklineImage;
							if (imageValue != null)
							{
								// An image with an id is registered as an object value, and its
								// text is queued on chartSource. value is then cleared, so
								// WriteCellValue does not write the cell a second time.
								if (!string.IsNullOrEmpty(imageValue.ImageId))
								{
									int retIndex = RegisterObjectValue(sheet, value, i, j, normalizeAI, false);
									this.chartSource.QueueTextResolve(sheet, retIndex, imageValue.ImageId, imageValue.AltText);
									value = null;
								}
								else if (!string.IsNullOrEmpty(imageValue.ImageBase64Data))
								{
									value = sheet.ToImageRecord(imageValue);
								}
							}
							if (value != null)
							{
								SheetSerializer.WriteCellValue(sheet, value, ployCache, i, j, normalizeAI, ployRange);
							}
						}
						else
						{
							try
							{
								double valueN = 0.0;
								CellValueType2 valueType = CellValueType2.Empty;
								if (value != null)
								{
									if (value is long)
									{
										valueN = (long)value;
										valueType = CellValueType2.Number;
									}
									else if (value is double)
									{
										valueN = (double)value;
										valueType = CellValueType2.Number;
									}
									else if (value is string)
									{
										string valueS = (string)value;
										// ParseOADate returns -1.0 on failure; the string then
										// falls back to being stored as text.
										if (valueS.Contains("OADate"))
										{
											double outValue = StyleConverter3.ParseOADate(valueS);
											if (outValue != -1.0)
											{
												valueN = outValue;
												valueType = CellValueType2.Number;
												string formatDate = sheet.Book.Culture.cp[13];
												string formatDatetime = sheet.Book.Culture.cp[20];
												// The cell gets one of two culture formats, chosen
												// by ComparisonHelper.d on the parsed number.
												ployCache.ac(new CellRange5(i, j, 1, 1), ComparisonHelper.d(valueN, 1.0) ? formatDate : formatDatetime);
												ployCache.am(ployRange);
											}
											else
											{
												// In the formula path, text is not written to the
												// cell. Its index becomes the cached formula result
												// valueN, and its type is Text.
												valueN = this.ResolveStringIndex(sheet, valueS, i, j, normalizeAI);
												valueType = CellValueType2.Text;
											}
										}
										else
										{
											valueN = this.ResolveStringIndex(sheet, valueS, i, j, normalizeAI);
											valueType = CellValueType2.Text;
										}
									}
									else if (value is bool)
									{
										valueN = ((bool)value) ? 1.0 : 0.0;
										valueType = CellValueType2.Logical;
									}
									else if (value is CalcError)
									{
										valueN = (int)(CalcError)value;
										valueType = CellValueType2.Error;
									}
									else
									{
										SparklineImage imageValue2 = value as SparklineImage;
										if (imageValue2 != null)
										{
											if (!string.IsNullOrEmpty(imageValue2.ImageId))
											{
												// onlyAddToPlaceholder is true, so the object is
												// registered but the cell is not written. The
												// returned index is the formula's cached result.
												valueN = SheetSerializer.RegisterObjectValue(sheet, value, i, j, normalizeAI, true);
												this.chartSource.QueueStyleResolve(sheet, (int)valueN, imageValue2);
												valueType = CellValueType2.UserDefined;
											}
											else if (!string.IsNullOrEmpty(imageValue2.ImageBase64Data))
											{
												value = sheet.ToImageRecord(imageValue2);
												valueN = SheetSerializer.RegisterObjectValue(sheet, value, i, j, normalizeAI, true);
												valueType = CellValueType2.UserDefined;
											}
										}
										else
										{
											valueN = SheetSerializer.RegisterObjectValue(sheet, value, i, j, normalizeAI, true);
											valueType = CellValueType2.UserDefined;
										}
									}
								}
								// setStub is false only when importOptions.ShowNames is set.
								bool setStub = this.importOptions == null || !this.importOptions.ShowNames;
								if (arrayInfo.Count > 0)
								{
									// Missing counts default to 1, but "row" and "col" are read
									// unconditionally. If either is absent, the lookup throws and
									// is caught by the general handler below. Example: row 2, col
									// 3 with no counts gives the range (2, 3, 1, 1).
									if (!arrayInfo.ContainsKey("rowCount"))
									{
										arrayInfo.Add("rowCount", 1);
									}
									if (!arrayInfo.ContainsKey("colCount"))
									{
										arrayInfo.Add("colCount", 1);
									}
									CellRange5 arrayRange = new CellRange5(Convert.ToInt32(arrayInfo["row"]), Convert.ToInt32(arrayInfo["col"]), Convert.ToInt32(arrayInfo["rowCount"]), Convert.ToInt32(arrayInfo["colCount"]));
									bool isDynamicArray = false;
									if (arrayInfo.ContainsKey("isDynamicArray"))
									{
										isDynamicArray = Convert.ToBoolean(arrayInfo["isDynamicArray"]);
									}
									// A dynamic array whose cached result is an error is shrunk to
									// a single cell.
									if (valueType == CellValueType2.Error && isDynamicArray)
									{
										arrayRange.RowCount = 1;
										arrayRange.ColumnCount = 1;
									}
									// A shared index with no formula text means the cell reuses
									// the formula registered under arrayValueBaseRow.
									if (arrayValueBaseRow >= 0 && string.IsNullOrEmpty(formula))
									{
										this.ApplyArrayFormula(sheet, arrayValueBaseRow, valueN, valueType, arrayRange, i, j, isDynamicArray, setStub);
									}
									else
									{
										this.ApplyFormula(sheet, formula, valueN, valueType, arrayRange, i, j, normalizeAI, isDynamicArray, setStub, fromRange);
									}
									arrayInfo.Clear();
								}
								else
								{
									this.ApplyFormulaToRange(sheet, formula, arrayValueBaseRow, valueN, valueType, i, j, normalizeAI, setStub, fromRange);
								}
							}
							catch (InvalidFormulaException e)
							{
								// Only InvalidFormulaException is recorded in errors, and only
								// when a list was supplied; other exceptions are logged and the
								// cell is skipped.
								LoggerExtensions.LogWarning(logger, e, "Catch InvalidFormulaException in: sheet[" + sheet.Name + "], cell[" + i.ToString() + "," + j.ToString() + "], formula[" + formula + "].", Array.Empty<object>());
								if (errors != null)
								{
									errors.Add(new FormulaJsonError("Invalid formula", sheet.Name, i, j, formula));
								}
							}
							catch (Exception e2)
							{
								LoggerExtensions.LogWarning(logger, e2, "Catch InvalidFormulaException in: sheet[" + sheet.Name + "], cell[" + i.ToString() + "," + j.ToString() + "], formula[" + formula + "].", Array.Empty<object>());
							}
						}
						// The locals are reset before returning, so nothing carries over to the
						// next cell object.
						formula = null;
						arrayValueBaseRow = -1;
						value = null;
						return;
					}
					else if (reader.nw == JsonTokenType2.PropertyName)
					{
						string name;
						if ((name = (reader.nx as string)) != null)
						{
							if (name == "fileGUID")
							{
								string fileID = reader.abs();
								// The attachment is only queued with its cell position; it is
								// resolved by whoever owns the attachments list.
								attachments.Add(new PendingAttachment(new IntPoint(i, j), fileID));
								continue;
							}
							if (name == "value")
							{
								reader.abq();
								if (reader.nw == JsonTokenType2.StartObject || reader.nw == JsonTokenType2.StartArray)
								{
									// Object or array values go through DeserializeValue, and the
									// flag tells it which of the two it received.
									value = DeserializeValue(reader, sheet, reader.nw == JsonTokenType2.StartArray);
									continue;
								}
								value = reader.nx;
								continue;
							}
							if (name == "arrayInfo")
							{
								reader.abq();
								StyleConverter3.ReadPropertiesInto(arrayInfo, reader);
								continue;
							}
							if (name == "formula")
							{
								reader.abq();
								// An object-form formula supplies only its "si" property as
								// arrayValueBaseRow. Its other properties are skipped.
								if (reader.nw == JsonTokenType2.StartObject)
								{
									int innerDepth = reader.nz;
									while (reader.abq())
									{
										if (reader.nw == JsonTokenType2.EndObject && innerDepth == reader.nz)
										{
											break;
										}
										if (reader.nw == JsonTokenType2.PropertyName && (reader.nx as string) == "si")
										{
											reader.abq();
											arrayValueBaseRow = Convert.ToInt32(reader.nx);
										}
									}
									continue;
								}
								formula = (reader.nx as string);
								// A leading "=" is stripped, so "=SUM(A1)" is stored as "SUM(A1)".
								if (formula != null && formula.StartsWith("=", StringComparison.Ordinal))
								{
									formula = formula.Substring(1);
								}
								continue;
							}
							if (name == "style")
							{
								reader.abq();
								CellRange5 styleRange = new CellRange5(i, j, 1, 1);
								if (reader.nw == JsonTokenType2.Null)
								{
									continue;
								}
								if (reader.nw != JsonTokenType2.String)
								{
									// During ReadSheetData, ExtraValues is non-null, so object
									// styles are kept as raw JSON text for the cell instead of
									// being parsed.
									if (this.ExtraValues != null && !this.HasFilterState())
									{
										this.ExtraValues.ac(new CellRange5(i, j, 1, 1), ReadJsonText(reader));
										continue;
									}
									StyleReference cellStyle = ReadStyle(reader, new CellRange5?(new CellRange5(i, j, 1, 1)));
									// Each parsed style gets a new GUID name. If referenceCache
									// already holds an equal CellStyleKey, the existing name is
									// reused instead, which merges identical styles.
									cellStyle.name = Guid.NewGuid().ToString();
									if (this.HasFilterState())
									{
										continue;
									}
									if (cellStyle.numberFormat != null)
									{
										CalcOperand polyRng2 = new CalcOperand();
										polyRng2.o(styleRange);
										// The number format is recorded for the single-cell range
										// before deduplication, so every cell gets its own entry.
										sheet.CellTypes.e.Add(polyRng2, cellStyle.numberFormat);
									}
									string valueStr = cellStyle.name;
									StyleReference sameStyle = null;
									SheetSerializer.CellStyleKey newStyleKey = new SheetSerializer.CellStyleKey(cellStyle);
									this.referenceCache.TryGetValue(newStyleKey, out sameStyle);
									if (sameStyle != null)
									{
										valueStr = sameStyle.name;
									}
									else
									{
										cellStyle.kind = StyleTargets.CellStyle;
										// Only the first occurrence of a style key is added to
										// namedStyles and referenceCache. Later equal styles refer
										// to it by name.
										namedStyles.Add(valueStr, cellStyle);
										this.referenceCache.Add(newStyleKey, cellStyle);
									}
									if ((cellStyle.style.ndb & StyleParts.FormatCode) == StyleParts.FormatCode && !string.Equals(cellStyle.style.ndh, "General", StringComparison.OrdinalIgnoreCase))
									{
										ployRange.o(styleRange);
									}
									// The style assignment is queued in deferredItemsC rather than
									// applied now. ReadDataRows hands this queue to its caller.
									NameStyleExtensions.Add(this.deferredItemsC, sheet.Name, valueStr, new CellRange5?(styleRange), StyleTargets.CellStyle);
									continue;
								}
								// A string style that is empty is ignored, as is any style while
								// filter state is active.
								if (reader.nw != JsonTokenType2.String || string.IsNullOrEmpty(reader.nx as string))
								{
									continue;
								}
								if (this.HasFilterState())
								{
									continue;
								}
								if (this.ExtraValues != null)
								{
									this.ExtraValues.ac(new CellRange5(i, j, 1, 1), reader.nx as string);
									continue;
								}
								string styleName = reader.nx as string;
								// A named style is queued with both CellStyle and NameStyle
								// targets. The cell is also added to that name's CacheSet, so the
								// name's cells can be found later.
								NameStyleExtensions.Add(this.deferredItemsC, sheet.Name, styleName, new CellRange5?(styleRange), StyleTargets.CellStyle | StyleTargets.NameStyle);
								CacheSet nameRange2;
								if (!nameRanges.TryGetValue(styleName, out nameRange2))
								{
									nameRange2 = new CacheSet();
									nameRanges.Add(styleName, nameRange2);
								}
								nameRange2.Primary.AddRun(i, j);
								continue;
							}
							if (name == "tag")
							{
								object value2 = this.ReadTagValue(reader);
								// Tags are stored against the cell with RowOptions.e.Add.
								sheet.RowOptions.e.Add(i, j, value2);
								continue;
							}
							if (name == "altText")
							{
								object value3 = this.ReadAltText(reader);
								if (value3 == null)
								{
									continue;
								}
								// Alt text that ReadAltText returns as null, which includes any
								// object or array value, is not stored.
								sheet.ColumnOptions.e.Add(i, j, value3);
								continue;
							}
							if (name == "bindingPath")
							{
								try
								{
									reader.abq();
									string bindingPath = "";
									if (reader.nw == JsonTokenType2.StartObject)
									{
										bindingPath = ReadJsonString(reader, false);
									}
									else if (reader.nx is string)
									{
										bindingPath = (string)reader.nx;
									}
									if (!string.IsNullOrEmpty(bindingPath))
									{
										sheet.CellTexts.e.Add(i, j, bindingPath);
									}
									continue;
								}
								catch (Exception e3)
								{
									LoggerExtensions.LogDebug(logger, e3, "error reading binding path, should be a string value", Array.Empty<object>());
									int innerDepth2 = reader.nz;
									while (reader.abq())
									{
										if (reader.nw == JsonTokenType2.EndObject && innerDepth2 == reader.nz)
										{
											break;
										}
									}
									continue;
								}
							}
							if (name == "hyperlink")
							{
								// HyperlinkJson.ReadHyperlink reads the hyperlink and applies it
								// to cell (i, j).
								HyperlinkJson.ReadHyperlink(reader, sheet, i, j);
								continue;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes a plain cell value by dispatching on its runtime type: long, double, string,
		/// bool, CalcError, BigInteger and rich-text run lists each have their own writer. Any
		/// other object is registered and its index written to the cell.
		/// </summary>
		internal static void WriteCellValue(Worksheet2 sheet, object valueObj, RangeMap<string> ployCache, int i, int j, bool normalizeAI, CalcOperand ployRange)
		{
			if (valueObj is long)
			{
				SheetSerializer.WriteLongValue(sheet, (long)valueObj, i, j, normalizeAI);
				return;
			}
			if (valueObj is double)
			{
				SheetSerializer.WriteDoubleValue(sheet, (double)valueObj, i, j, normalizeAI);
				return;
			}
			if (valueObj is string)
			{
				string valueS = (string)valueObj;
				if (valueS.Contains("OADate"))
				{
					// The pattern matches only the literal form "/OADate(n)/", with the slashes
					// included. Example: "/OADate(45000.5)/" stores the number 45000.5 plus a date
					// format. A string that mentions OADate but does not match is stored as text.
					Regex regex = new Regex("/OADate\\((\\d+\\.?\\d*)\\)/", RegexOptions.CultureInvariant);
					Match match = regex.Match(valueS);
					if (match.Success)
					{
						double outValue = Convert.ToDouble(match.Groups[1].Value, FormatContext.e);
						SheetSerializer.WriteDoubleValue(sheet, outValue, i, j, normalizeAI);
						string formatDate = sheet.Book.Culture.cp[13];
						string formatDatetime = sheet.Book.Culture.cp[20];
						ployCache.ac(new CellRange5(i, j, 1, 1), ComparisonHelper.d(outValue, 1.0) ? formatDate : formatDatetime);
						ployCache.am(ployRange);
						return;
					}
					SheetSerializer.WriteTextValue(sheet, valueS, i, j, normalizeAI);
					return;
				}
				else
				{
					SheetSerializer.WriteTextValue(sheet, valueS, i, j, normalizeAI);
				}
			}
			else if (valueObj is bool)
			{
				SheetSerializer.WriteBoolValue(sheet, (bool)valueObj, i, j, normalizeAI);
				return;
			}
			else if (valueObj is CalcError)
			{
				SheetSerializer.WriteErrorValue(sheet, (CalcError)valueObj, i, j, normalizeAI);
				return;
			}
			else
			{
				if (valueObj is BigInteger)
				{
					// A BigInteger is converted to double by parsing its decimal string.
					double parseResult = double.Parse(((BigInteger)valueObj).ToString());
					SheetSerializer.WriteDoubleValue(sheet, parseResult, i, j, normalizeAI);
					return;
				}
				if (valueObj is List<RichTextRun>)
				{
					SheetSerializer.WriteArrayValue(sheet, valueObj as List<RichTextRun>, i, j, normalizeAI);
					return;
				}
				SheetSerializer.RegisterObjectValue(sheet, valueObj, i, j, normalizeAI, false);
			}
		}

		/// <summary>
		/// Gets an index for the text and writes it into the cell. With normalizeAI, StoreTextCell
		/// does both. Otherwise the index comes from FormulaContext.i, which is called again with
		/// both flags true when Defaults.f accepts the first index.
		/// </summary>
		private static int WriteTextValue(Worksheet2 sheet, string valueStr, int i, int j, bool normalizeAI)
		{
			int index;
			if (normalizeAI)
			{
				index = sheet.ChartObjects.StoreTextCell(i, j, valueStr);
			}
			else
			{
				index = sheet.Book.FormulaContext.i(valueStr, false, false);
				if (sheet.Book.Defaults.f(index))
				{
					index = sheet.Book.FormulaContext.i(valueStr, true, true);
				}
				sheet.ChartObjects.es(i, j, index, sheet.ChartObjects.RowCount);
			}
			return index;
		}

		/// <summary>
		/// Uses the same lookup as WriteTextValue, but in the non-normalizeAI branch it does not
		/// write the cell. The formula path uses the index only as a cached result.
		/// </summary>
		private int ResolveStringIndex(Worksheet2 sheet, string valueStr, int i, int j, bool normalizeAI)
		{
			int index;
			if (normalizeAI)
			{
				index = sheet.ChartObjects.StoreTextCell(i, j, valueStr);
			}
			else
			{
				index = sheet.Book.FormulaContext.i(valueStr, false, false);
				if (sheet.Book.Defaults.f(index))
				{
					index = sheet.Book.FormulaContext.i(valueStr, true, true);
				}
			}
			return index;
		}

		private static void WriteObjectValue(Worksheet2 sheet, object valueObj, int i, int j)
		{
			sheet.ChartObjects.SetBlockValue(i, j, 1, 1, valueObj);
		}

		/// <summary>
		/// Each scalar writer below uses one ChartObjects call when normalizeAI is set, and
		/// otherwise a different call that also takes ChartObjects.RowCount.
		/// </summary>
		private static void WriteDoubleValue(Worksheet2 sheet, double valueN, int i, int j, bool normalizeAI)
		{
			if (normalizeAI)
			{
				sheet.ChartObjects.ci(i, j, valueN);
				return;
			}
			sheet.ChartObjects.eu(i, j, valueN, sheet.ChartObjects.RowCount);
		}

		private static void WriteLongValue(Worksheet2 sheet, long valueN, int i, int j, bool normalizeAI)
		{
			if (normalizeAI)
			{
				sheet.ChartObjects.ci(i, j, valueN);
				return;
			}
			sheet.ChartObjects.eu(i, j, valueN, sheet.ChartObjects.RowCount);
		}

		private static void WriteErrorValue(Worksheet2 sheet, CalcError value, int i, int j, bool normalizeAI)
		{
			if (normalizeAI)
			{
				sheet.ChartObjects.co(i, j, value);
				return;
			}
			sheet.ChartObjects.ew(i, j, value, sheet.ChartObjects.RowCount);
		}

		private static void WriteBoolValue(Worksheet2 sheet, bool bValue, int i, int j, bool normalizeAI)
		{
			if (normalizeAI)
			{
				sheet.ChartObjects.cj(i, j, bValue);
				return;
			}
			sheet.ChartObjects.ev(i, j, bValue, sheet.ChartObjects.RowCount);
		}

		/// <summary>
		/// Adds the object through ChartObjects.ag.AddValue and returns its index. Unless
		/// onlyAddToPlaceholder is set, the index is also written into cell (i, j), choosing the
		/// call by normalizeAI.
		/// </summary>
		private static int RegisterObjectValue(Worksheet2 sheet, object valueObj, int i, int j, bool normalizeAI, bool onlyAddToPlaceholder)
		{
			int index = sheet.ChartObjects.ag.AddValue(valueObj, 1);
			if (!onlyAddToPlaceholder)
			{
				if (normalizeAI)
				{
					sheet.ChartObjects.SetBlockValue(i, j, 1, 1, index);
				}
				else
				{
					sheet.ChartObjects.em(i, j, index);
				}
			}
			return index;
		}

		/// <summary>
		/// With normalizeAI, the formula is set over the whole arrayRange through
		/// SetArrayFormulaBlock, and the cached value is not passed. Otherwise eq receives the
		/// cell, the range, the cached value and the dynamic flag.
		/// </summary>
		private void ApplyFormula(Worksheet2 sheet, string formulaStr, double valueN, CellValueType2 valueType, CellRange5 arrayRange, int i, int j, bool normalizeAI, bool arrayDynamic, bool setStub, bool fromRange)
		{
			if (normalizeAI)
			{
				string encodedStr = null;
				sheet.ChartObjects.SetArrayFormulaBlock(arrayRange, formulaStr, fromRange, false, out encodedStr);
				return;
			}
			sheet.ChartObjects.eq(i, j, formulaStr, arrayRange, valueN, valueType, arrayDynamic, fromRange, false, new bool?(setStub));
		}

		private void ApplyArrayFormula(Worksheet2 sheet, int firstRow, double valueN, CellValueType2 valueType, CellRange5 arrayRange, int i, int j, bool arrayDynamic, bool setStub)
		{
			// arrayFormulaKinds keeps one kind per firstRow, and DynamicArray takes precedence. An
			// ArrayFormula entry is upgraded when a DynamicArray cell arrives, but a DynamicArray
			// entry is never downgraded.
			FormulaKind arrayKind = arrayDynamic ? FormulaKind.DynamicArray : FormulaKind.ArrayFormula;
			FormulaKind skind;
			if (!this.arrayFormulaKinds.TryGetValue(firstRow, out skind) || (skind == FormulaKind.ArrayFormula && arrayKind == FormulaKind.DynamicArray))
			{
				this.arrayFormulaKinds[firstRow] = arrayKind;
			}
			int index = sheet.Data.dl.ke(firstRow, true);
			sheet.Data.SetBlockFormulaCell(i, j, index, arrayRange, valueN, valueType, arrayDynamic, new bool?(setStub));
		}

		/// <summary>
		/// Three cases: normalizeAI passes only the formula text, a non-negative firstRow reuses
		/// the shared formula index from dl.ke, and anything else sets the formula text with its
		/// cached value.
		/// </summary>
		private void ApplyFormulaToRange(Worksheet2 sheet, string formulaStr, int firstRow, double valueN, CellValueType2 valueType, int i, int j, bool normalizeAI, bool setStub, bool fromRange)
		{
			if (normalizeAI)
			{
				sheet.ChartObjects.cp(i, j, formulaStr, fromRange, false);
				return;
			}
			if (firstRow >= 0)
			{
				int index = sheet.Data.dl.ke(firstRow, true);
				sheet.Data.ex(i, j, index, valueN, valueType, sheet.Data.RowCount, new bool?(setStub));
				return;
			}
			sheet.Data.eo(i, j, formulaStr, valueN, valueType, fromRange, false, new bool?(setStub));
		}

		/// <summary>
		/// Stores rich-text runs and returns their index. With normalizeAI, SetRichTextCell stores
		/// and writes in one call; otherwise the index from Defaults.Add is written with es.
		/// </summary>
		private static int WriteArrayValue(Worksheet2 sheet, List<RichTextRun> valueStr, int i, int j, bool normalizeAI)
		{
			int index;
			if (normalizeAI)
			{
				index = sheet.ChartObjects.SetRichTextCell(i, j, valueStr);
			}
			else
			{
				index = sheet.Book.Defaults.Add(valueStr);
				sheet.ChartObjects.es(i, j, index, sheet.ChartObjects.RowCount);
			}
			return index;
		}

		/// <summary>
		/// Returns a scalar tag as it stands. An object or array tag is rebuilt as JSON text by
		/// AppendJson after its opening bracket, with one trailing comma trimmed. It is then
		/// deserialized with SpreadsheetDocument.JsonSerializer when one is set; otherwise the
		/// StringBuilder itself is returned.
		/// </summary>
		private object ReadTagValue(JsonTokenReader reader)
		{
			object result = null;
			StringBuilder value = new StringBuilder();
			reader.abq();
			if (reader.nw == JsonTokenType2.StartObject || reader.nw == JsonTokenType2.StartArray)
			{
				if (reader.nw == JsonTokenType2.StartObject)
				{
					value.Append('{');
				}
				else
				{
					value.Append('[');
				}
				AppendJson(reader, value);
				if (value.ToString().EndsWith(",", StringComparison.Ordinal))
				{
					value.Remove(value.Length - 1, 1);
				}
				if (SpreadsheetDocument.JsonSerializer != null)
				{
					result = SpreadsheetDocument.JsonSerializer.Deserialize(value.ToString());
				}
				else
				{
					result = value;
				}
			}
			else
			{
				result = reader.nx;
			}
			return result;
		}

		/// <summary>
		/// Returns string alt text after StyleConverter3.EncodeControlChars. Object or array values
		/// are read through ReadJsonString but the result stays null, and other scalars also give
		/// null.
		/// </summary>
		private object ReadAltText(JsonTokenReader reader)
		{
			object result = null;
			reader.abq();
			if (reader.nw == JsonTokenType2.StartObject || reader.nw == JsonTokenType2.StartArray)
			{
				ReadJsonString(reader, reader.nw == JsonTokenType2.StartArray);
			}
			else if (reader.nx is string)
			{
				result = StyleConverter3.EncodeControlChars((string)reader.nx);
			}
			return result;
		}
	}
}
