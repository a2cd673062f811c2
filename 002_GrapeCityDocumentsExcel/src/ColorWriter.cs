namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Writes a colour property of the JSON workbook parts written through a JsonWriterBase (the
    /// workbook's back colours, a style's colours): the same text as the sheet JSON writer's
    /// StyleConverter3.WriteColor gives — a theme colour by name (or resolved to rgb() through
    /// the workbook theme when <paramref name="resolveTheme"/>), an RGB or indexed colour as rgb()
    /// with its tint, an automatic colour as one of the two automatic colours.
    /// </summary>
    internal static class ColorWriter
    {
        public static void WriteColor(SpreadsheetDocument document, string name, ThemeColor2 color, JsonWriterBase writer, bool resolveTheme = false, bool alpha = true, bool byUserSet = false)
        {
            string text;
            switch (color.Kind)
            {
                case ColorKind.Theme:
                    text = resolveTheme
                        ? StyleConverter3.ToRgbString(document.Events.WorkbookTheme.vh.m[(ThemeColor)color.Value], color.Tint)
                        : StyleConverter3.GetThemeColorName((int)color.Value, color.Tint);
                    break;
                case ColorKind.RGB:
                    text = StyleConverter3.ToRgbString(ColorValue.b(color.Value), color.Tint);
                    break;
                case ColorKind.Index:
                    text = StyleConverter3.ToRgbString(((IWorkbookModel)document.Events.sr).ConvertUnits(color.Value, color.Tint), color.Tint);
                    break;
                case ColorKind.Auto:
                    text = StyleConverter3.ToRgbString(alpha ? AutoColors.a : AutoColors.b, 0);
                    break;
                default:
                    return;
            }
            writer.WriteStringProperty(name, text);
        }
    }
}
