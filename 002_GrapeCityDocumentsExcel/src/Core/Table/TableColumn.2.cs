/*
 * Models one table column: its name, caption, style names, totals row setting and its data and
 * total formulas. Formula text set through DataFormulaText or TotalFormulaText stays pending until
 * ParseFormulas evaluates it. Data formulas are evaluated at the column's first data cell and
 * total formulas at its totals cell. The getters render the parsed objects back to text at those
 * same cells. TotalsFunction and TotalLabel read and write the worksheet's totals row while the
 * table shows totals, and use stored fields otherwise. Every cell address comes from Index, the
 * column's current position in Table.Columns.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Core.Table
{
    internal class TableColumn : DocumentBase
    {
        public TableDefinition Table
        {
            get => base.Parent as TableDefinition;
        }

        public CellStyle Style
        {
            get => this.style;
            set => this.style = value;
        }

        /// <summary>
        /// Text from the DataFormulaText setter or CopyFrom; ParseFormulas parses it into
        /// DataFormula and then clears it.
        /// </summary>
        private string pendingDataFormula;

        /// <summary>
        /// Parsed object from the formula service; null means the column has no data formula.
        /// </summary>
        public object DataFormula;

        private string pendingTotalFormula;

        public object TotalFormula;
        private bool isArrayFormula;

        public TotalsRowFunction TotalsFunctionValue;
        public string totalLabel;
        private string caption;
        private string name;
        private uint formatId;
        private bool isLocked;
        private string xmlDataName;
        private string dataStyleName;
        private string totalStyleName;
        private string columnFormula;
        private CellStyle style;
        public int Options;
        /// <summary>
        /// Both start at -1 and are only carried over by CopyFrom and Clone; nothing else in this
        /// class reads them.
        /// </summary>
        public int SourceIndex = -1;
        public int TargetIndex = -1;
        private int uniqueId = -1;

        /// <summary>
        /// Found by searching Table.Columns on every call, so each address computed below pays for
        /// that search.
        /// </summary>
        public int Index
        {
            get => this.Table.Columns.IndexOf(this);
        }

        /// <summary>
        /// The setter only stores pending text. Until ParseFormulas runs, the getter still renders
        /// the previous DataFormula, or null if there is none.
        /// </summary>
        public string DataFormulaText
        {
            get
            {
                if (this.DataFormula != null)
                {
                    var range = Table.DataRange;
                    return ((IFormulaService)Table.Worksheet.Formulas).ToText(DataFormula,
                        range.Row,
                        range.Column + Index,
                        null, OutputFormat.File, false, false, false);
                }
                return null;
            }
            set => this.pendingDataFormula = value;
        }


        /// <summary>
        /// Rendered at the totals range's row, offset by Index, so the text is relative to this
        /// column's totals cell.
        /// </summary>
        public string TotalFormulaText
        {
            get
            {
                if (this.TotalFormula != null)
                {
                    var totalRow = Table.TotalsRange;
                    return ((IFormulaService)Table.Worksheet.Formulas).ToText(TotalFormula,
                        totalRow.Row,
                        totalRow.Column + Index,
                        null, OutputFormat.File, false, false, false);
                }

                return null;
            }
            set => this.pendingTotalFormula = value;
        }


        public bool IsArrayFormula
        {
            get => this.isArrayFormula;
            set => this.isArrayFormula = value;
        }

        public string Caption
        {
            get => this.caption;
            set => this.caption = value;
        }

        public string Name
        {
            get => this.name;
            set => this.name = value;
        }

        /// <summary>
        /// With totals hidden, this returns the stored value. Otherwise it reads the formula in the
        /// last table row; EndRow is exclusive, as the loop in GetValues shows, so EndRow - 1 is
        /// the totals row. A missing cell gives none. Function codes 101–105, 107, 109 and 110 map
        /// to the enum values below. Any other code, such as 106 or 108, gives custom.
        /// </summary>
        public TotalsRowFunction TotalsFunction
        {
            get
            {
                if (!Table.ShowTotals)
                    return this.TotalsFunctionValue;
                var row = Table.Range.EndRow - 1;
                var column = Table.Range.StartColumn + Index;
                var cellIndex = Table.Worksheet.GetCellIndex(row, column);
                if (cellIndex < 0)
                    return TotalsRowFunction.none;

                var function = Table.GetSubtotalFunction(cellIndex,
                    Table.TableName,
                    Name);
                if (function == 101)
                    return TotalsRowFunction.average;
                if (function == 102)
                    return TotalsRowFunction.countNums;
                if (function == 103)
                    return TotalsRowFunction.count;
                if (function == 104)
                    return TotalsRowFunction.max;
                if (function == 105)
                    return TotalsRowFunction.min;
                if (function == 107)
                    return TotalsRowFunction.stdDev;
                if (function == 109)
                    return TotalsRowFunction.sum;
                if (function == 110)
                    return TotalsRowFunction.@var;
                return TotalsRowFunction.custom;
            }
            // The value is always stored. It is written into the table only when the column has a
            // Table, because of the null-conditional call.
            set
            {
                this.TotalsFunctionValue = value;
                Table?.ApplyTotalsFunction(Index, value);
            }
        }

        /// <summary>
        /// With totals shown, the label is the totals cell's current value as a string, or null for
        /// an empty cell. The stored field is returned only while totals are hidden.
        /// </summary>
        public string TotalLabel
        {
            get
            {
                if (!Table.ShowTotals)
                    return this.totalLabel;
                var row = Table.Range.EndRow - 1;
                var column = Table.Range.StartColumn + Index;
                return Table.Worksheet.GetCellValue(row, column, false, true)?.ToString();
            }
            // With totals shown, the label goes both into the field and into the totals cell at
            // the last table row.
            set
            {
                if (!Table.ShowTotals)
                {
                    this.totalLabel = value;
                    return;
                }

                var row = Table.Range.EndRow - 1;
                var column = Table.Range.StartColumn + Index;
                this.totalLabel = value;
                Table.Worksheet.SetCellValue(row, column, value);
            }
        }


        public uint FormatId
        {
            get => this.formatId;
            set => this.formatId = value;
        }

        public bool IsLocked
        {
            get => this.isLocked;
            set => this.isLocked = value;
        }

        public int UniqueId
        {
            get => this.uniqueId;
            set => this.uniqueId = value;
        }

        public string XmlDataName
        {
            get => this.xmlDataName;
            set => this.xmlDataName = value;
        }

        public string DataStyleName
        {
            get => this.dataStyleName;
            set => this.dataStyleName = value;
        }

        public string TotalStyleName
        {
            get => this.totalStyleName;
            set => this.totalStyleName = value;
        }

        /// <summary>
        /// Setting this immediately applies the formula to the column through the table, using the
        /// current Index.
        /// </summary>
        public string ColumnFormula
        {
            get => this.columnFormula;
            set
            {
                this.columnFormula = value;
                Table.ApplyColumnFormula(Index, this.columnFormula);
            }
        }
        /// <summary>
        /// Changes only the stored text; ApplyColumnFormula is not called and the worksheet is left
        /// as is.
        /// </summary>
        public string SetColumnFormulaSilently
        {
            set => this.columnFormula = value;
        }

        /// <summary>
        /// Like DataFormulaText, but it uses the service's display rendering rather than ToText.
        /// </summary>
        public string GetDataFormula()
        {
            if (this.DataFormula == null)
                return null;
            return ((IFormulaService)Table.Worksheet.Formulas).ToDisplayText(this.DataFormula,
                Table.DataRange.Row,
                Table.DataRange.Column + Index,
                null, OutputFormat.File, false);
        }

        /// <summary>
        /// Does nothing when the name is unchanged; the comparison is case-sensitive. Unless force
        /// is set, a name already used in Table.Columns is replaced with one from GenerateName. The
        /// header cell is written only when the header row is shown. The old name is captured first
        /// so RenameColumn can map old to new. Silent skips RenameColumn, but formula references
        /// are always updated.
        /// </summary>
        public void Rename(string name, bool force = false, bool silent = false)
        {
            if (this.Name == name ||
                this.Name != null && this.Name.Equals(name))
                return;

            var old = this.Name;
            if (!force && Table.Columns.ContainsName(name))
               name = Table.Columns.GenerateName(Index, name, false);


            int row = Table.Range.Row;
            int col = Table.Range.Column + Table.Columns.IndexOf(this);

            if (Table.ShowHeaderRow)
                Table.Worksheet.SetCellValue(row, col, name);
            this.Name = name;

            if (!silent)
                Table.RenameColumn(Table.TableName, old, name);
            Table.UpdateFormulaReferences();
        }

        /// <summary>
        /// Covers only this column's slice of the data range. With asText, it reads each row's
        /// display text. Otherwise it asks the worksheet for the raw values of that one-column
        /// range.
        /// </summary>
        public IEnumerable<object> GetValues(bool asText = false)
        {
            CellRange5 range = Table.DataRange;
            CellRange5 rangeColumn = new CellRange5()
            {
                Row = range.Row,
                RowCount = range.RowCount,
                Column = range.Column + Index,
                ColumnCount = 1,
            };

            if (asText)
            {
                List<object> list = new List<object>();
                for (int i = rangeColumn.StartRow; i < rangeColumn.EndRow; ++i)
                    list.Add(Table.Worksheet.GetCellText(i, rangeColumn.Column, false));
                return list;
            }
            else
            {
                List<CellRange5> ranges = new List<CellRange5>{rangeColumn};
                return Table.Worksheet.GetValues(ranges, false);
            }
        }

        /// <summary>
        /// Keys are each row's display text, or reference text in the workbook culture for
        /// reference values. When two rows give the same text, the first row's value is kept; rows
        /// showing "1", "1", "2" yield two entries. Adding i to StartRow maps each value back to
        /// its row, assuming GetValues returns one value per row in order.
        /// </summary>
        public Dictionary<string, object> GetValueMap()
        {
            var range = Table.DataRange;
            CellRange5 rangeColumn = new CellRange5()
            {
                Row = range.Row,
                RowCount = range.RowCount,
                Column = range.Column + Index,
                ColumnCount = 1,
            };

            Dictionary<string, object> dict = new Dictionary<string, object>();
            List<object> values = Table.Worksheet.GetValues(new List<CellRange5> {rangeColumn}, false).ToList();
            for (int i = 0; i < values.Count; ++i)
            {
                object value = values[i];
                string text = FontMetrics.IsReferenceValue(value) ? FontMetrics.GetReferenceText(value, Table.Worksheet.Workbook.Culture) : Table.Worksheet.GetCellText(i + rangeColumn.StartRow, rangeColumn.Column, false);
                if (!dict.ContainsKey(text))
                    dict.Add(text, value);
            }
            return dict;
        }

        /// <summary>
        /// An iterator: the data range is read only when enumeration starts, and values are yielded
        /// row by row, one per row since the range is one column wide.
        /// </summary>
        public IEnumerable<object> EnumerateCells()
        {
            CellRange5 range = Table.DataRange;
            CellRange5 rangeColumn = new CellRange5()
            {
                Row = range.Row,
                RowCount = range.RowCount,
                Column = range.Column + Index,
                ColumnCount = 1,
            };
            var value = Table.Worksheet.GetValuesArray(
                rangeColumn.Row,
                rangeColumn.Column,
                rangeColumn.RowCount,
                rangeColumn.ColumnCount, false);

            for (int i = value.GetLowerBound(0); i <= value.GetUpperBound(0); i++)
            {
                for (int j = value.GetLowerBound(1); j <= value.GetUpperBound(1); j++)
                {
                    object v = value[i, j];

                    yield return v;
                }
            }
        }

        /// <summary>
        /// A data formula is parsed as an array formula when IsArrayFormula is set. A total formula
        /// is always parsed as general. A pending text is cleared only after it parses
        /// successfully. On failure the exception is rethrown with the table name and the text
        /// stays pending. If the data formula fails, the total formula is not attempted.
        /// </summary>
        public void ParseFormulas()
        {
            if (this.pendingDataFormula != null)
            {
                try
                {
                    DataFormula = ((IFormulaService)Table.Worksheet.Formulas).Evaluate(pendingDataFormula,
                        Table.DataRange.Row,
                        Table.DataRange.Column + Index,
                        null, false, IsArrayFormula ? FormulaKind.Array : FormulaKind.General, true, false);
                }
                catch (InvalidFormulaException e)
                {
                    throw new InvalidFormulaException($"The table {Table.TableName}'s formula is invalid! [{e.Message}]");
                }
                pendingDataFormula = null;
            }

            if (this.pendingTotalFormula != null)
            {
                try
                {
                    TotalFormula =
                        ((IFormulaService)Table.Worksheet.Formulas).Evaluate(pendingTotalFormula,
                            Table.TotalsRange.Row,
                            Table.TotalsRange.Column + Index,
                            null, false, FormulaKind.General, true, false);
                }
                catch (InvalidFormulaException e)
                {
                    throw new InvalidFormulaException($"The table {Table.TableName}'s formula is invalid! [{e.Message}]");
                }
                pendingTotalFormula = null;
            }
        }

        /// <summary>
        /// Parsed formulas are not shared. The source's pending text, or else its formula rendered
        /// as text, becomes this column's pending text, so ParseFormulas re-parses it at this
        /// column's own cells. Rendering needs the source column to belong to a table. The style
        /// reference is shared, not duplicated.
        /// </summary>
        public void CopyFrom(TableColumn sourceColumn)
        {
            this.Name = sourceColumn.Name;

            this.Options = sourceColumn.Options;
            this.caption = sourceColumn.caption;
            this.formatId = sourceColumn.formatId;
            this.isLocked = sourceColumn.isLocked;
            this.columnFormula = sourceColumn.columnFormula;
            this.isArrayFormula = sourceColumn.isArrayFormula;

            DataFormula = null;
            this.pendingDataFormula = sourceColumn.pendingDataFormula != null
                ? sourceColumn.pendingDataFormula
                : sourceColumn.DataFormulaText;

            TotalFormula = null;
            this.pendingTotalFormula = sourceColumn.pendingTotalFormula != null
                ? sourceColumn.pendingTotalFormula
                : sourceColumn.TotalFormulaText;
            this.TotalsFunctionValue = sourceColumn.TotalsFunctionValue;
            this.totalLabel = sourceColumn.totalLabel;
            this.SourceIndex = sourceColumn.SourceIndex;
            this.uniqueId = sourceColumn.uniqueId;
            this.TargetIndex = sourceColumn.TargetIndex;
            this.xmlDataName = sourceColumn.xmlDataName;
            this.dataStyleName = sourceColumn.dataStyleName;
            this.totalStyleName = sourceColumn.totalStyleName;
            this.style = sourceColumn.style;
        }

        /// <summary>
        /// Strips one leading "=", so "=A1*2" is parsed as "A1*2". Unlike the DataFormulaText
        /// setter, it parses at once, always as a general formula whatever IsArrayFormula says. The
        /// formula must not be null, since StartsWith is called on it.
        /// </summary>
        public void SetDataFormula(string formula, bool isA1)
        {
            if (formula.StartsWith("=", StringComparison.Ordinal))
                formula = formula.Substring(1);
            try
            {
                DataFormula = ((IFormulaService)Table.Worksheet.Formulas).Evaluate(formula,
                    Table.DataRange.Row,
                    Table.DataRange.Column + Index,
                    isA1, false, FormulaKind.General, true, false);
            }
            catch (InvalidFormulaException e)
            {
                throw new InvalidFormulaException($"The table {Table.TableName}'s formula is invalid! [{e.Message}]");
            }
        }

        /// <summary>
        /// The parsed formula objects and the style are shared with the copy, not duplicated. The
        /// lock state and format id are not copied.
        /// </summary>
        public TableColumn Clone()
        {
            return new TableColumn()
            {
                DataFormula = this.DataFormula,
                pendingDataFormula = this.pendingDataFormula,
                TotalsFunctionValue = this.TotalsFunctionValue,
                TotalFormula = this.TotalFormula,
                pendingTotalFormula = this.pendingTotalFormula,
                totalLabel = this.totalLabel,
                SourceIndex = this.SourceIndex,
                TargetIndex = this.TargetIndex,
                caption = this.caption,
                name = this.name,
                uniqueId = this.uniqueId,
                xmlDataName = this.xmlDataName,
                dataStyleName = this.dataStyleName,
                totalStyleName = this.totalStyleName,
                Options = this.Options,
                columnFormula = this.columnFormula,
                isArrayFormula = this.isArrayFormula,
                style = this.style
            };
        }
    }
}
