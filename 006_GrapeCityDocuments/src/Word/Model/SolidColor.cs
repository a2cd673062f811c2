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
            switch (color)
            {
                case A.RgbColorModelHex hex:
                    rgb = FromHex(hex.Val?.Value);
                    break;
                case A.SystemColor sys:
                    rgb = FromHex(sys.LastColor?.Value);
                    break;
                case A.PresetColor preset:
                    rgb = System.Drawing.Color.FromName(((IEnumValue)preset.Val.Value).Value);
                    break;
                case A.SchemeColor scheme:
                    rgb = FromScheme(document, scheme.Val == null ? null : ((IEnumValue)scheme.Val.Value).Value);
                    break;
            }
            var alpha = color.GetFirstChild<A.Alpha>()?.Val?.Value;
            float transparency = alpha == null ? 0f : 1f - alpha.Value / 100000f;
            return new SolidColor(rgb, Math.Max(0f, Math.Min(1f, transparency)));
        }

        private static System.Drawing.Color FromHex(string hex) => ColorScheme.FromHex(hex);

        private static System.Drawing.Color FromScheme(DocumentBase document, string name) =>
            name == null ? System.Drawing.Color.Empty : document.Theme.ColorScheme[name];
    }
}
