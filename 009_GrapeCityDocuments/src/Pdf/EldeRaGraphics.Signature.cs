using System;
using System.Drawing;
using System.Globalization;
using System.Numerics;
using System.Text;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Pdf
{
    public partial class EldeRaGraphics
    {
        /// <summary>
        /// Draws the appearance of a signed signature field in bounds as the signature's
        /// <see cref="SignatureProperties.SignatureAppearance"/> says (see the overload with a
        /// <see cref="SignatureAppearance"/>); its default caption names the signer, the date, the
        /// reason and the location.
        /// </summary>
        internal void DrawSignatureAppearance(RectangleF bounds, Color? backColor, Border border, SignatureProperties signature)
            => DrawSignatureAppearance(bounds, backColor, border, signature?.SignatureAppearance, GetSignatureCaption(signature));

        /// <summary>Draws the appearance of a time stamp's signature field in bounds as the time stamp's SignatureAppearance says.</summary>
        internal void DrawTimeStampAppearance(RectangleF bounds, Color? backColor, Border border, TimeStampProperties timeStamp)
            => DrawSignatureAppearance(bounds, backColor, border, timeStamp?.SignatureAppearance, GetTimeStampCaption(DateTime.Now));

        /// <summary>
        /// Draws a signature field's appearance in bounds: the background (the appearance's color,
        /// else the widget's), the border (likewise), then the image and the caption (the
        /// appearance's, else defaultCaption) placed as the appearance's CaptionImageRelation says.
        /// A text format of font size 0 makes the caption as large as fits.
        /// </summary>
        internal void DrawSignatureAppearance(RectangleF bounds, Color? backColor, Border border, SignatureAppearance appearance, string defaultCaption)
        {
            var back = appearance?.BackColor ?? backColor;
            if (back.HasValue && back.Value.A != 0)
                FillRectangle(bounds, back.Value);
            var b = appearance?.Border ?? border;
            if (b != null && !b.NoBorder(null))
                this.DrawBorder(bounds, Matrix3x2.Identity, b);

            float inset = (b != null && !b.NoBorder(null) ? b.Width : 0f) + 2f;
            var inner = new RectangleF(bounds.X + inset, bounds.Y + inset, bounds.Width - 2 * inset, bounds.Height - 2 * inset);
            if (inner.Width <= 0 || inner.Height <= 0)
                return;

            string caption = appearance?.Caption ?? defaultCaption;
            var image = appearance?.Image;
            RectangleF textRect = inner, imageRect = inner;
            if (image != null && !string.IsNullOrEmpty(caption))
            {
                switch (appearance.CaptionImageRelation)
                {
                    case CaptionImageRelation.ImageAboveCaption:
                        imageRect = new RectangleF(inner.X, inner.Y, inner.Width, inner.Height / 2);
                        textRect = new RectangleF(inner.X, inner.Y + inner.Height / 2, inner.Width, inner.Height / 2);
                        break;
                    case CaptionImageRelation.ImageBelowCaption:
                        textRect = new RectangleF(inner.X, inner.Y, inner.Width, inner.Height / 2);
                        imageRect = new RectangleF(inner.X, inner.Y + inner.Height / 2, inner.Width, inner.Height / 2);
                        break;
                    case CaptionImageRelation.ImageLeftOfCaption:
                        imageRect = new RectangleF(inner.X, inner.Y, inner.Width / 2, inner.Height);
                        textRect = new RectangleF(inner.X + inner.Width / 2, inner.Y, inner.Width / 2, inner.Height);
                        break;
                    case CaptionImageRelation.ImageRightOfCaption:
                        textRect = new RectangleF(inner.X, inner.Y, inner.Width / 2, inner.Height);
                        imageRect = new RectangleF(inner.X + inner.Width / 2, inner.Y, inner.Width / 2, inner.Height);
                        break;
                }
            }
            if (image != null)
                DrawImage(image, imageRect, null, ImageAlign.ScaleImage);
            if (string.IsNullOrEmpty(caption))
                return;

            var format = new TextFormat(appearance?.TextFormat ?? new TextFormat { Font = StandardFonts.Helvetica, ForeColor = Color.Black });
            if (format.Font == null)
                format.Font = StandardFonts.Helvetica;
            if (!(format.FontSize > 0))
                format.FontSize = FitFontSize(caption, format, textRect);
            DrawString(caption, format, textRect, TextAlignment.Leading, ParagraphAlignment.Center, true);
        }

        /// <summary>The largest font size (at most 12, at least 4) at which the text, wrapped, fits the rectangle.</summary>
        private float FitFontSize(string text, TextFormat format, RectangleF rect)
        {
            float size = 12f;
            var probe = new TextFormat(format);
            while (size > 4f)
            {
                probe.FontSize = size;
                var measured = MeasureString(text, probe, rect.Width);
                if (measured.Height <= rect.Height && measured.Width <= rect.Width + 0.01f)
                    break;
                size -= 0.5f;
            }
            return size;
        }

        /// <summary>The default caption of a signature: signer, date, reason and location, one a line.</summary>
        internal static string GetSignatureCaption(SignatureProperties signature)
        {
            var sb = new StringBuilder();
            string name = signature?.SignerName;
            if (string.IsNullOrEmpty(name))
                name = signature?.Certificate?.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false);
            if (!string.IsNullOrEmpty(name))
                sb.Append("Digitally signed by ").Append(name).Append('\n');
            if (signature?.SigningDateTime is DateTime d)
                sb.Append("Date: ").Append(d.ToString("yyyy.MM.dd HH:mm:ss zzz", CultureInfo.InvariantCulture)).Append('\n');
            if (!string.IsNullOrEmpty(signature?.Reason))
                sb.Append("Reason: ").Append(signature.Reason).Append('\n');
            if (!string.IsNullOrEmpty(signature?.Location))
                sb.Append("Location: ").Append(signature.Location).Append('\n');
            return sb.ToString().TrimEnd('\n');
        }

        /// <summary>The default caption of a time stamp.</summary>
        internal static string GetTimeStampCaption(DateTime time)
            => "Time stamp\nDate: " + time.ToString("yyyy.MM.dd HH:mm:ss zzz", CultureInfo.InvariantCulture);
    }
}
