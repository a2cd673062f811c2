/*
 * Builds a workbook-wide map from formatter text to a shared FormatOptions record. Every sheet is
 * scanned in the order cells, then columns, then rows. The first occurrence of a formatter wins,
 * and later ones are skipped. Each record fixes a row, a column, an optional owning sheet name and
 * an expression in which a "@." placeholder is replaced by the cell address.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal static class SharedStyleCollector
    {
        private const int OutlineLevelNone = 0;
        private const int OutlineLevelFirst = 1;

        public static Dictionary<string, FormatOptions> BuildStyleMap(SpreadsheetDocument document)
        {
            var styleMap = new Dictionary<string, FormatOptions>();
            foreach (Worksheet2 sheet in document.GetAllSheets())
            {
                CollectSheet(sheet, styleMap, IncludeSheetName(sheet));
            }
            return styleMap;
        }

        private static bool IncludeSheetName(Worksheet2 sheet)
        {
            // The sheet name is kept only for hidden sheets at outline level 0 or 1; records from
            // other sheets get a null SheetName.
            return sheet != null && sheet.IsHidden && (sheet.OutlineLevel == OutlineLevelNone || sheet.OutlineLevel == OutlineLevelFirst);
        }

        private static void CollectSheet(Worksheet2 sheet, Dictionary<string, FormatOptions> styleMap, bool includeSheetName)
        {
            if (sheet == null)
                return;
            CollectStyles(sheet.CellStyles.Cells, styleMap, sheet.Name, includeSheetName, false, false);
            CollectStyles(sheet.CellStyles.Columns, styleMap, sheet.Name, includeSheetName, true, false);
            CollectStyles(sheet.CellStyles.Rows, styleMap, sheet.Name, includeSheetName, false, true);
        }

        private static string GetCellAddress(int row, int column)
        {
            // Rows are zero-based internally and one-based in the address, so row index 4 gives an
            // address ending in "5".
            return CellReferenceHelper.GetColumnName(column) + (row + 1).ToString();
        }

        private static void CollectStyles(CellGrid2<CellStyleOptions> grid, Dictionary<string, FormatOptions> styleMap, string sheetName, bool includeSheetName, bool ignoreRow, bool ignoreColumn)
        {
            foreach (RowSpan<int> span in grid.Model)
            {
                foreach (RangeEntry<int> entry in span.Entries)
                {
                    FormatOptions format = grid.GetItem(entry.Value)?.Format;
                    string formatter = format?.Formatter;
                    if (formatter == null || styleMap.ContainsKey(formatter))
                        continue;

                    // Values already on the format win. Otherwise column-level styles use row 0,
                    // row-level styles use column 0, and cell styles take the entry's start as the
                    // row and the span index as the column.
                    int row = format.Row ?? (ignoreRow ? 0 : entry.Start);
                    int column = format.Column ?? (ignoreColumn ? 0 : span.Index);
                    string owner = includeSheetName ? (format.SheetName ?? sheetName) : null;
                    string expression = format.Expression;
                    if (expression == null && formatter.Contains("@."))
                    {
                        string address = GetCellAddress(row, column);
                        // For example, formatter "@.x" at row index 4 becomes the column name
                        // followed by "5.x". Without "@.", the expression falls back to the
                        // formatter text.
                        expression = formatter.Replace("@.", address + ".");
                    }
                    var shared = new FormatOptions();
                    shared.Formatter = formatter;
                    shared.Expression = expression ?? formatter;
                    shared.SheetName = owner;
                    shared.Row = row;
                    shared.Column = column;
                    styleMap.Add(formatter, shared);
                }
            }
        }
    }
}
