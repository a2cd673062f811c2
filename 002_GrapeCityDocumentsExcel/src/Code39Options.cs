/*
 * Presents a Code 39 barcode's stored settings as read-only properties through ICode39, font and
 * label interfaces, over the Code39Barcode given to the constructor. Font values come from Font,
 * ShowLabel from Kind and LabelPosition from Color, while the numeric and boolean options are
 * parsed from string members.
 */
namespace GrapeCity.Documents.Excel
{
  internal class Code39Options : BarcodeBase2 , ICode39 , IBarcode , IFontOption , ILabelOption
  {
    public int NwRatio
    {
      get
      {
        // NwRatio parses QuietZone, LabelWithStartAndStopCharacter parses BackgroundColor,
        // CheckDigit parses Text and FullASCII parses FullAscii. Text that does not parse reads as
        // 0 or false, and bool.TryParse accepts "true" or "False" in any case.
        int value;
        int.TryParse(((Code39Barcode) this.barcodeData).QuietZone, out value);
        return value;
      }
    }

    public string FontStyle
    {
      get => ((Code39Barcode) this.barcodeData).Font.FontStyle;
    }

    public string FontWeight
    {
      get => ((Code39Barcode) this.barcodeData).Font.FontWeight;
    }

    public int FontSize
    {
      get => ((Code39Barcode) this.barcodeData).Font.FontSize;
    }

    public bool LabelWithStartAndStopCharacter
    {
      get
      {
        bool value;
        bool.TryParse(((Code39Barcode) this.barcodeData).BackgroundColor, out value);
        return value;
      }
    }

    public bool CheckDigit
    {
      get
      {
        bool value;
        bool.TryParse(((Code39Barcode) this.barcodeData).Text, out value);
        return value;
      }
    }

    public bool FullASCII
    {
      get
      {
        bool value;
        bool.TryParse(((Code39Barcode) this.barcodeData).FullAscii, out value);
        return value;
      }
    }

    public string FontFamily
    {
      get => ((Code39Barcode) this.barcodeData).Font.FontFamily;
    }

    public string FontTextDecoration
    {
      get => ((Code39Barcode) this.barcodeData).Font.TextDecoration;
    }

    public string FontTextAlign
    {
      get => ((Code39Barcode) this.barcodeData).Font.TextAlign;
    }

    public bool ShowLabel
    {
      get => ((Code39Barcode) this.barcodeData).Kind;
    }

    public string LabelPosition
    {
      get => ((Code39Barcode) this.barcodeData).Color;
    }

    public Code39Options(Code39Barcode arg, WorksheetImpl worksheet)
    {
      this.barcodeData = arg;
      this.sheet = worksheet;
    }
  }
}
