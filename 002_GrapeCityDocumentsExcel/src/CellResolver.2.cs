/*
 * Abstract contract whose subclasses map a cell's row and column to a ValueKind3.
 */
namespace GrapeCity.Documents.Excel
{
    internal abstract class CellResolver
    {
        /// <summary>
        /// Each subclass supplies its own lookup, since this base holds no state.
        /// </summary>
        public abstract ValueKind3 Resolve(int row, int column);
    }
}
