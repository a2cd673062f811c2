/*
 * Presents a Code 93 barcode's stored settings as read-only properties through ICode93, font and
 * label interfaces, over the CheckDigitAsciiBarcode given to the constructor. Font values come
 * from QuietZone, ShowLabel from Kind and LabelPosition from Color.
 */
namespace GrapeCity.Documents.Excel
{
  internal class Code93Options : BarcodeBase2 , ICode93 , IBarcode , IFontOption , ILabelOption
  {
    public string FontStyle
    {
      get => ((CheckDigitAsciiBarcode) this.barcodeData).QuietZone.FontStyle;
    }

    public string FontWeight
    {
      get => ((CheckDigitAsciiBarcode) this.barcodeData).QuietZone.FontWeight;
    }

    public int FontSize
    {
      get => ((CheckDigitAsciiBarcode) this.barcodeData).QuietZone.FontSize;
    }

    public bool CheckDigit
    {
      get
      {
        // CheckDigit is parsed from BackgroundColor and FullASCII from Text with bool.TryParse. It
        // accepts "true" or "FALSE" in any case and gives false for anything else, including null.
        bool value;
        bool.TryParse(((CheckDigitAsciiBarcode) this.barcodeData).BackgroundColor, out value);
        return value;
      }
    }

    public bool FullASCII
    {
      get
      {
        bool value;
        bool.TryParse(((CheckDigitAsciiBarcode) this.barcodeData).Text, out value);
        return value;
      }
    }

    public string FontFamily
    {
      get => ((CheckDigitAsciiBarcode) this.barcodeData).QuietZone.FontFamily;
    }

    public string FontTextDecoration
    {
      get => ((CheckDigitAsciiBarcode) this.barcodeData).QuietZone.TextDecoration;
    }

    public string FontTextAlign
    {
      get => ((CheckDigitAsciiBarcode) this.barcodeData).QuietZone.TextAlign;
    }

    public bool ShowLabel
    {
      get => ((CheckDigitAsciiBarcode) this.barcodeData).Kind;
    }

    public string LabelPosition
    {
      get => ((CheckDigitAsciiBarcode) this.barcodeData).Color;
    }

    /// <summary>
    /// Keeps the data and the worksheet in the inherited fields that every getter reads.
    /// </summary>
    public Code93Options(CheckDigitAsciiBarcode arg, WorksheetImpl worksheet)
    {
      this.barcodeData = arg;
      this.sheet = worksheet;
    }
  }
}
