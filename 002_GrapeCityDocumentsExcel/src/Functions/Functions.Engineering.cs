/*
 * Implements the engineering functions BESSELI, BESSELJ, BESSELK, BESSELY, BIN2DEC, BIN2HEX,
 * BIN2OCT, CONVERT, DEC2BIN and DEC2HEX; each class registers its name and argument descriptors
 * and evaluates in an override. The Bessel classes validate the order and argument, then hand the
 * computation to ArgumentReader. The radix converters read numbers through
 * ArgumentReader.GetNumberInRange or GetIntegerInRange, parse or format digits with ParseBase and
 * ToBase, and give #NUM! when a result does not fit the requested places. CONVERT handles
 * temperature pairs inline and otherwise tries ArgumentReader's unit tables in a fixed order.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class BesselIFunction : NumberFunction
    {
        public BesselIFunction() : base(new string[] { "BESSELI" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext param)
        {
            double x = param.GetNumber(rc, 0);
            double n = param.GetNumber(rc, 1);

            // Negative orders give #NUM!. Otherwise n is converted to int, and BesselIJ's final
            // argument selects I (true) or J (false); its error flows back to rc.
            if (n < 0)
            {
                rc.Error = CalcError.Num;
                return 0;
            }
            CalcError error = rc.Error;
            var ret = ArgumentReader.BesselIJ(ref error, x, NumberConverter.ToIntOrSetError(n, rc, CalcError.Num), true);
            rc.Error = error;
            return ret;
        }
    }

    internal class BesselJFunction : NumberFunction
    {
        public BesselJFunction() : base(new string[] { "BESSELJ" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext param)
        {
            double x = param.GetNumber(rc, 0);
            double n = param.GetNumber(rc, 1);

            // Same check as BESSELI; the false flag makes BesselIJ compute the J function.
            if (n < 0)
            {
                rc.Error = CalcError.Num;
                return 0;
            }
            CalcError error = rc.Error;
            var ret = ArgumentReader.BesselIJ(ref error, x, NumberConverter.ToIntOrSetError(n, rc, CalcError.Num), false);
            rc.Error = error;
            return ret;
        }
    }

    internal class BesselKFunction : NumberFunction
    {
        public BesselKFunction() : base(new string[] { "BESSELK" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext param)
        {
            double x = param.GetNumber(rc, 0);
            double n = param.GetNumber(rc, 1);

            // Both x and n must be non-negative. The helper's value is returned directly, with no
            // error slot passed to it.
            if (x < 0 || n < 0)
            {
                rc.Error = CalcError.Num;
                return 0;
            }

            return ArgumentReader.BesselK(NumberConverter.ToIntOrSetError(n, rc, CalcError.Num), x);
        }
    }

    internal class BesselYFunction : NumberFunction
    {
        public BesselYFunction() : base(new string[] { "BESSELY" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext param)
        {
            double x = param.GetNumber(rc, 0);
            double n = param.GetNumber(rc, 1);

            // Same argument rule as BESSELK; the order is converted to int before BesselY is
            // called.
            if (x < 0 || n < 0)
            {
                rc.Error = CalcError.Num;
                return 0;
            }

            return ArgumentReader.BesselY(NumberConverter.ToIntOrSetError(n, rc, CalcError.Num), x);
        }
    }

    internal class Bin2DecFunction : NumberFunction
    {
        public Bin2DecFunction() : base(new string[] { "BIN2DEC" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 1);
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext param)
        {
            // When IsOmitted(0) returns false, the result is #N/A before any number is read.
            if (!param.IsOmitted(0))
            {
                rc.Error = CalcError.NA;
                return 0;
            }

            // The number must lie in [0, 1111111111], and its decimal text is then parsed in base
            // 2: for 101 the text "101" reads as 5.
            double n = ArgumentReader.GetNumberInRange(rc, param, 0, 0d, 1111111111d, false);
            if (rc.Error != CalcError.None)
                return 0;

            long number;
            int nread;

            string strn = n.ToString();
            // Text longer than ten characters gives #NUM!.
            if (strn.Length > 10)
            {
                rc.Error = CalcError.Num;
                return 0;
            }
            number = ArgumentReader.ParseBase(strn, 2, out nread);

            // When ParseBase reports fewer characters read than the text holds, as with "102",
            // #NUM! is set while the parsed number is still returned.
            if (strn.Length > nread)
            {
                rc.Error = CalcError.Num;
            }

            return number;
        }
    }

    internal class Bin2HexFunction : TextFunction
    {
        public Bin2HexFunction() : base(new string[] { "BIN2HEX" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element) });
        }

        public override string EvaluateText(ICalcState rc, IEvaluationContext param)
        {
            // bPr is true when IsOmitted(1) returns true, and only then is the places argument
            // read, limited to 1..10; otherwise r stays 1.
            bool bPr = param.IsOmitted(1);
            double r = 1;

            if (bPr)
            {
                r = ArgumentReader.GetNumberInRange(rc, param, 1, 1d, 10d, true);
                if (rc.Error != CalcError.None)
                    return string.Empty;
            }

            if (!param.IsOmitted(0))
            {
                rc.Error = CalcError.NA;
                return string.Empty;
            }

            double n = ArgumentReader.GetNumberInRange(rc, param, 0, 0d, 1111111111d, false);
            if (rc.Error != CalcError.None)
                return string.Empty;

            long number;
            int nread;

            string strn = n.ToString();
            if (strn.Length > 10)
            {
                rc.Error = CalcError.Num;
                return string.Empty;
            }

            number = ArgumentReader.ParseBase(strn, 2, out nread);

            // A partial parse is rejected here and nothing is returned, unlike BIN2DEC.
            if (nread < strn.Length)
            {
                rc.Error = CalcError.Num;
                return string.Empty;
            }

            // Parsed values outside [-549755813888, 549755813887] give #NUM!.
            if (number < -549755813888 || 549755813887 < number)
            {
                rc.Error = CalcError.Num;
                return string.Empty;
            }

            // ToBase formats in base 16 with r as the places value. A non-negative result longer
            // than r gives #NUM!, but only when places was read: binary 11111 is 31, whose hex
            // text has two digits, so places 1 fails.
            string t = ArgumentReader.ToBase(number, 16, NumberConverter.ToIntOrSetError(r, rc, CalcError.Num));
            if (bPr && 0 <= number && r < t.Length)
            {
                rc.Error = CalcError.Num;
                return string.Empty;
            }

            return t;
        }
    }

    internal class Bin2OctFunction : TextFunction
    {
        public Bin2OctFunction() : base(new string[] { "BIN2OCT" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element) });
        }

        public override string EvaluateText(ICalcState rc, IEvaluationContext param)
        {
            bool bPr = param.IsOmitted(1);
            double r = 1;

            if (bPr)
            {
                r = ArgumentReader.GetNumberInRange(rc, param, 1, 1d, 10d, true);
                if (rc.Error != CalcError.None)
                    return string.Empty;
            }

            if (!param.IsOmitted(0))
            {
                rc.Error = CalcError.NA;
                return string.Empty;
            }

            double n = ArgumentReader.GetNumberInRange(rc, param, 0, 0d, 1111111111d, false);
            if (rc.Error != CalcError.None)
                return string.Empty;

            long number;
            int nread;

            string strn = n.ToString();
            if (10 < strn.Length)
            {
                rc.Error = CalcError.Num;
                return string.Empty;
            }

            number = ArgumentReader.ParseBase(strn, 2, out nread);

            if (nread < strn.Length)
            {
                rc.Error = CalcError.Num;
                return string.Empty;
            }

            if (number < -549755813888 || 549755813887 < number)
            {
                rc.Error = CalcError.Num;
                return string.Empty;
            }

            // Same flow as BIN2HEX in base 8: binary 11111 is 31, whose octal text has two digits,
            // so places 1 gives #NUM!.
            string t = ArgumentReader.ToBase(number, 8, NumberConverter.ToIntOrSetError(r, rc, CalcError.Num));
            if (bPr && 0 <= number && r < t.Length)
            {
                rc.Error = CalcError.Num;
                return string.Empty;
            }

            return t;
        }
    }

    internal class ConvertFunction : NumberFunction
    {
        public ConvertFunction() : base(new string[] { "CONVERT" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Text), new ParameterDescriptor(ExpectedValueTypes.Text) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext param)
        {
            double d = param.GetNumber(rc, 0);
            string strFrom = param.GetText(rc, 1);
            string strTo = param.GetText(rc, 2);

            // Empty unit text on either side gives #N/A.
            if (string.IsNullOrEmpty(strFrom) || string.IsNullOrEmpty(strTo))
            {
                rc.Error = CalcError.NA;
                return 0;
            }

            double retVal = d;

            // Temperature units are matched by exact, case-sensitive comparison before any table
            // is consulted, and each pair returns at once. For example, 100 C to F gives 100 * 9 /
            // 5 + 32 = 212, and a unit converted to itself returns the value unchanged.
            if (strFrom == "C" || strFrom == "cel")
            {
                if (strTo == "C" || strTo == "cel")
                    return retVal;
                // Celsius to Fahrenheit
                if (strTo == "F" || strTo == "fah")
                    return retVal * 9 / 5 + 32;
            }

            if (strFrom == "F" || strFrom == "fah")
            {
                if (strTo == "F" || strTo == "fah")
                    return retVal;

                // Fahrenheit to Celsius
                if (strTo == "C" || strTo == "cel")
                    return (retVal - 32) * 5 / 9;
            }

            if (strFrom == "K" || strFrom == "kel")
            {
                if (strTo == "K" || strTo == "kel")
                    return retVal;
            }

            // Conversions involving Kelvin pass through Celsius and use
            // ArgumentReader.KelvinOffset.
            if (strFrom == "F" || strFrom == "fah")
            {
                if (strTo == "K" || strTo == "kel")
                    return (retVal - 32) * 5 / 9 + ArgumentReader.KelvinOffset;
            }

            if (strFrom == "K" || strFrom == "kel")
            {
                if (strTo == "F" || strTo == "fah")
                    return (retVal - ArgumentReader.KelvinOffset) * 9 / 5 + 32;
            }

            if (strFrom == "C" || strFrom == "cel")
            {
                if (strTo == "K" || strTo == "kel")
                    return retVal + ArgumentReader.KelvinOffset;
            }

            // Kelvin to Celsius
            if (strFrom == "K" || strFrom == "kel")
            {
                if (strTo == "C" || strTo == "cel")
                    return retVal - ArgumentReader.KelvinOffset;
            }

            // Other units are tried against each unit table in order, and the first table that
            // reports success supplies the value. UnitTable3 is searched without the prefix list.
            // If no table handles the pair, the result is #N/A.
            double fval = 0;
            var culture = param.Settings.Culture;

            if (ArgumentReader.ConvertUnit(ArgumentReader.UnitTable1, ArgumentReader.Prefixes, strFrom, strTo, retVal, ref fval, culture))
                return fval;
            if (ArgumentReader.ConvertUnit(ArgumentReader.UnitTable2, ArgumentReader.Prefixes, strFrom, strTo, retVal, ref fval, culture))
                return fval;
            if (ArgumentReader.ConvertUnit(ArgumentReader.UnitTable3, null, strFrom, strTo, retVal, ref fval, culture))
                return fval;
            if (ArgumentReader.ConvertUnit(ArgumentReader.UnitTable4, ArgumentReader.Prefixes, strFrom, strTo, retVal, ref fval, culture))
                return fval;
            if (ArgumentReader.ConvertUnit(ArgumentReader.UnitTable5, ArgumentReader.Prefixes, strFrom, strTo, retVal, ref fval, culture))
                return fval;
            if (ArgumentReader.ConvertUnit(ArgumentReader.UnitTable6, ArgumentReader.Prefixes, strFrom, strTo, retVal, ref fval, culture))
                return fval;
            if (ArgumentReader.ConvertUnit(ArgumentReader.UnitTable7, ArgumentReader.Prefixes, strFrom, strTo, retVal, ref fval, culture))
                return fval;
            if (ArgumentReader.ConvertUnit(ArgumentReader.UnitTable8, ArgumentReader.Prefixes, strFrom, strTo, retVal, ref fval, culture))
                return fval;
            if (ArgumentReader.ConvertUnit(ArgumentReader.UnitTable9, ArgumentReader.Prefixes, strFrom, strTo, retVal, ref fval, culture))
                return fval;
            if (ArgumentReader.ConvertUnit(ArgumentReader.UnitTable10, ArgumentReader.Prefixes, strFrom, strTo, retVal, ref fval, culture))
                return fval;
            if (ArgumentReader.ConvertUnit(ArgumentReader.UnitTable11, ArgumentReader.Prefixes, strFrom, strTo, retVal, ref fval, culture))
                return fval;
            if (ArgumentReader.ConvertUnit(ArgumentReader.UnitTable12, ArgumentReader.Prefixes, strFrom, strTo, retVal, ref fval, culture))
                return fval;
            rc.Error = CalcError.NA;
            return 0;
        }
    }

    internal class Dec2BinFunction : TextFunction
    {
        public Dec2BinFunction() : base(new string[] { "DEC2BIN" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element) });
        }

        public override string EvaluateText(ICalcState rc, IEvaluationContext param)
        {
            double r = 1;

            // Places is read only when IsOmitted(1) returns true and must be an integer in 1..10;
            // otherwise r stays 1.
            if (param.IsOmitted(1))
            {
                r = ArgumentReader.GetIntegerInRange(rc, param, 1, 1d, 10d);
                if (rc.Error != CalcError.None)
                    return string.Empty;
            }

            if (!param.IsOmitted(0))
            {
                rc.Error = CalcError.NA;
                return string.Empty;
            }

            // The input must be an integer in [-512, 511].
            double n = ArgumentReader.GetIntegerInRange(rc, param, 0, -512d, 511d);
            if (rc.Error != CalcError.None)
                return string.Empty;

            // Negative values skip the places check. For 10 the binary text is 1010, so places 3
            // gives #NUM!.
            string s = ArgumentReader.ToBase((long)n, 2, (long)r);
            if (param.IsOmitted(1) && 0 <= n && r < s.Length)
            {
                rc.Error = CalcError.Num;
                return string.Empty;
            }

            return s;
        }
    }

    internal class Dec2HexFunction : TextFunction
    {
        public Dec2HexFunction() : base(new string[] { "DEC2HEX" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        public override string EvaluateText(ICalcState rc, IEvaluationContext param)
        {
            double r = 1;

            if (param.IsOmitted(1))
            {
                r = ArgumentReader.GetIntegerInRange(rc, param, 1, 1d, 10d);
                if (rc.Error != CalcError.None)
                    return string.Empty;
            }

            if (!param.IsOmitted(0))
            {
                rc.Error = CalcError.NA;
                return string.Empty;
            }

            // The input must be an integer in [-549755813888, 549755813887].
            double n = ArgumentReader.GetIntegerInRange(rc, param, 0, -549755813888d, 549755813887d);
            if (rc.Error != CalcError.None)
                return string.Empty;

            // Negative inputs are never checked against places; 255 needs two hex digits, so
            // places 1 gives #NUM!.
            string s = ArgumentReader.ToBase((long)n, 16, (long)r);
            if (param.IsOmitted(1) && 0 <= n && r < s.Length)
            {
                rc.Error = CalcError.Num;
                return string.Empty;
            }

            return s;
        }
    }
}
