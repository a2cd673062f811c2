/*
 * Assembles a theme's themeElements node from its color scheme part followed by its font scheme
 * part.
 */
using System.IO.Packaging;

namespace GrapeCity.Documents.Excel
{
    internal class ThemeElementsPart : ExportPart
    {
        public ThemeElementsPart(Theme2 theme) : base("themeElements")
        {
            Serializers.Add(new ColorSchemePart(theme));
            Serializers.Add(new FontSchemePart(theme));
        }
    }
}
