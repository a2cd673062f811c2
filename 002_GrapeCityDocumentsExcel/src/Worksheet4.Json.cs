using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet's cell store as the JSON sheet reader and writer (SheetSerializer.4/.7) call it: the
    /// formulas of a cell or an array block set from their text or from an already registered
    /// formula, rich text cells, and the book's pending calculation run before a sheet is written.
    /// </summary>
    internal partial class Worksheet4
    {
        /// <summary>Runs the calculation the book holds pending for its sheets (WorksheetCore.Flush).</summary>
        public void Flush()
        {
            Book.Flush();
        }

        /// <summary>A rich text cell (SetRichText); the string id it got, -1 for no runs.</summary>
        public int SetRichTextCell(int row, int column, List<RichTextRun> runs)
        {
            SetRichText(row, column, runs);
            return GetStringIdAt(row, column);
        }

        /// <summary>A cell's formula from its text alone, to be calculated (SetFormulaFromText).</summary>
        public void cp(int row, int column, string formula, bool r1c1, bool a1)
        {
            SetFormulaFromText(row, column, formula, r1c1, a1);
        }

        /// <summary>
        /// An array formula from its text over its block, anchored on the block's first cell and
        /// to be calculated (SetArrayFormulaText); formatCode is the number format it implies.
        /// </summary>
        public void SetArrayFormulaBlock(CellRange5 range, string formula, bool r1c1, bool a1, out string formatCode)
        {
            string functionName;
            SetArrayFormulaText(new CellRange5[] { range }, formula, r1c1, a1, null, out formatCode, out functionName, range);
        }

        /// <summary>
        /// A cell of an already registered block formula (<paramref name="formulaId"/>): its id and
        /// cached result as <see cref="ex"/> keeps them; an array's block is registered once with the
        /// sheet's array formulas, as <see cref="eq"/> registers it.
        /// </summary>
        public void SetBlockFormulaCell(int row, int column, int formulaId, CellRange5 range, double cachedValue, CellValueType2 valueType, bool isArray, bool? dirty)
        {
            ex(row, column, formulaId, cachedValue, valueType, RowCount, dirty);
            if (isArray && !arrayRanges.Contains(range))
            {
                AddArrayRange(formulaId, range);
            }
        }
    }
}
