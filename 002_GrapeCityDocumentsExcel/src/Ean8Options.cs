/*
 * Presents an EAN-8 barcode's stored settings as read-only properties through IEAN8, font and
 * label interfaces, over the SimpleLabelBarcode given to the constructor. Font values come from
 * its BackgroundColor member, ShowLabel from Kind and LabelPosition from Color.
 */
namespace GrapeCity.Documents.Excel
{
  internal class Ean8Options : BarcodeBase2, IEAN8 , IFontOption , IBarcode , ILabelOption
  {
    public string FontStyle
    {
      // BackgroundColor holds the font settings object here and is read without a null check, so
      // it needs to be set.
      get => ((SimpleLabelBarcode) this.barcodeData).BackgroundColor.FontStyle;
    }

    public string FontWeight
    {
      get => ((SimpleLabelBarcode) this.barcodeData).BackgroundColor.FontWeight;
    }

    public int FontSize
    {
      get => ((SimpleLabelBarcode) this.barcodeData).BackgroundColor.FontSize;
    }

    public string FontFamily
    {
      get => ((SimpleLabelBarcode) this.barcodeData).BackgroundColor.FontFamily;
    }

    public string FontTextDecoration
    {
      get => ((SimpleLabelBarcode) this.barcodeData).BackgroundColor.TextDecoration;
    }

    public string FontTextAlign
    {
      get => ((SimpleLabelBarcode) this.barcodeData).BackgroundColor.TextAlign;
    }

    public bool ShowLabel
    {
      get => ((SimpleLabelBarcode) this.barcodeData).Kind;
    }

    public string LabelPosition
    {
      get => ((SimpleLabelBarcode) this.barcodeData).Color;
    }

    public Ean8Options(SimpleLabelBarcode arg, WorksheetImpl worksheet)
    {
      this.barcodeData = arg;
      this.sheet = worksheet;
    }
  }
}
