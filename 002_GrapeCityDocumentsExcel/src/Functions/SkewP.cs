using GrapeCity.Documents.Excel.Functions;
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class SkewP : NumberFunction
    {
        public SkewP() : base(new string[] { "SKEW.P" })
        {
            RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }

        protected override double EvaluateNumber2(ICalcState pd, IEvaluationContext pe)
        {
            CalcError p = pd.Error;
            RangeReference[] gd = pe.GetValues(pd, 0);
            if (p != CalcError.None) return 0.0;
            if (gd == null || gd.Length == 0) { pd.Error = CalcError.Value; return 0.0; }
            double x = 0;
            int y = 0;
            int yy;
            foreach (RangeReference arg in gd)
            {
                if (arg != null)
                {
                    p = arg.Calculate(true);
                    if (p != CalcError.None) { pd.Error = p; return 0.0; }
                    yy = 0;
                    arg.Prepare();
                    x += arg.ToDouble(ref p, out yy, true);
                    if (p != CalcError.None) { pd.Error = p; return 0.0; }
                    y += yy;
                }
            }
            // Fewer than three numbers give a Div0 error.
            if (y <= 2) { pd.Error = CalcError.Div0; return 0.0; }
            double avg = x / y;
            double xx = 0.0;
            double cubes = 0.0;
            double s = 0; double ss = 0; double d = 0;
            foreach (RangeReference arg in gd)
            {
                if (arg == null) continue;
                double u = 0.0;
                // A plain value that is not a single cell is converted by its subtype here; other
                // subtypes add nothing.
                if (arg.Kind == OperandKind.None && !arg.IsSingleCell)
                {
                    switch (arg.SubType)
                    {
                        case CellValueType2.Number: u = arg.NumberValue; break;
                        case CellValueType2.Text: u = ValueConverter.ParseNumberOrZero(arg.TextValue, ref p, pe.Settings.hq); if (p != CalcError.None) { pd.Error = p; return 0.0; } break;
                        case CellValueType2.Logical: u = ValueConverter.BoolToNumber(arg.LogicalValue); break;
                        default: continue;
                    }
                    d = u - avg;
                    xx += d * d;
                    cubes += d * d * d;
                    continue;
                }
                while (arg.TryGetNumber(out u))
                {
                    d = u - avg;
                    xx += d * d;
                    cubes += d * d * d;
                }
            }
            // Example: values 1, 2, 6 have mean 3 and deviations -2, -1, 3, whose squares sum to
            // 14 and cubes to 18, so ss = sqrt(14/3) ≈ 2.160.
            ss = Math.Sqrt(xx / y);
            // Equal values have zero spread and give Div0.
            if (ss == 0) { pd.Error = CalcError.Div0; return 0.0; }
            cubes /= y;
            // Continuing the example, 18 / 3 = 6, divided by 2.160³ ≈ 10.08, gives about 0.595.
            s = cubes / ss / ss / ss;
            if (Double.IsInfinity(s) || Double.IsNaN(s)) { pd.Error = CalcError.Num; return 0.0; }
            return s;
        }
    }
}
