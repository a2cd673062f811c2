/*
 * Value categories: None at 0, then Number, Text, TextID, Logical, Error and Object.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum ValueCategory
    {
        None,
        Number,
        Text,
        TextID,
        Logical,
        Error,
        Object
    }
}
