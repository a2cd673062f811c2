/*
 * Holds the SpreadsheetML 2014 revision XML namespace URI as a shared string.
 */
namespace GrapeCity.Documents.Excel
{
    internal class RevisionSchema
    {
        public static readonly string RevisionNamespaceUri = "http://schemas.microsoft.com/office/spreadsheetml/2014/revision";
    }
}
