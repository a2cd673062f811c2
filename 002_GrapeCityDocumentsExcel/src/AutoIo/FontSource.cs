using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// The font of a JSON cell style as the style files write it: a CSS font shorthand
    /// ("[italic ][bold ]{size}pt {families}"), the families separated by commas and a family
    /// name holding a space or comma quoted (e.g. "bold 11pt Calibri", "italic 9pt \"Segoe UI\"").
    /// </summary>
    internal sealed class FontSource
    {
        public string azq(Styles.FontInfo2 font) => ToCss(font);

        /// <summary>A font already kept as its CSS text is written as it is.</summary>
        public string azq(string font) => font;

        public static string ToCss(Styles.FontInfo2 font)
        {
            if (font == null)
            {
                return null;
            }
            var css = new StringBuilder();
            if (font.e)
            {
                css.Append("italic ");
            }
            if (font.f)
            {
                css.Append("bold ");
            }
            css.Append(font.g.ToString("0.##", CultureInfo.InvariantCulture)).Append("pt");
            bool first = true;
            if (font.h != null)
            {
                foreach (string family in font.h)
                {
                    if (string.IsNullOrEmpty(family))
                    {
                        continue;
                    }
                    css.Append(first ? " " : ",");
                    first = false;
                    bool quote = family.IndexOfAny(new[] { ' ', ',' }) >= 0 && !family.StartsWith("\"");
                    css.Append(quote ? "\"" + family + "\"" : family);
                }
            }
            return css.ToString();
        }
    }
}

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// An enumeration member of a JSON style as the style files write it: its number (the members
    /// are declared in the JSON schema's order); null stays null.
    /// </summary>
    internal sealed class EnumValueMapper<T> where T : struct, System.Enum
    {
        public int? azq(T? value) => value.HasValue ? System.Convert.ToInt32(value.Value, CultureInfo.InvariantCulture) : null;

        /// <summary>A member already kept as its number is written as it is.</summary>
        public int? azq(int? value) => value;
    }
}
