/*
 * Holds a pivot item's name, caption and placement. Each index defaults to -1 until assigned, and
 * Clone copies all five fields.
 */
namespace GrapeCity.Documents.Excel
{
	internal class PivotItemSettings
	{
		public string Name;

		public string Caption;

		public PivotItemSettings Clone()
		{
			return new PivotItemSettings
			{
				Name = Name,
				RowIndex = RowIndex,
				ColumnIndex = ColumnIndex,
				Order = Order,
				Caption = Caption
			};
		}

		public int RowIndex = -1;

		public int ColumnIndex = -1;

		public int Order = -1;
	}
}
