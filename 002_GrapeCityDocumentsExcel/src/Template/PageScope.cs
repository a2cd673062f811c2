/*
 * Page scope: PerPage (0), FirstPage or LastPage.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum PageScope
    {
        PerPage,
        FirstPage,
        LastPage,
    }
}
