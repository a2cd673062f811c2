/*
 * Loads the sheets whose name matches the requested one from a workbook package, limited to a cell
 * range, into a SpreadsheetDocument. ReadWorkbook opens the package through HostContext, loads the
 * shared parts and the shared strings, then reads workbook.xml's sheet list. LoadSheets builds a
 * Worksheet2 for each matching sheet. ReadWorksheet streams the sheet part through CellReader and
 * rereads it once with the namespace prefix stripped when the root element is prefixed.
 * ReadSheetData then stores number, shared-string, string, boolean and error values for the cells
 * inside the range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
	internal class WorkbookReader
	{
		public static IPackageOpener HostContext
		{
			get
			{
				return AppContext.d.q as IPackageOpener;
			}
		}

		internal static void ReadWorkbook(SpreadsheetDocument document, Stream stream, string name, CellRange5 range)
		{
			using (IPackage package = HostContext.OpenPackage(stream, FileAccessMode.Read, true))
			{
				// When the license check count is exhausted, the method returns without loading
				// anything into the document.
				if (LicenseManager.Instance.IsCheckCountExhausted)
				{
					return;
				}
				SharedPartsLoader.a(package, stream, document);
				SharedStringsReader.LoadSharedStrings(package, document.FormulaContext, document.Defaults, document.Layout);
				ReadWorkbookSheets(package, document, name, range);
			}
		}

		internal static void ReadWorkbookSheets(IPackage package, SpreadsheetDocument document, string sheetName, CellRange5 range)
		{
			// The relationship map lets ReadSheetInfo resolve each sheet's Target. If workbook.xml
			// is missing, the list stays empty and LoadSheets only clears the document.
			Dictionary<string, string> targets = RelationshipReader.ReadTargetMap(package.GetEntry("xl/_rels/workbook.xml.rels"));
			List<WorkbookLoader.SheetInfo> list = new List<WorkbookLoader.SheetInfo>();
			IPackageEntry entry = package.GetEntry("xl/workbook.xml");
			if (entry != null)
			{
				using (XmlReader xmlReader = XmlReader.Create(entry.Open()))
				{
					while (xmlReader.Read())
					{
						if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "sheet")
						{
							list.Add(WorkbookLoader.ReadSheetInfo(xmlReader, targets));
						}
					}
				}
			}
			LoadSheets(package, document, list, sheetName, range);
		}

		private static void LoadSheets(IPackage package, SpreadsheetDocument document, IList<WorkbookLoader.SheetInfo> sheets, string sheetName, CellRange5 range)
		{
			// Existing sheets are cleared first, so afterward Worksheets2 holds only the sheets
			// named sheetName; every sheet with that name is added.
			document.Worksheets2.Clear();
			document.ActiveWorksheet2 = null;
			int num = 0;
			Worksheet4 data = null;
			foreach (WorkbookLoader.SheetInfo item in sheets)
			{
				if (item.Name == sheetName)
				{
					Worksheet2 sheet = new Worksheet2();
					document.Worksheets2.Add(sheet);
					// A matching sheet after the first starts from a reset copy of the previous
					// matching sheet's Data, not from fresh data.
					if (data != null)
					{
						data.ResetBeginning();
						sheet.Data = data;
					}
					sheet.SetName(item.Name);
					sheet.UsedRangeCount = 1;
					sheet.Visible = item.State;
					if (!string.IsNullOrEmpty(item.Target))
					{
						ReadWorksheet(package.GetEntry(item.Target), sheet, document, range);
					}
					else
					{
						// A sheet with no target part is marked IsProtected and is not read.
						sheet.IsProtected = true;
					}
					// num counts only the matched sheets but is compared with the total sheet
					// count; the Data copy is taken while it is below sheets.Count - 1.
					if (num < sheets.Count - 1)
					{
						data = sheet.Data.Copy();
					}
					sheet.dn();
					num++;
				}
			}
		}

		/// <summary>
		/// The do loop runs at most twice. The first pass streams the part. If the root element is
		/// prefixed, for example "x:worksheet", the prefix is recorded and the second pass reads
		/// the whole part into a string, replaces "&lt;x:" with "&lt;" and "&lt;/x:" with "&lt;/",
		/// and parses that text. The rewritten flag prevents a third pass.
		/// </summary>
		internal static void ReadWorksheet(IPackageEntry entry, Worksheet2 sheet, SpreadsheetDocument document, CellRange5 range)
		{
			string text = null;
			bool flag = false;
			bool rewritten = false;
			do
			{
				TextReader textReader;
				if (flag)
				{
					string obj = null;
					TextReader textReader2 = new StreamReader(entry.Open());
					textReader = textReader2;
					using (textReader2)
					{
						global::System.Text.StringBuilder stringBuilder = ReadToBuilder(textReader);
						stringBuilder.Replace("<" + text + ":", "<");
						stringBuilder.Replace("</" + text + ":", "</");
						obj = stringBuilder.ToString();
					}
					textReader = new StringReader(obj);
					rewritten = true;
					flag = false;
				}
				else
				{
					textReader = new StreamReader(entry.Open());
				}
				using (CellReader reader = new CellReader(textReader))
				{
					while (!flag && reader.d())
					{
						string u = reader.u;
						// This branch handles the start tag of the root element, at depth 0.
						if (reader.kpf == 0 && reader.kpe == ElementBoundary.Start)
						{
							if (!rewritten && u.EndsWith(":worksheet", StringComparison.Ordinal))
							{
								text = u.Substring(0, u.IndexOf(":", StringComparison.Ordinal));
								// A root name of ":worksheet" gives an empty prefix; scanning then
								// continues without a rewrite.
								if (string.IsNullOrEmpty(text))
								{
									continue;
								}
								flag = true;
								break;
							}
							if (u == "chartsheet")
							{
								sheet.IsSelected = true;
							}
						}
						else if (reader.kpf == 1 && reader.kpe != ElementBoundary.End && u == "sheetData")
						{
							// Only a sheetData start tag at depth 1 is read; after it the rest of
							// the part is ignored.
							ReadSheetData(sheet, document, reader, range);
							break;
						}
					}
				}
			}
			while (flag);
		}

		private static global::System.Text.StringBuilder ReadToBuilder(TextReader textReader)
		{
			// Copies the reader into the builder in chunks of 4096 characters until Read returns
			// 0.
			char[] array = new char[4096];
			int num;
			global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder(4096);
			while ((num = textReader.Read(array, 0, array.Length)) != 0)
			{
				stringBuilder.Append(array, 0, num);
			}
			return stringBuilder;
		}

		/// <summary>
		/// num is the 0-based row index: it steps by one per row and is replaced by the row's r
		/// minus 1. For rows r="3" followed by a row without r, num is 2 and then 3. rowColumn
		/// works the same way per cell, using the column from the cell's r. Returns at the first
		/// row whose index reaches range.EndRow.
		/// </summary>
		internal static void ReadSheetData(Worksheet2 sheet, SpreadsheetDocument document, CellReader reader, CellRange5 range)
		{
			// A self-closing sheetData has no rows to read.
			if (reader.kpe == ElementBoundary.StartEnd)
			{
				return;
			}
			int depth = reader.kpf;
			int num = -1;
			int rowColumn;
			while (true)
			{
				rowColumn = -1;
				num++;
				reader.NextBoundary();
				if (reader.kpf <= depth)
				{
					break;
				}
				while (reader.NextAttribute())
				{
					// Only the one-character attribute name r is used at row level.
					if (reader.kpj == 1 && reader.kpd[reader.kpi] == 'r')
					{
						num = reader.GetAttributeInt() - 1;
					}
				}
				// The row's r, when it has one, is its number for the EndRow check.
				if (num >= range.EndRow)
				{
					// EndRow is exclusive: with EndRow 10, a row with r="11" gives num 10 and ends
					// the whole read.
					return;
				}
				if (reader.kpe != ElementBoundary.StartEnd)
				{
					int rowDepth = reader.kpf;
					// Rows before StartRow are skipped by reading boundaries until the reader is
					// back at the row's depth.
					if (num < range.StartRow)
					{
						do
						{
							reader.NextBoundary();
						}
						while (reader.kpf > rowDepth);
					}
					else
					{
						do
						{
							rowColumn++;
							reader.NextBoundary();
							if (reader.kpf <= rowDepth)
							{
								break;
							}
							ExternalLinkHelper.CellValueType cellValueType = ExternalLinkHelper.CellValueType.Number;
							while (reader.NextAttribute())
							{
								if (reader.kpj != 1)
								{
									continue;
								}
								switch (reader.kpd[reader.kpi])
								{
								case 'r':
									rowColumn = CellReferenceHelper.GetColumn(reader.kpd, reader.kpk, reader.kpl);
									break;
								case 't':
									// t values of one character select shared string (s), error
									// (e) or boolean (b). A three-character value starting with s
									// selects formula string, and a nine-character value starting
									// with i selects inline string. Any other value, or no t
									// attribute, stays Number.
									if (reader.kpl - reader.kpk == 1)
									{
										if (reader.kpd[reader.kpk] == 's')
										{
											cellValueType = ExternalLinkHelper.CellValueType.SharedString;
										}
										else if (reader.kpd[reader.kpk] == 'e')
										{
											cellValueType = ExternalLinkHelper.CellValueType.Error;
										}
										else if (reader.kpd[reader.kpk] == 'b')
										{
											cellValueType = ExternalLinkHelper.CellValueType.Boolean;
										}
									}
									else if (reader.kpl - reader.kpk == 3)
									{
										if (reader.kpd[reader.kpk] == 's')
										{
											cellValueType = ExternalLinkHelper.CellValueType.FormulaString;
										}
									}
									else if (reader.kpl - reader.kpk == 9 && reader.kpd[reader.kpk] == 'i')
									{
										cellValueType = ExternalLinkHelper.CellValueType.InlineString;
									}
									break;
								}
							}
							// Once a cell reaches EndColumn, by its r when it has one, the rest of
							// the row is skipped in one pass.
							if (rowColumn >= range.EndColumn)
							{
								do
								{
									reader.NextBoundary();
								}
								while (reader.kpf > rowDepth);
								break;
							}
							// The column and row counts grow for every cell before EndColumn,
							// including empty cells and cells left of StartColumn, because this
							// runs before those checks.
							if (rowColumn >= sheet.Data.Columns.Count)
							{
								sheet.Data.ColumnCount = rowColumn + 1;
							}
							if (num >= sheet.Data.RowCount)
							{
								sheet.Data.RowCount = num + 1;
							}
							if (reader.kpe == ElementBoundary.StartEnd)
							{
								continue;
							}
							int cellDepth = reader.kpf;
							// Cells before StartColumn are skipped through their closing boundary.
							if (rowColumn < range.StartColumn)
							{
								do
								{
									reader.NextBoundary();
								}
								while (reader.kpf > cellDepth);
								continue;
							}
							do
							{
								reader.NextBoundary();
								if (reader.kpf <= cellDepth)
								{
									break;
								}
								char first = reader.kpd[reader.kpg];
								// Only a v start tag with x set is read. Types with no branch
								// below, such as InlineString, store nothing.
								if ((reader.kpe & ElementBoundary.Start) == ElementBoundary.Start && first == 'v' && reader.kpe == ElementBoundary.Start && reader.x)
								{
									if (cellValueType == ExternalLinkHelper.CellValueType.Number)
									{
										double number = reader.GetTextDouble();
										sheet.Data.SetFormatDouble(num, rowColumn, number, sheet.Data.RowCount);
										continue;
									}
									if (cellValueType == ExternalLinkHelper.CellValueType.SharedString)
									{
										int index = reader.GetTextInt();
										sheet.Data.SetFormatNumber(num, rowColumn, index, sheet.Data.RowCount);
										continue;
									}
									if (cellValueType == ExternalLinkHelper.CellValueType.FormulaString)
									{
										// The text is read honoring the space-preserve flag, then
										// unescaped and decoded. The int that CellMap.fc returns
										// for it is stored the same way as a shared-string index.
										int stringIndex = document.CellMap.fc(TextDecoder.b(ExternalLinkHelper.Unescape(reader.GetText(IsSpacePreserved(reader)))));
										sheet.Data.SetFormatNumber(num, rowColumn, stringIndex, sheet.Data.RowCount);
										continue;
									}
									if (cellValueType == ExternalLinkHelper.CellValueType.Boolean)
									{
										bool boolValue = reader.GetTextFlag();
										sheet.Data.SetFormatBool(num, rowColumn, boolValue, sheet.Data.RowCount);
										continue;
									}
									if (cellValueType == ExternalLinkHelper.CellValueType.Error)
									{
										CalcError error;
										CalcErrors.TryParseErrorText(reader.GetText(false), out error);
										sheet.Data.SetFormatError(num, rowColumn, error, sheet.Data.RowCount);
										continue;
									}
								}
							}
							while (reader.kpf > cellDepth);
						}
						while (reader.kpf > rowDepth);
					}
				}
				// After each row, the loop stops once the reader has left sheetData.
				if (reader.kpf <= depth)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Scans the current element's remaining attributes for one with a nine-character name and
		/// the value "preserve". The attributes it passes over are consumed.
		/// </summary>
		private static bool IsSpacePreserved(CellReader reader)
		{
			while (reader.NextAttribute())
			{
				if (reader.kpj == 9 && reader.kpl - reader.kpk == 8 && reader.kpd[reader.kpk] == 'p' && reader.kpd[reader.kpk + 1] == 'r' && reader.kpd[reader.kpk + 2] == 'e' && reader.kpd[reader.kpk + 3] == 's' && reader.kpd[reader.kpk + 4] == 'e' && reader.kpd[reader.kpk + 5] == 'r' && reader.kpd[reader.kpk + 6] == 'v' && reader.kpd[reader.kpk + 7] == 'e')
				{
					return true;
				}
			}
			return false;
		}
	}
}
