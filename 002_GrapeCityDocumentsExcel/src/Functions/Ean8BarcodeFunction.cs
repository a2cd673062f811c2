
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// BC_EAN8: a EAN-8 (the view builder's SimpleLabelBarcode) barcode as a cell value. Arguments as
    /// BC_QRCODE's and BC_DATAMATRIX's: the data, colour and background colour, then the options of the
    /// model in the order its ToJson writes them (showLabel, labelPosition, font), each defaulting to
    /// the model's own default, then the quiet zone (left, right, top, bottom).
    /// </summary>
    internal class Ean8BarcodeFunction : ElementFunction
    {
        public Ean8BarcodeFunction() : base(
            "BC_EAN8")
        {
            RequiredArguments=new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text), // data
                new ParameterDescriptor(ExpectedValueTypes.Text, "black", false, false), // color
                new ParameterDescriptor(ExpectedValueTypes.Text, "white", false, false), // background color
                new ParameterDescriptor(ExpectedValueTypes.Logical, false, false, false), // showLabel
                new ParameterDescriptor(ExpectedValueTypes.Text, "", false, false), // labelPosition
                new ParameterDescriptor(ExpectedValueTypes.Text, "", false, false), // font family (font)
                new ParameterDescriptor(ExpectedValueTypes.Text, "", false, false), // font style
                new ParameterDescriptor(ExpectedValueTypes.Text, "", false, false), // font weight
                new ParameterDescriptor(ExpectedValueTypes.Text, "", false, false), // text decoration
                new ParameterDescriptor(ExpectedValueTypes.Text, "", false, false), // text align
                new ParameterDescriptor(ExpectedValueTypes.Number, 0, false, false), // font size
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
            SimpleLabelBarcode result=new SimpleLabelBarcode();
            ((BarcodeBase)result).Kind=BarcodeType.EAN8;
            ((BarcodeBase)result).Text=b.GetText(a, 0);
            ((BarcodeBase)result).Color=b.GetText(a, 1);
            ((BarcodeBase)result).BackgroundColor=b.GetText(a, 2);
            result.Kind=b.GetFlag(a, 3);
            result.Color=b.GetText(a, 4);
            result.BackgroundColor=FunctionArgChecks.ReadFont(a, b, 5);
            ((BarcodeBase)result).QuietZone=FunctionArgChecks.ReadQuietZone(a, b, 11);
            return new CalcValue()
            {
                ObjectValue=result
            };
        }
    }
}
