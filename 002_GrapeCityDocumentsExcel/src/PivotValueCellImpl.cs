using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A cell of a pivot table's data body as the public API shows it (IPivotTable.PivotValueCell):
    /// row and column are offsets in the data body range. Its value is the value the layout wrote
    /// into that cell; its pivot cell names the data field whose values it shows: the one of its row
    /// line when the data fields lie on the row axis, else the one of its column line (the only data
    /// field when the table has one).
    /// </summary>
    internal class PivotValueCellImpl : IPivotValueCell
    {
        private readonly PivotTableImpl table;

        private readonly int row;

        private readonly int column;

        public PivotValueCellImpl(PivotTableImpl table, int row, int column)
        {
            this.table = table;
            this.row = row;
            this.column = column;
        }

        public IPivotCell PivotCell
        {
            get { return new PivotCellImpl(null, null, this.FindDataField()); }
        }

        public object Value
        {
            get { return this.table.DataBodyRange[this.row, this.column].Value; }
        }

        private IPivotField FindDataField()
        {
            IPivotFields dataFields = this.table.DataFields;
            if (dataFields.Count == 0)
            {
                return null;
            }
            if (dataFields.Count == 1)
            {
                return dataFields[0];
            }
            PivotTableModel model = this.table.TableModel;
            bool onRows = model.rowAxis.Contains(-2);
            List<PivotFieldSettings> lines = onRows ? model.RowLabels : model.ColLabels;
            int index = onRows ? this.row : this.column;
            if (lines == null || index < 0 || index >= lines.Count)
            {
                return null;
            }
            int dataIndex = lines[index].AutoSortIndex;
            return dataIndex >= 0 && dataIndex < dataFields.Count ? dataFields[dataIndex] : null;
        }
    }
}
