/*
 * Node kinds Const, DataField, Function, Expression and Root, with Const as 0.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum NodeKind
    {
        Const,
        DataField,
        Function,
        Expression,
        Root,
    }
}
