/*
 * Holds a calculation operand together with an integer index; both fields are public.
 */
namespace GrapeCity.Documents.Excel
{
    internal class CellRangeInfo
    {
        public CalcOperand Features;
        public int Index;
        public CellRangeInfo()
        {
        }
    }
}
