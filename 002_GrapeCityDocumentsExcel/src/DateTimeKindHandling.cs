/*
 * Names four ways to handle a DateTime's kind; Local is 0, so an unset field means Local.
 */
namespace GrapeCity.Documents.Excel
{
    internal enum DateTimeKindHandling
    {

        Local,



        Utc,



        Unspecified,



        RoundtripKind,
    }
}
