/*
 * Text trimming: None (0) or CharacterEllipsis.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal enum TrimMode
    {
        None,
        CharacterEllipsis
    }
}
