/*
 * Base for functions whose result is a set of cell references. Subclasses supply EnumerateResults,
 * and Evaluate2 loads those references into a CellRange4. The value, number, text and bool paths
 * evaluate that range with range.Evaluate and then convert through ValueConverter. A conversion
 * error is written to state.Error, and the converted result is still returned.
 */
namespace GrapeCity.Documents.Excel
{
    using System.Collections.Generic;

    internal abstract class ReferenceFunction : FunctionBase
    {
        public override bool IsDeterministic
        {
            get { return false; }
        }

        public override RangeReference Evaluate2(ICalcState state, IEvaluationContext context)
        {
            // This range is built from state.Options, while the value-style base classes use
            // context.Settings.
            CellRange4 range = new CellRange4(state.Options, true);
            IEnumerable<CellReference> references = EnumerateResults(state, context);
            // A null sequence is reported as Ref and the range comes back empty. FunctionBase's
            // default EnumerateResults does not return null; it yields one reference flagged as an
            // error.
            if (references == null)
            {
                state.Error = CalcError.Ref;
            }
            else
            {
                range.SetReferences(references);
                range.ToRange(true);
            }

            return range;
        }

        protected override CalcValue EvaluateValue(ICalcState state, IEvaluationContext context)
        {
            RangeReference range = Evaluate2(state, context);
            // Guards against an override of Evaluate2 that returns null. Each path then returns
            // its empty default (default CalcValue, 0.0, empty string or false) without setting an
            // error.
            if (range == null)
            {
                return default(CalcValue);
            }

            return range.Evaluate(state);
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            RangeReference range = Evaluate2(state, context);
            if (range == null)
            {
                return 0.0;
            }

            CalcValue value = range.Evaluate(state);
            // error starts at None, so only this conversion's failure is recorded. A Ref already
            // set by Evaluate2 stays on state.
            CalcError error = CalcError.None;
            double result = ValueConverter.ToNumber(value, ref error, context.Scope, context.Culture);
            if (error != CalcError.None)
            {
                state.Error = error;
            }

            return result;
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            RangeReference range = Evaluate2(state, context);
            if (range == null)
            {
                return string.Empty;
            }

            CalcValue value = range.Evaluate(state);
            CalcError error = CalcError.None;
            string result = ValueConverter.ToText(value, ref error, context.Scope, context.Culture);
            if (error != CalcError.None)
            {
                state.Error = error;
            }

            return result;
        }

        public override bool EvaluateBool(ICalcState state, IEvaluationContext context)
        {
            RangeReference range = Evaluate2(state, context);
            if (range == null)
            {
                return false;
            }

            CalcValue value = range.Evaluate(state);
            CalcError error = CalcError.None;
            bool result = ValueConverter.ToBool(value, ref error, context.Scope);
            if (error != CalcError.None)
            {
                state.Error = error;
            }

            return result;
        }

        protected ReferenceFunction(params string[] names) : base(names)
        {
            // Fixes the declared result type that CombineTypes returns by default.
            ExpectedTypes = ExpectedValueTypes.Reference;
        }
    }
}
