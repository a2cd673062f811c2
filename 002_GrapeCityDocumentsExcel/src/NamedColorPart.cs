/*
 * Builds a caller-named node whose only child part holds one color.
 */
namespace GrapeCity.Documents.Excel
{

    internal class NamedColorPart : ExportPart
    {
        public NamedColorPart(string s, ColorValue themeColor) : base(s)
        {
            Serializers.Add(new ColorEntryPart(themeColor));
        }
    }
}
