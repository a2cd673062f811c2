/*
 * Evaluates NPV: discounts each counted value by (1 + rate) raised to its position, counting
 * positions from 1 over the repeated arguments in order. Single constant values are converted as
 * numbers, references and arrays contribute only their numeric cells, and any error value stops
 * evaluation with that error.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class NetPresentValueFunction : NumberFunction
    {
        // Methods
        public NetPresentValueFunction() : 
            base(new string[]{"NPV"})
        {
           RequiredArguments = new ParameterList(new ExpectedValueTypes[]{ ExpectedValueTypes.Number });
RepeatedArguments = new ParameterList(new ExpectedValueTypes[]{ ExpectedValueTypes.Value });
        }

        
        /// <summary>
        /// Reports true unconditionally; EvaluateNumber2 here writes only locals and state.
        /// </summary>
        public override bool IsThreadSafe
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns entry 7 of context.cp, the same entry PMT, PV, PPMT, RECEIVED and the
        /// depreciation functions here use; RATE uses entry 8.
        /// </summary>
        public override string Format(FormatContext context)
        {
            return context.cp[7];
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double rate = args.GetNumber(state, 0);
            IEvaluationContext values = args.Nest(1);
            // A missing or empty list of values throws ArgumentException rather than setting an
            // error.
            if (values == null || values.Depth < 1)
            {
                throw new System.ArgumentException("valueArray");
            }
            double total = 0;
            // Periods start at 1, so the first counted value is divided by (1 + rate) once.
            int period = 1;
            for (int i = 0; i < values.Depth; i++)
            {
                RangeReference value = values.GetValue(state, i);
                // A null argument still uses up a period, so every later value is discounted one
                // more time.
                if (value == null)
                {
                    period++;
                }
                else 
                {
                    if (value.SubType == CellValueType2.Error)
                    {
                        state.Error = value.ErrorValue;
                        return 0;
                    }
                    // A single typed value is converted to a number, and failing conversion ends
                    // the evaluation with that error; an empty value (ValueType None) adds nothing
                    // and takes no period.
                    if (value.Kind == OperandKind.Const && !value.IsSingleCell)
                    {
                        if (value.ValueType != CellValueType2.Empty)
                        {
                            double amount;
                            CalcError error = state.Error;
                            if (!MathHelpers.TryGetDoubleArgument(ref error, value, out amount))
                            {
                                state.Error = error;
                                return 0;
                            }
                            state.Error = error;
                            // Example: rate 0.1 with values 110 then 121 gives 110/1.1 + 121/1.21
                            // = 100 + 100 = 200.
                            total += amount / System.Math.Pow(1 + rate, (double)period);
                            period++;
                        }
                    }
                    else 
                    {
                        // For a reference (of one cell or more) or an array, only numeric cells
                        // add a term and use a period; other non-error cells are passed over
                        // without using a period.
                        value.Prepare();
                        // The loop runs while IsEmpty returns true; an error cell stops evaluation
                        // with that cell's own error.
                        while (value.IsEmpty())
                        {
                            if (value.SubType == CellValueType2.Number)
                            {
                                total += value.NumberValue / System.Math.Pow(1 + rate, (double)period);
                                period++;
                            }
                            else if (value.SubType == CellValueType2.Error)
                            {
                                state.Error = value.ErrorValue;
                                return 0;
                            }
                        }
                    }
                }
            }
            return total;
        }
    }
}
