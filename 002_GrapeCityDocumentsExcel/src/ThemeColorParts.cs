namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The theme's colour scheme as a JSON element (clrScheme): its name, then its twelve colours
    /// in the schema's order (dk1, lt1, dk2, lt2, accent1..6, hlink, folHlink), each a named node
    /// holding the colour; a slot the theme does not give is left out.
    /// </summary>
    internal class ColorSchemePart : ExportPart
    {
        private static readonly (string Name, ThemeColor Color)[] Slots =
        {
            ("dk1", ThemeColor.Dark1), ("lt1", ThemeColor.Light1), ("dk2", ThemeColor.Dark2), ("lt2", ThemeColor.Light2),
            ("accent1", ThemeColor.Accent1), ("accent2", ThemeColor.Accent2), ("accent3", ThemeColor.Accent3),
            ("accent4", ThemeColor.Accent4), ("accent5", ThemeColor.Accent5), ("accent6", ThemeColor.Accent6),
            ("hlink", ThemeColor.Hyperlink), ("folHlink", ThemeColor.FollowedHyperlink),
        };

        private readonly string schemeName;

        public ColorSchemePart(Theme2 theme) : base("clrScheme")
        {
            ColorTint scheme = theme?.ClrScheme;
            schemeName = scheme?.Name ?? theme?.Name;
            if (scheme == null)
            {
                return;
            }
            foreach (var slot in Slots)
            {
                ColorValue color = scheme[slot.Color];
                if (!color.IsEmpty)
                {
                    Serializers.Add(new NamedColorPart(slot.Name, color));
                }
            }
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            writer.WriteStringProperty("name", schemeName ?? string.Empty);
        }
    }

    /// <summary>
    /// One colour as a JSON element: srgbClr with its six-digit hexadecimal RGB value.
    /// </summary>
    internal class ColorEntryPart : ExportPart
    {
        private readonly ColorValue color;

        public ColorEntryPart(ColorValue color) : base("srgbClr")
        {
            this.color = color;
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            writer.WriteStringProperty("val", color.ToRgb().ToString("X6", System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
