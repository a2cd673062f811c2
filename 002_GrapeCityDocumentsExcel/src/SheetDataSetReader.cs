/*
 * Reads cached cell values for an external workbook's sheets into sheetRanges, the dictionary
 * ExternalBookPart shares with this reader and later looks up in Complete by each sheet's name.
 * ReadArray handles one object per sheet, ReadRows one per row and ReadCells one per cell.
 * ReadCellValues and ReadValue turn each cell's nested c_ entries into a value, which
 * SheetSerializer.WriteCellValue stores into the sheet and its range. Within every object the
 * locating keys must come before c_: sheetId before a sheet's rows, r before a row's cells, and r
 * and t before a cell's values.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class SheetDataSetReader : JsonConverterBase
	{
		private readonly WorkbookBuilder builder;

		private readonly Dictionary<string, RangeMap<string>> sheetRanges;

		public SheetDataSetReader(WorkbookBuilder builder, Dictionary<string, RangeMap<string>> sheetRanges)
		{
			this.builder = builder;
			this.sheetRanges = sheetRanges;
			this.b = "sheetDataSet"; this.c = 4;
		}

		public override void ReadArray(JsonReader2 reader)
		{
			int depth = reader.aaa();
			while (reader.aab())
			{
				if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
				{
					break;
				}
				if (reader.aaj() == JsonToken2.StartObject)
				{
					Worksheet2 sheet = null;
					RangeMap<string> range = new RangeMap<string>();
					// Becomes false when sheetId points past builder.Sheets; such a sheet is read
					// into a new Worksheet2, and its range is never stored.
					bool isKnownSheet = true;
					while (reader.aab())
					{
						if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
						{
							break;
						}
						string propertyName = reader.aai();
						if (propertyName != null)
						{
							if (!(propertyName == "sheetId"))
							{
								if (!(propertyName == "c_"))
								{
									if (propertyName == "refreshError")
									{
										bool refreshError = reader.aac();
										if (sheet != null)
										{
											// Applied only if sheetId came earlier in the object;
											// ExternalBookPart.Complete later copies IsSelected2
											// into the entry's IsHidden.
											sheet.IsSelected2 = refreshError;
										}
									}
								}
								else
								{
									this.ReadRows(sheet, reader, range);
								}
							}
							else
							{
								int sheetId = reader.aad();
								if (sheetId >= this.builder.Sheets.Count)
								{
									sheet = new Worksheet2();
									isKnownSheet = false;
								}
								else
								{
									sheet = this.builder.GetSheetByIndex(sheetId, true);
								}
							}
						}
					}
					if (isKnownSheet && sheet != null)
					{
						// Dictionary.Add throws ArgumentException if two objects resolve to the
						// same sheet name.
						this.sheetRanges.Add(sheet.Name, range);
					}
				}
			}
		}

		private void ReadRows(Worksheet2 sheet, JsonReader2 reader, RangeMap<string> range)
		{
			int depth = reader.aaa();
			while (reader.aab())
			{
				if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
				{
					break;
				}
				if (reader.aaj() == JsonToken2.StartObject)
				{
					int row = -1;
					while (reader.aab())
					{
						if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
						{
							break;
						}
						if (reader.aaj() == JsonToken2.PropertyName)
						{
							string propertyName = reader.aai();
							if (propertyName != null)
							{
								if (!(propertyName == "r"))
								{
									if (propertyName == "c_")
									{
										if (row >= sheet.Data.RowCount)
										{
											sheet.Data.RowCount = row + 1;
										}
										this.ReadCells(sheet, reader, row, range);
									}
								}
								else
								{
									// r is 1-based and stored 0-based: r 5 gives row 4, and with
									// RowCount 3 the sheet grows to 5 rows before its cells are
									// read.
									row = reader.aad() - 1;
								}
							}
						}
					}
				}
			}
		}

		private void ReadCells(Worksheet2 sheet, JsonReader2 reader, int row, RangeMap<string> range)
		{
			int depth = reader.aaa();
			while (reader.aab())
			{
				if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
				{
					break;
				}
				if (reader.aaj() == JsonToken2.StartObject)
				{
					int column = -1;
					// type stays null without a t key, which sends ReadValue to its default case.
					string type = null;
					while (reader.aab())
					{
						if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
						{
							break;
						}
						if (reader.aaj() == JsonToken2.PropertyName)
						{
							string propertyName = reader.aai();
							if (propertyName != null)
							{
								if (!(propertyName == "r"))
								{
									if (!(propertyName == "t"))
									{
										if (propertyName == "c_")
										{
											this.ReadCellValues(sheet, reader, row, column, range, type);
										}
									}
									else
									{
										type = reader.aaf();
									}
								}
								else
								{
									// The column comes from the parsed cell reference; a parsed
									// Column of 9 sets ColumnCount to 10 when Columns.Count is 9
									// or less.
									column = CellRange5.Parse(reader.aaf()).Column;
									if (column >= sheet.Data.Columns.Count)
									{
										sheet.Data.ColumnCount = column + 1;
									}
								}
							}
						}
					}
				}
			}
		}

		private void ReadCellValues(Worksheet2 sheet, JsonReader2 reader, int row, int column, RangeMap<string> range, string type)
		{
			int depth = reader.aaa();
			while (reader.aab())
			{
				if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
				{
					break;
				}
				if (reader.aaj() == JsonToken2.StartObject)
				{
					while (reader.aab())
					{
						if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
						{
							break;
						}
						if (reader.aaj() == JsonToken2.PropertyName && reader.aai() == "c_")
						{
							this.ReadValue(sheet, reader, row, column, range, type);
						}
					}
				}
			}
		}

		private void ReadValue(Worksheet2 sheet, JsonReader2 reader, int row, int column, RangeMap<string> range, string type)
		{
			int depth = reader.aaa();
			object value = null;
			while (reader.aab())
			{
				if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
				{
					break;
				}
				// The switch runs once per token until the closing EndArray, so with several
				// values the last one read is the one written.
				switch (type)
				{
					case "str":
						value = reader.aaf();
						break;
					case "e":
						// For errors the next token must open an object. Its property whose name
						// ends with error, ignoring case, is parsed by
						// CalcErrors.TryParseErrorText, and whatever the out parameter holds is
						// stored whether or not parsing succeeded.
						int errorDepth = reader.aaa();
						reader.aab();
						if (reader.aaj() == JsonToken2.StartObject)
						{
							while (reader.aab())
							{
								if (reader.aaj() == JsonToken2.EndObject && errorDepth == reader.aaa())
								{
									break;
								}
								if (reader.aaj() == JsonToken2.PropertyName)
								{
									string name = reader.aah() as string;
									if (name.EndsWith("error", StringComparison.OrdinalIgnoreCase))
									{
										CalcError calcError;
										CalcErrors.TryParseErrorText(reader.aaf(), out calcError);
										value = calcError;
									}
								}
							}
						}
						break;
					case "b":
						// Booleans arrive as text and are passed through JsonHelper.k.
						value = JsonHelper.k(reader.aaf());
						break;
					default:
						reader.aab();
						// Any other type, null included, stores what aah returns after one more
						// aab call.
						value = reader.aah();
						break;
				}
			}
			// Written once per call, after the loop, together with the range being built for this
			// sheet.
			SheetSerializer.WriteCellValue(sheet, value, range, row, column, false, null);
		}
	}
}
