using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel;

/// <summary>
/// A cell's default data (Worksheet2.ToCellData, the sheet's "defaultData" layer): a number (Number), a
/// logical (Logical), a text (Text), an error (Error), a formula (Formula) or any other object (Other); setting one makes
/// it the kind (n) the cell holds.
/// </summary>
internal class CellData
{
    private double number;
    private bool logical;
    private string text;
    private CalcError error;
    private DefaultFormula formula;
    private object other;

    public ValueKind2 n;

    public double Number
    {
        get { return number; }
        set { number = value; n = ValueKind2.Number; }
    }

    public bool Logical
    {
        get { return logical; }
        set { logical = value; n = ValueKind2.Bool; }
    }

    public string Text
    {
        get { return text; }
        set { text = value; n = ValueKind2.String; }
    }

    public CalcError Error
    {
        get { return error; }
        set { error = value; n = ValueKind2.Error; }
    }

    public DefaultFormula Formula
    {
        get { return formula; }
        set { formula = value; n = ValueKind2.Formula; }
    }

    public object Other
    {
        get { return other; }
        set { other = value; n = ValueKind2.Object; }
    }

    public ValueKind2 Kind => n;

    /// <summary>The value the data stands for (a formula's text for a formula).</summary>
    public object a()
    {
        switch (n)
        {
            case ValueKind2.Number:
                return number;
            case ValueKind2.String:
                return text;
            case ValueKind2.Bool:
                return logical;
            case ValueKind2.Error:
                return error;
            case ValueKind2.Formula:
                return formula == null ? null : formula.Text;
            default:
                return other;
        }
    }

    public object GetValue()
    {
        return a();
    }
}

/// <summary>A default formula: its text (Text, as the sheet was given it, without '=').</summary>
internal class DefaultFormula
{
    public DefaultFormula(string text)
    {
        Text = text != null && text.StartsWith("=", StringComparison.Ordinal) ? text.Substring(1) : text;
    }

    public string Text { get; }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's default data (Worksheet2.PageSetup): the value or formula a cell takes again when
    /// its own content is cleared (Worksheet2.ClearCells), recorded as values are set through the
    /// default-data paths (SetCellOrigin, SetRangesObject, SetRangesStyleText) and written as the
    /// sheet's "defaultData". The cells (cg_.e, Cells) refer to a table of CellData and move with
    /// the sheet's row, column and cell inserts and deletes.
    /// </summary>
    internal class SheetLayoutEngine
    {
        private SheetShiftBase<global::CellData> layer;

        public SheetLayoutEngine(Worksheet2 owner)
        {
            this.Owner = owner;
            this.layer = new SheetShiftBase<global::CellData>(new SheetContext<global::CellData>(owner));
        }

        public Worksheet2 Owner { get; set; }

        /// <summary>The default data layer (its cells: e).</summary>
        public SheetShiftBase<global::CellData> cg_ => this.layer;

        /// <summary>The cells with default data, by cell (as the sheet's JSON writer walks them).</summary>
        public DefaultDataCells Cells => new DefaultDataCells(this.layer.e);

        public DefaultDataCells CellStore => this.Cells;

        /// <summary>Records the data (null: none) as the cell's default.</summary>
        public void SetCell(int row, int column, global::CellData data)
        {
            this.Set(new CellRange5(row, column, 1, 1), data);
        }

        /// <summary>Records the data (null: none) as the default of the ranges' cells.</summary>
        public void SetRanges(IEnumerable<CellRange5> ranges, global::CellData data)
        {
            foreach (CellRange5 range in ranges)
            {
                this.Set(range, data);
            }
        }

        /// <summary>Records the formula as the default of the ranges' cells.</summary>
        public void SetRangesFormula(IEnumerable<CellRange5> ranges, string formula)
        {
            global::CellData data = new global::CellData();
            data.Formula = new global::DefaultFormula(formula);
            this.SetRanges(ranges, data);
        }

        private void Set(CellRange5 range, global::CellData data)
        {
            if (data == null)
            {
                this.layer.e.Model.ak(range);
            }
            else
            {
                this.layer.e.Add(range, data);
            }
        }

        /// <summary>The value of the cell's default formula, worked out at the cell; null when the cell has no default formula.</summary>
        public object GetFormulaValue(int row, int column)
        {
            global::CellData data = this.layer.e.GetCellValue(row, column);
            if (data == null || data.Kind != ValueKind2.Formula || data.Formula == null || this.Owner == null)
            {
                return null;
            }
            return this.Owner.Formulas.Evaluate(data.Formula.Text, row, column);
        }

        public void InsertRows(int row, int count)
        {
            this.layer.InsertRows(row, count);
        }

        /// <summary>Deletes rows.</summary>
        public void DeleteRows(int row, int count)
        {
            this.layer.DeleteRows(row, count);
        }

        /// <summary>Inserts columns.</summary>
        public void InsertColumns(int column, int count)
        {
            this.layer.InsertColumns(column, count);
        }

        /// <summary>Deletes columns.</summary>
        public void DeleteColumns(int column, int count)
        {
            this.layer.DeleteColumns(column, count);
        }

        /// <summary>Inserts the cells of the block, shifting right or down.</summary>
        public void InsertCells(int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            this.layer.InsertCells(new CellRange5(row, column, rowCount, columnCount), shiftRight);
        }

        /// <summary>Deletes the cells of the block, shifting left or up.</summary>
        public void DeleteCells(int row, int column, int rowCount, int columnCount, bool shiftLeft)
        {
            this.layer.DeleteCells(new CellRange5(row, column, rowCount, columnCount), shiftLeft);
        }

        /// <summary>A copy for a sheet of another workbook (its owner is set by the copying sheet).</summary>
        public SheetLayoutEngine CloneFor(SpreadsheetDocument document)
        {
            SheetLayoutEngine copy = new SheetLayoutEngine(this.Owner);
            copy.layer = this.layer.CloneWith(new SheetContext<global::CellData>(document));
            return copy;
        }
    }

    /// <summary>The cells of a default data layer.</summary>
    internal sealed class DefaultDataCells
    {
        private readonly CellGrid2<global::CellData> grid;

        public DefaultDataCells(CellGrid2<global::CellData> grid)
        {
            this.grid = grid;
        }

        /// <summary>The cell's default data; with create, a new empty one is recorded for a cell without.</summary>
        public global::CellData GetCell(int row, int column, bool create)
        {
            global::CellData data = this.grid.GetCellValue(row, column);
            if (data == null && create)
            {
                data = new global::CellData();
                this.grid.Add(row, column, data);
            }
            return data;
        }

        /// <summary>The cells that hold default data, walked row by row (Index.Rows.ToRangeMap()).</summary>
        public DefaultDataCells Index => this;

        public DefaultDataCells Rows => this;

        /// <summary>A copy of the map of the cells that hold default data.</summary>
        public RangeMap<int> ToRangeMap()
        {
            return this.grid.Model.au();
        }
    }
}
