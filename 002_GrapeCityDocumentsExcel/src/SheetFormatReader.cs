/*
 * Reads "sheetFormatPr" attributes into the sheet's ColumnSpans and RowSpans. Reset loads
 * ColumnSpans.ad into defaultRowHeight, so a missing defaultRowHeight attribute keeps that value.
 * Apply writes defaultRowHeight to ColumnSpans.af. All other attributes are written to the sheet
 * as soon as they are read.
 */
#pragma warning disable 0067
#pragma warning disable 0169
#pragma warning disable 0414
#pragma warning disable 0108
#pragma warning disable 0219
namespace GrapeCity.Documents.Excel
{
	internal class SheetFormatReader : SheetPartBase
	{
		private readonly Worksheet sheet;
		private double defaultRowHeight;
		private double heightFactor;
		private bool thickTop;
		private bool thickBottom;
		public SheetFormatReader(Worksheet sheet)
		{
			this.sheet = sheet;
			this.b = "sheetFormatPr";
			this.c = 2;
		}
		
		public override void Reset()
		{
			this.defaultRowHeight = this.sheet.ColumnSpans.ad;
			this.heightFactor = 1d;
			this.thickTop = false;
			this.thickBottom = false;
		}
		
		public override void ReadAttribute(JsonReader reader)
		{
			switch (reader.aao() as string)
			{
				case "defaultRowHeight":
					this.defaultRowHeight = reader.aal();
					break;
				case "customHeight":
					this.sheet.ColumnSpans.am = reader.aaj();
					break;
				case "baseColWidth":
					((object)this.sheet.RowSpans as LineBuffer).ilw = reader.aal();
					break;
				case "defaultColWidth":
					this.sheet.RowSpans.af = reader.aal();
					break;
				case "thickTop":
					this.thickTop = reader.aaj();
					break;
				case "thickBottom":
					this.thickBottom = reader.aaj();
					break;
				case "zeroHeight":
					// SheetDataReader checks ab after its rows are read to decide whether to
					// process hidden rows.
					this.sheet.ColumnSpans.ab = reader.aaj();
					break;
			}
		}
		
		public override void Apply()
		{
			// thickTop and thickBottom each add 0.05 to heightFactor, which Reset set to 1, so
			// both together give 1.1.
			if (this.thickTop)
			{
				this.heightFactor += 0.05;
			}

			if (this.thickBottom)
			{
				this.heightFactor += 0.05;
			}

			this.sheet.ColumnSpans.af = this.defaultRowHeight;
		}
	}
}
