using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet2
    {
        // The stores of ShowRowOutline and ShowColumnOutline (the outline symbols show by default).
        private bool nqo = true;
        private bool la = true;

        /// <summary>The header sheet's "defaultDataNode" as the JSON sheet read it (raw JSON, written back as it is); null when the file has none.</summary>
        public string DefaultDataNode;

        /// <summary>The cells the sheet's dynamic array formulas spill into (the cell store's spill list); null when none spills.</summary>
        public CalcOperand GetSpillRanges()
        {
            CalcOperand spills = null;
            foreach (CellRange5 range in this.ChartObjects.GetSpillList())
            {
                if (spills == null)
                {
                    spills = new CalcOperand();
                }
                spills.o(range);
            }
            return spills;
        }

        /// <summary>The number format code of each cell of the range that has a style of its own.</summary>
        public RangeMap<string> GetCellFormatCodes(CellRange5 range)
        {
            RangeMap<string> codes = this.Charts.ItemNames;
            codes.ah(range);
            return codes;
        }

        /// <summary>The style id the cell shows (its own, else its row's, else its column's; 0 the default).</summary>
        public int GetStyleIndex(int row, int column) => this.Charts.GetCellIndex(row, column);

        /// <summary>The sheet's sparkline groups (Filters, the SparklineGroupCollection), as the template processor reads them.</summary>
        public ValidationSet SparklineGroups => this.Filters;

        /// <summary>The public worksheet of this sheet (Tag2, the WorksheetImpl the workbook made for it), as the exporters reach it.</summary>
        public object bp => this.Tag2;

        /// <summary>
        /// The sheet's extension JSON kept for the round trip by key ("addition", "gantt",
        /// "templateLossless", "dataRanges"): the sheet's properties bag, copied with the sheet.
        /// </summary>
        public Dictionary<string, object> ExtendedProperties => this.properties;

        /// <summary>The workbook the sheet belongs to (Book), as the slicer caches and the array calculations read it.</summary>
        public SpreadsheetDocument Workbook => this.Book;

        /// <summary>Filters the column (columnIndex, from the range's first column) of the table or range by the filter.</summary>
        public void ApplyFilter(CellRange5 range, int columnIndex, ValuesFilter filter, bool hideButton)
        {
            this.SetRangeStyle(range, columnIndex, filter, hideButton, false);
        }

        /// <summary>Takes the filter off the column of the table or range and shows its rows again.</summary>
        public void ClearFilter(CellRange5 range, int columnIndex)
        {
            this.SetRangeSize(range, columnIndex);
        }

        /// <summary>The values of the cells of the ranges.</summary>
        public IEnumerable<object> GetRangeValues(CellRange5[] ranges, bool convertTime)
        {
            return this.GetValues(ranges, convertTime);
        }

        /// <summary>The number format code of the cell (General when its format has none), which CELL's format, colour and parentheses read.</summary>
        private static string dq(IWorksheetOperations formats, int row, int column)
        {
            string code = formats.GetCellFormat(row, column).FormatCode;
            return string.IsNullOrEmpty(code) ? "General" : code;
        }

        /// <summary>Whether the sheet has left its workbook (a reference to it no longer resolves).</summary>
        public bool IsDetached => this.Book == null || !this.Book.Worksheets2.Contains(this);

        /// <summary>
        /// Hands the style indexes a sheet reader kept (cells, rows, runs of columns) to the sheet's
        /// cell format store, once the sheet part is read.
        /// </summary>
        public void ApplyLoadedStyles(SheetViewState state)
        {
            if (this.layoutEngine == null)
            {
                this.layoutEngine = this.Book.Events.CreateFormatStore(this);
            }
            SheetFormatStore store = this.layoutEngine as SheetFormatStore;
            if (store != null)
            {
                store.LoadStyles(state);
            }
        }
    }
}
