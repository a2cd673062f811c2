/*
 * Evaluates TEXTAFTER element by element, returning for each text cell the part that follows a
 * chosen occurrence of any of the delimiters. All six arguments are fetched up front, and the
 * output grid is sized from every argument except the delimiter. The delimiter cells are read once
 * into two ordered lists, one for forward and one for backward searching. Each result cell then
 * checks its own instance, match mode and match end values, calls
 * TextSearchHelper.FindDelimiterMatch, and maps the end position it returns, or a negative
 * sentinel, to text or an error. Several areas or an error in a delimiter cell fill the whole grid
 * with one error.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class TextAfterFunction : ValueFunction
    {
        public TextAfterFunction() : base(new[] { "TEXTAFTER" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[]
            {
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value)
            });
        }

        public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
        {
            var text = args.GetValue(context, 0);
            var delimiter = args.GetValue(context, 1);
            var instance = args.GetValue(context, 2);
            var matchMode = args.GetValue(context, 3);
            var matchEnd = args.GetValue(context, 4);
            var ifNotFound = args.GetValue(context, 5);
            // An omitted text is replaced by a range holding empty text, so the loops below still
            // have a cell to read.
            if (text == null)
            {
                text = new CellRange4(args.Settings, true);
                text.OnSetText("");
            }

            if (context.Error != 0)
            {
                return null;
            }

            // The delimiter is left out of the sizing because all its cells act together as
            // alternatives for every result cell. The other arguments broadcast, so the grid takes
            // the largest row and column counts among them, with omitted ones counting as zero.
            List<RangeReference> sizeArguments = new List<RangeReference>();
            sizeArguments.Add(text);
            sizeArguments.Add(instance);
            sizeArguments.Add(matchMode);
            sizeArguments.Add(matchEnd);
            sizeArguments.Add(ifNotFound);
            (int, int) size = TextSearchHelper.GetMaxDimensions(context, sizeArguments);
            var rows = size.Item1;
            var columns = size.Item2;

            CellGrid3 result = new CellGrid3(rows, columns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            List<RangeReference> checkedArguments = new List<RangeReference>();
            checkedArguments.Add(text);
            checkedArguments.Add(delimiter);
            checkedArguments.Add(instance);
            checkedArguments.Add(matchMode);
            checkedArguments.Add(matchEnd);
            var error = CalcError.None;
            // Any of these arguments spanning several areas makes every result cell #VALUE!; the
            // fallback argument is not checked here.
            if (CalcHelpers.HasMultipleAreas(checkedArguments))
            {
                CalcHelpers.FillWithError(ref result, CalcError.Value);
                CellRange4 errorRange = new CellRange4(context.Options, true);
                errorRange.OnSetArea(result);
                return errorRange;
            }

            // The starting value is only a large bound that the first delimiter text replaces.
            // With no delimiter the shortest length is zero, so the length test below never
            // rejects a cell.
            var minDelimiterLength = 1061109567;
            if (delimiter != null)
            {
                for (var k = 0; k < delimiter.RowCount; k++)
                {
                    for (var l = 0; l < delimiter.ColumnCount; l++)
                    {
                        var value = delimiter.GetCell(k, l);
                        // An error in any delimiter cell becomes the error of every result cell.
                        if (value.Kind == CellValueType2.Error)
                        {
                            CalcHelpers.FillWithError(ref result, value.Error);
                            CellRange4 errorRange = new CellRange4(context.Options, true);
                            errorRange.OnSetArea(result);
                            return errorRange;
                        }

                        var delimiterError = CalcError.None;
                        var delimiterText = CalcHelpers.ToText(ref delimiterError, delimiter.SheetInfo, delimiter.GetCell(k, l), delimiter.Owner.hq);
                        if (delimiterText != null)
                        {
                            minDelimiterLength = Math.Min(minDelimiterLength, delimiterText.Length);
                        }
                    }
                }
            }
            else
            {
                minDelimiterLength = 0;
            }

            // Both lists hold the same texts in different orders. With no delimiter, each holds a
            // single empty string, which FindDelimiterMatch treats as matching at once.
            var forwardDelimiters = TextSearchHelper.GetSortedCellTexts(delimiter, 1);
            var backwardDelimiters = TextSearchHelper.GetSortedCellTexts(delimiter, -1);
            for (var row = 0; row < rows; row++)
            {
                for (var column = 0; column < columns; column++)
                {
                    // An error in the text cell is copied to the result unchanged, and no other
                    // argument is read for that cell.
                    var cellValue = CalcHelpers.GetArgumentCell(text, row, column);
                    if (cellValue.Kind == CellValueType2.Error)
                    {
                        result[row, column] = new CalcValue
                        {
                            Error = cellValue.Error
                        };
                    }
                    else
                    {
                        // Any conversion error is discarded by the reset on the next line, so the
                        // same variable can be reused for the instance lookup.
                        var cellText = CalcHelpers.ToText(ref error, args.Scope, cellValue, args.Culture);
                        error = CalcError.None;
                        var instanceNumber = CalcHelpers.GetInteger(context, instance, ref error, row, column,
                            CalcHelpers.ReferenceValidationMode.None);
                        if (error != 0)
                        {
                            result[row, column] = new CalcValue
                            {
                                Error = error
                            };
                        }
                        else
                        {
                            // When an instance is given, a text shorter than the shortest
                            // delimiter cannot contain one, so the cell gives #VALUE!. For
                            // example, "a" searched for "--" has length 1 against 2.
                            if (instance != null || instanceNumber != 0)
                            {
                                if (minDelimiterLength > cellText.Length)
                                {
                                    result[row, column] = new CalcValue
                                    {
                                        Error = CalcError.Value
                                    };
                                    continue;
                                }
                            }

                            // An omitted instance means the first occurrence; an instance of zero
                            // is rejected.
                            instanceNumber = ((instance == null) ? 1 : instanceNumber);
                            if (instanceNumber == 0)
                            {
                                result[row, column] = new CalcValue
                                {
                                    Error = CalcError.Value
                                };
                            }
                            else
                            {
                                error = CalcError.None;
                                // Match mode 1 makes the search ignore case and 0 keeps it exact;
                                // any other number gives #VALUE!.
                                var mode = CalcHelpers.GetInteger(context, matchMode, ref error, row, column,
                                    CalcHelpers.ReferenceValidationMode.None);
                                if (error != 0)
                                {
                                    result[row, column] = new CalcValue
                                    {
                                        Error = error
                                    };
                                }
                                else if (mode != 1 && mode != 0)
                                {
                                    result[row, column] = new CalcValue
                                    {
                                        Error = CalcError.Value
                                    };
                                }
                                else
                                {
                                    error = CalcError.None;
                                    // Match end follows the same 0-or-1 rule; with 1, the end of
                                    // the text counts as one more delimiter.
                                    var endMode = CalcHelpers.GetInteger(context, matchEnd, ref error, row, column,
                                        CalcHelpers.ReferenceValidationMode.None);
                                    if (error != 0)
                                    {
                                        result[row, column] = new CalcValue
                                        {
                                            Error = error
                                        };
                                    }
                                    else if (endMode != 1 && endMode != 0)
                                    {
                                        result[row, column] = new CalcValue
                                        {
                                            Error = CalcError.Value
                                        };
                                    }
                                    else
                                    {
                                        var fallback = CalcHelpers.GetArgumentCell(ifNotFound, row, column);
                                        // TEXTAFTER uses the second value of the pair, which is
                                        // the position just past the matched delimiter. Three
                                        // negative values are sentinels: -1 means the fallback
                                        // should be used, -2 means the instance is larger than the
                                        // text allows, and -3 means no match while the fallback
                                        // cell holds an error.
                                        var match = TextSearchHelper.FindDelimiterMatch(cellText, forwardDelimiters, backwardDelimiters,
                                            instanceNumber, mode, endMode, fallback, args.Scope);
                                        if (match.Item2 == -1)
                                        {
                                            // The fallback is returned as text, so a number given
                                            // as the fallback comes back in its text form; an
                                            // error fallback is passed on as it is.
                                            if (fallback.Kind != CellValueType2.Error)
                                            {
                                                error = CalcError.None;
                                                result[row, column] = new CalcValue
                                                {
                                                    Text = CalcHelpers.ToText(ref error, args.Scope, fallback, args.Culture)
                                                };
                                            }
                                            else
                                            {
                                                result[row, column] = fallback;
                                            }
                                        }
                                        else if (match.Item2 == -2)
                                        {
                                            result[row, column] = new CalcValue
                                            {
                                                Error = CalcError.Value
                                            };
                                        }
                                        else if (match.Item2 == -3)
                                        {
                                            result[row, column] = new CalcValue
                                            {
                                                Error = CalcError.NA
                                            };
                                        }
                                        else
                                        {
                                            // Example: in "a-b-c" with delimiter "-", instance 2
                                            // gives the match (3, 4) and instance -1 gives the
                                            // same pair, so either way the result is "c".
                                            result[row, column] = new CalcValue
                                            {
                                                Text = cellText.Substring(match.Item2)
                                            };
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            CellRange4 range = new CellRange4(context.Options, true);
            range.OnSetArea(result);
            return range;
        }
    }
}
