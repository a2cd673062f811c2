/*
 * Joins two evaluators with And or Or. Both receive the same host, cell position, value and flag,
 * and C# short-circuiting decides whether the right side runs at all.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel
{
    internal class CompositeCondition : IFilterEvaluator
    {
        private readonly FilterJoin join;
        private readonly IFilterEvaluator left, right;

        public CompositeCondition(FilterJoin a, IFilterEvaluator b, IFilterEvaluator c)
        {
            this.join = a;
            this.left = b;
            this.right = c;
        }

        public bool Evaluate(ICalcHost a, int b, int c, object d, bool e)
        {
            // Any join value other than And is treated as Or.
            if (this.join == FilterJoin.And)
            {
                // When the left side is false, the right side is never evaluated, so any lazy
                // cache it builds is not filled on that call.
                return this.left.Evaluate(a,b, c, d, e) && this.right.Evaluate(a, b, c, d, e);
            }
            return this.left.Evaluate(a, b, c, d, e) || this.right.Evaluate(a, b, c, d, e);
        }
    }
}
