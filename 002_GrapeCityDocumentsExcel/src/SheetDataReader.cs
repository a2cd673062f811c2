/*
 * Loads the "sheetData" part: an object keyed by row number, where each row is an object keyed by
 * column number plus row-level properties. ReadElements walks the rows and hands each numeric key
 * to ReadRow. ReadRow decodes each cell's value, formula, style and extra data into
 * ActiveCellStore, Pivots and the view settings, then applies the row's own height, visibility,
 * outline and style. A failing formula goes through HandleInvalidFormula, which feeds
 * invalidRanges and invalidSharedFormulas. ConditionalFormatValidator.b receives invalidRanges
 * once every row has been read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Extensions.Logging;
#pragma warning disable 0067
#pragma warning disable 0169
#pragma warning disable 0414
#pragma warning disable 0108
#pragma warning disable 0219
namespace GrapeCity.Documents.Excel
{
	internal class SheetDataReader : SheetPartBase
	{
		private const string RowRefKey = "r";
		private const string TagKey = "tag";
		private const string DataTableKey = "d";
		private const string RowHiddenKey = "v";
		private const string OutlineLevelKey = "l";
		private const string FormulaKey = "f";
		private const string StyleKey = "e";
		private const string CustomFormatKey = "customFormat";
		private const string HeightKey = "h";
		private const string CellStyleKey = "e";
		private const string NumberKey = "n";
		private const string DateKey = "o";
		private const string ValueKey = "v";
		private const string BooleanKey = "b";
		private const string ErrorKey = "error";
		private const string SharedFormulaKey = "g";
		private const string FormulaAltKey = "f";
		private const string ColumnKey = "c";
		private const string UserValueKey = "u";
		private const string RangeKey = "r";
		private const string ArrayKey = "a";
		private readonly Worksheet sheet;
		private readonly IntervalSet<string> cellFormats;
		private readonly ViewSettings settings;
		/// <summary>
		/// Set in the constructor when the workbook's wj.bl holds "frc" equal to the boxed int 1.
		/// Formula writes receive it, and ep and eu also receive its negation.
		/// </summary>
		private readonly bool forceRecalc;
		/// <summary>
		/// Shared-formula indices already handled as invalid. A later cell that carries only such
		/// an index, with no formula text of its own, goes straight to HandleInvalidFormula.
		/// </summary>
		private readonly HashSet<int> invalidSharedFormulas;
		/// <summary>
		/// Cleared at the start of each ReadElements, filled through HandleInvalidFormula, and
		/// passed on after all rows are read.
		/// </summary>
		private readonly List<CellRange> invalidRanges;
		public SheetDataReader(Worksheet sheet, IntervalSet<string> formats, ViewSettings settings)
		{
			this.invalidSharedFormulas = new HashSet<int>();
			this.invalidRanges = new List<CellRange>();
			this.sheet = sheet;
			this.cellFormats = formats;
			this.settings = settings;
			base.b = "sheetData";
			object value;
			// object.Equals matches only a boxed int of 1; a long or double of the same value does
			// not set the flag.
			if (sheet.Book.wj.bl.TryGetValue("frc", out value) && (object.Equals(value, 1)))
			{
				this.forceRecalc = true;
			}
		}

		public override bool IsNumericKey(JsonReader reader)
		{
			// The key text is cached in reader.nt.c on the first call, so later checks for the
			// same token reuse it.
			if (reader.nt.c == null)
			{
				reader.nt.c = reader.aao() as string;
			}

			int index;
			// Any non-negative integer key counts as numeric. For example, "12" is numeric, while
			// "-1" and other text fall back to the base rule.
			if (int.TryParse(reader.nt.c, out index) && index >= 0)
			{
				return true;
			}

			return base.IsNumericKey(reader);
		}

		public override void ReadElements(JsonReader reader)
		{
			// nv stays false except while ReadRow reads a formula string.
			reader.nv = false;
			this.invalidRanges.Clear();
			FilterRangeCollection visibleRows = new FilterRangeCollection();
			base.a.cd.Clear();
			// The loop examines the current token before advancing. It ends at the EndObject found
			// one level above the starting depth.
			int depth = reader.aah() - 1;
			do
			{
				if (reader.aaq() == JsonTokenType.EndObject && depth == reader.aah())
				{
					break;
				}

				if (reader.aaq() == JsonTokenType.PropertyName)
				{
					string key = reader.aao() as string;
					int row;
					// Integer keys are row indices. rowCount and colCount are the only other keys
					// handled, and any other key is passed over.
					if (int.TryParse(key, out row))
					{
						this.ReadRow(reader, visibleRows, row, this.cellFormats);
					}
					else
					{
						switch (key)
						{
							case "rowCount":
								this.sheet.a(reader.aak());
								continue;
							case "colCount":
								this.sheet.b(reader.aak());
								continue;
						}
					}
				}
			}
			while (reader.aai());

			// This runs only when ColumnSpans.ab is set, which SheetFormatReader takes from
			// zeroHeight. visibleRows holds every row that ReadRow found without the hidden flag.
			if (this.sheet.ColumnSpans.ab)
			{
				FilterRangeCollection hiddenRows = new FilterRangeCollection();
				hiddenRows.p(0, 1048576);
				hiddenRows.aa(visibleRows);
				this.sheet.ColumnSpans.bd(hiddenRows.f, true);
			}

			// These run after every row is read, so they see all cells and every range collected
			// in invalidRanges.
			this.sheet.Pivots.as_.m();
			ConditionalFormatValidator.b(this.sheet, this.invalidRanges);
		}

		private void ReadRow(JsonReader reader, FilterRangeCollection visibleRows, int row, IntervalSet<string> formats)
		{
			// depth marks the row object's level, so the loop ends at that row's own EndObject and
			// not at a cell's.
			int depth = reader.aah();
			// -1 means no height was given. Only a positive height is applied, and an explicit 0
			// hides the row.
			double height = -1;
			bool collapsed = false;
			bool customFormat = false;
			bool thickTop = false;
			bool thickBottom = false;
			int outlineLevel = 0;
			bool hidden = false;
			bool formulaRow = false;
			int altStyleIndex = -1;
			int styleIndex = -1;
			object rowTag = null;

			while (reader.aai())
			{
				if (reader.aaq() == JsonTokenType.EndObject && depth == reader.aah())
				{
					break;
				}

				if (reader.aaq() == JsonTokenType.PropertyName)
				{
					string key = reader.aao() as string;
					int column;
					// Integer keys are columns holding a cell object. Other keys are row
					// properties handled in the else branch.
					if (int.TryParse(key, out column))
					{
						// The per-cell state is reset for every column, so nothing read for one
						// cell leaks into the next.
						string formula = null;
						bool isArray = false;
						int sharedIndex = -1;
						CellRange range = default(CellRange);
						bool hasValue = false;
						double value = 0;
						CellValueType valueType = CellValueType.Empty;
						bool hasRange = false;

						// A failure is confined to this cell. InvalidFormulaException goes to
						// HandleInvalidFormula, other exceptions are only logged, and the row
						// continues with the next key.
						try
						{
							int cellDepth = reader.aah();
							bool isDate = false;
							int userValueIndex = -1;
							while (reader.aai())
							{
								if (reader.aaq() == JsonTokenType.EndObject && cellDepth == reader.aah())
								{
									break;
								}
								if (reader.aaq() == JsonTokenType.PropertyName)
								{
									string cellKey = reader.aao() as string;
									switch (cellKey)
									{
										case RangeKey:
											range = CellRange.i(reader.aam());
											hasRange = true;
											continue;
										case UserValueKey:
											userValueIndex = reader.aak();
											continue;
										case ArrayKey:
											isArray = reader.aaj();
											continue;
										case DataTableKey:
											string tableName = reader.aam();
											// Data-table references collect in cd, which
											// ReadElements clears before any row is read.
											base.a.cd.Add(new DataTableFormula(new CellAddress3(row, column), tableName));
											continue;
										case FormulaKey:
											// nv brackets the formula read and is cleared again
											// even when formulas are excluded. CRLF becomes LF and
											// one leading "=" is dropped, so "=SUM(A1)" is stored
											// as "SUM(A1)".
											reader.nv = true;
											if (base.a.bs.IncludeFormulas)
											{
												formula = reader.aam().Replace("\r\n", "\n");
												if (formula.StartsWith("=", StringComparison.Ordinal))
												{
													formula = formula.Substring(1);
												}
											}
											reader.nv = false;
											continue;
										case SharedFormulaKey:
											if (!base.a.bs.IncludeFormulas)
											{
												continue;
											}
											// When formulas are excluded, sharedIndex stays -1,
											// which also keeps the cell out of the formula branch
											// below.
											sharedIndex = reader.aak();
											continue;
										case BooleanKey:
											hasValue = true;
											// A boolean is stored as 1 or 0 with type Logical and
											// sets hasValue, so a later n or o in the same cell is
											// ignored.
											value = reader.aaj() ? 1 : 0;
											valueType = CellValueType.Logical;
											continue;
										case NumberKey:
										case DateKey:
											// n and o are skipped once any value has been seen. v,
											// by contrast, always overwrites.
											if (hasValue)
											{
												continue;
											}
											hasValue = true;
											// The key is still the current token here. The aai
											// call that follows moves onto the value, and o marks
											// the cell for the date format applied after the loop.
											if ((reader.aao() as string) == DateKey)
											{
												isDate = true;
											}
											reader.aai();
											// A numeric result becomes a Number. Any other result
											// is passed to Pivots.ag.g, whose returned number is
											// kept in value; for UserDefined cells, Pivots.en
											// later receives it as an int.
											if ((reader.aaq() == JsonTokenType.StartObject) || (reader.aaq() == JsonTokenType.StartArray))
											{
												object objectValue = ExtValueReader.g(reader, this.sheet, reader.aaq() == JsonTokenType.StartArray);
												if (objectValue is long || objectValue is double || objectValue is int || objectValue is float)
												{
													value = Convert.ToDouble(objectValue, CultureInfo.InvariantCulture);
													valueType = CellValueType.Number;
												}
												else
												{
													value = this.sheet.Pivots.ag.g(objectValue, 1);
													valueType = CellValueType.UserDefined;
												}
											}
											else
											{
												object rawValue = reader.aao();
												if (rawValue is long || rawValue is double || rawValue is int || rawValue is float)
												{
													value = Convert.ToDouble(rawValue, CultureInfo.InvariantCulture);
													valueType = CellValueType.Number;
												}
												else
												{
													value = this.sheet.Pivots.ag.g(rawValue, 1);
													valueType = CellValueType.UserDefined;
												}
											}
											continue;
										case ValueKey:
											hasValue = true;
											reader.aai();
											if ((reader.aaq() == JsonTokenType.StartObject) || (reader.aaq() == JsonTokenType.StartArray))
											{
												object objectValue = ExtValueReader.g(reader, this.sheet, reader.aaq() == JsonTokenType.StartArray);
												// A null object clears hasValue, so the cell is
												// written as if it had no cached value.
												if (objectValue == null)
												{
													hasValue = false;
													continue;
												}

												if (objectValue is CalcError)
												{
													CalcError error = (CalcError)objectValue;
													// A CalcError is kept as its integer code with type
													// Error, and that code is cast back when the cell is
													// written.
													value = Convert.ToInt32(error);
													valueType = CellValueType.Error;
												}
												else
												{
													SparklineImage image = objectValue as SparklineImage;
													if (image != null)
													{
														// An image with base64 data is imported first, and
														// the object ImportPicture returns is what gets
														// registered. An image without data clears hasValue
														// instead.
														if (image.ImageBase64Data != null)
														{
															objectValue = this.sheet.ImportPicture(image);
														}
														else
														{
															hasValue = false;
															continue;
														}
													}

													value = this.sheet.Pivots.ag.g(objectValue, 1);
													valueType = CellValueType.UserDefined;
												}
											}
											else
											{
												object rawValue = reader.aao();
												if (rawValue == null)
												{
													hasValue = false;
													continue;
												}

												// A scalar v is kept as an integer with type Text.
												// If Convert.ToInt32 throws, the type becomes Error
												// while value keeps what it held, which is 0 unless
												// an earlier key set it.
												try
												{
													value = Convert.ToInt32(rawValue);
													valueType = CellValueType.Text;
												}
												catch (Exception)
												{
													valueType = CellValueType.Error;
												}
											}
											continue;
										case StyleKey:
											int styleId = reader.aak();
											if (!base.a.bs.IncludeStyles)
											{
												continue;
											}

											// The id goes to amr unchanged, while the cell-level
											// "t" form below passes its bitwise complement.
											this.settings.amr(row, column, styleId);
											continue;
										case "t":
											reader.aai();
											object rawStyle = reader.aao();
											// A null "t" clears hasValue, even if a value was read
											// earlier in the same cell.
											if (rawStyle == null)
											{
												hasValue = false;
												continue;
											}

											int style = -1;
											// "e" only marks the value type as Error and sets no
											// style. A number or numeric text becomes a style id.
											if ("e".Equals(rawStyle))
											{
												valueType = CellValueType.Error;
											}
											else if (rawStyle is int || rawStyle is long || rawStyle is short || rawStyle is double || rawStyle is float || rawStyle is decimal)
											{
												style = Convert.ToInt32(rawStyle);
											}
											else
											{
												string text = rawStyle as string;
												int parsed;
												if (text != null && int.TryParse(text, out parsed))
												{
													style = parsed;
												}
											}

											if (style == -1)
											{
												continue;
											}

											// The id is complemented before use. For example, 5
											// becomes -6.
											style = ~style;
											if (!base.a.bs.IncludeStyles)
											{
												continue;
											}

											this.settings.amr(row, column, style);
											continue;
										case "lossless":
											this.ReadLossless(reader, row, column);
											continue;
									}
								}
							}

							// u is resolved after all other keys, so a found user value overrides
							// anything from b, n, o or v. A missing entry leaves those values as
							// they were.
							if (userValueIndex >= 0)
							{
								object userValue = base.a?.ch?.a(userValueIndex);
								if (userValue != null)
								{
									hasValue = true;
									value = this.sheet.Pivots.ah.hr(userValue);
									valueType = CellValueType.UserDefined;
								}
							}

							// The formula path is chosen as follows. A known-invalid shared index
							// without its own text goes to HandleInvalidFormula. A shared index
							// with text goes to et. A shared index alone is resolved through dn.kg
							// and written with fb. Otherwise eu handles a formula with "r" and ep
							// a plain one. Each call gets !hasValue, which is true when no cached
							// value was read.
							if (sharedIndex >= 0 || formula != null)
							{
								if (sharedIndex >= 0 && formula == null && this.invalidSharedFormulas.Contains(sharedIndex))
								{
									this.HandleInvalidFormula(row, column, sharedIndex, formula, range, hasRange, value, valueType, hasValue, isArray, null);
								}
								else if (sharedIndex >= 0)
								{
									if (formula != null)
									{
										this.sheet.ActiveCellStore.et(row, column, sharedIndex, value, valueType, formula, range, !hasValue, this.forceRecalc);
									}
									else
									{
										int masterIndex = this.sheet.ActiveCellStore.dn.kg(sharedIndex, true);
										this.sheet.ActiveCellStore.fb(row, column, masterIndex, value, valueType, this.sheet.ActiveCellStore.RowCount, !hasValue);
									}
								}
								else if (hasRange)
								{
									// A cached spill error whose range has i or j above 1 is
									// narrowed to a 1-by-1 range at the cell's own row and column
									// before it is written.
									if (valueType == CellValueType.Error && value == Convert.ToInt32(CalcError.Spill))
									{
										if (range.i > 1 || range.j > 1)
										{
											range = new CellRange(row, column, 1, 1);
										}
									}
									this.sheet.ActiveCellStore.eu(row, column, formula, range, value, valueType, isArray, this.forceRecalc, !this.forceRecalc, !hasValue);
								}
								else
								{
									this.sheet.ActiveCellStore.ep(row, column, formula, value, valueType, this.forceRecalc, !this.forceRecalc, !hasValue);
								}
							}
							else if (hasValue)
							{
								// Value-only cells are written by type. Empty matches no case, so
								// nothing is stored for it.
								switch (valueType)
								{
									case CellValueType.Number:
										this.sheet.ActiveCellStore.ey(row, column, value, this.sheet.ActiveCellStore.RowCount);
										break;
									case CellValueType.Text:
										this.sheet.ActiveCellStore.ew(row, column, Convert.ToInt32(value), this.sheet.ActiveCellStore.RowCount);
										break;
									case CellValueType.Logical:
										this.sheet.ActiveCellStore.ez(row, column, Convert.ToBoolean(value), this.sheet.ActiveCellStore.RowCount);
										break;
									case CellValueType.Error:
										this.sheet.ActiveCellStore.fa(row, column, (CalcError)Convert.ToInt32(value), this.sheet.ActiveCellStore.RowCount);
										break;
									case CellValueType.UserDefined:
										this.sheet.Pivots.en(row, column, Convert.ToInt32(value));
										break;
								}
							}

							if (isDate && base.a.bs.IncludeStyles)
							{
								string format = this.sheet.Book.Culture.cr[13];
								string format2 = this.sheet.Book.Culture.cr[20];
								// DoubleCompare.d(value, 1) chooses between the culture formats
								// cr[13] and cr[20] for a date cell. This applies only when styles
								// are included.
								formats.ac(new CellRange(row, column, 1, 1), DoubleCompare.d(value, 1d) ? format : format2);
							}
						}
						catch (InvalidFormulaException formulaException)
						{
							this.HandleInvalidFormula(row, column, sharedIndex, formula, range, hasRange, value, valueType, hasValue, isArray, formulaException);
						}
						catch (Exception exception)
						{
							// Other exceptions are logged only when Warning is enabled and are
							// otherwise dropped, so the rest of the row still loads.
							if (Logger.IsEnabled(LogLevel.Warning))
							{
								Logger.LogWarning(exception, "Catch InvalidFormulaException in: sheet[" + this.sheet.Name + "], cell[" + row + "," + column + "], formula[" + formula +
							"].");
							}
						}
					}
					else
					{
						switch (key)
						{
							case "e":
								styleIndex = reader.aak();
								continue;
							case "t":
								altStyleIndex = reader.aak();
								continue;
							case "h":
								height = reader.aal();
								continue;
							case RowHiddenKey:
								hidden = reader.aaj();
								continue;
							case FormulaKey:
								formulaRow = reader.aaj();
								continue;
							case OutlineLevelKey:
								if (!base.a.bs.IncludeStyles)
								{
									continue;
								}
								// The outline level is read only when styles are included, so
								// otherwise it stays 0 and is not applied.
								outlineLevel = reader.aak();
								continue;
							case CustomFormatKey:
								customFormat = reader.aaj();
								continue;
							case TagKey:
								rowTag = ExtValueReader.d(reader);
								continue;
						}
					}
				}
			}

			// Row properties are applied only after every key of the row object has been read,
			// because they may appear before or after the cells.
			if (height > 0)
			{
				this.sheet.ColumnSpans.aq(row, 1, height);
			}

			if (collapsed)
			{
				this.sheet.ColumnSpans.ay.f(row, 1, true);
			}

			if (customFormat)
			{
				this.sheet.ColumnSpans.bb.f(row, 1, true);
			}

			if (base.a.bs.IncludeStyles)
			{
				// An "e" style wins over "t". The "t" index is complemented like the cell-level
				// "t"; for example, 3 becomes -4.
				if (styleIndex >= 0)
				{
					this.settings.ams(row, styleIndex);
				}
				else if (altStyleIndex >= 0)
				{
					altStyleIndex = ~altStyleIndex;
					this.settings.ams(row, altStyleIndex);
				}
			}

			if (thickTop)
			{
				this.sheet.ColumnSpans.aw.f(row, 1, true);
			}

			if (thickBottom)
			{
				this.sheet.ColumnSpans.ax.f(row, 1, true);
			}

			// A height of exactly 0 hides the row just as v does. Only v, however, keeps the row
			// out of visibleRows.
			if (hidden || height == 0d)
			{
				this.sheet.ColumnSpans.ao.f(row, 1, true);
			}

			if (outlineLevel > 0)
			{
				this.sheet.ColumnSpans.at.j(row, outlineLevel, true);
			}

			if (formulaRow)
			{
				this.sheet.ColumnSpans.au.Add(row);
			}

			if (!hidden)
			{
				visibleRows.p(row, 1);
			}

			if (rowTag != null)
			{
				// Row tags are stored at column 0 of CellValues.f.
				this.sheet.CellValues.f.Add(row, 0, rowTag);
			}
		}

		/// <summary>
		/// Reads a cell's "lossless" object up to its own EndObject. Each of tag, altText and
		/// bindingPath goes into its own per-cell store. A null altText and a null or empty
		/// bindingPath are not stored.
		/// </summary>
		private void ReadLossless(JsonReader reader, int row, int column)
		{
			int depth = reader.aah();
			while (reader.aai())
			{
				if (reader.aaq() == JsonTokenType.EndObject && depth == reader.aah())
				{
					break;
				}

				if (reader.aaq() == JsonTokenType.PropertyName)
				{
					string key = reader.aao() as string;
					switch (key)
					{
						case TagKey:
							object tag = ExtValueReader.d(reader);
							this.sheet.CellValues.e.Add(row, column, tag);
							break;
						case "altText":
							object altText = ExtValueReader.e(reader);
							if (altText != null)
							{
								this.sheet.CellFormulas.e.Add(row, column, altText);
							}

							break;
						case "bindingPath":
							string bindingPath = ExtValueReader.f(reader);
							if (!string.IsNullOrEmpty(bindingPath))
							{
								this.sheet.ColumnNames.e.Add(row, column, bindingPath);
							}

							break;
					}
				}
			}
		}

		/// <summary>
		/// Passes an invalid formula to ConditionalFormatValidator with the workbook's
		/// InvalidFormulaHandling option. a receives the computed range and invalidRanges. c
		/// receives the cell data, invalidSharedFormulas and a callback that logs each exception
		/// with the sheet, cell and formula as structured fields. exception is null when the call
		/// comes from a known-invalid shared index.
		/// </summary>
		private void HandleInvalidFormula(int row, int column, int sharedIndex, string formula, CellRange range, bool hasRange, double value, CellValueType valueType, bool hasValue, bool isArray, InvalidFormulaException exception)
		{
			CellRange? invalidRange = SheetDataReader.GetFormulaRange(row, column, range, hasRange, value, valueType, isArray);
			ConditionalFormatValidator.a(base.a.bs.InvalidFormulaHandling, invalidRange, this.invalidRanges);
			ConditionalFormatValidator.c(this.sheet, row, column, sharedIndex, formula, invalidRange, value, valueType, hasValue, base.a.bs.InvalidFormulaHandling, hasRange, isArray, exception, this.invalidSharedFormulas, delegate (InvalidFormulaException ex, InvalidFormulaHandling invalidFormulaHandling)
			{
				if (SheetDataReader.Logger.IsEnabled(LogLevel.Warning))
				{
					SheetDataReader.Logger.LogWarning(ex, "Catch InvalidFormulaException in: sheet[{SheetName}], cell[{Row},{Column}], formula[{FormulaText}], handling[{InvalidFormulaHandling}]", this.sheet.Name, row, column, formula, invalidFormulaHandling);
				}
			});
		}

		/// <summary>
		/// Returns null when the cell had no "r". For a spill-error array formula whose range has i
		/// or j above 1, it returns the single cell at row and column. Otherwise it returns the
		/// range as read. Unlike the write path in ReadRow, this narrowing also requires isArray.
		/// </summary>
		private static CellRange? GetFormulaRange(int row, int column, CellRange range, bool hasRange, double value, CellValueType valueType, bool isArray)
		{
			if (!hasRange)
			{
				return null;
			}

			if (valueType == CellValueType.Error && value == Convert.ToInt32(CalcError.Spill) && isArray && (range.i > 1 || range.j > 1))
			{
				return new CellRange(row, column, 1, 1);
			}

			return range;
		}

		private static readonly ILogger Logger = LoggerFactory.a<SheetDataReader>();
	}
}
