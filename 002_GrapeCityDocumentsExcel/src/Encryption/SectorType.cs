/*
 * Negative sector markers; the members without an explicit value take -5, -3 and -1 from the
 * member before them.
 */
namespace GrapeCity.Documents.Excel.Encryption
{
    internal enum SectorType
    {
        MaxRegular = -6,
        NotAcceptable,
        DiFatSector = -4,
        FatSector,
        EndOfChain = -2,
        FreeSector
    }
}
