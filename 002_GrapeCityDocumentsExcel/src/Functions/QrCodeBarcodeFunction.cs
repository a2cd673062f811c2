/*
 * Evaluates BC_QRCODE in two phases. First, ValidateThen checks the arguments in order and stops
 * at the first failure, which leaves an error on the calc state and makes EvaluateValue return a
 * default CalcValue. When every check passes, a QrBarcode is filled from the fifteen arguments and
 * returned as the CalcValue object value. Version and mask accept either the word auto or a
 * number, and are read through GetNumberOrAuto with -1 as its second argument.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class QrCodeBarcodeFunction : ElementFunction
    {
        public QrCodeBarcodeFunction() : base(
            "BC_QRCODE")
        {

            // Indexes run 0 to 14 in this order. Index 0 and the quiet-zone numbers at 11 to 14
            // have no default value.
            RequiredArguments=new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text), // data
                new ParameterDescriptor(ExpectedValueTypes.Text, "black", false, false), // color
                new ParameterDescriptor(ExpectedValueTypes.Text, "white", false, false), // background color
                new ParameterDescriptor(ExpectedValueTypes.Text, "L", false, false), // error correction level
                new ParameterDescriptor(ExpectedValueTypes.Number, 2, false, false), // model
                new ParameterDescriptor(ExpectedValueTypes.Text, "auto", false, false), // version
                new ParameterDescriptor(ExpectedValueTypes.Text, "auto", false, false), // mask
                new ParameterDescriptor(ExpectedValueTypes.Logical, false, false, false), // connection
                new ParameterDescriptor(ExpectedValueTypes.Number, 0, false, false), // connection number
                new ParameterDescriptor(ExpectedValueTypes.Text, "", false, false), // char code
                new ParameterDescriptor(ExpectedValueTypes.Text, "UTF-8", false, false), // charset
                new ParameterDescriptor(ExpectedValueTypes.Number), // quiet zone
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number)
            );
        }
        protected override CalcValue EvaluateValue(ICalcState a, IEvaluationContext b)
        {
            if (ValidateThen(a, b))
            {
                // The correction level passes straight into Enum.Parse, which works because
                // ValidateEccLevel has already limited it to exactly L, M, Q or H.
                QrBarcode result=new()
                {
                    Kind=BarcodeType.QRCode,
                    Text=b.GetText(a, 0),
                    Color=b.GetText(a, 1),
                    BackgroundColor=b.GetText(a, 2),
                    CorrectionLevel=(ErrorCorrectionLevel)System.Enum.Parse(typeof(ErrorCorrectionLevel), b.GetCellInfo(a, 3).GetText(b.Scope)),
                    Model=(int)b.GetNumber( a, 4),
                    Version = FunctionArgChecks.GetNumberOrAuto(b.GetCellInfo(a, 5), -1),
                    Mask = FunctionArgChecks.GetNumberOrAuto(b.GetCellInfo(a, 6), -1),
                    Connection=b.GetFlag( a, 7),
                    ConnectionNo=(int)b.GetNumber( a, 8),
                    CharCode=b.GetText( a, 9),
                    CharSet=b.GetText( a, 10),
                    QuietZone=FunctionArgChecks.ReadQuietZone( a, b, 11),
                };
                return new CalcValue()
                {
                    ObjectValue=result
                };
            }
            else return default;
        }

        /// <summary>
        /// Version, mask and the connection number are read before any check runs. The checks then
        /// stop at the first failure, so the calc state holds the error of the earliest bad
        /// argument.
        /// </summary>
        private bool ValidateThen(ICalcState a, IEvaluationContext b)
        {
            string version = b.GetText(a, 5);
            string mask = b.GetText(a, 6);
            double connectionNo = b.GetNumber(a, 8);

            if (!FunctionArgChecks.CheckValueAndColors(a, b)) return false;
            if (!ValidateEccLevel(a, b)) return false;
            if (!ValidateMode(a, b)) return false;
            // Version must be auto or lie within the bounds 1 and 40, and the mask, checked next,
            // within 0 and 7.
            if (!FunctionArgChecks.IsAutoOrInRange(a, version, b, 1, 40)) return false;
            if (!FunctionArgChecks.IsAutoOrInRange(a, mask, b, 0, 7)) return false;
            // The connection number is truncated before the range check, so 15.7 becomes 15 and
            // passes.
            if (!FunctionArgChecks.IsInRange(a, (int)connectionNo, b, 0, 15)) return false;
            if (!ValidateVersion( a, b, (int)connectionNo)) return false;
            if (!ValidateEncode(a, b)) return false;

            return true;
        }
        /// <summary>
        /// The charset must match UTF-8, Shift-JIS or Shift_JIS exactly with an ordinal comparison,
        /// so "utf-8" in lowercase fails with #VALUE!.
        /// </summary>
        private bool ValidateEncode(ICalcState a, IEvaluationContext b)
        {
            string e = b.GetText(a, 10);
            if (!"UTF-8".Equals(e) && !"Shift-JIS".Equals(e) && !"Shift_JIS".Equals(e))
            {
                a.Error = CalcError.Value;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the uppercase letters are accepted, so "l" fails even though "L" passes.
        /// </summary>
        private bool ValidateEccLevel(ICalcState a, IEvaluationContext b)
        {
            string el = b.GetText(a, 3);
            if (!"L".Equals( el) && !"M".Equals( el) && !"Q".Equals( el) && !"H".Equals( el))
            {
                a.Error = CalcError.Value;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The model is compared as a double without truncation, so 1.5 is rejected even though the
        /// later cast would turn it into 1.
        /// </summary>
        private bool ValidateMode(ICalcState a, IEvaluationContext b)
        {
            double
            mode=b.GetNumber( a, 4);
            if(2!=mode&&1!=mode)
            {
                a.Error=CalcError.Value;
                return false;
            }
            return true;
        }

        private bool ValidateVersion(ICalcState a, IEvaluationContext b, int i)
        {
            return true;
        }

    }
}
