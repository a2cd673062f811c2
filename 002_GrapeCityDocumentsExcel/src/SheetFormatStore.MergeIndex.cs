/*
 * Stores merge-index ids in the sheet format store, either as a whole map (a null map is ignored;
 * otherwise it goes to cellStyles.z and the store raises Changed) or as one cell's id set through
 * a one-by-one range.
 */
namespace GrapeCity.Documents.Excel
{
    internal partial class SheetFormatStore
    {
        public void SetMergeIndexMap(RangeMap<int> map)
        {
            if (map == null)
            {
                return;
            }
            this.cellStyles.z(map);
            this.Changed();
        }

        public void SetMergeIndex(int row, int column, int id)
        {
            this.SetId(new CellRange5(row, column, 1, 1), id);
        }
    }
}
