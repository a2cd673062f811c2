/*
 * Builds a new document that holds only the cells which external references and defined names
 * point at, with values copied from a source workbook. Sheets come either from an explicit list of
 * SheetEntry objects or, when that list is null, straight from the workbook, and every lookup
 * method checks which case applies. Build first gathers the needed ranges per sheet name. It then
 * creates the sheets in the result, copies the data values in those ranges, and finally adds the
 * defined names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.Drawing;

#pragma warning disable CS0657

namespace GrapeCity.Documents.Excel
{
	internal class WorkbookBuilder
	{
		SpreadsheetDocument workbook;

		public SpreadsheetDocument Workbook
		{
			get => workbook;
			// Clearing sheets makes every lookup below use the new workbook's own sheets, and
			// leaves AddSheetEntry with no list to add to.
			set { workbook = value; sheets = null; }
		}

		List<SheetEntry> sheets = new List<SheetEntry>();

		public IList<SheetEntry> Sheets => sheets;

		public List<DefinedNameKey> NameKeys = new List<DefinedNameKey>();

		public List<ExtendedRef> ExtendedRefs = new List<ExtendedRef>();

		public List<NameRef> NameRefs = new List<NameRef>();

		public bool Flag;

		public string? FileName, DirectoryName;

		/// <summary>
		/// Reading gives DirectoryName combined with FileName, with a missing part taken as empty;
		/// writing splits the value back into those two fields.
		/// </summary>
		public string Password { get => PathHelper.Combine(DirectoryName ?? string.Empty, FileName ?? string.Empty)!; set { FileName = PathHelper.GetFileName(value); DirectoryName = PathHelper.GetDirectory(value); } }

		public WorkbookBuilder(SpreadsheetDocument workbook)
		{
			this.workbook = workbook;
		}

		public int GetSheetCount()
		{
			if (sheets != null)
				return sheets.Count;
			return Workbook.Worksheets2.Count;
		}

		public SpreadsheetDocument Build()
		{
			var result = new SpreadsheetDocument(Workbook.Options);
			// Maps each sheet name to the ranges and expressions needed from it; the result gets a
			// sheet only for names found here.
			Dictionary<string, CalcOperand> ranges = new Dictionary<string, CalcOperand>();
			if (ExtendedRefs != null)
			{
				foreach (var reference in ExtendedRefs)
				{
					List<string> sheetNames = new List<string>();
					// A reference with an address covers the sheets by position from the one in
					// name through the one in address. For example, with sheets A, B and C, name A
					// and address C add all three. An unknown first name, or a last sheet that
					// comes before the first, adds nothing.
					if (!string.IsNullOrEmpty(reference.address))
					{
						int first = GetSheetIndex(reference.name);
						for (int last = GetSheetIndex(reference.address), index = first; first >= 0 && index <= last; index++)
							sheetNames.Add(GetSheetName(index));
					}
					else
						sheetNames.Add(reference.name);
					foreach (var sheetName in sheetNames)
					{
						CalcOperand operand;
						if (!ranges.TryGetValue(sheetName, out operand))
						{
							operand = new CalcOperand();
							ranges.Add(sheetName, operand);
						}
						operand.n(reference.expression);
					}
				}
			}
			// Sheet-scoped names wait for their sheets, which are made below.
			var scopedNames = new List<KeyValuePair<string, CellFormat5>>();
			if (NameRefs != null)
			{
				foreach (var nameRef in NameRefs)
				{
					CellFormat5 format = null;
					// A name without a sheet is looked up among the workbook's names. A
					// sheet-scoped name is looked up on its sheet first and then in the workbook.
					if (string.IsNullOrEmpty(nameRef.name))
						format = Workbook.CellMap.ex(nameRef.path);
					else
					{
						var sheet = GetSheetByName(nameRef.name);
						if (sheet != null)
							format = sheet.Formulas.ex(nameRef.path);
						if (format == null)
							format = Workbook.CellMap.ex(nameRef.path);
					}
					if (format != null)
					{
						// fa is called on the result's CellMap. When the reference is an error,
						// the copied name is kept but its text becomes #REF!, and no range is
						// recorded for it.
						CellReference reference = result.CellMap.fa(format);
						format = format.Copy();
						if (reference.Flags == CellReferenceFlags.Error)
							format.Text = "#REF!";
						if (string.IsNullOrEmpty(nameRef.name))
							result.CellMap.ek.Add(format);
						else
							scopedNames.Add(new KeyValuePair<string, CellFormat5>(nameRef.name, format));
						if (reference.Flags != CellReferenceFlags.Error)
						{
							CalcOperand operand;
							if (!ranges.TryGetValue(reference.SheetName, out operand))
							{
								operand = new CalcOperand();
								ranges.Add(reference.SheetName, operand);
							}
							operand.o(new CellRange5(reference.StartRow, reference.StartColumn, reference.RowCount, reference.ColumnCount));
						}
					}
				}
			}
			// Without an entry list, entries are made from the workbook's sheets, and each sheet's
			// IsSelected2 is taken as the hidden flag.
			var entries = sheets;
			if (entries == null)
			{
				entries = new List<SheetEntry>();
				foreach (var sheet in workbook.Worksheets2)
				{
					var entry = new SheetEntry(workbook);
					entry.Name = sheet.Name;
					entry.IsHidden = sheet.IsSelected2;
					entry.Sheet = sheet;
					entries.Add(entry);
				}
			}
			// Sheets named in ranges are created in entry order first, so the result keeps the
			// source order; operands with j set get no sheet.
			foreach (var entry in entries)
			{
				CalcOperand operand;
				if (ranges.TryGetValue(entry.Name, out operand) && !operand.j)
				{
					Worksheet2 sheet = new Worksheet2();
					result.Worksheets2.Add(sheet);
					sheet.SetName(entry.Name);
					sheet.IsSelected2 = entry.IsHidden;
					sheet.UsedRangeCount = result.Worksheets2.Count + 1;
				}
			}
			// Names reached only through references, with no entry, still get a sheet, marked with
			// IsSelected2. Lookup by name ignores case, so a name that differs only in case reuses
			// the existing sheet.
			foreach (var pair in ranges)
			{
				if (result.Worksheets2[pair.Key] == null && !pair.Value.j)
				{
					Worksheet2 sheet = new Worksheet2();
					result.Worksheets2.Add(sheet);
					sheet.SetName(pair.Key);
					sheet.UsedRangeCount = result.Worksheets2.Count + 1;
					sheet.IsSelected2 = true;
				}
			}
			foreach (var sheet in result.Worksheets2)
			{
				CalcOperand operand;
				// Sheets with IsSelected2 set get no data copied; this covers sheets made for
				// hidden entries and sheets for names without an entry.
				if (ranges.TryGetValue(sheet.Name, out operand) && !operand.j && !sheet.IsSelected2)
					foreach (CellRun run in operand)
						foreach (IndexSpan span in run.e)
						{
							// Each span of a run gives one rectangle. Only the source's used data
							// range within that rectangle is copied, and when that range is empty
							// nothing is copied.
							CellRange5 range = new CellRange5(span.iux, run.ivk, span.c, run.d);
							foreach (var entry in entries)
								if (entry.Name.Equals(sheet.Name))
								{
									var usedRange = entry.Sheet.GetUsedRange(UsedRangeType.Data, range);
									if (!usedRange.IsEmpty)
										sheet.SetRangesValueObject(new CellRange5[] { usedRange }, entry.Sheet.GetValuesArray(usedRange.Row, usedRange.Column, usedRange.RowCount, usedRange.ColumnCount), false, true);
								}
						}
				sheet.ChartObjects.GetIndexMap().av();
			}
			// An empty result still gets one sheet, named after the first source sheet, or Sheet1
			// when there is no source sheet.
			if (result.Worksheets2.Count == 0)
			{
				Worksheet2 sheet = new Worksheet2();
				result.Worksheets2.Add(sheet);
				sheet.SetName(this.GetSheetCount() > 0 ? GetSheetName(0) : "Sheet1");
				sheet.UsedRangeCount = result.Worksheets2.Count + 1;
			}
			// A scoped name whose sheet was not created in the result is dropped.
			foreach (var pair in scopedNames)
				result.Worksheets2[pair.Key]?.Formulas.ek.Add(pair.Value);
			return result;
		}

		/// <summary>
		/// Entries, extended references and name references are cloned one by one; Workbook and
		/// NameKeys stay shared with the original.
		/// </summary>
		public WorkbookBuilder Clone()
		{
			var copy = (WorkbookBuilder)MemberwiseClone();
			if (sheets != null)
			{
				copy.sheets = new List<SheetEntry>();
				foreach (var entry in sheets)
					copy.sheets.Add(entry.Clone());
			}
			if (ExtendedRefs != null)
			{
				copy.ExtendedRefs = new List<ExtendedRef>();
				foreach (var reference in ExtendedRefs)
					copy.ExtendedRefs.Add(reference.Clone());
			}
			if (NameRefs != null)
			{
				copy.NameRefs = new List<NameRef>();
				foreach (var reference in NameRefs)
					copy.NameRefs.Add(reference.Clone());
			}
			return copy;
		}

		public CellFormat5 FindDefinedName(string name)
		{
			return Workbook.CellMap.ex(name);
		}

		public string GetSheetName(int index)
		{
			if (sheets != null)
				return sheets[index].Name!;
			return Workbook.Worksheets2[index].Name;
		}

		/// <summary>
		/// Entries are matched ignoring case, and -1 is returned when none matches. Without entries
		/// the workbook lookup is used, and an unknown name gives -1 there too.
		/// </summary>
		public int GetSheetIndex(string name)
		{
			if (sheets != null)
			{
				for (int index = 0; index < sheets.Count; index++)
					if (sheets[index].Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
						return index;
				return -1;
			}
			return Workbook.Worksheets2[name]?.Index ?? -1;
		}

		/// <summary>
		/// With entries, flag goes to the entry, which passes it on when the document must add the
		/// sheet; a hidden entry gives null.
		/// </summary>
		public Worksheet2 GetSheetByIndex(int index, bool flag = true)
		{
			if (sheets == null)
				return Workbook.Worksheets2[index];
			return sheets[index].GetSheet(flag);
		}

		/// <summary>
		/// An entry with no sheet yet asks the document's EnsureSheet for one, using this index and
		/// name.
		/// </summary>
		public Worksheet2 GetSheetByIndexAndName(int index, string name)
		{
			if (sheets == null)
				return Workbook.Worksheets2[index];
			return sheets[index].GetSheetByIndex(index, name);
		}

		/// <summary>
		/// Entry names match ignoring case. Reading entry.Sheet may create the worksheet, or return
		/// null for a hidden entry.
		/// </summary>
		public Worksheet2 GetSheetByName(string name)
		{
			if (sheets == null)
				return Workbook.Worksheets2[name];
			foreach (var entry in sheets)
				if (entry.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
					return entry.Sheet;
			return null;
		}

		/// <summary>
		/// Needs the entry list; once Workbook has been set, that list is null.
		/// </summary>
		public SheetEntry AddSheetEntry(string name)
		{
			var entry = new SheetEntry(Workbook);
			entry.Name = name;
			sheets.Add(entry);
			return entry;
		}
	}
}
