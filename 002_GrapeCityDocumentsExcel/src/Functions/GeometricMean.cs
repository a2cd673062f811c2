/*
 * Returns the n-th root of the product of all numbers gathered from the repeated arguments. Each
 * argument is calculated first. Single cells and references contribute every number that
 * TryGetNumber yields, while any other argument contributes the one value returned by ri. A
 * running product and count feed the final root.
 */
using System;
using System.Collections.Generic;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class GeometricMean : NumberFunction
    {
        public GeometricMean() : base(new string[]{"GEOMEAN"})
        {
            this.RepeatedArguments = new ParameterList(new ExpectedValueTypes[]{ExpectedValueTypes.Value});
        }
        
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            // A missing argument gives #NUM!.
            if (FunctionArgumentChecks.HasMissingArgument(args))
            {
                context.Error = CalcError.Num;
                return 0.0;
            }
            // The repeated arguments are reached through Nest(0). If that returns null or a Depth
            // below 1, an ArgumentException is thrown instead of a cell error being set.
            IEvaluationContext numbers = args.Nest(0);
            if (numbers == null || numbers.Depth < 1)
            {
                throw new ArgumentException("numbers");
            }
            if (context.Error != CalcError.None)
            {
                return 0.0;
            }
            double product = 1.0;
            int count = 0;
            for (int i = 0; i < numbers.Depth; i++)
            {
                RangeReference argument = numbers.GetValue(context, i);
                context.Error = argument.Calculate(true);
                if (context.Error != CalcError.None)
                {
                    return 0.0;
                }
                // Numbers from single cells and references must be non-negative. A zero is
                // accepted and makes the whole product 0.
                if (argument.IsSingleCell || argument.Kind == OperandKind.Reference)
                {
                    double item;
                    List<double> list = new List<double>();
                    argument.Prepare();
                    while (argument.TryGetNumber(out item))
                    {
                        list.Add(item);
                    }
                    int j = 0;
                    int itemCount = list.Count;
                    while (j < itemCount)
                    {
                        double number = list[j];
                        if (number < 0.0)
                        {
                            context.Error = CalcError.Num;
                            return 0.0;
                        }
                        product *= number;
                        count++;
                        j++;
                    }
                }
                else
                {
                    // Any other argument must give a value above 0 with no error set. A value at
                    // or below 0 gives #NUM!, and an error already on the context is kept while 0
                    // is returned.
                    double value = argument.ri(context);
                    if (context.Error == CalcError.None && value > 0.0)
                    {
                        product *= value;
                        count++;
                    }
                    else
                    {
                        if (value <= 0.0)
                        {
                            context.Error = CalcError.Num;
                            return 0.0;
                        }
                        return 0.0;
                    }
                }
            }
            // When no numbers were collected at all, the result is #NUM!.
            if (count <= 0)
            {
                context.Error = CalcError.Num;
                return 0.0;
            }
            // Example: 2 and 8 give a product of 16 and a count of 2, so the result is 16^(1/2) =
            // 4.
            return System.Math.Pow(product, 1.0 / count);
        }
    }
}
