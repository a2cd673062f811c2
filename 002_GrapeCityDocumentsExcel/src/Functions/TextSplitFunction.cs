/*
 * Evaluates TEXTSPLIT, breaking text into a grid first by row delimiters and then by column
 * delimiters. Evaluate2 validates the arguments, sizes an output grid from the text and the
 * per-cell options, and calls SplitText for each text cell. When the text is one cell and the
 * options do not broadcast, the full two-dimensional split becomes the result; otherwise each cell
 * keeps only the first piece of its own split. SplitText uses SplitByDelimiters at both levels and
 * pads short rows, and GetCellTexts turns each delimiter argument into its list of texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class TextSplitFunction : ValueFunction
    {
        public TextSplitFunction() : base(new[] { "TEXTSPLIT" })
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
            RangeReference text = args.GetValue(context, 0);
            // A missing text, or missing row and column delimiters together, sets #VALUE! on the
            // context and returns no range.
            if (text == null)
            {
                context.Error = CalcError.Value;
                return null;
            }
            RangeReference columnDelimiter = args.GetValue(context, 1);
            RangeReference rowDelimiter = args.GetValue(context, 2);
            if (rowDelimiter == null && columnDelimiter == null)
            {
                context.Error = CalcError.Value;
                return null;
            }
            RangeReference ignoreEmpty = args.GetValue(context, 3);
            RangeReference matchMode = args.GetValue(context, 4);
            RangeReference padWith = args.GetValue(context, 5);
            if (context.Error != 0)
            {
                return null;
            }

            // Both delimiters are left out of the sizing, since their cells are used together as
            // alternatives. The remaining arguments broadcast to the largest row and column
            // counts.
            List<RangeReference> sizeArguments = new List<RangeReference>();
            sizeArguments.Add(text);
            sizeArguments.Add(ignoreEmpty);
            sizeArguments.Add(matchMode);
            sizeArguments.Add(padWith);
            (int, int) size = TextSearchHelper.GetMaxDimensions(context, sizeArguments);
            var rows = size.Item1;
            var columns = size.Item2;

            CellGrid3 result = new CellGrid3(rows, columns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            List<RangeReference> checkedArguments = new List<RangeReference>();
            checkedArguments.Add(text);
            checkedArguments.Add(columnDelimiter);
            checkedArguments.Add(rowDelimiter);
            checkedArguments.Add(ignoreEmpty);
            checkedArguments.Add(matchMode);
            // Unlike TEXTBEFORE and TEXTAFTER, several areas here fail the whole call through
            // context.Error instead of filling a grid.
            if (CalcHelpers.HasMultipleAreas(checkedArguments))
            {
                context.Error = CalcError.Value;
                return null;
            }
            var hasEmptyDelimiter = false;
            List<RangeReference> delimiters = new List<RangeReference>();
            delimiters.Add(rowDelimiter);
            delimiters.Add(columnDelimiter);
            foreach (var delimiter in delimiters)
            {
                if (delimiter != null)
                {
                    for (var i = 0; i < delimiter.RowCount; i++)
                    {
                        for (var j = 0; j < delimiter.ColumnCount; j++)
                        {
                            var value = delimiter.GetCell(i, j);
                            // A delimiter cell that is empty text or has kind 0 marks the call, so
                            // every text cell gives #VALUE! below. The loop still goes on to look
                            // for error cells.
                            if (value.Kind == CellValueType2.Text && string.Empty.Equals(value.GetText(context.Options.ja)) ||
                                value.Kind == 0)
                            {
                                hasEmptyDelimiter = true;
                            }

                            // An error in any delimiter cell becomes the error of every result
                            // cell, and it is checked before any text is split.
                            if (value.Kind == CellValueType2.Error)
                            {
                                CalcHelpers.FillWithError(ref result, value.Error);
                                CellRange4 errorRange = new CellRange4(context.Options, true);
                                errorRange.OnSetArea(result);
                                return errorRange;
                            }
                        }
                    }
                }
            }

            var error = CalcError.None;
            CellRange4 range = new CellRange4(context.Options, true);
            // Omitted delimiters become empty lists, which SplitText and SplitByDelimiters read as
            // no split at that level.
            var columnDelimiters = GetCellTexts(columnDelimiter);
            var rowDelimiters = GetCellTexts(rowDelimiter);
            for (var row = 0; row < rows; row++)
            {
                for (var column = 0; column < columns; column++)
                {
                    var value = CalcHelpers.GetArgumentCell(text, row, column);
                    if (value.Kind == CellValueType2.Error)
                    {
                        result[row, column] = new CalcValue
                        {
                            Error = value.Error
                        };
                    }
                    else
                    {
                        var cellText = CalcHelpers.ToText(ref error, args.Scope, value, args.Culture);
                        // Empty text also gives #VALUE!, so SplitText never receives an empty
                        // string from here.
                        if (hasEmptyDelimiter || cellText == "")
                        {
                            result[row, column] = new CalcValue
                            {
                                Error = CalcError.Value
                            };
                        }
                        else
                        {
                            error = CalcError.None;
                            // Ignore-empty is read per cell as a boolean, and match mode as 0 or
                            // 1, where 1 ignores case.
                            var ignore = CalcHelpers.GetBoolean(context, ignoreEmpty, ref error, row, column);
                            if (error != 0)
                            {
                                result[row, column] = new CalcValue
                                {
                                    Error = error
                                };
                            }
                            else
                            {
                                error = CalcError.None;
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
                                    var padding = CalcHelpers.GetArgumentCell(padWith, row, column);

                                    // This branch applies when the text is a single cell and each
                                    // of match mode, ignore-empty and pad-with is either omitted
                                    // or reports IsMultiArea. The whole split then replaces
                                    // result, and the break leaves the column loop.
                                    if (text.RowCount == 1 && text.ColumnCount == 1 &&
                                        (matchMode == null || matchMode.IsMultiArea) &&
                                        (ignoreEmpty == null || ignoreEmpty.IsMultiArea) &&
                                        (padWith == null || padWith.IsMultiArea))
                                    {
                                        result = SplitText(cellText, columnDelimiters, rowDelimiters, ignore, mode == 1, padding, false);
                                        break;
                                    }

                                    // Otherwise each text cell is split on its own and contributes
                                    // only its first piece, because SplitText stops after one cell
                                    // when firstOnly is true.
                                    var cellResult = SplitText(cellText, columnDelimiters, rowDelimiters, ignore, mode == 1, padding);
                                    result[row, column] = cellResult[0, 0];
                                }
                            }
                        }
                    }
                }
            }

            range.OnSetArea(result);
            return range;
        }

        /// <summary>
        /// Lines come from the row delimiters, and each line is then split by the column
        /// delimiters. The grid is as wide as the longest line, and shorter lines are filled with
        /// padWith. Example: "a,b;c" with column "," and row ";" gives the lines "a,b" and "c", a
        /// 2x2 grid with "a" and "b" on the first row and "c" plus the pad value on the second.
        /// </summary>
        private static CellGrid3 SplitText(string text, string[] columnDelimiters, string[] rowDelimiters, bool ignoreEmpty,
            bool ignoreCase, CalcValue padWith, bool firstOnly = true)
        {
            var lines = SplitByDelimiters(text, rowDelimiters, ignoreCase);
            // With no column delimiters, each line becomes one cell of a single-column grid, and
            // neither ignoreEmpty nor padWith is applied.
            if (columnDelimiters.Length == 0)
            {
                CellGrid3 grid = new CellGrid3(lines.Length, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                for (var i = 0; i < lines.Length; i++)
                {
                    grid[i, 0] = new CalcValue
                    {
                        Text = lines[i]
                    };
                }

                return grid;
            }

            List<string[]> parts = new List<string[]>();
            List<string> partLines = new List<string>();
            if (columnDelimiters.Length != 0)
            {
                for (var j = 0; j < lines.Length; j++)
                {
                    var lineParts = SplitByDelimiters(lines[j], columnDelimiters, ignoreCase);
                    // When ignoreEmpty is set, empty pieces are dropped. A line left with no
                    // pieces is skipped entirely; partLines keeps the source line of each row of
                    // parts.
                    if (ignoreEmpty)
                    {
                        lineParts = lineParts.Where(part => !string.IsNullOrEmpty(part)).ToArray<string>();
                    }

                    if (lineParts.Length != 0)
                    {
                        parts.Add(lineParts);
                        partLines.Add(lines[j]);
                    }
                }
            }

            // Max throws on an empty sequence, so a text with no pieces left gives #VALUE!
            // first.
            if (parts.Count == 0)
            {
                return EmptyResult();
            }

            var maxLength = parts.Max(lineParts => lineParts.Length);
            CellGrid3 result = new CellGrid3(parts.Count, maxLength, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            for (var k = 0; k < parts.Count; k++)
            {
                int index;
                for (index = 0; index < parts[k].Length; index++)
                {
                    // An empty source line keeps its place as an empty text cell when the text had
                    // several lines; otherwise the cell gives #VALUE!.
                    if (string.IsNullOrEmpty(partLines[k]))
                    {
                        if (lines.Length > 1 && index == 0)
                        {
                            result[k, index] = new CalcValue
                            {
                                Text = partLines[k]
                            };
                        }
                        else
                        {
                            result[k, index] = new CalcValue
                            {
                                Error = CalcError.Value
                            };
                        }
                    }
                    else
                    {
                        result[k, index] = new CalcValue
                        {
                            Text = parts[k][index]
                        };
                    }

                    // With firstOnly set, the grid is returned as soon as cell [0, 0] is written,
                    // and the rest of it stays default.
                    if (k >= 0 && index >= 0 && firstOnly)
                    {
                        return result;
                    }
                }

                // Columns past the end of this line's pieces receive the pad value, up to the
                // width of the widest line.
                for (; index < maxLength; index++)
                {
                    result[k, index] = padWith;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a 1x1 grid holding #VALUE!, used when no pieces are left after ignoreEmpty.
        /// </summary>
        private static CellGrid3 EmptyResult()
        {
            CellGrid3 grid = new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            grid[0, 0] = new CalcValue
            {
                Error = CalcError.Value
            };
            return grid;
        }

        private static string[] SplitByDelimiters(string text, string[] delimiters, bool ignoreCase)
        {
            // With no delimiters, the text is returned whole as a single piece.
            if (delimiters.Length == 0)
            {
                return new[]
                {
                    text
                };
            }

            // Match mode 1 matches the delimiters without regard to case, trying them in the same
            // order at each position, and the pieces keep the text's case.
            return ignoreCase
                ? Regex.Split(text, string.Join("|", delimiters.Select(Regex.Escape)), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)
                : CalcHelpers.SplitAtDelimiters(text, delimiters, true);
        }

        /// <summary>
        /// Returns each cell of the range as text in row-major order, or an empty array for a null
        /// range; conversion errors are ignored.
        /// </summary>
        public static string[] GetCellTexts(RangeReference range)
        {
            List<string> list = new List<string>();
            if (range == null)
            {
                return Array.Empty<string>();
            }

            for (var i = 0; i < range.RowCount; i++)
            {
                for (var j = 0; j < range.ColumnCount; j++)
                {
                    CalcError error = CalcError.None;
                    list.Add(CalcHelpers.ToText(ref error, range.SheetInfo, range.GetCell(i, j), range.Owner.hq));
                }
            }

            return list.ToArray();
        }
    }
}
