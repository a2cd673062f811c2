/*
 * Abstract contract that maps a row and column pair to a CellReference.
 */
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel
{
    abstract class CellResolver
    {
        /// <summary>
        /// Each subclass supplies the mapping; no index checks happen here.
        /// </summary>
        public abstract CellReference Resolve(int row, int column);
    }
}
