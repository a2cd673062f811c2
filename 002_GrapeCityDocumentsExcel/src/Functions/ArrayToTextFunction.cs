/*
 * Turns a value or an array argument into a single string in either a concise or a strict form,
 * setting context.Error and returning an empty string whenever it fails. It validates the first
 * argument as a single-area value and the second as the format code. It then visits every cell in
 * row-major order and appends each cell's text, from CalcHelpers.ValueToText, to one
 * StringBuilder. The builder's final length is checked before the string is returned.
 */
using System;
using System.Text;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ArrayToTextFunction : TextFunction
    {
        public ArrayToTextFunction() : base(new[] { "ARRAYTOTEXT" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[]
            {
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Number)
            });
            this.AcceptsBlanks = true;
        }

        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            var array = args.GetValue(context, 0);
            // A failure while fetching the first argument is already recorded on the context, so
            // the method only stops here without overwriting it.
            if (context.Error != 0)
            {
                return "";
            }

            if (array == null)
            {
                context.Error = CalcError.Value;
                return "";
            }

            // An argument made of several areas, such as a union of ranges, gives #VALUE!.
            if (array.AreaCount > 1)
            {
                context.Error = CalcError.Value;
                return "";
            }

            // A lone cell is checked first: an empty cell gives #VALUE!, and an error cell passes
            // its own error on instead of being turned into text.
            if (array.RowCount == 1 && array.ColumnCount == 1)
            {
                if (array.ValueType == 0)
                {
                    context.Error = CalcError.Value;
                    return "";
                }

                if (array.SubType == CellValueType2.Error)
                {
                    context.Error = array.ErrorValue;
                    return "";
                }
            }

            // The cast truncates toward zero, so 1.9 becomes 1 and is accepted as the strict
            // format, while 2 is rejected below.
            var format = (int)args.GetNumber(context, 1);
            if (context.Error != 0)
            {
                return "";
            }

            if (format != 0 && format != 1)
            {
                context.Error = CalcError.Value;
                return "";
            }

            StringBuilder stringBuilder = new StringBuilder();
            // The column separator is read from the argument culture; rows in strict format are
            // always joined by a semicolon instead.
            var separator = args.Culture.j.d;
            var rowCount = array.RowCount;
            var columnCount = array.ColumnCount;
            if (format == 0)
            {
                // In concise format a period separator is swapped for a semicolon.
                if (separator == ".")
                {
                    separator = ";";
                }

                for (var i = 0; i < rowCount; i++)
                {
                    for (var j = 0; j < columnCount; j++)
                    {
                        CalcValue value = array.GetCell(i, j);
                        var valueText = CalcHelpers.ValueToText(args, value);
                        if (value.RawKind == CellValueType2.UserDefined && string.IsNullOrEmpty(valueText))
                        {
                            context.Error = CalcError.Value;
                            return "";
                        }

                        // Concise format flattens rows and columns alike: each cell after the very
                        // first is preceded by the separator and a space. With a comma separator,
                        // the 2x2 array 1,2;3,4 gives "1, 2, 3, 4".
                        if (j > 0 || i > 0)
                        {
                            stringBuilder.Append(separator).Append(' ');
                        }

                        stringBuilder.Append(valueText);
                    }
                }
            }
            else
            {
                // Strict format wraps the result in braces, separates rows with semicolons and
                // columns with the separator (no space), and quotes text.
                stringBuilder.Append('{');
                for (var k = 0; k < rowCount; k++)
                {
                    if (k > 0)
                    {
                        stringBuilder.Append(';');
                    }

                    for (var l = 0; l < columnCount; l++)
                    {
                        CalcValue value = array.GetCell(k, l);
                        var valueText = CalcHelpers.ValueToText(args, value);
                        if (l > 0)
                        {
                            stringBuilder.Append(separator);
                        }

                        switch (value.RawKind)
                        {
                            case CellValueType2.Empty:
                            case CellValueType2.Number:
                            case CellValueType2.Logical:
                                stringBuilder.Append(valueText);
                                break;
                            case CellValueType2.Text:
                                // Quotes inside text are doubled, so the text a"b is written as
                                // "a""b".
                                stringBuilder.Append('"').Append(valueText.Replace("\"", "\"\""))
                                    .Append('"');
                                break;
                            case CellValueType2.Error:
                                var errorCode = value.Error;
                                // Only these four error codes are written in quotes; any other
                                // error text is written bare.
                                if (errorCode == CalcError.Spill ||
                                    errorCode == CalcError.Calc ||
                                    errorCode == CalcError.Blocked ||
                                    errorCode == CalcError.Connect)
                                {
                                    stringBuilder.Append('"').Append(valueText).Append('"');
                                }
                                else
                                {
                                    stringBuilder.Append(valueText);
                                }

                                break;
                            case CellValueType2.UserDefined:
                                if (string.IsNullOrEmpty(valueText))
                                {
                                    context.Error = CalcError.Value;
                                    return "";
                                }

                                stringBuilder.Append('"').Append(valueText).Append('"');
                                break;
                            case CellValueType2.Lambda:
                                stringBuilder.Append('"').Append(valueText).Append('"');
                                break;
                        }
                    }
                }

                stringBuilder.Append('}');
            }

            // A result longer than 32767 characters is rejected with #CALC! rather than returned.
            if (stringBuilder.Length > 32767)
            {
                context.Error = CalcError.Calc;
                return "";
            }

            return stringBuilder.ToString();
        }
    }
}
