using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A pivot chart as a subscriber of its linked pivot table (LoadFromModel adds it to the
    /// table's LayoutBlocks, Delete takes it out): when the table's fields are reset the chart's
    /// series are cleared (ClearSeries), when the table is removed the chart unlinks its series
    /// and drops the link (Detach), and when the table's layout wrote a new data area the series
    /// take their values from it.
    /// </summary>
    internal partial class Chart2 : PivotNotifier
    {
        void PivotNotifier.OnBeforeReset()
        {
            this.ClearSeries();
        }

        void PivotNotifier.OnAfterReset()
        {
            this.Detach();
        }

        void PivotNotifier.afc(string sheetName, List<CellRange> ranges)
        {
            List<CellReference> references = new List<CellReference>();
            StringBuilder formula = new StringBuilder("=");
            foreach (CellRange range in ranges)
            {
                if (range.RowCount <= 0 || range.ColumnCount <= 0)
                {
                    continue;
                }
                CellReference reference = new CellReference();
                reference.SheetName = sheetName;
                reference.StartRow = range.Row;
                reference.StartColumn = range.Column;
                reference.EndRow = range.Row + range.RowCount - 1;
                reference.EndColumn = range.Column + range.ColumnCount - 1;
                if (references.Count > 0)
                {
                    formula.Append(',');
                }
                formula.Append(reference.ToA1String(0, 0, sheetName));
                references.Add(reference);
            }
            if (references.Count > 0)
            {
                this.UpdateSeriesValues(formula.ToString(), references, this.seriesCollection.PlotBy);
            }
        }
    }
}
