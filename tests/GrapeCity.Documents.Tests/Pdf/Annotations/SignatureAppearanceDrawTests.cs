/*
 * Draws a signature appearance into a memory content stream, then rebuilds the shown text from
 * single-character Tj operators. It checks that the signer, reason and date are all shown.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Annotations;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Annotations
{
    public class SignatureAppearanceDrawTests
    {
        [Fact]
        public void SignatureFieldShowsSignerAndReason()
        {
            var sp = new SignatureProperties
            {
                SignerName = "Ann Smith",
                Reason = "Approved",
                SigningDateTime = new DateTime(2024, 5, 6, 7, 8, 9),
            };
            var ms = new MemoryStream();
            using (var g = new EldeRaGraphics(new ContentWriter(null, ms, null, false), new SizeF(200, 60)))
                g.DrawSignatureAppearance(new RectangleF(0, 0, 200, 60), Color.White, new Border { Width = 1, Color = Color.Black }, sp);
            var content = Encoding.ASCII.GetString(ms.ToArray());
            var text = new StringBuilder();
            // Only one-character strings are matched, so the text is rebuilt by joining them in
            // stream order.
            foreach (Match m in Regex.Matches(content, @"\((.)\)\s*Tj"))
                text.Append(m.Groups[1].Value);
            var shown = text.ToString();
            Assert.Contains("Digitally signed by Ann Smith", shown);
            Assert.Contains("Reason: Approved", shown);
            // The date is shown as year.month.day.
            Assert.Contains("2024.05.06", shown);
        }
    }
}
