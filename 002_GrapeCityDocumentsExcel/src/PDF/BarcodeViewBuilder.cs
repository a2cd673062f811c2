
/*
 * Converts a barcode cell value into a BarcodeShape that the renderers draw in a box at the
 * origin. Build fills the common parts first: text, quiet-zone margins, background, a centred
 * fallback text run and a 7pt Arial caption format. It then picks the symbology by matching the
 * value's runtime type, and for linear symbols hands caption visibility, position, alignment and
 * font to Caption. Code128Type and IsTrue turn setting strings into a code set and a flag. Nothing
 * is kept between calls, so each call builds and returns a new shape.
 */
using System;
using GrapeCity.Documents.Barcode;
using GrapeCity.Documents.Excel.ViewModel;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel.PDF
{
    /// <summary>
    /// Turns a barcode cell value (a BC_* function's result) into the drawing list item the PDF and
    /// image renderers draw (BarcodeShape): its symbology from the kind of settings it holds, the
    /// text, the quiet zone as margins, the caption and its font, and the background.
    /// </summary>
    internal static class BarcodeViewBuilder
    {
        /// <summary>
        /// Starting caption size in points for every shape. Caption replaces it only when the
        /// settings give a positive size.
        /// </summary>
        private const float DefaultCaptionSize = 7f;

        /// <summary>
        /// The barcode drawn in a box of width by height (pixels) at the origin. The value itself is
        /// written as the fallback text, drawn when the symbol cannot be encoded.
        /// </summary>
        public static RichTextNode Build(BarcodeBase barcode, WorksheetImpl sheet, double width, double height)
        {
            // The box starts at 0,0 with the given size, and the shape and its fallback run share
            // it, so placing the result on the page is left to the caller.
            RectD box = new RectD(0, 0, width, height);
            BarcodeShape shape = new BarcodeShape();
            shape.Box = box;
            shape.Options = new BarcodeOptions();
            // This is set before the null check, so even the empty shape built for a null value
            // carries a caption format.
            shape.CaptionFormat = new TextFormat { FontName = "Arial", FontSize = DefaultCaptionSize };
            // With no value, the shape gets empty text, an empty fallback and default options, and
            // no symbology is assigned. None of the steps below run.
            if (barcode == null)
            {
                shape.Text = string.Empty;
                shape.FallbackRun = FallbackText(string.Empty, box);
                return shape;
            }

            shape.Text = barcode.Text ?? string.Empty;
            QuietZone zone = barcode.QuietZone;
            // A missing quiet zone gives zero margins on all four sides. A present one is copied
            // side by side.
            shape.MarginLeft = zone?.Left ?? 0;
            shape.MarginRight = zone?.Right ?? 0;
            shape.MarginTop = zone?.Top ?? 0;
            shape.MarginBottom = zone?.Bottom ?? 0;
            ColorValue background = ColorValue.Parse(barcode.BackgroundColor);
            // A background that parses as empty gives white. Any other colour is rebuilt from its
            // ARGB value.
            shape.Background = background.IsEmpty ? System.Drawing.Color.White : System.Drawing.Color.FromArgb(background.ToArgb());
            // This is built after Text is set, so the fallback shows the null-safe text rather
            // than the raw value.
            shape.FallbackRun = FallbackText(shape.Text, box);

            // Type patterns are tried from top to bottom and the first match wins. A type that
            // also matches a later case is handled by the earlier one, so reordering the cases can
            // change the symbology chosen.
            switch (barcode)
            {
                // The two-dimensional cases (QR, DataMatrix, PDF417) never reach Caption, so their
                // caption settings stay at the BarcodeOptions defaults.
                case QrBarcode _:
                    shape.Symbology = CodeType.QRCode;
                    break;
                case EccBarcode _:
                    shape.Symbology = CodeType.DataMatrix;
                    break;
                case Pdf417Barcode _:
                    shape.Symbology = CodeType.Pdf417;
                    break;
                case EanWithAddOnBarcode ean13:
                    shape.Symbology = CodeType.EAN_13;
                    shape.Supplement = ean13.BackgroundColor;
                    Caption(shape, ean13.Kind, ean13.Color, ean13.QuietZone);
                    break;
                case SimpleLabelBarcode ean8:
                    shape.Symbology = CodeType.EAN_8;
                    Caption(shape, ean8.Kind, ean8.Color, ean8.BackgroundColor);
                    break;
                case BasicLabelBarcode gs1:
                    shape.Symbology = CodeType.UCCEAN128;
                    Caption(shape, gs1.Kind, gs1.Color, gs1.BackgroundColor);
                    break;
                case CodeSetBarcode code128:
                    shape.Symbology = Code128Type(code128.BackgroundColor);
                    Caption(shape, code128.Kind, code128.Color, code128.Text);
                    break;
                case CheckDigitAsciiBarcode code93:
                    shape.Symbology = IsTrue(code93.Text) ? CodeType.Code93x : CodeType.Code_93;
                    shape.Options.CheckSumEnabled = IsTrue(code93.BackgroundColor);
                    Caption(shape, code93.Kind, code93.Color, code93.QuietZone);
                    break;
                case Code39Barcode code39:
                    shape.Symbology = IsTrue(code39.FullAscii) ? CodeType.Code39x : CodeType.Code39;
                    shape.Options.CheckSumEnabled = IsTrue(code39.Text);
                    Caption(shape, code39.Kind, code39.Color, code39.Font);
                    break;
                case CodabarBarcode codabar:
                    shape.Symbology = CodeType.Codabar;
                    shape.Options.CheckSumEnabled = IsTrue(codabar.BackgroundColor);
                    // Only a value that parses in the invariant culture and is above zero replaces
                    // the narrow-to-wide ratio. For example, "2.5" sets 2.5, while "0", "-1" or
                    // "abc" leave the default.
                    if (float.TryParse(codabar.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float ratio) && ratio > 0)
                    {
                        shape.Options.SizeOptions.NarrowWideRatio = ratio;
                    }
                    Caption(shape, codabar.Kind, codabar.Color, codabar.QuietZone);
                    break;
                case GroupingBarcode code49:
                    shape.Symbology = CodeType.Code49;
                    Caption(shape, code49.Kind, code49.Color, code49.QuietZone);
                    break;
                default:
                    // Any other value falls back by its Kind: DataMatrix when Kind says so, and a
                    // QR code for everything else.
                    shape.Symbology = barcode.Kind == BarcodeType.DataMatrix ? CodeType.DataMatrix : CodeType.QRCode;
                    break;
            }
            return shape;
        }

        /// <summary>Code 128's code set ("A", "B", "C"; anything else: chosen by the data).</summary>
        private static CodeType Code128Type(string codeSet)
        {
            // Null becomes empty, and the text is trimmed and upper-cased before matching. So " b
            // " picks set B, while "", "D" or null leave the choice to the data.
            switch ((codeSet ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "A": return CodeType.Code_128_A;
                case "B": return CodeType.Code_128_B;
                case "C": return CodeType.Code_128_C;
                default: return CodeType.Code_128auto;
            }
        }

        /// <summary>
        /// A linear symbol's caption: shown or not, above ("top") or below, aligned and in the font
        /// the settings give.
        /// </summary>
        private static void Caption(BarcodeShape shape, bool showLabel, string labelPosition, BarcodeFont font)
        {
            // Visibility only sets the position. The alignment and font steps below still run for
            // a hidden caption.
            if (!showLabel)
            {
                shape.Options.CaptionPosition = BarCodeCaptionPosition.None;
            }
            else
            {
                // Only "top", in any letter case, puts the caption above. Null or any other text
                // puts it below.
                shape.Options.CaptionPosition = string.Equals(labelPosition, "top", StringComparison.OrdinalIgnoreCase)
                    ? BarCodeCaptionPosition.Above
                    : BarCodeCaptionPosition.Below;
            }
            // A null font leaves the alignment at the options default and the caption at 7pt
            // Arial.
            if (font == null)
            {
                return;
            }
            // A null alignment becomes empty and falls through to Center, as does any text other
            // than "left" or "right".
            switch ((font.TextAlign ?? string.Empty).ToLowerInvariant())
            {
                case "left":
                    shape.Options.TextAlign = BarCodeCaptionAlignment.Left;
                    break;
                case "right":
                    shape.Options.TextAlign = BarCodeCaptionAlignment.Right;
                    break;
                default:
                    shape.Options.TextAlign = BarCodeCaptionAlignment.Center;
                    break;
            }
            if (!string.IsNullOrEmpty(font.FontFamily))
            {
                shape.CaptionFormat.FontName = font.FontFamily;
            }
            // Zero or negative sizes keep the current size, which is 7 unless changed.
            if (font.FontSize > 0)
            {
                shape.CaptionFormat.FontSize = font.FontSize;
            }
            // Bold and italic are always overwritten when a font is given. A null or any other
            // weight or style clears them.
            shape.CaptionFormat.FontBold = string.Equals(font.FontWeight, "bold", StringComparison.OrdinalIgnoreCase);
            shape.CaptionFormat.FontItalic = string.Equals(font.FontStyle, "italic", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsTrue(string flag)
        {
            // bool.TryParse accepts only "true" or "false" in any letter case, allowing
            // surrounding white space. Null, "1" or "yes" all give false.
            return bool.TryParse(flag, out bool value) && value;
        }

        /// <summary>The value as text centred in the box, drawn when the symbol cannot be.</summary>
        private static ViewModel.RichTextRun FallbackText(string text, RectD box)
        {
            // The run uses the whole shape box as both its layout box and its drawing box. Its
            // size is a fixed 11pt that ignores the caption font.
            ViewModel.RichTextRun run = new ViewModel.RichTextRun();
            run.Text = text;
            run.LayoutBox = box;
            run.Box = box;
            run.FontSize = 11;
            run.HorizontalAlign = HorizontalAlignment.Center;
            run.VerticalAlign = VerticalAlignment.Center;
            return run;
        }
    }
}
