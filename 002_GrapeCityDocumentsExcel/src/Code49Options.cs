/*
 * Presents a Code 49 barcode's stored settings as read-only properties through ICode49, font and
 * label interfaces, over the GroupingBarcode given to the constructor. Font values come from
 * QuietZone, ShowLabel from Kind and LabelPosition from Color.
 */
namespace GrapeCity.Documents.Excel
{
  internal class Code49Options : BarcodeBase2 , ICode49 , IBarcode , IFontOption , ILabelOption
  {
    public bool Grouping
    {
      get
      {
        // Grouping is parsed from BackgroundColor and GroupNo from Text. Text that does not parse,
        // such as "x", reads as false or 0.
        bool value;
        bool.TryParse(((GroupingBarcode) this.barcodeData).BackgroundColor, out value);
        return value;
      }
    }

    public int GroupNo
    {
      get
      {
        int value;
        int.TryParse(((GroupingBarcode) this.barcodeData).Text, out value);
        return value;
      }
    }

    public string FontStyle
    {
      // These font getters dereference QuietZone directly, so it needs to be set.
      get => ((GroupingBarcode) this.barcodeData).QuietZone.FontStyle;
    }

    public string FontWeight
    {
      get => ((GroupingBarcode) this.barcodeData).QuietZone.FontWeight;
    }

    public int FontSize
    {
      get => ((GroupingBarcode) this.barcodeData).QuietZone.FontSize;
    }

    public string FontFamily
    {
      get => ((GroupingBarcode) this.barcodeData).QuietZone.FontFamily;
    }

    public string FontTextDecoration
    {
      get => ((GroupingBarcode) this.barcodeData).QuietZone.TextDecoration;
    }

    public string FontTextAlign
    {
      get => ((GroupingBarcode) this.barcodeData).QuietZone.TextAlign;
    }

    public bool ShowLabel
    {
      get => ((GroupingBarcode) this.barcodeData).Kind;
    }

    public string LabelPosition
    {
      get => ((GroupingBarcode) this.barcodeData).Color;
    }

    public Code49Options(GroupingBarcode arg, WorksheetImpl worksheet)
    {
      this.barcodeData = arg;
      this.sheet = worksheet;
    }
  }
}
