/*
 * Multiplies together the numbers found in every argument. ComputeProduct does the work and
 * reports errors through its ref parameter, which EvaluateNumber2 copies to the context only when
 * it is set.
 */
namespace GrapeCity.Documents.Excel.Functions
{
  internal class ProductFunction : NumberFunction
  {

    public ProductFunction()
      : base(new string[] { "PRODUCT" })
    {
      this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
    }

    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext data)
    {
      CalcError error = CalcError.None;
      double d = ProductFunction.ComputeProduct(context, ref error, data.GetValues(context, 0));
      if (error != CalcError.None)
        context.Error = error;
      return d;
    }

    public static double ComputeProduct(ICalcState context, ref CalcError error, RangeReference[] values)
    {
      // If the caller passes in an error, 0 is returned without reading any argument.
      if (error != CalcError.None)
        return 0.0;
      double num = 1.0;
      bool flag = false;
      for (int index = 0; index < values.Length; ++index)
      {
        RangeReference data = values[index];
        if (data != null)
        {
          // A multi-area argument is reduced to one number by EvaluateNumber. Other arguments are
          // calculated first, and then every number that TryGetNumber yields is multiplied in.
          if (data.IsMultiArea)
          {
            num *= data.EvaluateNumber(context);
            if (context.Error != CalcError.None)
              return 0.0;
            flag = true;
          }
          else
          {
            error = data.Calculate(false);
            if (error != CalcError.None)
              return 0.0;
            data.Prepare();
            double result;
            while (data.TryGetNumber(out result))
            {
              num *= result;
              flag = true;
            }
          }
        }
      }
      // If no number was multiplied in, the result is 0 rather than 1, so arguments that yield no
      // numbers give 0.
      return flag ? num : 0.0;
    }
  }
}
