/*
 * Shares one PivotTableModel across a reader tree: Reset copies this element's PivotTable into
 * each direct child that is a PivotTableElementBase and leaves other children alone.
 */
namespace GrapeCity.Documents.Excel
{
	internal class PivotTableElementBase : JsonConverterBase
	{
		private PivotTableModel pivotTable;

		public PivotTableModel PivotTable { get { return this.pivotTable; } set { this.pivotTable = value; } }

		public override void Reset()
		{
			foreach (JsonConverterBase child in this.f)
			{
				PivotTableElementBase element = child as PivotTableElementBase;
				if (element != null)
				{
					element.PivotTable = this.PivotTable;
				}
			}
		}
	}
}
