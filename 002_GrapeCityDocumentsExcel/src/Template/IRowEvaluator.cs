/*
 * Evaluates a name either for one row index, giving a bool, or as a whole, giving a
 * FilterRangeCollection.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal interface IRowEvaluator
    {
        bool Evaluate(int index, cxh name, cxg context, ITemplateNode node);

        FilterRangeCollection Evaluate(cxh name, cxg context, ITemplateNode node);
    }
}
