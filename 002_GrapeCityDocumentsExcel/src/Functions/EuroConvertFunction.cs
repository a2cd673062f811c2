/*
 * Converts an amount from one currency to another by going through the euro: divide by the source
 * rate, optionally round that euro value, multiply by the target rate, then round to the target
 * currency's decimals. Reading errors, bad precision and unknown codes set state.Error and return
 * 0.
 */
using System;
using System.Runtime.CompilerServices;
using ca = System.Math;

namespace GrapeCity.Documents.Excel.Functions {
  /// <summary>
  /// Represents the EUROCONVERT Excel function.
  /// </summary>
  internal class EuroConvertFunction : NumberFunction {
    public EuroConvertFunction() : base(new[] { "EUROCONVERT" }) {
      this.RequiredArguments = new ParameterList(
        new ParameterDescriptor(ExpectedValueTypes.Number), 
        new ParameterDescriptor(ExpectedValueTypes.Text), 
        new ParameterDescriptor(ExpectedValueTypes.Text), 
        new ParameterDescriptor(ExpectedValueTypes.Logical), 
        new ParameterDescriptor(ExpectedValueTypes.Number, double.NaN,
          false, false));
    }

    /// <inheritdoc/>
    protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args) {
      double number = args.GetNumber(state, 0);
      string source = args.GetText(state, 1);
      string target = args.GetText(state, 2);
      bool fullPrecision = args.GetFlag(state, 3);
      double triangulationPrecision = args.GetNumber(state, 4);
      // Stops before any value is used if reading an argument failed.
      if (state.Error != CalcError.None) {
        return 0;
      }

      if (double.IsNaN(triangulationPrecision)) {
        triangulationPrecision = 0;
      } else {
        // Values below 3 give #VALUE!, and values above 15 are capped, so 20 becomes 15.
        if (triangulationPrecision < 3) {
          state.Error = CalcError.Value;
          return 0;
        }

        if (triangulationPrecision > 15) {
          triangulationPrecision = 15;
        }
      }

      double sourceRate, targetRate;
      // Both codes are looked up even when they are equal, so an unknown code errors before the
      // same-currency shortcut.
      if (!BondMath.TryGetEuroRate(source, out sourceRate) || !BondMath.TryGetEuroRate(target, out targetRate)) {
        state.Error = CalcError.Value;
        return 0;
      }

      if (string.Equals(source, target, StringComparison.OrdinalIgnoreCase)) {
        return number;
      }

      // For example, 100 with a source rate of 2 gives 50 euros, and a target rate of 3 turns that
      // into 150.
      double euroValue = number / sourceRate;
      if (triangulationPrecision != 0) {
        euroValue = ca.Round(euroValue, NumberConverter.ToIntOrSetError(triangulationPrecision, state, CalcError.Num));
      }

      double result = euroValue * targetRate;
      // Rounds to the target currency's decimals unless full precision was requested.
      if (!fullPrecision) {
        int decimals, calculationDecimals;
        BondMath.GetCurrencyPrecision(target, out decimals, out calculationDecimals);
        result = ca.Round(result, decimals);
      }

      return result;
    }
  }
}
