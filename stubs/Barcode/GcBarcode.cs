// Stand-in for the outside barcode library that 002's PDF export calls (GrapeCity.Documents.Barcode): only the
// members its callers use. ZXing.Net encodes the symbols; the modules are filled as rectangles on a GcGraphics.
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using ZXing;
using ZXing.Common;

namespace GrapeCity.Documents.Barcode
{
    /// <summary>The symbologies the export draws.</summary>
    public enum CodeType
    {
        QRCode, DataMatrix, Pdf417, EAN_13, EAN_8, Codabar, Code39, Code39x, Code_93, Code93x,
        Code_128auto, Code_128_A, Code_128_B, Code_128_C, UCCEAN128, Code49,
    }

    /// <summary>Where a linear symbol's caption (its text) stands.</summary>
    public enum BarCodeCaptionPosition { None, Above, Below }

    /// <summary>How the caption is aligned across the symbol's width.</summary>
    public enum BarCodeCaptionAlignment { Left, Center, Right }

    /// <summary>QR Code settings, handed over from a barcode cell or shape as a whole.</summary>
    public class QRCodeOptions { }

    /// <summary>Data Matrix settings, handed over as a whole.</summary>
    public class DataMatrixOptions { }

    /// <summary>PDF417 settings, handed over as a whole.</summary>
    public class PDF417Options { }

    /// <summary>Bar sizes of linear symbols.</summary>
    public class BarcodeSizeOptions
    {
        /// <summary>The width of a wide bar over a narrow one (Codabar, Code 39).</summary>
        public float NarrowWideRatio { get; set; } = 3f;
    }

    /// <summary>The options of a <see cref="GcBarcode"/>.</summary>
    public class BarcodeOptions
    {
        public BarCodeCaptionPosition CaptionPosition { get; set; } = BarCodeCaptionPosition.Below;
        public BarCodeCaptionAlignment TextAlign { get; set; } = BarCodeCaptionAlignment.Center;
        public QRCodeOptions QRCode { get; set; } = new QRCodeOptions();
        public DataMatrixOptions DataMatrix { get; set; } = new DataMatrixOptions();
        public PDF417Options PDF417 { get; set; } = new PDF417Options();
        /// <summary>The EAN-13 add-on digits (2 or 5), drawn as the caption's tail.</summary>
        public string SupplementNumber { get; set; }
        public bool CheckSumEnabled { get; set; }
        public BarcodeSizeOptions SizeOptions { get; } = new BarcodeSizeOptions();
    }

    /// <summary>A barcode: its symbology, text, caption format and scale.</summary>
    public class GcBarcode
    {
        /// <summary>The size of one module at scale 1, in points.</summary>
        internal const float ModuleSize = 1f;
        /// <summary>The bar height of linear symbols at scale 1, in points.</summary>
        internal const float BarHeight = 36f;

        public CodeType CodeType { get; set; }
        public string Text { get; set; }
        public TextFormat TextFormat { get; set; }
        public float ScaleFactor { get; set; } = 1f;
        public BarcodeOptions Options { get; } = new BarcodeOptions();

        internal bool IsTwoDimensional => CodeType == CodeType.QRCode || CodeType == CodeType.DataMatrix || CodeType == CodeType.Pdf417;

