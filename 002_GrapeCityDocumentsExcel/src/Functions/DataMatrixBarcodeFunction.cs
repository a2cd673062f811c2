/*
 * Evaluates BC_DATAMATRIX in two phases. First, ValidateThen checks the arguments and stops at the
 * first failure, which leaves an error on the calc state and makes EvaluateValue return a default
 * CalcValue. Only when every check passes is an EccBarcode filled from the arguments and returned
 * as the CalcValue object value. Each Validate method parses one text argument into an enum with
 * Enum.TryParse and sets CalcError.Value when parsing fails. Evaluation then parses the ECC mode
 * again with Enum.Parse and relies on the earlier check having accepted that text.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class DataMatrixBarcodeFunction : ElementFunction
    {
        public DataMatrixBarcodeFunction() : base(
            "BC_DATAMATRIX")
        {
            // Indexes run 0 to 13 in this order. Indexes 0 and 10 to 13 have no default value, and
            // indexes 8 and 9 default to the number 0.
            RequiredArguments=new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text), // data
                new ParameterDescriptor(ExpectedValueTypes.Text, "black", false, false), // color
                new ParameterDescriptor(ExpectedValueTypes.Text, "white", false, false), // background color
                new ParameterDescriptor(ExpectedValueTypes.Text, "ECC000", false, false), // ecc mode
                new ParameterDescriptor(ExpectedValueTypes.Text, "squareAuto", false, false), // shape
                new ParameterDescriptor(ExpectedValueTypes.Text, "auto", false, false), // size mode
                new ParameterDescriptor(ExpectedValueTypes.Text, "auto", false, false), // mode
                new ParameterDescriptor(ExpectedValueTypes.Logical, false, false, false),
                new ParameterDescriptor(ExpectedValueTypes.Number, 0, false, false), // structure number
                new ParameterDescriptor(ExpectedValueTypes.Number, 0, false, false), // file identifier
                new ParameterDescriptor(ExpectedValueTypes.Number), // quiet zone
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number));
        }

        protected override CalcValue EvaluateValue(ICalcState a, IEvaluationContext b)
        {
            // Validation has to run first because the Enum.Parse call below throws on any text
            // that the TryParse check would have rejected.
            if (ValidateThen(a, b))
            {
                EccBarcode result=new EccBarcode();
                ((BarcodeBase)result).Kind=BarcodeType.DataMatrix;
                ((BarcodeBase)result).Text=b.GetText(a, 0);
                ((BarcodeBase)result).Color=b.GetText(a, 1);
                ((BarcodeBase)result).BackgroundColor=b.GetText(a, 2);
                // Both Enum.Parse and the Enum.TryParse overload used in ValidateEccMode are
                // case-sensitive here, so any text accepted during validation parses here to the
                // same value.
                result.Kind=(EccMode)System.Enum.Parse(typeof(EccMode), b.GetText(a, 3));
                result.Color=b.GetText(a, 4);
                result.BackgroundColor=b.GetText(a, 5);
                result.Text=b.GetText(a, 6);
                result.QuietZone=b.GetFlag(a, 7);
                // The cast truncates toward zero, so 3.9 becomes 3, which is the same truncated
                // value ValidateThen compared against 0 and 15.
                result.StructureNumber=(int)b.GetNumber( a, 8);
                result.FileIdentifier=b.GetText(a, 9);
                ((BarcodeBase)result).QuietZone=FunctionArgChecks.ReadQuietZone( a, b, 10);
                return new CalcValue()
                {
                    ObjectValue=result
                };
            }
            else return default;
        }

        /// <summary>
        /// The checks run in a fixed order, so when several arguments are bad, the calc state
        /// carries the error of the earliest one. Data and colors are checked before the enum
        /// arguments and the structure number.
        /// </summary>
        private bool ValidateThen(ICalcState a, IEvaluationContext b)
        {
            if (!FunctionArgChecks.CheckValueAndColors(a, b)) return false;
            if (!ValidateEccMode(a, b)) return false;
            if (!ValidateShape(a, b)) return false;
            if (!ValidateSizeMode(a, b)) return false;
            if (!ValidateMode(a, b)) return false;
            if (!FunctionArgChecks.IsInRange(a, (int)b.GetNumber( a, 8), b, 0, 15)) return false;
            return true;
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric text such as "1" and comma-separated names, so those
        /// inputs pass this check as well.
        /// </summary>
        internal bool ValidateEccMode(ICalcState a, IEvaluationContext b)
        {
            if(!System.Enum.TryParse( 
                b.GetText(a, 3), out EccMode v))
            {
                a.Error = CalcError.Value;
                return false;
            }
            return true;
        }

        internal bool ValidateShape(ICalcState a, IEvaluationContext b)
        {
            // Reads argument 4 and requires it to name a DataMatrixSymbolSize member.
            if(!System.Enum.TryParse(
                b.GetText(a, 4), out DataMatrixSymbolSize v))
            {
                a.Error=CalcError.Value;
                return false;
            }

            return true;
        }

        internal bool ValidateSizeMode(ICalcState a, IEvaluationContext b)
        {
            // Reads argument 5 and requires it to name a DataMatrixEncodingMode member.
            if(!System.Enum.TryParse(
                b.GetText(a, 5), out DataMatrixEncodingMode v))
            {
                a.Error=CalcError.Value;
                return false;
            }

            return true;
        }

        internal bool ValidateMode(ICalcState a, IEvaluationContext b)
        {
            // Reads argument 6 and requires it to name a DataMatrixEcc000SymbolSize member.
            if(!System.Enum.TryParse(
                b.GetText(a, 6), out DataMatrixEcc000SymbolSize v))
            {
                a.Error=CalcError.Value;
                return false;
            }

            return true;
        }
    }
}
