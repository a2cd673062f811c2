
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// BC_PDF417: a PDF417 (the view builder's Pdf417Barcode) barcode as a cell value. Arguments as
    /// BC_QRCODE's and BC_DATAMATRIX's: the data, colour and background colour, then the options of the
    /// model in the order its ToJson writes them (errorCorrectionLevel, rows, columns, compact), each
    /// defaulting to the model's own default, then the quiet zone (left, right, top, bottom).
    /// </summary>
    internal class Pdf417BarcodeFunction : ElementFunction
    {
        public Pdf417BarcodeFunction() : base(
            "BC_PDF417")
        {
            RequiredArguments=new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text), // data
                new ParameterDescriptor(ExpectedValueTypes.Text, "black", false, false), // color
                new ParameterDescriptor(ExpectedValueTypes.Text, "white", false, false), // background color
                new ParameterDescriptor(ExpectedValueTypes.Number, 0, false, false), // errorCorrectionLevel
                new ParameterDescriptor(ExpectedValueTypes.Number, 0, false, false), // rows
                new ParameterDescriptor(ExpectedValueTypes.Number, 0, false, false), // columns
                new ParameterDescriptor(ExpectedValueTypes.Logical, false, false, false), // compact
                new ParameterDescriptor(ExpectedValueTypes.Number), // quiet zone
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number));
        }

        protected override CalcValue EvaluateValue(ICalcState a, IEvaluationContext b)
        {
            if (!FunctionArgChecks.CheckValueAndColors(a, b))
            {
                return default;
            }
            Pdf417Barcode result=new Pdf417Barcode();
            ((BarcodeBase)result).Kind=BarcodeType.Pdf417;
            ((BarcodeBase)result).Text=b.GetText(a, 0);
            ((BarcodeBase)result).Color=b.GetText(a, 1);
            ((BarcodeBase)result).BackgroundColor=b.GetText(a, 2);
            result.Color=(int)b.GetNumber(a, 3);
            result.BackgroundColor=(int)b.GetNumber(a, 4);
            result.Text=(int)b.GetNumber(a, 5);
            result.QuietZone=b.GetFlag(a, 6);
            ((BarcodeBase)result).QuietZone=FunctionArgChecks.ReadQuietZone(a, b, 7);
            return new CalcValue()
            {
                ObjectValue=result
            };
        }
    }
}
