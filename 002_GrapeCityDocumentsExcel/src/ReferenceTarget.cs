/*
 * Names what a reference points at: a cell, row, column or sheet; Cell is 0.
 */
namespace GrapeCity.Documents.Excel
{
    internal enum ReferenceTarget
    {

        Cell,



        Row,



        Column,



        Sheet,
    }
}
