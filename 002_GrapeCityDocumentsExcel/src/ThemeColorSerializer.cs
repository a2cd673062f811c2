namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The colour scheme of a sheet's JSON theme ("themeColor"): its name and the twelve colours of
    /// the scheme under the ThemeColor names in camelCase (the two light and dark colours, the six
    /// accents and the two hyperlink colours), each as "#rrggbb"; a colour the scheme lacks is left
    /// out, and a colour the JSON leaves out keeps the scheme's own.
    /// </summary>
    internal static class ThemeColorSerializer
    {
        private const string NameKey = "name";

        private static readonly (string Key, ThemeColor Color)[] Slots =
        {
            ("light1", ThemeColor.Light1), ("dark1", ThemeColor.Dark1),
            ("light2", ThemeColor.Light2), ("dark2", ThemeColor.Dark2),
            ("accent1", ThemeColor.Accent1), ("accent2", ThemeColor.Accent2), ("accent3", ThemeColor.Accent3),
            ("accent4", ThemeColor.Accent4), ("accent5", ThemeColor.Accent5), ("accent6", ThemeColor.Accent6),
            ("hyperlink", ThemeColor.Hyperlink), ("followedHyperlink", ThemeColor.FollowedHyperlink),
        };

        /// <summary>Writes the theme's colour scheme as one JSON object (a).</summary>
        public static void Write(Theme2 theme, JsonWriter2 writer)
        {
            writer.WriteStartObject();
            ColorTint scheme = theme.m;
            if (scheme != null)
            {
                if (scheme.d != null)
                {
                    writer.WriteProperty(NameKey, scheme.d);
                }
                foreach (var slot in Slots)
                {
                    ColorValue color = scheme[slot.Color];
                    if (!color.IsEmpty)
                    {
                        writer.WriteProperty(slot.Key, StyleConverter3.ToHexString(color, 0d));
                    }
                }
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads the colour scheme object the reader stands on (Read) into the theme, up to its end;
        /// keys it does not know are passed over.
        /// </summary>
        public static void Read(Theme2 theme, JsonTokenReader reader)
        {
            if (reader.nw != JsonTokenType2.StartObject)
            {
                return;
            }
            if (theme.m == null)
            {
                theme.m = new ColorTint();
            }
            ColorTint scheme = theme.m;
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && reader.nz == depth)
                {
                    break;
                }
                if (reader.nw != JsonTokenType2.PropertyName)
                {
                    continue;
                }
                string key = reader.nx as string;
                reader.abq();
                if (key == NameKey)
                {
                    scheme.d = reader.nx as string;
                    continue;
                }
                foreach (var slot in Slots)
                {
                    if (slot.Key == key)
                    {
                        string text = reader.nx as string;
                        if (!string.IsNullOrEmpty(text))
                        {
                            scheme[slot.Color] = ColorValue.Parse(text);
                        }
                        break;
                    }
                }
            }
        }
    }
}
