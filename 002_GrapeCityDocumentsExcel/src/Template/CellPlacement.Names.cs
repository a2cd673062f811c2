namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The names the writer and the layout read a region's repeats by: the step between repeats
    /// (Step: the placement's Start), the direction they run in, the top-left cell of repeat i
    /// (GetRow, GetColumn) and its offset from the first (GetRowOffset, GetColumnOffset), and the
    /// repeats a formula cell is written into (FormulaCount: one per repeat).
    /// </summary>
    internal partial class CellPlacement
    {
        public int Step => this.Start;

        public ExpansionDirection Direction => this.Orientation;

        public int FormulaCount => this.Count;

        public int GetRow(int index)
        {
            return this.OriginX(index);
        }

        public int GetColumn(int index)
        {
            return this.OriginY(index);
        }

        public int GetRowOffset(int index)
        {
            return this.StepX(index);
        }

        public int GetColumnOffset(int index)
        {
            return this.StepY(index);
        }
    }
}
