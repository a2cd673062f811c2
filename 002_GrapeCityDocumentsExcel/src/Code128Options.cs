/*
 * Presents a Code 128 barcode's stored settings as read-only properties through ICode128, label
 * and font interfaces. Each getter casts the constructor's CodeSetBarcode back and reads one
 * member: font values from Text, CodeSet from BackgroundColor, ShowLabel from Kind and
 * LabelPosition from Color.
 */
namespace GrapeCity.Documents.Excel
{
  internal class Code128Options : BarcodeBase2 , ICode128 , IBarcode , ILabelOption , IFontOption
  {
    public string FontStyle
    {
      // Text is dereferenced directly, so these font getters need it to be set.
      get => ((CodeSetBarcode) this.barcodeData).Text.FontStyle;
    }

    public string FontWeight
    {
      get => ((CodeSetBarcode) this.barcodeData).Text.FontWeight;
    }

    public int FontSize
    {
      get => ((CodeSetBarcode) this.barcodeData).Text.FontSize;
    }

    public string CodeSet
    {
      get => ((CodeSetBarcode) this.barcodeData).BackgroundColor;
    }

    public bool ShowLabel
    {
      get => ((CodeSetBarcode) this.barcodeData).Kind;
    }

    public string LabelPosition
    {
      get => ((CodeSetBarcode) this.barcodeData).Color;
    }

    public string FontFamily
    {
      get => ((CodeSetBarcode) this.barcodeData).Text.FontFamily;
    }

    public string FontTextDecoration
    {
      get => ((CodeSetBarcode) this.barcodeData).Text.TextDecoration;
    }

    public string FontTextAlign
    {
      get => ((CodeSetBarcode) this.barcodeData).Text.TextAlign;
    }

    public Code128Options(CodeSetBarcode arg, WorksheetImpl worksheet)
    {
      this.barcodeData = arg;
      this.sheet = worksheet;
    }
  }
}
