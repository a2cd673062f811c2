/*
 * Value shapes: a Scalar (0), an Array or a Formula.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum ValueForm
    {
        Scalar,
        Array,
        Formula,
    }
}
