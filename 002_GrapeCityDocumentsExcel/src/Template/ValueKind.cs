/*
 * Value kinds Double (0), Bool, String, FieldName and DateTime.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum ValueKind
    {
        Double,
        Bool,
        String,
        FieldName,
        DateTime
    }
}
