/*
 * Registers one ColumnReader child that shares the sheet, the workbook writer and the view
 * settings. On Apply it prunes the sheet's RowSpans.au index set to the bounds taken from the
 * RowSpans.at collection.
 */
using System.Collections.Generic;
#pragma warning disable 0067
#pragma warning disable 0169
#pragma warning disable 0414
#pragma warning disable 0108
#pragma warning disable 0219
namespace GrapeCity.Documents.Excel
{
	internal class ColumnsReader : SheetPartBase
	{
		private readonly Worksheet sheet;
		public ColumnsReader(Worksheet sheet, DxfXmlWriter workbook, ViewSettings settings)
		{
			this.sheet = sheet;
			this.b = "cols";
			f.Add(new ColumnReader(sheet, settings)
				{
					a = workbook
				});

			this.c = 2;
		}
		
		public override void Apply()
		{
			// When at holds no entries there are no bounds to keep, so every index in au is
			// removed.
			if (this.sheet.RowSpans.at.h == 0)
			{
				this.sheet.RowSpans.au.Clear();
			}
			else
			{
				HashSet<int> columns = this.sheet.RowSpans.au;
				AnchorCollection<int> ranges = this.sheet.RowSpans.at;
				// The lower bound is jbr of the first entry and the upper bound is jbs of the last
				// entry plus one. For example, jbr 2 and jbs 9 keep indices 2 through 10.
				int min = ranges[0].jbr;
				int max = ranges[ranges.h - 1].jbs + 1;
				columns.RemoveWhere((int index) => index < min || index > max);
			}
		}
	}
}
