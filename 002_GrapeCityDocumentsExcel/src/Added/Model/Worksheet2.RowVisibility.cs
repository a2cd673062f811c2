namespace GrapeCity.Documents.Excel
{
    /// <summary>The sheet model's side of IWorksheet4 that its other partial files do not give.</summary>
    internal partial class Worksheet2
    {
        /// <summary>
        /// Shows or hides one row (zero-based, as GetRowHeightAndWrap takes it); true when its
        /// visibility changed.
        /// </summary>
        bool IWorksheet4.SetRowVisible(int row, bool visible)
        {
            if (this.IsHiddenAt(row, true) != visible)
            {
                return false;
            }
            this.SetBooleanValue(row, 1, !visible);
            return true;
        }
    }
}
