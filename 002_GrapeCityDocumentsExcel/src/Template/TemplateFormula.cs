using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A resolved argument of a template formula (a literal, a path to report nodes, a named range
    /// or a function call): evaluated in a formula context it gives its list of values.
    /// </summary>
    internal interface FormulaArgument
    {
        IReadOnlyList<CellValue2> Evaluate(FormulaContext context);
    }

    /// <summary>
    /// A function of template formulas (ADD, SUM, COUNT, CONCAT, PageNumber, ...), registered by
    /// FormulaResolver under its Name and called with the resolved arguments of a call.
    /// </summary>
    internal abstract class TemplateFunction
    {
        private readonly string name;

        protected TemplateFunction(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gives a list of values, a single value, any other object (wrapped as a value by the call)
        /// or null.
        /// </summary>
        public abstract object Evaluate(FormulaContext context, IList<FormulaArgument> arguments);

        /// <summary>
        /// The numbers among the values of the arguments (SUM, AVERAGE, MAX, MIN, PRODUCT, VAR, STDEV and their
        /// population forms): numbers and dates count, empty values, texts and logicals are skipped as the
        /// spreadsheet's aggregates skip them in ranges; the first error value stops the reading and is given
        /// in error (the function returns it). A missing argument gives nothing.
        /// </summary>
        protected List<double> GetNumbers(FormulaContext context, IList<FormulaArgument> arguments, out CalcError error)
        {
            error = CalcError.None;
            List<double> numbers = new List<double>();
            if (arguments == null)
            {
                return numbers;
            }
            foreach (FormulaArgument argument in arguments)
            {
                if (argument == null)
                {
                    continue;
                }
                IReadOnlyList<CellValue2> values = argument.Evaluate(context);
                if (values == null)
                {
                    continue;
                }
                foreach (CellValue2 item in values)
                {
                    object value = item?.Value;
                    switch (value)
                    {
                        case null:
                        case string _:
                        case bool _:
                            break;
                        case CalcError calcError:
                            if (calcError != CalcError.None)
                            {
                                error = calcError;
                                return numbers;
                            }
                            break;
                        case double number:
                            numbers.Add(number);
                            break;
                        case System.DateTime date:
                            numbers.Add(date.ToOADate());
                            break;
                        case System.TimeSpan time:
                            numbers.Add(time.TotalDays);
                            break;
                        case byte _:
                        case sbyte _:
                        case short _:
                        case ushort _:
                        case int _:
                        case uint _:
                        case long _:
                        case ulong _:
                        case float _:
                        case decimal _:
                            numbers.Add(System.Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
                            break;
                    }
                }
            }
            return numbers;
        }

        /// <summary>The arithmetic mean of the numbers (callers check that there is at least one).</summary>
        protected double GetAverage(List<double> numbers)
        {
            double sum = 0.0;
            foreach (double number in numbers)
            {
                sum += number;
            }
            return sum / numbers.Count;
        }
    }
}
