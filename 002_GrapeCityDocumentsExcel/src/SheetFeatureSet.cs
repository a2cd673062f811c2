/*
 * Tracks one sheet's feature formula and an operand of the ranges it covers, along with a lazily
 * built list of entries that maps worksheets to operands. Adding, removing or updating ranges
 * changes the operand and drops the entry list, so the next FindFeature rebuilds it through
 * FeatureBuilder.an. CloneForWorkbook copies the entries and the operand, and when the workbooks
 * differ it resolves the formula again in the target workbook.
 */
namespace GrapeCity.Documents.Excel
{
    internal class SheetFeatureSet
    {
        /// <summary>
        /// A null value means not built; FindFeature builds it on demand.
        /// </summary>
        private System.Collections.Generic.IList<FeatureEntry> entries;
        public int sheetIndex;
        public ConditionalFormula feature;
        public bool isEnabled;
        public CalcOperand featureSet = new CalcOperand();
        public SheetFeatureSet(int index, ConditionalFormula formula)
        {
            this.sheetIndex = index;
            this.feature = formula;
        }
        public CalcOperand FindFeature(IWorksheet3 worksheet, IWorksheet3 target)
        {
            // The list is built with the worksheet from the first call only; later calls reuse it
            // until one of the mutators or Reset clears it.
            if (this.entries == null)
            {
                this.entries = FeatureBuilder.an(worksheet, this.featureSet, this.feature);
            }

            foreach (FeatureEntry entry in this.entries)
            {
                // Compares by reference; the first matching entry wins, and null is returned when
                // none matches.
                if (entry.jlh == target)
                    return entry.b;
            }

            return null;
        }
        public void SetEntries(System.Collections.Generic.IList<FeatureEntry> list)
        {
            // Replaces the cached list directly; passing null forces a rebuild on the next lookup.
            this.entries = list;
        }
        public void AddRange(CellRange5 range)
        {
            this.featureSet.o(range);
            this.entries = null;
        }
        public void RemoveFeatures(CalcOperand operand)
        {
            this.featureSet.n(operand);
            this.entries = null;
        }
        public void UpdateFeatures(CalcOperand operand)
        {
            this.featureSet.v(operand);
            this.entries = null;
        }
        public void Reset()
        {
            this.entries = null;
        }
        public SheetFeatureSet CloneForWorkbook(IWorksheet3 source, IWorksheet3 target)
        {
            SheetFeatureSet clone = (SheetFeatureSet)this.MemberwiseClone();
            // Each cached entry is mapped through a(source, target) into a new list; a null cache
            // stays null, so the clone rebuilds it on its first lookup.
            if (this.entries != null)
            {
                clone.entries = new System.Collections.Generic.List<FeatureEntry>();
                foreach (FeatureEntry entry in this.entries)
                {
                    clone.entries.Add(entry.a(source, target));
                }
            }
            if (this.featureSet != null)
                clone.featureSet = this.featureSet.aa();
            // sheetIndex and isEnabled are copied unchanged; only the formula is looked up again,
            // by address and kind, in the target workbook.
            if (source.Workbook != target.Workbook)
            {
                int kindId = target.Workbook.cz.GetKindId(this.feature.Address, this.feature.Kind);
                clone.feature = target.Workbook.cz.GetTableReference(kindId) as ConditionalFormula;
            }
            return clone;
        }
    }
}
