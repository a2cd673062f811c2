/*
 * Base for functions whose result comes from a task returned by EvaluateAsync. The synchronous
 * entry points only report CalcError.Value, so InvokeWith is the one path that yields a real
 * result. InvokeWith calls EvaluateOrSchedule, which uses the task's value at once if the task has
 * already finished. Otherwise it registers a continuation on the workbook's TaskScheduler that
 * later passes the converted result to the tracker, and marks the current evaluation busy.
 * ConvertToResult turns the raw object, a scalar or a two-dimensional array, into a CellRange4,
 * after NormalizeValue maps .NET numeric, date and time types onto doubles.
 */
namespace GrapeCity.Documents.Excel
{
    using System;
    using System.Threading.Tasks;

    internal abstract class AsyncValueFunction : FunctionBase
    {
        protected AsyncValueFunction(params string[] names) : base(names)
        {
            ExpectedTypes = ExpectedValueTypes.Value;
        }

        /// <summary>
        /// Returns true here, while every other base class in this document returns false.
        /// </summary>
        public override bool IsDeterministic
        {
            get { return true; }
        }

        /// <summary>
        /// The range path gets no result from EvaluateAsync: it returns a range that holds
        /// CalcError.Value. The task's value is reached only through InvokeWith.
        /// </summary>
        public override RangeReference Evaluate2(ICalcState state, IEvaluationContext context)
        {
            CellRange4 range = new CellRange4(context.Settings, true);
            range.OnSetError(CalcError.Value);
            return range;
        }

        protected override CalcValue EvaluateValue(ICalcState state, IEvaluationContext context)
        {
            return new CalcValue() { Error = CalcError.Value };
        }

        /// <summary>
        /// The scalar paths set state.Error to CalcError.Value and return a placeholder value (0.0,
        /// false or null) with it.
        /// </summary>
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            state.Error = CalcError.Value;
            return 0.0;
        }

        public override bool EvaluateBool(ICalcState state, IEvaluationContext context)
        {
            state.Error = CalcError.Value;
            return false;
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            state.Error = CalcError.Value;
            return null;
        }

        public override RangeReference InvokeWith(ICalcState state, IEvaluationContext context, ICalcTracker tracker)
        {
            // Both branches of EvaluateOrSchedule, the immediate value and the null left by a
            // pending task, go through ConvertToResult with this evaluation's options.
            return ConvertToResult(EvaluateOrSchedule(state, context, tracker), state.Options);
        }

        private object EvaluateOrSchedule(ICalcState state, IEvaluationContext context, ICalcTracker tracker)
        {
            // EvaluateAsync is the subclass hook; without an override FunctionBase's version
            // throws NotSupportedException here.
            Task<object> task = EvaluateAsync(state, context);
            // A finished task is used synchronously. A task that ran to completion yields its
            // Result, and a faulted or cancelled one becomes CalcError.Calc. In that case no
            // continuation is registered and the evaluation is not marked busy.
            if (task.IsCompleted)
            {
                return task.Status == TaskStatus.RanToCompletion ? task.Result : CalcError.Calc;
            }

            // The options are read now and captured, so the continuation converts with this
            // evaluation's options instead of reading state after this method has returned.
            TaskScheduler scheduler = state.Sheet.Workbook.cz.ds;
            IEvaluationOptions options = state.Options;
            // The continuation runs on the workbook's TaskScheduler. Through tracker.Track it
            // reports either the converted task value or CalcError.Calc for a faulted or cancelled
            // task.
            task.ContinueWith((completed) =>
            {
                if (completed.Status == TaskStatus.RanToCompletion)
                {
                    tracker.Track(ConvertToResult(completed.Result, options));
                }
                else
                {
                    tracker.Track(ConvertToResult(CalcError.Calc, options));
                }
            }, scheduler);

            // While the task is still pending, the tracker is cleared and state.Error becomes
            // CalcError.Busy. The null returned here goes through ConvertToResult in InvokeWith
            // and ends up as SetObjectValue(null).
            tracker.Clear();
            state.Error = CalcError.Busy;
            return null;
        }

        private protected static RangeReference ConvertToResult(object value, IEvaluationOptions options)
        {
            // allowObjects is always true on this path, so NormalizeValue keeps values of unknown
            // type as objects instead of turning them into CalcError.Value.
            bool allowObjects = true;
            CellRange4 result = new CellRange4(options, true);
            // A two-dimensional object array becomes an area. An array with zero rows or zero
            // columns leaves result with no value set.
            if (value is object[,])
            {
                object[,] array = value as object[,];
                int rows = array.GetLength(0);
                int columns = array.GetLength(1);
                if (rows > 0 && columns > 0)
                {
                    // Each element is normalized and converted on its own. For example, a 2x3
                    // array of ints fills a 2x3 grid of numeric CalcValues.
                    CellGrid3 grid = new CellGrid3(rows, columns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                    for (int row = 0; row < rows; row++)
                    {
                        for (int column = 0; column < columns; column++)
                        {
                            grid[row, column] = ToCalcValue(array[row, column], allowObjects);
                        }
                    }

                    result.OnSetArea(grid);
                }
            }
            else
            {
                // Scalars are normalized first, so an int 5 or a decimal 5m arrives as the double
                // 5.0 and takes the number branch.
                value = NormalizeValue(value, allowObjects);
                double? number = value as double?;
                if (number != null)
                {
                    result.OnSetNumber((double)number);
                }
                else if (value is string)
                {
                    result.OnSetText((string)value);
                }
                else if (value is bool)
                {
                    result.OnSetLogical((bool)value);
                }
                else if (value is CalcError)
                {
                    result.OnSetError((CalcError)value);
                }
                else
                {
                    // A value of any other type, including null, is stored as an object value.
                    result.SetObjectValue(value);
                }
            }

            return result;
        }

        /// <summary>
        /// Converts one grid element. Unlike the scalar path, a value that is still an arbitrary
        /// object or null after normalizing stays default(CalcValue).
        /// </summary>
        private static CalcValue ToCalcValue(object value, bool allowObjects)
        {
            value = NormalizeValue(value, allowObjects);
            CalcValue result;
            result = default(CalcValue);
            double? number = value as double?;
            if (number != null)
            {
                result.Number = (double)number;
            }
            else if (value is string)
            {
                result.Text = (string)value;
            }
            else if (value is bool)
            {
                result.Logical = (bool)value;
            }
            else if (value is CalcError)
            {
                result.Error = (CalcError)value;
            }

            return result;
        }

        private static object NormalizeValue(object value, bool allowObjects)
        {
            if (value == null || value is double || value is string || value is bool || value is CalcError)
            {
                return value;
            }
            else if (value is int || value is short || value is sbyte || value is long || value is uint ||
                value is ushort || value is byte || value is ulong || value is float || value is decimal)
            {
                return System.Convert.ToDouble(value);
            }
            else if (value is DateTime)
            {
                return OleDateConverter.ToOaDateAdjusted((DateTime)value);
            }
            else if (value is TimeSpan)
            {
                return ((TimeSpan)value).TotalDays;
            }
            else if (value is char)
            {
                return (double)(char)value;
            }
            else if (allowObjects)
            {
                return value;
            }
            else
            {
                return CalcError.Value;
            }
        }
    }
}
