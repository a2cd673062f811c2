/*
 * Six fill modes, from None at 0 through Insert at 5.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum FillMode
    {
        None,
        Container,
        FillRange,
        Overwrite,
        OverwriteWithFormat,
        Insert,
    }
}
