/*
 * Start and end rows, each -1 until set, with a shallow Clone.
 */
namespace GrapeCity.Documents.Excel
{
    internal class PrintRange
    {
        public int StartRow = -1;
        public int EndRow = -1;

        public PrintRange Clone()
        {
            return (PrintRange)MemberwiseClone();
        }
    }
}
