/*
 * Row, column and sheet of a cell, each -1 until set; the shallow Clone copies all three.
 */
namespace GrapeCity.Documents.Excel
{
    internal class CellRef
    {
        public int Row = -1;
        public int Column = -1;
        public int Sheet = -1;

        public CellRef Clone()
        {
            return (CellRef)MemberwiseClone();
        }
    }
}
