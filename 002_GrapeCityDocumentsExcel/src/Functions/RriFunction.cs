/*
 * Returns the equivalent growth rate per period as (fv/pv)^(1/nper) − 1, so nper 2, pv 100 and fv
 * 121 give 1.21^0.5 − 1 = 0.1.
 */
using System.Runtime.CompilerServices;
using ca = System.Math;

namespace GrapeCity.Documents.Excel.Functions {
  /// <summary>
  /// Represents the RRI Excel function.
  /// </summary>
  internal class RriFunction : NumberFunction {
    public RriFunction() : base(new[] { "RRI" }) {
      this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number));
    }

    /// <inheritdoc/>
    protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args) {
      double nper = args.GetNumber(state, 0);
      double pv = args.GetNumber(state, 1);
      double fv = args.GetNumber(state, 2);
      // Rejecting zero nper and pv avoids division by zero, while fv of 0 is allowed and yields
      // −1.
      if (nper <= 0 || pv <= 0 || fv < 0) {
        state.Error = CalcError.Num;
        return 0;
      }

      return ca.Pow(fv / pv, 1.0 / nper) - 1;
    }
  }
}
