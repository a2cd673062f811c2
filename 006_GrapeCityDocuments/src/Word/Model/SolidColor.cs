using System;
using System.Linq;
using DocumentFormat.OpenXml;
using A = DocumentFormat.OpenXml.Drawing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// A DrawingML color: an RGB value and how transparent it is (0 opaque, 1 clear).
    /// </summary>
    public class SolidColor
    {
        internal SolidColor(System.Drawing.Color rgb, float transparency)
        {
            RGB = rgb;
            Transparency = transparency;
        }

        /// <summary>Gets the color; empty when the document names none that can be read.</summary>
        public System.Drawing.Color RGB { get; }

        /// <summary>Gets the transparency, from 0 (opaque) to 1.</summary>
        public float Transparency { get; }

        /// <summary>
        /// Reads the color element inside a fill (a:srgbClr, a:sysClr, a:schemeClr, a:prstClr), with
        /// its alpha; a scheme color is looked up in the document's theme.
        /// </summary>
        internal static SolidColor Read(DocumentBase document, OpenXmlElement fill)
        {
            var color = fill?.ChildElements.FirstOrDefault();
            if (color == null)
                return new SolidColor(System.Drawing.Color.Empty, 0f);
            var rgb = System.Drawing.Color.Empty;
            // By local name, so the same colors of text effects (w14) read as the drawing ones.
            switch (color.LocalName)
            {
                case "srgbClr":
                    rgb = FromHex(Attribute(color, "val"));
                    break;
                case "sysClr":
                    rgb = FromHex(Attribute(color, "lastClr"));
                    break;
                case "prstClr":
                    rgb = System.Drawing.Color.FromName(Attribute(color, "val") ?? string.Empty);
                    break;
                case "schemeClr":
                    rgb = FromScheme(document, Attribute(color, "val"));
                    break;
            }
            var alphaText = Attribute(color.ChildElements.FirstOrDefault(c => c.LocalName == "alpha"), "val");
            float transparency = alphaText == null || !int.TryParse(alphaText, out var alpha) ? 0f : 1f - alpha / 100000f;
            return new SolidColor(rgb, Math.Max(0f, Math.Min(1f, transparency))) { IsSet = true };
        }

        /// <summary>Gets whether the document gives a color here.</summary>
        public bool IsSet { get; private set; }

        private static string Attribute(OpenXmlElement e, string name) =>
            e?.GetAttributes().FirstOrDefault(a => a.LocalName == name).Value;

        private static System.Drawing.Color FromHex(string hex) => ColorScheme.FromHex(hex);

        private static System.Drawing.Color FromScheme(DocumentBase document, string name) =>
            name == null ? System.Drawing.Color.Empty : document.Theme.ColorScheme[name];
    }
}
