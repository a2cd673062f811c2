/*
 * Builds a theme's fontScheme node with majorFont and minorFont children, each listing its latin,
 * ea and cs typefaces and then its per-script font entries.
 */
namespace GrapeCity.Documents.Excel
{

    internal class FontSchemePart : ExportPart
    {
        public FontSchemePart(Theme2 theme) : base("fontScheme")
        {
            Serializers.Add(new FontPart("majorFont", theme.FontScheme.MajorFont));
            Serializers.Add(new FontPart("minorFont", theme.FontScheme.MinorFont));
        }
    }

    internal class FontPart : ExportPart
    {
        public FontPart(string nodeType, FontSchemeFonts themeTimeInfo) : base(nodeType)
        {
            // Each script slot is added only when both the slot and its typeface are set; child
            // parts follow the order latin, ea, cs, then the font list.
            if (themeTimeInfo.Latin?.Typeface != null)
                Serializers.Add(new TypefacePart("latin", themeTimeInfo.Latin.Typeface));
            if (themeTimeInfo.EastAsian?.Typeface != null)
                Serializers.Add(new TypefacePart("ea", themeTimeInfo.EastAsian.Typeface));
            if (themeTimeInfo.ComplexScript?.Typeface != null)
                Serializers.Add(new TypefacePart("cs", themeTimeInfo.ComplexScript.Typeface));
            if (themeTimeInfo.Fonts != null && themeTimeInfo.Fonts.Count > 0)
            {
                for (int i = 0; i < themeTimeInfo.Fonts.Count; i++)
                {
                    Serializers.Add(new TypefacePart("font", themeTimeInfo.Fonts[i].Typeface, themeTimeInfo.Fonts[i].Script));
                }
            }
        }
    }

    internal class TypefacePart : ExportPart
    {
        private readonly string typeface, script;

        public TypefacePart(string nodeType, string str) : base(nodeType)
        {
            typeface = str;
        }
        public TypefacePart(string nodeType, string val, string val2) : base(nodeType)
        {
            typeface = val;
            script = val2;
        }

        /// <summary>
        /// The script attribute is written only when one was given, which only the three-argument
        /// constructor can do, and it always precedes typeface.
        /// </summary>
        public override void WriteAttributes(JsonWriterBase context)
        {
            if (script != null)
                context.WriteStringProperty("script", script);
            context.WriteStringProperty("typeface", typeface);
        }
    }
}
