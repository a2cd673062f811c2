namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A column's value store under the letters the range cursors read it by: jch its formula
    /// cells' slots (FormulaValues), jcq how many of them are in use (FormulaCount), z the column's
    /// own runs (BaseRuns) and aa the runs with the spilled values laid over them (EffectiveRuns).
    /// </summary>
    internal partial class CellValueStore
    {
        internal CellValue3[] jch => this.FormulaValues;

        internal int jcq => this.FormulaCount;

        internal SpanList z => this.BaseRuns;

        internal SpanList aa => this.EffectiveRuns;
    }
}