        /// <summary>The symbol's modules, or null when the text cannot be encoded (or the symbology is not supported).</summary>
        internal BitMatrix Encode()
        {
            if (string.IsNullOrEmpty(Text))
                return null;
            BarcodeFormat format;
            switch (CodeType)
            {
                case CodeType.QRCode: format = BarcodeFormat.QR_CODE; break;
                case CodeType.DataMatrix: format = BarcodeFormat.DATA_MATRIX; break;
                case CodeType.Pdf417: format = BarcodeFormat.PDF_417; break;
                case CodeType.EAN_13: format = BarcodeFormat.EAN_13; break;
                case CodeType.EAN_8: format = BarcodeFormat.EAN_8; break;
                case CodeType.Codabar: format = BarcodeFormat.CODABAR; break;
                case CodeType.Code39: case CodeType.Code39x: format = BarcodeFormat.CODE_39; break;
                case CodeType.Code_93: case CodeType.Code93x: format = BarcodeFormat.CODE_93; break;
                case CodeType.Code_128auto: case CodeType.Code_128_A: case CodeType.Code_128_B: case CodeType.Code_128_C:
                case CodeType.UCCEAN128: format = BarcodeFormat.CODE_128; break;
                default: return null;
            }
            var hints = new System.Collections.Generic.Dictionary<EncodeHintType, object> { { EncodeHintType.MARGIN, 0 } };
            if (CodeType == CodeType.UCCEAN128)
                hints[EncodeHintType.GS1_FORMAT] = true;
            try
            {
                return new MultiFormatWriter().encode(Text, format, 0, 0, hints);
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }

        internal bool HasCaption => !IsTwoDimensional && Options.CaptionPosition != BarCodeCaptionPosition.None && TextFormat != null;

        internal string Caption => string.IsNullOrEmpty(Options.SupplementNumber) ? Text : Text + " " + Options.SupplementNumber;
    }

    /// <summary>Measures and draws a <see cref="GcBarcode"/> on a <see cref="GcGraphics"/>.</summary>
    public static class EldeRaBarcodeExtension
    {
        /// <summary>The symbol's size with its caption, in the graphics' units; empty when nothing can be drawn.</summary>
        public static SizeF MeasureBarcode(this GcGraphics graphics, GcBarcode barcode)
        {
            var m = barcode.Encode();
            if (m == null)
                return SizeF.Empty;
            float module = GcBarcode.ModuleSize * barcode.ScaleFactor;
            if (barcode.IsTwoDimensional)
                return new SizeF(m.Width * module, m.Height * module);
            float height = GcBarcode.BarHeight * barcode.ScaleFactor;
            if (barcode.HasCaption)
                height += graphics.MeasureString(barcode.Caption, barcode.TextFormat).Height;
            return new SizeF(m.Width * module, height);
        }

        /// <summary>Draws the symbol's dark modules (and the caption of a linear symbol) from the top left of <paramref name="bounds"/>.</summary>
        public static void DrawBarcode(this GcGraphics graphics, GcBarcode barcode, RectangleF bounds)
        {
            var m = barcode.Encode();
            if (m == null)
                return;
            float module = GcBarcode.ModuleSize * barcode.ScaleFactor;
            float top = bounds.Top;
            float barHeight = GcBarcode.BarHeight * barcode.ScaleFactor;
            SizeF caption = barcode.HasCaption ? graphics.MeasureString(barcode.Caption, barcode.TextFormat) : SizeF.Empty;
            if (barcode.HasCaption && barcode.Options.CaptionPosition == BarCodeCaptionPosition.Above)
                top += caption.Height;
            var brush = new SolidBrush(Color.Black);
            for (int y = 0; y < m.Height; y++)
            {
                for (int x = 0; x < m.Width;)
                {
                    if (!m[x, y]) { x++; continue; }
                    int run = x;
                    while (run < m.Width && m[run, y]) run++;
                    float rowTop = barcode.IsTwoDimensional ? top + y * module : top;
                    float rowHeight = barcode.IsTwoDimensional ? module : barHeight;
                    graphics.FillRectangle(new RectangleF(bounds.Left + x * module, rowTop, (run - x) * module, rowHeight), brush);
                    x = run;
                }
                if (!barcode.IsTwoDimensional)
                    break;
            }
            if (!barcode.HasCaption)
                return;
            float width = m.Width * module;
            float left = bounds.Left + (barcode.Options.TextAlign == BarCodeCaptionAlignment.Left ? 0
                : barcode.Options.TextAlign == BarCodeCaptionAlignment.Right ? width - caption.Width : (width - caption.Width) / 2);
            float captionTop = barcode.Options.CaptionPosition == BarCodeCaptionPosition.Above ? bounds.Top : top + barHeight;
            graphics.DrawString(barcode.Caption, barcode.TextFormat, new PointF(left, captionTop));
        }
    }
}
