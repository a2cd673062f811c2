/*
 * List selection modes; Extend = 2 is an alias of Extended.
 */
namespace GrapeCity.Documents.Excel.Forms
{
    internal enum ListSelectionMode
    {
        Single,
        Multi,
        Extended,
        Extend = 2,
    }
}
