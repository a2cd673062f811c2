/*
 * Base for functions that declare ExpectedValueTypes.Error. All five generic evaluation entry
 * points throw NotSupportedException, so a subclass's result can come only from the FunctionBase
 * members it overrides.
 */
namespace GrapeCity.Documents.Excel
{
    using System;

    internal abstract class ErrorFunction : FunctionBase
    {
        protected ErrorFunction(params string[] names) : base(names)
        {
            ExpectedTypes = ExpectedValueTypes.Error;
        }

        public override bool IsDeterministic
        {
            get { return false; }
        }

        /// <summary>
        /// Throwing here makes an ErrorFunction fail visibly when it is reached through the
        /// ordinary value paths, instead of producing a default value.
        /// </summary>
        public override RangeReference Evaluate2(ICalcState state, IEvaluationContext context)
        {
            throw new NotSupportedException();
        }

        protected override CalcValue EvaluateValue(ICalcState state, IEvaluationContext context)
        {
            throw new NotSupportedException();
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            throw new NotSupportedException();
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            throw new NotSupportedException();
        }

        public override bool EvaluateBool(ICalcState state, IEvaluationContext context)
        {
            throw new NotSupportedException();
        }
    }
}
