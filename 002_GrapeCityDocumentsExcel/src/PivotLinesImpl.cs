using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The lines of a pivot table's row or column axis as the public API shows them (IPivotAxis.
    /// PivotLines): one per line the layout made (the table's RowLabels or ColLabels), in order.
    /// Each read gives a view of the line as it stands.
    /// </summary>
    internal class PivotLinesImpl : IPivotLines
    {
        private readonly PivotTableImpl table;

        private readonly bool isRow;

        public PivotLinesImpl(PivotTableImpl table, bool isRow)
        {
            this.table = table;
            this.isRow = isRow;
        }

        private List<PivotFieldSettings> Lines
        {
            get
            {
                PivotTableModel model = this.table.TableModel;
                return (this.isRow ? model.RowLabels : model.ColLabels) ?? new List<PivotFieldSettings>();
            }
        }

        public int Count
        {
            get { return this.Lines.Count; }
        }

        public IPivotLine this[int index]
        {
            get
            {
                List<PivotFieldSettings> lines = this.Lines;
                if (index < 0 || index >= lines.Count)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(index));
                }
                return new PivotLineImpl(this.table, this.isRow, lines[index], index);
            }
        }

        public IEnumerator<IPivotLine> GetEnumerator()
        {
            List<PivotFieldSettings> lines = this.Lines;
            for (int index = 0; index < lines.Count; index++)
            {
                yield return new PivotLineImpl(this.table, this.isRow, lines[index], index);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// One line of a pivot axis: its kind (a line of items, a subtotal, the grand total or a blank
    /// line), its place on the axis, and its cells: one for each field item the line shows, from
    /// the level its items start at down (the data fields' level gives a cell naming the data field).
    /// A total line gives one cell for the item it totals; the grand total and blank lines give a
    /// cell only for the data field they stand for.
    /// </summary>
    internal class PivotLineImpl : IPivotLine, IPivotLineCells
    {
        private readonly PivotTableImpl table;

        private readonly bool isRow;

        private readonly PivotFieldSettings line;

        private readonly int position;

        private List<IPivotCell> cells;

        public PivotLineImpl(PivotTableImpl table, bool isRow, PivotFieldSettings line, int position)
        {
            this.table = table;
            this.isRow = isRow;
            this.line = line;
            this.position = position;
        }

        public PivotLineType LineType
        {
            get
            {
                switch (this.line.SortMode)
                {
                    case PivotSummaryFunction.Index:
                    case PivotSummaryFunction.Data:
                        return PivotLineType.Regular;
                    case PivotSummaryFunction.Grand:
                        return PivotLineType.GrandTotal;
                    case PivotSummaryFunction.Blank:
                        return PivotLineType.Blank;
                    default:
                        return PivotLineType.Subtotal;
                }
            }
        }

        public int Position
        {
            get { return this.position; }
        }

        public IPivotLineCells PivotLineCells
        {
            get { return this; }
        }

        public int Count
        {
            get { return this.Cells.Count; }
        }

        public IPivotCell this[int index]
        {
            get { return this.Cells[index]; }
        }

        public IEnumerator<IPivotCell> GetEnumerator()
        {
            return this.Cells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private List<IPivotCell> Cells
        {
            get
            {
                if (this.cells == null)
                {
                    this.cells = this.BuildCells();
                }
                return this.cells;
            }
        }

        private List<IPivotCell> BuildCells()
        {
            List<IPivotCell> result = new List<IPivotCell>();
            PivotTableModel model = this.table.TableModel;
            List<int> axis = this.isRow ? model.rowAxis : model.colAxis;
            IPivotField lineDataField = this.DataField(this.line.AutoSortIndex);
            PivotLineType type = this.LineType;
            if (type == PivotLineType.GrandTotal || type == PivotLineType.Blank)
            {
                if (lineDataField != null)
                {
                    result.Add(new PivotCellImpl(null, null, lineDataField));
                }
                return result;
            }
            for (int offset = 0; offset < this.line.SubtotalIndexes.Count; offset++)
            {
                int level = this.line.Position + offset;
                if (level < 0 || level >= axis.Count)
                {
                    break;
                }
                int itemIndex = this.line.SubtotalIndexes[offset];
                if (axis[level] == -2)
                {
                    result.Add(new PivotCellImpl(null, null, this.DataField(itemIndex)));
                    continue;
                }
                IPivotField field = axis[level] < this.table.PivotFields.Count ? this.table.PivotFields[axis[level]] : null;
                IPivotItem item = field != null && itemIndex >= 0 && itemIndex < field.PivotItems.Count ? field.PivotItems[itemIndex] : null;
                result.Add(new PivotCellImpl(field, item, lineDataField));
            }
            return result;
        }

        private IPivotField DataField(int index)
        {
            IPivotFields dataFields = this.table.DataFields;
            return index >= 0 && index < dataFields.Count ? dataFields[index] : null;
        }
    }

    /// <summary>A cell of a pivot line: the field and item it shows, and the data field it stands for.</summary>
    internal class PivotCellImpl : IPivotCell
    {
        public PivotCellImpl(IPivotField pivotField, IPivotItem pivotItem, IPivotField dataField)
        {
            this.PivotField = pivotField;
            this.PivotItem = pivotItem;
            this.DataField = dataField;
        }

        public IPivotField PivotField { get; }

        public IPivotItem PivotItem { get; }

        public IPivotField DataField { get; }
    }
}
