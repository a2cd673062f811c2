/*
 * Byte-sized node colour, with Red as 0 and Black as 1.
 */
namespace GrapeCity.Documents.Excel.Encryption
{
    internal enum NodeColor : byte
    {
        Red,
        Black
    }
}
