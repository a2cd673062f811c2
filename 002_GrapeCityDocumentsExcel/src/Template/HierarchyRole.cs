/*
 * Relation values as separate bits, Parent 1 and Child 2, with None as 0.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum NodeRelation
    {
        None = 0,

        Parent = 1,

        Child = 1 << 1,
    }
}
