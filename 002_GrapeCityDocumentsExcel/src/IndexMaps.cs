/*
 * Holds index-remapping tables for an export and turns colour values into strings or writer
 * properties. IndexMaps creates four int-to-int dictionaries up front, plus an Overrides map that
 * stays null until it is assigned. ColorXmlHelper chooses a formatting path by the colour's kind.
 * Theme colours become a resolved RGB or hex string, or a theme name. RGB and indexed colours are
 * converted to a ColorValue and formatted, and any other kind yields null.
 */
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    internal class IndexMaps
    {
        public Dictionary<int, int> RowMap => _map1;
        public Dictionary<int, int> ColumnMap => _map2;
        public Dictionary<int, int> SheetMap => _map3;
        public Dictionary<int, int> StyleMap => _map4;
        /// <summary>
        /// Unlike the other maps, Overrides starts null and can be replaced, so callers must check
        /// it before use.
        /// </summary>
        public Dictionary<int, int> Overrides { get => _map5; set => _map5 = value; }

        private readonly Dictionary<int, int> _map1 = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _map2 = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _map3 = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _map4 = new Dictionary<int, int>();
        private Dictionary<int, int> _map5;
    }

    internal class ColorXmlHelper
    {
        public static string GetColorString(SpreadsheetDocument document, ThemeColor2 color, bool theme = false, bool lum = true, bool asRgb = true)
        {
            string x = null;

            // Fetched up front but used only by the indexed-colour branch.
            IWorkbookModel sheet = document.Events.sr;
                        
            if (color.Kind == ColorKind.Theme)
            {
                // With theme set, the colour is looked up in the workbook theme and formatted
                // together with its tint. Otherwise only a theme-name string is produced, and no
                // lookup happens.
                if (theme)
                {
                    ColorValue themeColor = document.Events.WorkbookTheme.vh.m[(ThemeColor) color.Value];
                    if (asRgb)
                        x = StyleConverter3.ToRgbString(themeColor, color.Tint);
                    else
                        x = StyleConverter3.ToHexString(themeColor, color.Tint);
                }
                else
                {
                    x = StyleConverter3.GetThemeColorName(color.Value, color.Tint);
                }
            }
            else if (color.Kind == ColorKind.RGB)
            {
                if (asRgb)
                {
                    var c = ColorValue.b(color.Value);
                    x = StyleConverter3.ToRgbString(c, color.Tint);
                }
                else
                {
                    var c = ColorValue.b(color.Value);
                    x = StyleConverter3.ToHexString(c, color.Tint);
                }
            }
            else if (color.Kind == ColorKind.Index)
            {
                ColorValue c = sheet.ConvertUnits(color.Value, color.Tint);
                if (asRgb)
                    x = StyleConverter3.ToRgbString(c, color.Tint);
                else
                    x = StyleConverter3.ToHexString(c, color.Tint);
            }

            return x;
        }

        public static void WriteColor(JsonWriterBase writer, ThemeColor2 color)
        {
            switch (color.Kind)
            {
                case ColorKind.Auto:
                case ColorKind.None:
                    // Auto and None write no property at all, which leaves the caller's object
                    // without colour data.
                    break;
                case ColorKind.RGB:
                    writer.WriteStringProperty("rgb", ThemeColor2.FormatHex(color.Value));
                    break;
                case ColorKind.Theme:
                    writer.WriteStringProperty("theme", color.Value.ToString());
                    // A zero tint is omitted. Any other tint is written with the invariant
                    // culture, so for example -0.25 stays "-0.25" rather than "-0,25" under a
                    // comma-decimal locale.
                    if (color.Tint != 0)
                    {
                        writer.WriteStringProperty("tint", color.Tint.ToString(CultureInfo.InvariantCulture));
                    }
                    break;
                case ColorKind.Index:
                    writer.WriteStringProperty("indexed", color.Value.ToString());
                    break;
            }
        }
    }


}
