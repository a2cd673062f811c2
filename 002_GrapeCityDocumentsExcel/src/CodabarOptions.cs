/*
 * Presents a Codabar barcode's stored settings as read-only properties through the ICodabar, font
 * and label interfaces. Each getter casts the constructor's data back to CodabarBarcode: font
 * values come from QuietZone, ShowLabel from Kind and LabelPosition from Color.
 */
namespace GrapeCity.Documents.Excel
{
  internal class CodabarOptions : BarcodeBase2 , ICodabar , IBarcode , IFontOption , ILabelOption
  {
    public int NwRatio
    {
      get
      {
        // NwRatio is parsed from Text and CheckDigit from BackgroundColor. Text that is null or
        // does not parse reads as 0 or false, so "abc" gives 0.
        int value;
        int.TryParse(((CodabarBarcode) this.barcodeData).Text, out value);
        return value;
      }
    }

    public string FontStyle
    {
      // When QuietZone is absent, the font getters give null, or 0 for FontSize.
      get => ((CodabarBarcode) this.barcodeData).QuietZone?.FontStyle;
    }

    public string FontWeight
    {
      get => ((CodabarBarcode) this.barcodeData).QuietZone?.FontWeight;
    }

    public int FontSize
    {
      get => ((CodabarBarcode) this.barcodeData).QuietZone?.FontSize ?? 0;
    }

    public bool CheckDigit
    {
      get
      {
        bool value;
        bool.TryParse(((CodabarBarcode) this.barcodeData).BackgroundColor, out value);
        return value;
      }
    }

    public string FontFamily
    {
      get => ((CodabarBarcode) this.barcodeData).QuietZone?.FontFamily;
    }

    public string FontTextDecoration
    {
      get => ((CodabarBarcode) this.barcodeData).QuietZone?.TextDecoration;
    }

    public string FontTextAlign
    {
      get => ((CodabarBarcode) this.barcodeData).QuietZone?.TextAlign;
    }

    public bool ShowLabel
    {
      get => ((CodabarBarcode) this.barcodeData).Kind;
    }

    public string LabelPosition
    {
      get => ((CodabarBarcode) this.barcodeData).Color;
    }

    public CodabarOptions(CodabarBarcode arg, WorksheetImpl worksheet)
    {
      this.barcodeData = arg;
      this.sheet = worksheet;
    }
  }
}
