using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the collection of all scenarios related with specific changing cells.
    /// </summary>
    internal class ScenarioCollection : IScenarios, IEnumerable
    {
        private readonly IWorksheet2 worksheet;

        public ScenarioCollection(IWorksheet2 worksheet)
        {
            this.worksheet = worksheet;
        }
        /// <summary>
        /// Returns a <see cref="Scenario"/> object by index.
        /// </summary>
        /// <param name="index">The index of the scenario.</param>
        public IScenario this[int index]
        {
            get
            {
                // Checks the bounds first. A new wrapper is created on each read, so two reads of
                // the same index do not return the same object.
                if (index < 0 || index >= this.Count)
                {
                    throw new IndexOutOfRangeException();
                }

                return new Scenario(this.worksheet.Outline.Ranges[index]);
            }
        }

        /// <summary>
        /// Returns a <see cref="Scenario"/> object by name.
        /// </summary>
        /// <param name="name">The name of the scenario.</param>
        public IScenario this[string name]
        {
            get
            {
                // Matches names ignoring case and returns the first match, or null when none
                // matches.
                foreach (SheetRegion scenario in  this.worksheet.Outline.Ranges)
                {
                    if (string.Equals(scenario.Title, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return new Scenario(scenario);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the number of all scenarios on this worksheet.
        /// </summary>
        public int Count => this.worksheet.Outline.Ranges.Count;

        /// <summary>
        /// Adds a new scenario to this collection.
        /// </summary>
        /// <param name="name">The name of the new scenario.</param>
        /// <param name="changingCells">A <see cref="Range"/> object that represents the changing cells. </param>
        /// <param name="values">An array of the values for changing cells.</param>
        /// <param name="comment">Comments about the scenario.</param>
        /// <param name="locked">true if the scenario cannot be changed; false if changes are allowed.</param>
        /// <param name="hidden">true if the scenario won't appear in the user interface</param>
        public IScenario Add(string name, IRange changingCells, List<object> values = null, string comment = null, bool locked = true, bool hidden = false)
        {
            // Names must be unique ignoring case. This is checked before anything is created.
            foreach (SheetRegion scenario in this.worksheet.Outline.Ranges)
            {
                if (string.Equals(scenario.Title, name, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException(Resources.ExcelMessages.ScenarioNameAlreadyExists);
                }
            }

            // Compares references with the worksheet's bp, so cells from any other sheet are
            // rejected.
            if (changingCells.Worksheet != this.worksheet.Tag2)
            {
                throw new ArgumentException(Resources.ExcelMessages.ChangingCellsMustBeInCurrentWorksheet);
            }

            SheetRegion scenario1 = new SheetRegion(this.worksheet, name, comment, locked, hidden);
            // Values are collected before the region is added to the list, so an exception here
            // leaves the collection unchanged.
            List<object> vals = CollectValues(changingCells, values, scenario1);
            this.worksheet.Outline.Ranges.Add(scenario1);
            return new Scenario(scenario1, changingCells, vals);
        }

        /// <summary>
        /// Fills scenario.Items as a side effect and returns the same values as strings. Areas are
        /// walked row by row. Given values are used in order, and cells beyond them are read from
        /// the sheet. For example, A1:B2 with three values uses them for A1, B1 and A2, and reads
        /// B2. Extra values are ignored.
        /// </summary>
        public static List<object> CollectValues(IRange changingCells, List<object> values, SheetRegion scenario)
        {
            List<object> vals = new List<object>();
            List<object> rangeVals = new List<object>();
            if (values != null)
            {
                rangeVals.AddRange(values);
            }

            int valueCount = 0;
            foreach (IRange range in changingCells.Areas)
            {
                // With no values given, each area's current values are appended in the same
                // row-major order, so the counter below stays aligned with the cells.
                if (values == null)
                {
                    rangeVals.AddRange(GetAllCellValues(scenario.Workbook.GetValuesArray(range.Row, range.Column, range.RowCount, range.ColumnCount, false)));
                }
                for (int r = range.Row; r < range.Row + range.RowCount; r++)
                {
                    for (int c = range.Column; c < range.Column + range.ColumnCount; c++)
                    {
                        // valueCount runs on across areas instead of restarting for each one.
                        object value = valueCount < rangeVals.Count ? rangeVals[valueCount++] : scenario.Workbook.GetCellValue(r, c, false, true);
                        // Values are stored as strings. Calc errors become their error text, and
                        // null stays null.
                        var value2 = GetCellStringValue(scenario, value);
                        vals.Add(value2);
                        scenario.Items.Add(new RegionCell(scenario, r, c, value2));
                    }
                }
            }
            return vals;
        }

        public IEnumerator GetEnumerator()
        {
            // Count is read again on each step, so the loop follows changes made to the list
            // during enumeration.
            for (int i = 0; i < this.Count; i++)
            {
                yield return this[i];
            }
        }

        private static string GetCellStringValue(SheetRegion scenario, object value)
        {
            string argument;
            bool isNumericString;
            var convertedValue = scenario.Workbook.ChartObjects.dn(value, false, out argument, out isNumericString);
            if (convertedValue == null)
            {
                return null;
            }

            if (convertedValue is CalcError)
            {
                return CalcErrors.GetErrorText((CalcError)convertedValue);
            }

            return convertedValue.ToString();
        }

        private static List<object> GetAllCellValues(object[,] objects)
        {
            List<object> allCellValues = new List<object>();
            int length1 = objects.GetLength(0);
            int length2 = objects.GetLength(1);
            for (int index1 = 0; index1 < length1; ++index1)
            {
                for (int index2 = 0; index2 < length2; ++index2)
                    allCellValues.Add(objects[index1, index2]);
            }
            return allCellValues;
        }
    }
}
