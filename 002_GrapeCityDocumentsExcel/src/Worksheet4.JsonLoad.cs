using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet's cell store as the JSON sheet reader and writer call it around a load: the cells
    /// of the shared formulas that failed to parse dropped (ei), the formulas of the load handed to
    /// the book for calculation (ek), run before the tables are handed out (EnsureLoaded), a
    /// formula cell's kept result as the default data writer reads it (GetCachedResult), and the
    /// dependency set the cell block reader clears (Dependencies).
    /// </summary>
    internal partial class Worksheet4
    {
        /// <summary>A formula cell's kept result (the value its last calculation left in the store).</summary>
        internal struct CachedResult
        {
            public object Value;
        }

        /// <summary>
        /// The cells of other sheets that read this sheet, by sheet, in the engine's dependency form
        /// (FeatureBuilder.GetDependents): cleared before the JSON cell blocks are read
        /// (SheetSerializer.ReadCellBlocks), so only the cells of that JSON feed the rebuilt set.
        /// </summary>
        public Dictionary<IWorksheet3, CalcOperand> Dependencies { get; } = new Dictionary<IWorksheet3, CalcOperand>();

        /// <summary>
        /// Drops the cells of the shared formulas whose text did not parse (SheetSerializer's
        /// "sharedFormulas": the keys are the shared indexes the cells name): each cell that holds
        /// such a formula is emptied, so no cell keeps a formula that cannot be calculated.
        /// </summary>
        public void DropInvalidSharedFormulas(List<int> invalidKeys)
        {
            if (invalidKeys == null || invalidKeys.Count == 0)
            {
                return;
            }
            HashSet<int> invalidIds = new HashSet<int>();
            foreach (int key in invalidKeys)
            {
                int formulaId = dl.ke(key, false);
                if (formulaId >= 0)
                {
                    invalidIds.Add(formulaId & 0xFFFFFF);
                }
            }
            if (invalidIds.Count == 0)
            {
                return;
            }
            List<CellRange5> cells = new List<CellRange5>();
            ForEachFormulaSlot(CellRange5.MaxRange, (store, row, offset) =>
            {
                if (invalidIds.Contains(store.FormulaValues[offset].ReferenceId))
                {
                    cells.Add(new CellRange5(row, store.StoreIndex, 1, 1));
                }
            });
            foreach (CellRange5 cell in cells)
            {
                ClearRange(cell.Row, cell.Column, 1, 1);
            }
        }

        /// <summary>
        /// Ends the formula load of the sheet: the sheet is handed to the book, whose next Flush
        /// calculates its formula cells that were read without a result (CalculateDirty).
        /// </summary>
        public void EndFormulaLoad()
        {
            if (book != null)
            {
                book.Register(this);
            }
        }

        /// <summary>
        /// The calculation the load left pending (ek) is run before the sheet's tables are handed
        /// out, so the cells they read (header names, totals) hold their results.
        /// </summary>
        public void EnsureLoaded()
        {
            Flush();
        }

        /// <summary>The result a formula cell keeps (null for an empty cell; a spilled cell reads the spilled value).</summary>
        public CachedResult GetCachedResult(int row, int column)
        {
            return new CachedResult { Value = GetValue(row, column, true) };
        }
    }
}
