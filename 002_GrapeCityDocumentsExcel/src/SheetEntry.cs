/*
 * Describes one sheet by name and hidden flag, and creates its worksheet on first access. A hidden
 * entry never yields a worksheet. For other entries, GetSheet or GetSheetByIndex asks the owning
 * document for a worksheet and gives it the entry's name.
 */
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.Drawing;

#pragma warning disable CS0657

namespace GrapeCity.Documents.Excel
{
	internal class SheetEntry
	{
		SpreadsheetDocument document;

		Worksheet2 sheet = null!;

		string name = null!;

		public string Name { get => name; set => name = value; }

		bool isHidden = false;

		public bool IsHidden { get => isHidden; set => isHidden = value; }

		public Worksheet2 Sheet
		{
			get => GetSheet(true);
			set => sheet = value;
		}

		public Worksheet2? GetSheet(bool flag)
		{
			if (IsHidden)
				return null;
			if (sheet == null)
			{
				sheet = document.AddSheet(-1, flag);
				sheet.SetName(this.Name);
			}
			return sheet;
		}

		public Worksheet2? GetSheetByIndex(int index, string sheetName)
		{
			if (IsHidden)
				return null;
			if (sheet == null)
			{
				sheet = document.EnsureSheet(index, sheetName);
				sheet.SetName(this.Name);
			}
			return sheet;
		}

		public SheetEntry(SpreadsheetDocument document)
		{
			this.document = document;
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the copy shares the document and any worksheet already
		/// created.
		/// </summary>
		public SheetEntry Clone()
		{
			return MemberwiseClone() as SheetEntry;
		}
	}
}
