/*
 * Presents a GS1-128 barcode's stored settings as read-only properties through IGS1128, label and
 * font interfaces, over the BasicLabelBarcode given to the constructor. Font values come from its
 * BackgroundColor member, ShowLabel from Kind and LabelPosition from Color.
 */
namespace GrapeCity.Documents.Excel
{
  internal class Gs1128Options : BarcodeBase2 , IGS1128 , IBarcode , ILabelOption , IFontOption
  {
    public string FontStyle
    {
      // These font getters read BackgroundColor without a null check, so it needs to be set.
      get => ((BasicLabelBarcode) this.barcodeData).BackgroundColor.FontStyle;
    }

    public string FontWeight
    {
      get => ((BasicLabelBarcode) this.barcodeData).BackgroundColor.FontWeight;
    }

    public int FontSize
    {
      get => ((BasicLabelBarcode) this.barcodeData).BackgroundColor.FontSize;
    }

    public bool ShowLabel
    {
      get => ((BasicLabelBarcode) this.barcodeData).Kind;
    }

    public string LabelPosition
    {
      get => ((BasicLabelBarcode) this.barcodeData).Color;
    }

    public string FontFamily
    {
      get => ((BasicLabelBarcode) this.barcodeData).BackgroundColor.FontFamily;
    }

    public string FontTextDecoration
    {
      get => ((BasicLabelBarcode) this.barcodeData).BackgroundColor.TextDecoration;
    }

    public string FontTextAlign
    {
      get => ((BasicLabelBarcode) this.barcodeData).BackgroundColor.TextAlign;
    }

    public Gs1128Options(BasicLabelBarcode arg, WorksheetImpl worksheet)
    {
      this.barcodeData = arg;
      this.sheet = worksheet;
    }
  }
}
