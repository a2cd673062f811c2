/*
 * Evaluates RATE by solving for the rate with FinanceMath's solver routines. The loan terms are
 * packed into a ShapeBounds and the solver state into a ChartAreaLayout. RateNewton runs first
 * from guess; if it fails, paired probes around guess lead into RateBisection, and the solved rate
 * is read from InnerWidth.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class RateFunction : NumberFunction
    {
        // Methods
        public RateFunction() : 
            base(new string[]{"RATE"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false), new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false), 
                new ParameterDescriptor(ExpectedValueTypes.Number, 0.1, false, false)});
        }

        public override bool IsThreadSafe
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// Uses entry 8 of context.cp, where the other payment functions here use entry 7.
        /// </summary>
        public override string Format(FormatContext context)
        {
            return context.cp[8];
        }
        
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double nper = args.GetNumber(state, 0);
            double pmt = args.GetNumber(state, 1);
            double pv = args.GetNumber(state, 2);
            double fv = args.GetNumber(state, 3);
            double type = args.GetNumber(state, 4);
            double guess = args.GetNumber(state, 5);
            // nper must be positive and type must not be negative; a type above 1 is cut to 1, so
            // 0.5 stays as it is and reaches ToIntOrSetError.
            if (nper <= 0 || type < 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            if (type > 1)
            {
                type = 1;
            }
            ChartAreaLayout rateParamRec;
            // Every field is assigned so the struct is definitely assigned before it is passed by
            // ref.
            rateParamRec.X = 0;
            rateParamRec.Y = 0;
            rateParamRec.LayoutWidth = 0;
            rateParamRec.WidthAuto = false;
            rateParamRec.LayoutHeight = 0;
            rateParamRec.LayoutTop = 0;
            rateParamRec.HeightAuto = false;
            rateParamRec.InnerX = 0;
            rateParamRec.InnerY = 0;
            rateParamRec.InnerWidth = 0;
            FinanceMath.InitSolver(ref rateParamRec);
            // The limits take the nper-th root of the constant, so (1 + rate)^nper stays within
            // it; they narrow as nper grows, and for nper 10 the upper limit is about 6.7E29.
            rateParamRec.X = System.Math.Max(rateParamRec.X, -System.Math.Pow(1.7976931348623157E+298, 1 / nper) + 1);
            rateParamRec.Y = System.Math.Min(rateParamRec.Y, System.Math.Pow(1.7976931348623157E+298, 1 / nper) - 1);
            ShapeBounds rateParmsRec;
            // Left, Top, Width, Height and ZOrder carry nper, pmt, pv, fv and type into the
            // solver.
            rateParmsRec.Left = nper;
            rateParmsRec.Top = pmt;
            rateParmsRec.Width = pv;
            rateParmsRec.Height = fv;
            rateParmsRec.ZOrder = NumberConverter.ToIntOrSetError(type, state, CalcError.Num);
            bool flag = FinanceMath.RateNewton(ref rateParamRec, ref rateParmsRec, guess);
            if (!flag)
            {
                // The loop continues while HeightAuto or WidthAuto is still false, for i = 2, 4,
                // ..., 64 at most; guess 0.1 probes 0.2 and 0.05, then 0.4 and 0.025, up to 6.4
                // and 0.0015625.
                for (int i = 2; (!rateParamRec.HeightAuto || !rateParamRec.WidthAuto) && i < 100; i *= 2)
                {
                    FinanceMath.RateProbe(ref rateParamRec, ref rateParmsRec, guess * i);
                    FinanceMath.RateProbe(ref rateParamRec, ref rateParmsRec, guess / i);
                }
                flag = FinanceMath.RateBisection(ref rateParamRec, ref rateParmsRec);
            }

            if (flag)
            {
                return rateParamRec.InnerWidth;
            }
            else
            {
                state.Error = CalcError.Num;
                return 0;
            }

        }
    }
}
