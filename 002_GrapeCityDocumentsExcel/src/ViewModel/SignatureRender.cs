// The printed look of a signature line (PdfExporter.DrawSignatureLine, which the
// first commit names cng, and SheetLayoutRenderer.DrawSignature).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// A signature line as it prints, in the box the line's shape has on the page (Bounds): a large
    /// "X" at the left above the line the signer signs on, the suggested signer and the second line
    /// of the setup (a title) below it. Once signed, the signature's image or text stands on the
    /// line beside the X, "Signed by:" and the certificate's name below the signer, and the sign date
    /// at the top right when the setup shows it. The items are placed at the box's own page
    /// position, so Build's content is drawn where the shape is.
    /// </summary>
    internal class SignatureRender : ViewModelItem
    {
        private const double Margin = 4d;

        private readonly ISignature signature;
        private readonly TextMeasurerBase measurer;
        private readonly string fontName;
        private readonly double fontSize;

        public SignatureRender(ISignature signature, RectD bounds, TextMeasurerBase measurer, PageSettings pageSettings, FontInfo2 font)
            : this(signature, bounds, measurer, ControlFont.From(font))
        {
        }

        public SignatureRender(ISignature signature, RectD bounds, TextMeasurerBase measurer, PageSettings pageSettings, FontStyle2 font)
            : this(signature, bounds, measurer, ControlFont.From(font))
        {
        }

        private SignatureRender(ISignature signature, RectD bounds, TextMeasurerBase measurer, ControlFont font)
        {
            this.signature = signature;
            this.measurer = measurer;
            this.Bounds = bounds;
            this.fontName = font.Name;
            this.fontSize = font.Size;
            this.Width = bounds.Width;
            this.Height = bounds.Height;
        }

        /// <summary>The box of the signature line's shape on the page.</summary>
        public RectD Bounds { get; }

        protected override void OnUpdate()
        {
            RectD box = this.Bounds;
            if (this.signature == null || box.Width <= 0d || box.Height <= 0d)
            {
                this.ModelContent = null;
                return;
            }

            List<RichTextNode> items = new List<RichTextNode>();
            ISignatureSetup setup = this.signature.Setup;
            double lineHeight = this.fontSize * 1.25d;

            // The texts under the line: the suggested signer, the second line of the setup and, once
            // signed, who signed it. The line sits above them, the X and the signature above it.
            List<string> below = new List<string>();
            if (!string.IsNullOrEmpty(setup?.SuggestedSigner))
            {
                below.Add(setup.SuggestedSigner);
            }
            if (!string.IsNullOrEmpty(setup?.SuggestedSignerLine2))
            {
                below.Add(setup.SuggestedSignerLine2);
            }
            string signedBy = this.signature.IsSigned ? SignerName(this.signature) : null;
            if (!string.IsNullOrEmpty(signedBy))
            {
                below.Add("Signed by: " + signedBy);
            }

            double belowHeight = Math.Min(below.Count * lineHeight, box.Height * 0.5d);
            double lineY = box.Bottom - belowHeight - Margin;
            if (lineY <= box.Top + Margin)
            {
                lineY = box.Top + box.Height * 0.5d;
            }
            RectD clip = box;

            // The line, from the left margin to the right one.
            items.Add(PrintLayoutItems.MakeLine(box.Left + Margin, lineY, box.Right - Margin, lineY, ColorValue.Black, 1d, null, clip));

            // The X stands on the line at the left, as high as the room above the line allows.
            double room = lineY - box.Top - Margin;
            double xSize = Math.Max(1d, Math.Min(room, this.fontSize * 2.5d));
            RectD xBox = new RectD(box.Left + Margin, lineY - xSize - 1d, xSize, xSize);
            items.Add(this.Text("X", xBox, xSize * 0.8d, false, HorizontalAlignment.Left, VerticalAlignment.Bottom, clip));

            if (this.signature.IsSigned)
            {
                RectD signBox = new RectD(xBox.Right + Margin, box.Top + Margin, Math.Max(0d, box.Right - Margin - xBox.Right - Margin), Math.Max(0d, room - 1d));
                byte[] image = this.signature.Details?.SignatureImage;
                string text = this.signature.Details?.SignatureText;
                if (image != null && image.Length > 0 && signBox.Width > 0d && signBox.Height > 0d)
                {
                    PictureFillData picture = new PictureFillData();
                    picture.Box = signBox;
                    picture.ex = signBox;
                    picture.ez = image;
                    picture.fj = Drawing.ImageLayout.Zoom;
                    picture.fk = Drawing.ImageType.Unknown;
                    picture.ItemClip = clip;
                    items.Add(picture);
                }
                else if (!string.IsNullOrEmpty(text) && signBox.Width > 0d && signBox.Height > 0d)
                {
                    items.Add(this.Text(text, signBox, this.FitSize(text, signBox), true, HorizontalAlignment.Left, VerticalAlignment.Bottom, clip));
                }

                if (setup != null && setup.ShowSignDate && this.signature.SignDate.HasValue)
                {
                    string date = this.signature.SignDate.Value.ToString("d", CultureInfo.CurrentCulture);
                    RectD dateBox = new RectD(box.Left + Margin, box.Top + Margin, Math.Max(0d, box.Width - 2d * Margin), lineHeight);
                    items.Add(this.Text(date, dateBox, this.fontSize, false, HorizontalAlignment.Right, VerticalAlignment.Top, clip));
                }
            }

            double y = lineY + 2d;
            foreach (string line in below)
            {
                if (y >= box.Bottom)
                {
                    break;
                }
                RectD lineBox = new RectD(box.Left + Margin, y, Math.Max(0d, box.Width - 2d * Margin), lineHeight);
                items.Add(this.Text(line, lineBox, this.fontSize, false, HorizontalAlignment.Left, VerticalAlignment.Top, clip));
                y += lineHeight;
            }

            this.ModelContent = PrintLayoutItems.Group(items);
        }

        /// <summary>The name the signing certificate gives, or null.</summary>
        private static string SignerName(ISignature signature)
        {
            X509Certificate2 certificate = signature.Details?.SignatureCertificate;
            if (certificate == null)
            {
                return null;
            }
            string name = certificate.GetNameInfo(X509NameType.SimpleName, false);
            return string.IsNullOrEmpty(name) ? certificate.Subject : name;
        }

        /// <summary>
        /// The size the signature text is written in: twice the font's, made smaller until the text's
        /// width fits the box (when a measurer is given) and never higher than the box.
        /// </summary>
        private double FitSize(string text, RectD box)
        {
            double size = Math.Min(this.fontSize * 2d, box.Height * 0.8d);
            if (this.measurer != null && size > 0d)
            {
                FontInfo2 font = new FontInfo2();
                font.ncu = this.fontName;
                font.r = size;
                font.i = true;
                SizeD measured = this.measurer.MeasureTextWithOptions(text, font);
                if (measured.Width > box.Width && measured.Width > 0d)
                {
                    size *= box.Width / measured.Width;
                }
            }
            return Math.Max(1d, size);
        }

        private RichTextRun Text(string text, RectD box, double size, bool italic, HorizontalAlignment horizontal, VerticalAlignment vertical, RectD clip)
        {
            RichTextRun run = new RichTextRun();
            run.Text = text;
            run.Font.Name = this.fontName;
            run.Font.Italic = italic;
            run.FontSize = size;
            run.Color = ColorValue.Black;
            run.LayoutBox = box;
            run.Box = box;
            run.ItemClip = clip;
            run.HorizontalAlign = horizontal;
            run.VerticalAlign = vertical;
            return run;
        }
    }
}
