using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a scenario on <see cref="Worksheet"/>.
    /// </summary>
    internal class Scenario : IScenario
    {
        private SheetRegion region;

        private IRange changingCells;

        private List<object> values;

        /// <summary>
        /// A scenario built this way derives ChangingCells and Values lazily from region.Items.
        /// </summary>
        public Scenario(SheetRegion region)
        {
            this.region = region;
        }

        public Scenario(SheetRegion region, IRange changingCells, List<object> values)
        {
            this.region = region;
            this.changingCells = changingCells;
            this.values = values;
        }

        /// <summary>
        /// Returns the index of the scenario in <see cref="ScenarioCollection"/>.
        /// </summary>
        public int Index => this.region.Index;

        /// <summary>
        /// Gets/sets the name of this scenario.
        /// </summary>
        public string Name
        {
            get => this.region.Title;
            set => region.Title = value;
        }

        /// <summary>
        /// Gets/sets comment about this scenario.
        /// </summary>
        public string Comment
        {
            get => this.region.Description;
            set => region.Description = value;
        }

        /// <summary>
        /// Gets/sets whether this scenario should be hidden.
        /// </summary>
        public bool Hidden
        {
            get => this.region.IsProtected;
            set => region.IsProtected = value;
        }

        /// <summary>
        /// Gets/sets whether scenario cannot be edited.
        /// </summary>
        public bool Locked
        {
            get => this.region.IsVisible;
            set => region.IsVisible = value;
        }

        /// <summary>
        /// Gets the changing cells of this scenario.
        /// </summary>
        public IRange ChangingCells
        {
            get
            {
                if (changingCells == null)
                {
                    // Adds one single-cell range for each item, in item order.
                    CalcOperand ranges = new CalcOperand();
                    foreach (RegionCell cell in this.region.Items)
                    {
                        CellRange5 range = new CellRange5(cell.Row, cell.Column, 1, 1);
                        ranges.o(range);
                    }
                    this.changingCells = new RangeImpl((WorksheetImpl)this.region.Workbook.Tag2, ranges.ac(), SelectionScope.Cell);
                }
                return changingCells;
            }
        }
        /// <summary>
        /// Gets the values of the changing cells in this scenario.
        /// </summary>
        public IList<object> Values
        {
            get
            {
                // Built once and cached. A cell with no matching item gives null.
                if (this.values == null)
                {
                    List<object> values = new List<object>();
                    foreach (IRange range in ChangingCells.Areas)
                    {
                        for (int r = range.Row; r < range.Row + range.RowCount; r++)
                        {
                            for (int c = range.Column; c < range.Column + range.ColumnCount; c++)
                            {
                                values.Add(GetCellValue(r, c));
                            }
                        }
                    }
                    this.values = values;
                }
                return this.values;
            }
        }

        /// <summary>
        /// A linear scan that returns the Name of the first item at that cell.
        /// </summary>
        private object GetCellValue(int row, int column)
        {
            foreach (RegionCell cell in this.region.Items)
            {
                if (cell.Row == row && cell.Column == column)
                {
                    return cell.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes this scenario.
        /// </summary>
        public void Delete()
        {
            region.Remove();
        }

        /// <summary>
        /// Shows this scenario.
        /// </summary>
        public void Show()
        {
            region.Apply();
        }

        /// <summary>
        /// Changes a <see cref="ChangingCells"/> on this scenario.
        /// </summary>
        /// <param name="changingCells">A <see cref="Range"/> object that represents the new changing cells. </param>
        /// <param name="values">An array of the values for changing cells.</param>
        public void ChangeScenario(IRange changingCells, List<object> values = null)
        {
            if (changingCells.Worksheet != this.region.Workbook.Tag2)
            {
                throw new ArgumentException(Resources.ExcelMessages.ChangingCellsMustBeInCurrentWorksheet);
            }

            // The worksheet check comes first, so a bad range leaves the scenario unchanged. The
            // old items are then cleared and refilled from the new cells.
            this.changingCells = changingCells;
            this.region.Items.Clear();
            this.values = ScenarioCollection.CollectValues(changingCells, values, this.region);
        }
    }
}
