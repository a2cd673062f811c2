/*
 * Holds the style tables of a workbook template as collections without duplicates (fonts, fills,
 * borders, cellStyleXfs, cellXfs and cellStyles), plus a palette for indexed colours. AddStyle
 * turns a CellStyleData into ids through GetOrAdd on the font, fill and border collections, then
 * adds the resulting CellFormatXf to cellXfs and returns its index. UpdateStyle merges a style
 * into copies of the referenced entries and then does the same. GetStyle goes back from an index
 * to a CellStyleData. The constructor seeds entry 0 of every collection, plus fill 1.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class StyleSheet
    {
        /// <summary>
        /// When set, customColors replaces the whole palette in GetColor. It needs at least 66
        /// entries, since any index from 0 to 65 is read from it.
        /// </summary>
        public int[] customColors;
        private int[] defaultColors;
        private Dictionary<int, string> numberFormats = new Dictionary<int, string>();
        private NamedStyleCollection<FontDefinition> fonts = new NamedStyleCollection<FontDefinition>("fonts", "font");
        private FillCollection fills = new FillCollection("fills");
        private NamedStyleCollection<BorderDefinition> borders = new NamedStyleCollection<BorderDefinition>("borders", "border");
        private NamedStyleCollection<CellFormatXf> cellStyleXfs = new NamedStyleCollection<CellFormatXf>("cellStyleXfs", "xf");
        private NamedStyleCollection<CellFormatXf> cellXfs = new NamedStyleCollection<CellFormatXf>("cellXfs", "xf");
        private NamedStyleCollection<CellStyleEntry> cellStyles = new NamedStyleCollection<CellStyleEntry>("cellStyles", "cellStyle");

        /// <summary>
        /// Seed order matters. The first font, fill, border and cell style xf each land at index 0,
        /// which is what the zero ids in the cellStyleXfs, cellStyles and cellXfs entries name. The
        /// second PatternFill, set to Gray125, lands at index 1.
        /// </summary>
        public StyleSheet()
        {
            FontDefinition font = new FontDefinition();
            font.Json = "Calibri";
            font.Size = 11.0;
            font.HasProperties = new ColorValue
            {
                Properties = ColorKind.Theme,
                HasProperties = 1
            };
            font.ReplaceOnMerge = 2;
            font.Scheme = ThemeFont.Minor;
            fonts.GetOrAdd(font);
            PatternFill fill = new PatternFill();
            fills.GetOrAdd(fill);
            fill = new PatternFill();
            fill.Properties = PatternType2.Gray125;
            fills.GetOrAdd(fill);
            borders.GetOrAdd(new BorderDefinition());
            cellStyleXfs.GetOrAdd(new CellFormatXf
            {
                Json = 0,
                Properties = 0,
                HasProperties = 0,
                ReplaceOnMerge = 0
            });
            cellStyles.GetOrAdd(new CellStyleEntry
            {
                Properties = "Normal",
                HasProperties = 0,
                ReplaceOnMerge = 0
            });
            cellXfs.GetOrAdd(new CellFormatXf
            {
                Json = 0,
                Properties = 0,
                HasProperties = 0,
                ReplaceOnMerge = 0,
                XfId = 0
            });
        }

        /// <summary>
        /// An index below 0 or above 65 falls back to 8. With customColors the entry is returned as
        /// read. Tint is applied only on the built-in palette path, and that palette is filled on
        /// first use.
        /// </summary>
        public GrapeCity.Documents.Excel.ColorValue GetColor(int index, double tint)
        {
            if (index < 0 || index > 65)
            {
                index = 8;
            }

            if (this.customColors != null)
            {
                return GrapeCity.Documents.Excel.ColorValue.b(this.customColors[index]);
            }

            if (this.defaultColors == null)
            {
                this.InitializeDefaultColors();
            }

            return GrapeCity.Documents.Excel.ColorValue.b(this.defaultColors[index]).ApplyTint(tint);
        }

        /// <summary>
        /// Fills 66 entries. The last two come from AutoColors rather than from constants.
        /// </summary>
        private void InitializeDefaultColors()
        {
            this.defaultColors = new int[66];
            this.defaultColors[0] = -16777216;
            this.defaultColors[1] = -1;
            this.defaultColors[2] = -65536;
            this.defaultColors[3] = -16711936;
            this.defaultColors[4] = -16776961;
            this.defaultColors[5] = -256;
            this.defaultColors[6] = -65281;
            this.defaultColors[7] = -16711681;
            this.defaultColors[8] = -16777216;
            this.defaultColors[9] = -1;
            this.defaultColors[10] = -65536;
            this.defaultColors[11] = -16711936;
            this.defaultColors[12] = -16776961;
            this.defaultColors[13] = -256;
            this.defaultColors[14] = -65281;
            this.defaultColors[15] = -16711681;
            this.defaultColors[16] = -8388608;
            this.defaultColors[17] = -16744448;
            this.defaultColors[18] = -16777088;
            this.defaultColors[19] = -8355840;
            this.defaultColors[20] = -8388480;
            this.defaultColors[21] = -16744320;
            this.defaultColors[22] = -4144960;
            this.defaultColors[23] = -8355712;
            this.defaultColors[24] = -6710785;
            this.defaultColors[25] = -6737050;
            this.defaultColors[26] = -52;
            this.defaultColors[27] = -3342337;
            this.defaultColors[28] = -10092442;
            this.defaultColors[29] = -32640;
            this.defaultColors[30] = -16750900;
            this.defaultColors[31] = -3355393;
            this.defaultColors[32] = -16777088;
            this.defaultColors[33] = -65281;
            this.defaultColors[34] = -256;
            this.defaultColors[35] = -16711681;
            this.defaultColors[36] = -8388480;
            this.defaultColors[37] = -8388608;
            this.defaultColors[38] = -16744320;
            this.defaultColors[39] = -16776961;
            this.defaultColors[40] = -16724737;
            this.defaultColors[41] = -3342337;
            this.defaultColors[42] = -3342388;
            this.defaultColors[43] = -103;
            this.defaultColors[44] = -6697729;
            this.defaultColors[45] = -26164;
            this.defaultColors[46] = -3368449;
            this.defaultColors[47] = -13159;
            this.defaultColors[48] = -13408513;
            this.defaultColors[49] = -13382452;
            this.defaultColors[50] = -6697984;
            this.defaultColors[51] = -13312;
            this.defaultColors[52] = -26368;
            this.defaultColors[53] = -39424;
            this.defaultColors[54] = -10066279;
            this.defaultColors[55] = -6908266;
            this.defaultColors[56] = -16764058;
            this.defaultColors[57] = -13395610;
            this.defaultColors[58] = -16764160;
            this.defaultColors[59] = -13421824;
            this.defaultColors[60] = -6737152;
            this.defaultColors[61] = -6737050;
            this.defaultColors[62] = -13421671;
            this.defaultColors[63] = -13421773;
            this.defaultColors[64] = AutoColors.b.k();
            this.defaultColors[65] = AutoColors.a.k();
        }

        /// <summary>
        /// Only the font, fill and border ids are set on the new xf. Its other keys keep what
        /// Define gave them, and the style's alignment, protection and format code are not carried
        /// over. An equal xf already in cellXfs gives back its existing index.
        /// </summary>
        public int AddStyle(CellStyleData style)
        {
            CellFormatXf xf = new CellFormatXf();
            xf.Properties = this.fonts.GetOrAdd(style.Properties);
            xf.HasProperties = this.fills.GetOrAdd(style.HasProperties);
            xf.ReplaceOnMerge = this.borders.GetOrAdd(style.ReplaceOnMerge);
            return this.cellXfs.GetOrAdd(xf);
        }

        /// <summary>
        /// The entry at index is copied first and left unchanged, and so are the font, fill and
        /// border entries it refers to, because Update merges into copies. The returned index is a
        /// new one only if the merged xf is not equal to any stored xf.
        /// </summary>
        public int UpdateStyle(int index, CellStyleData style)
        {
            CellFormatXf xf = (CellFormatXf)this.cellXfs.ItemAt(index).CloneProperties();
            xf.Properties = this.fonts.Update(xf.Properties, style.Properties);
            xf.HasProperties = this.fills.Update(xf.HasProperties, style.HasProperties);
            xf.ReplaceOnMerge = this.borders.Update(xf.ReplaceOnMerge, style.ReplaceOnMerge);
            return this.cellXfs.GetOrAdd(xf);
        }

        /// <summary>
        /// Returns the stored font, fill and border objects themselves, plus the xf's Alignment.
        /// Changing them alters shared entries that the collections look up by equality.
        /// </summary>
        public CellStyleData GetStyle(int index)
        {
            CellStyleData style = new CellStyleData();
            CellFormatXf xf = this.cellXfs.ItemAt(index);
            style.Properties = this.fonts.ItemAt(xf.Properties);
            style.HasProperties = this.fills.ItemAt(xf.HasProperties);
            style.ReplaceOnMerge = this.borders.ItemAt(xf.ReplaceOnMerge);
            style.Json = xf.Alignment;
            return style;
        }
    }
}
