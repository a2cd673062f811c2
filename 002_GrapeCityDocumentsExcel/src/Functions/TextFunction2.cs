/*
 * Evaluates TEXT by reading the first argument as a cell value and the second as a format string.
 * The format is passed to Formatter.akx, which returns a TextFormatter, and that formatter's aki
 * call turns a prepared target into the result. Each value kind is prepared separately: empty
 * becomes 0, errors pass through, lambdas give #VALUE!, and text that parses as a number is
 * formatted as that number. Every failure sets an error on the calc state and returns an empty
 * string.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class TextFunction2 : TextFunction
    {
        /// <summary>
        /// ThreadStatic gives each thread its own cache. The field is left without an initializer
        /// because that would run on only one thread, so Formatter creates the cache lazily on
        /// first use on each thread.
        /// </summary>
        [System.ThreadStatic]
        private static NumberFormatCache
        _numberFormatter;

        internal static NumberFormatCache
        Formatter=>_numberFormatter??=new NumberFormatCache();

        public TextFunction2() : base(
            "TEXT")
        {
            RequiredArguments=new ParameterList(
                new[]
                {
                    new ParameterDescriptor(ExpectedValueTypes.Element),
                    new ParameterDescriptor(ExpectedValueTypes.Text)
                }
            );
        }

        public override string EvaluateText(ICalcState a,IEvaluationContext b)
        {
            CalcValue
            value=b.GetCellInfo(a,0);
            // An error raised while reading the first argument stops evaluation before the format
            // is read.
            if(a.Error!=CalcError.None)
            {
                return string.Empty;
            }

            string
            format=b.GetText(a,1);

            try
            {
                object
                target;
                TextFormatter
                cv=Formatter.akx(format,
                    b.Settings.hq);

                switch(value.RawKind)
                {
                    // An empty cell is formatted as the number 0.0, not as empty text.
                    case CellValueType2.Empty:

                        target=0.0;
                        break;

                    case CellValueType2.Error:

                        a.Error=value.Error;
                        return string.Empty;

                    // If the sheet's hx call returns true, its output string is the result.
                    // Otherwise, the value's own error is copied to the calc state.
                    case CellValueType2.UserDefined:

                        if(a.Sheet.hx(format,value.GetObject(b.Scope),
                            out string
                                s4))
                        {
                            return s4;
                        }

                        a.Error=value.Error;

                        return string.Empty;

                    case CellValueType2.Lambda:

                        a.Error=CalcError.Value;
                        return string.Empty;

                    // Number-like text is formatted as a number, so "12.5" is treated as 12.5 and
                    // only text that does not parse stays text.
                    case CellValueType2.Text:

                        // Null text yields an empty string without setting an error.
                        if(value.GetText(b.Scope)is not
                            { }text)
                        {
                            return string.Empty;
                        }

                        if(ValueConverter.TryParseNumber(text,
                            out double
                            vd,
                            b.Settings.hq))
                        {
                            target=vd;
                        }
                        else
                        {
                            target=text;
                        }

                        break;

                    default:

                        target=value.ToObject(b.Scope);
                        break;
                }

                // If the formatter produces null, the result is #VALUE! rather than an empty
                // string.
                if(cv.aki(target)is not { } text1)
                {
                    a.Error=CalcError.Value;
                    return string.Empty;
                }

                return text1;
            }
            catch(NumberFormatParseException)
            {
                // A format string that cannot be parsed throws NumberFormatParseException, which
                // becomes #VALUE!.
                a.Error=CalcError.Value;
                return string.Empty;
            }
        }
    }
}
