/*
 * Builds layout-side models for Word content: a table tree of table, rows and cells, and a run
 * model that turns a text run into code points with a script class and a font for each one. The
 * whole table tree is built eagerly when the table model is constructed. Each row creates its
 * cells, and each cell converts its children into layout items through ModelConverter. Children
 * reach the layout context by walking up from cell to row to table. ScriptFontRun does all its
 * work in its constructor and exposes three parallel arrays of the same length: code points,
 * script classes and fonts.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Text;
using X = GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Rendering
{
    /// <summary>
    /// Mirrors one Word table as a tree of RowModel and CellModel objects, built completely inside
    /// the constructor.
    /// </summary>
    internal class TableModel : BlockItem, ILayoutItem
    {
        private readonly X.Table table;
        private readonly DocumentLayoutContext section;
        private readonly CellModel parentCell;
        private readonly List<RowModel> rows;
        public X.Table SourceTable => table;

        public DocumentLayoutContext Section => section;

        public CellModel ParentCell => parentCell;

        public List<RowModel> Rows => rows;

        /// <summary>
        /// Both colors hold default(Color) until a caller assigns them. Nothing in this class reads
        /// them.
        /// </summary>
        private System.Drawing.Color shadingColor;
        internal System.Drawing.Color ShadingColor { get => shadingColor; set => shadingColor = value; }
        private System.Drawing.Color borderColor;
        internal System.Drawing.Color BorderColor { get => borderColor; set => borderColor = value; }

        /// <summary>
        /// Chains to the other constructor, and that constructor builds every row and cell before
        /// parentCell is assigned. So ParentCell reads null while descendant rows and cells are
        /// being constructed, and is set only once that constructor has returned.
        /// </summary>
        internal TableModel(X.Table table, CellModel parentCell) : this(table, parentCell.Section) { this.parentCell = parentCell; }

        /// <summary>
        /// table and section are assigned before the row loop because each RowModel and CellModel
        /// reaches Section through OwnerTable while it is being built. Rows stays null until the
        /// loop finishes, and rows keep the source table's order.
        /// </summary>
        internal TableModel(X.Table table, DocumentLayoutContext section)
        {
            this.table = table;
            this.section = section;
            var rowResults = new List<RowModel>();
            foreach (var row in table.Rows)
            {
                rowResults.Add(new RowModel(row, this));
            }
            rows = rowResults;
        }
    }

    /// <summary>
    /// One table cell; it reaches the layout context through its row and table rather than storing
    /// it.
    /// </summary>
    internal class CellModel
    {
        private readonly X.Cell cell;
        private readonly RowModel parentRow;
        private readonly List<ILayoutItem> blocks;
        public X.Cell WordCell => cell;

        public DocumentLayoutContext Section => parentRow.Section;

        public TableModel OwnerTable => parentRow.OwnerTable;

        public RowModel ParentRow => parentRow;

        public List<ILayoutItem> Blocks => blocks;

        internal CellModel(X.Cell cell, RowModel parentRow)
        {
            this.cell = cell;
            this.parentRow = parentRow;
            // parentRow is assigned before conversion, so Section and OwnerTable already resolve
            // for any item that reads them while ModelConverter builds this cell's blocks.
            this.blocks = ModelConverter.GetLayoutItems(cell.Children, this);
        }
    }

    /// <summary>
    /// One table row, holding a CellModel for each source cell in order.
    /// </summary>
    internal class RowModel
    {
        private readonly X.Row row;
        private readonly TableModel ownerTable;
        private readonly List<CellModel> cells;
        public X.Row WordRow => row;

        public DocumentLayoutContext Section => ownerTable.Section;

        public TableModel OwnerTable => ownerTable;

        public List<CellModel> Cells => cells;

        internal RowModel(X.Row row, TableModel ownerTable)
        {
            this.row = row;
            // ownerTable must be set before the cell loop, since each new CellModel reaches
            // Section through it. Cells stays null until the loop ends.
            this.ownerTable = ownerTable;
            var cellResults = new List<CellModel>();
            {
                foreach (var cell in row.Cells)
                {
                    cellResults.Add(new CellModel(cell, this));
                }
            }
            cells = cellResults;
        }
    }

    /// <summary>
    /// Turns a run's text into Unicode code points, classifies each code point into a
    /// ScriptDirection and picks a font for it. Codepoints, Scripts and Fonts are parallel and each
    /// has Length entries.
    /// </summary>
    internal class ScriptFontRun : InlineItem
    {
        private readonly RunLayout run;
        public DocumentLayoutContext Section => run.Context;

        public ParagraphBox Style => run.Paragraph;

        public RunLayout Run => run;

        private readonly int[] codepoints;
        public int[] Codepoints => codepoints;

        private readonly int length;
        public int Length => length;

        private readonly ScriptDirection[] scripts;
        public ScriptDirection[] Scripts => scripts;

        private readonly Font[] charFonts;
        public Font[] Fonts => charFonts;

        internal ScriptFontRun(string text, RunLayout run, string prefix)
        {
            this.run = run;
            var font = run.RunFont;
            int numPrefix = 0;
            // Case is changed before the prefix is added, so the prefix keeps its own case. It
            // also happens before the counting pass, so any length change from upper-casing is
            // already counted.
            if (font.AllCaps || font.SmallCaps)
                text = text.ToUpper();

            if (prefix != null)
            {
                // numPrefix starts as a count of UTF-16 units and is reduced during the first pass
                // so it ends up counting code points, matching the indexes used later.
                numPrefix = prefix.Length;
                text = prefix + text;
            }

            var inputLength = text.Length;
            // cnt is the last valid index and guards every lookahead at text[i + 1].
            var cnt = inputLength - 1;
            var resultLength = inputLength;

            // The first pass only counts output slots. A surrogate pair takes one slot, a lone
            // surrogate takes none and CRLF takes one. For example "a\r\nb" has 4 units and gives
            // resultLength 3.
            for (int i = 0; i < inputLength; ++i)
            {
                int ch0 = text[i];

                // remove surrogates
                if (ch0 >= 0xD800 && ch0 <= 0xDFFF)
                {
                    --resultLength;
                    // A surrogate pair inside the prefix lowers numPrefix once for its two units,
                    // and a lone surrogate lowers it once because it is dropped.
                    if (i < numPrefix)
                        --numPrefix;
                    // Only a high surrogate followed by a low one skips the next unit. A high
                    // surrogate followed by anything else is dropped alone, and the next unit is
                    // examined on its own.
                    if (ch0 < 0xDC00 && i < cnt)
                    {
                        ch0 = text[i + 1];
                        if (ch0 >= 0xDC00 &&
                            ch0 <= 0xDFFF)
                            ++i;
                    }
                }
                else if (ch0 == '\r' && i < cnt && text[i + 1] == '\n')
                {
                    // collapse CRLF
                    --resultLength;
                    ++i;
                }
            }

            // The second pass must decide every case exactly as the first pass did, or k would end
            // before or run past the end of buf.
            var buf = new int[resultLength];
            this.length = resultLength;
            int k = 0;

            for (int i = 0; i < inputLength; ++i)
            {
                int ch0 = text[i];
                if (ch0 < 0xD800 || ch0 > 0xDFFF)
                {
                    // Make CR LF, CR, LF all to be LSEP (8232)
                    if (ch0 == '\n')
                    {
                        // A lone LF becomes one line separator.
                        buf[k] = 0x2028; // LSEP
                    }
                    else if (ch0 == '\r')
                    {
                        // A lone CR or a CR followed by LF also becomes a single line separator.
                        // The LF is skipped below.
                        buf[k] = 0x2028; // LSEP

                        // Is next LF?
                        if (i < cnt && text[i + 1] == '\n')
                            ++i;
                    }
                    else
                    {
                        buf[k] = ch0;
                    }
                    ++k;
                }
                else if (ch0 < 0xDC00 && i < (inputLength - 1))
                {
                    // Valid surrogate pair
                    var ch1 = text[i + 1];
                    // A lone high surrogate, or a high surrogate not followed by a low one, writes
                    // nothing and k does not advance, matching the first pass. Lone low surrogates
                    // fall through both branches and are dropped the same way.
                    if (ch1 >= 0xDC00 &&
                        ch1 <= 0xDFFF)
                    {
                        // See: http://www.unicode.org/faq/utf_bom.html
                        // 'Constructing UTF-16 Code Points from Surrogate Pairs'
                        buf[k] = ((ch0 << 10) +
                                  ch1 +
                                  (0x10000 -
                                   (0xD800 << 10) -
                                   0xDC00));
                        // Worked example: D83D followed by DE00 gives (0x3D << 10) + 0x200 +
                        // 0x10000 = 0xF400 + 0x200 + 0x10000 = 0x1F600.
                        ++k;
                        ++i;
                    }
                }
            }

            this.codepoints = buf;

            // There are four font slots (Latin, East Asia, complex script and other). Each is
            // resolved either to a theme font with its supplement map, or to a FontInfo entry
            // found by name.
            X.ThemeFont themeFontLatin = null;
            X.ThemeFont themeFontEastAsia = null;
            X.ThemeFont themeFontComplexScript = null;
            X.ThemeFont themeFontOther = null;
            IDictionary<string, string> supplementLatin = null;
            IDictionary<string, string> supplementEastAsia = null;
            IDictionary<string, string> supplementComplexScript = null;
            IDictionary<string, string> supplementOther = null;
            X.FontInfo fontInfoLatin = null;
            X.FontInfo fontInfoEastAsia = null;
            X.FontInfo fontInfoComplexScript = null;
            X.FontInfo fontInfoOther = null;

            DocumentLayoutContext context = Section;
            X.FontScheme fs = context.FontSet;
            X.FontInfoCollection fic = context.FontInfos;
            FontCollection fc = context.FontList;
            Font[] fonts = context.FallbackFonts;
            bool useMinorThemeLatin = true;
            string themeLatinName;
            X.ThemeFontType themeLatin;
            // When no direct font is given, the theme reference is resolved, and the slot falls
            // back to a plain name lookup only if neither a theme font nor a supplement was found.
            // Otherwise the name is looked up in the font info collection; if that collection is
            // null, the flag stays true and the name lookup is used.
            if (!font.TryGetLatinFont(out themeLatinName, out themeLatin))
            {
                // Theme font for Latin
                ModelConverter.SelectThemeFont(fs, themeLatin, ref themeFontLatin, ref supplementLatin);
                useMinorThemeLatin = themeFontLatin == null && supplementLatin == null;
            }
            else if (fic != null)
            {
                fontInfoLatin = fic.Find(themeLatinName);
                useMinorThemeLatin = fontInfoLatin == null;
            }

            bool useMinorThemeEastAsia = true;
            string themeEastAsiaName;
            X.ThemeFontType themeEastAsia;
            // The East Asia, complex script and other slots follow the same resolution as the
            // Latin slot.
            if (!font.TryGetEastAsiaFont(out themeEastAsiaName, out themeEastAsia))
            {
                ModelConverter.SelectThemeFont(fs, themeEastAsia, ref themeFontEastAsia, ref supplementEastAsia);
                useMinorThemeEastAsia = themeFontEastAsia == null && supplementEastAsia == null;
            }
            else if (fic != null)
            {
                fontInfoEastAsia = fic.Find(themeEastAsiaName);
                useMinorThemeEastAsia = fontInfoEastAsia == null;
            }

            bool useMinorThemeComplexScript = true;
            string themeComplexScriptName;
            X.ThemeFontType themeComplexScript;
            if (!font.TryGetComplexScriptFont(out themeComplexScriptName, out themeComplexScript))
            {
                ModelConverter.SelectThemeFont(fs, themeComplexScript, ref themeFontComplexScript, ref supplementComplexScript);
                useMinorThemeComplexScript = themeFontComplexScript == null && supplementComplexScript == null;
            }
            else if (fic != null)
            {
                fontInfoComplexScript = fic.Find(themeComplexScriptName);
                useMinorThemeComplexScript = fontInfoComplexScript == null;
            }

            var useMinorThemeOther = true;

            string themeOtherName;
            X.ThemeFontType themeOther;
            if (!font.TryGetOtherFont(out themeOtherName, out themeOther))
            {
                ModelConverter.SelectThemeFont(fs, themeOther, ref themeFontOther, ref supplementOther);
                useMinorThemeOther = themeFontOther == null && supplementOther == null;
            }
            else if (fic != null)
            {
                fontInfoOther = fic.Find(themeOtherName);
                useMinorThemeOther = fontInfoOther == null;
            }

            var hintType = font.HintType;
            // Either the Bidi or the RightToLeft flag makes the whole run right-to-left, which
            // later turns most classes into COMPLEX_SCRIPT.
            var rtl = font.Bidi || font.RightToLeft;

            var reallyUseAsiaSettings = false;
            var hintTypeEastAsia = false;
            var hintTypeComplexScript = false;

            // Only an East Asia hint enables the Asian rules. A locale starting with "zh"
            // additionally moves some accented letters and the 0x0100–0x02AF and 0x1E00–0x1EFF
            // ranges. A complex script font whose charset is ShiftJIS or Hangeul only affects the
            // 0x0100–0x02AF range.
            if (hintType == X.FontHintType.EastAsia)
            {
                reallyUseAsiaSettings = true;
                if (font.LocaleNameFarEast.StartsWith("zh"))
                    hintTypeEastAsia = true;
                if (fontInfoComplexScript != null)
                    hintTypeComplexScript = fontInfoComplexScript.CharSet == X.FontCharSet.ShiftJIS ||
                                            fontInfoComplexScript.CharSet == X.FontCharSet.Hangeul;
                else if (themeFontComplexScript != null)
                    hintTypeComplexScript = themeFontComplexScript.CharSet == X.FontCharSet.ShiftJIS ||
                                            themeFontComplexScript.CharSet == X.FontCharSet.Hangeul;
            }

            // These are indexed like buf, so entry i of each array describes the same code point.
            var states = new ScriptDirection[resultLength];
            var rs = new Font[resultLength];


            // Classification goes by code point range. Any range not matched below leaves the
            // state NONE, which is settled after the range checks.
            for (int i = 0; i < resultLength; ++i)
            {
                int code = buf[i];
                var state = ScriptDirection.NONE;

                // ASCII and the line separator produced above are WEAK.
                if (code < 0x80 ||
                    code == 0x2028)
                {
                    state = ScriptDirection.WEAK;
                }
                else if (code < 0x2000)
                {
                    if (code < 0x0500)
                    {
                        if (code < 0x02B0)
                        {
                            // 0x0100–0x02AF is Latin, moved to East Asia under the Asian hint when
                            // either the "zh" locale flag or the charset flag is set.
                            if (code >= 0x0100)
                            {
                                state = ScriptDirection.LATIN;
                                if (reallyUseAsiaSettings &&
                                    (hintTypeEastAsia || hintTypeComplexScript))
                                    state = ScriptDirection.EAST_ASIA;
                            }
                            else if (code >= 0x00A0)
                            {
                                // 0x00A0–0x00FF is Latin. Under the Asian hint the listed symbols
                                // become EAST_ASIA, and with the "zh" flag the listed accented
                                // vowels do as well. For example 0x00B0 moves with any Asian hint,
                                // while 0x00E9 moves only with "zh". Codes 0x80–0x9F stay NONE.
                                state = ScriptDirection.LATIN;
                                if (reallyUseAsiaSettings)
                                {
                                    switch (code)
                                    {
                                        case 0x00A1:
                                        case 0x00A4:
                                        case 0x00A7:
                                        case 0x00A8:
                                        case 0x00AA:
                                        case 0x00AD:
                                        case 0x00AF:
                                        case 0x00B0:
                                        case 0x00B1:
                                        case 0x00B2:
                                        case 0x00B3:
                                        case 0x00B4:
                                        case 0x00B6:
                                        case 0x00B7:
                                        case 0x00B8:
                                        case 0x00B9:
                                        case 0x00BA:
                                        case 0x00BC:
                                        case 0x00BD:
                                        case 0x00BE:
                                        case 0x00BF:
                                        case 0x00D7:
                                        case 0x00F7:
                                            state = ScriptDirection.EAST_ASIA;
                                            break;
                                    }

                                    if (state != ScriptDirection.EAST_ASIA && hintTypeEastAsia)
                                    {
                                        switch (code)
                                        {
                                            case 0x00E0:
                                            case 0x00E1:
                                            case 0x00E8:
                                            case 0x00E9:
                                            case 0x00EA:
                                            case 0x00EC:
                                            case 0x00ED:
                                            case 0x00F2:
                                            case 0x00F3:
                                            case 0x00F9:
                                            case 0x00FA:
                                            case 0x00FC:
                                                state = ScriptDirection.EAST_ASIA;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // 0x02B0–0x04FF follows the Asian hint alone.
                            state = reallyUseAsiaSettings ? ScriptDirection.EAST_ASIA : ScriptDirection.LATIN;
                        }
                    }
                    else if (code < 0x1200)
                    {
                        // 0x1100–0x11FF is East Asian and 0x0590–0x07BF is WEAK. The rest of
                        // 0x0500–0x11FF, and all of 0x1200–0x1DFF, stays NONE.
                        if (code >= 0x1100)
                            state = ScriptDirection.EAST_ASIA;
                        else if (code >= 0x0590 && code < 0x07C0)
                            state = ScriptDirection.WEAK;
                    }
                    else if (code >= 0x1E00)
                    {
                        // 0x1E00–0x1FFF is Latin, and its first 0x100 code points move to East
                        // Asia only under the Asian hint with the "zh" flag.
                        state = ScriptDirection.LATIN;
                        if (code < 0x1F00)
                        {
                            if (reallyUseAsiaSettings && hintTypeEastAsia)
                                state = ScriptDirection.EAST_ASIA;
                        }
                    }
                }
                else if (code < 0x0D7B0)
                {
                    // 0x2000–0x27BF follows the Asian hint. Above that, up to 0xD7AF, only the
                    // listed ranges and 0xAC00–0xD7AF become East Asian; everything else stays
                    // NONE.
                    if (code < 0x27C0)
                    {
                        state = reallyUseAsiaSettings ? ScriptDirection.EAST_ASIA : ScriptDirection.LATIN;
                    }
                    else if (code >= 0x0AC00 ||
                             (code >= 0x4E00 && code < 0x9FB0) ||
                             (code >= 0x3200 && code < 0x4DC0) ||
                             (code >= 0x0A000 && code < 0x0A4D0) ||
                             (code >= 0x2FF0 && code < 0x31A0) ||
                             (code >= 0x2E80 && code < 0x2FE0))
                    {
                        state = ScriptDirection.EAST_ASIA;
                    }
                }
                else if (code >= 0x010000)
                {
                    // Every supplementary code point, i.e. one decoded from a surrogate pair, is
                    // classed as East Asian.
                    state = ScriptDirection.EAST_ASIA;
                }
                else if (code < 0x0F900)
                {
                    // Within 0xD7B0–0xF8FF only 0xE000 and above is classified. Surrogate values
                    // never reach here because the decoding passes removed them.
                    if (code >= 0x0E000)
                        state = reallyUseAsiaSettings ? ScriptDirection.EAST_ASIA : ScriptDirection.LATIN;
                }
                else if (code < 0xFE00)
                {
                    // 0xF900–0xFAFF is East Asian, 0xFB00–0xFB1C follows the Asian hint and
                    // 0xFB1D–0xFDFF is WEAK.
                    if (code >= 0x0FB1D)
                    {
                        state = ScriptDirection.WEAK;
                    }
                    else if (code >= 0x0FB00)
                    {
                        state = reallyUseAsiaSettings ? ScriptDirection.EAST_ASIA : ScriptDirection.LATIN;
                    }
                    else
                    {
                        state = ScriptDirection.EAST_ASIA;
                    }
                }
                else if (code >= 0xFE70 && code < 0x0FEFF)
                {
                    // 0xFE70–0xFEFE is tested before the 0xFE30 range, but the two ranges do not
                    // overlap, so the order does not change the result.
                    state = ScriptDirection.WEAK;
                }
                else if (code >= 0x0FE30 && code < 0x0FE70 || code >= 0x0FF00 && code < 0x0FFF0)
                {
                    state = ScriptDirection.EAST_ASIA;
                }

                // In a right-to-left run every class becomes COMPLEX_SCRIPT except East Asian
                // under the Asian hint. This includes NONE, which then skips the hint fallback
                // below. For example 0x05D0 goes from WEAK to COMPLEX_SCRIPT.
                if (rtl && (state != ScriptDirection.EAST_ASIA || !reallyUseAsiaSettings))
                {
                    state = ScriptDirection.COMPLEX_SCRIPT;
                }
                else if (state == ScriptDirection.NONE)
                {
                    // Unclassified code points take their class from the hint type, defaulting to
                    // Latin.
                    if (hintType == X.FontHintType.EastAsia)
                    {
                        state = ScriptDirection.EAST_ASIA;
                    }
                    else if (hintType == X.FontHintType.ComplexScript)
                    {
                        state = ScriptDirection.COMPLEX_SCRIPT;
                    }
                    else
                    {
                        state = ScriptDirection.LATIN;
                    }
                }

                states[i] = state;

                var isBold = font.Bold;
                var isItalic = font.Italic;
                // Complex script code points use the bidi bold and italic settings instead of the
                // regular ones.
                if (state == ScriptDirection.COMPLEX_SCRIPT)
                {
                    isBold = font.BoldBi;
                    isItalic = font.ItalicBi;
                }

                // numPrefix is in code point units here, so this test lines up with buf indexes
                // even when the prefix contained surrogate pairs.
                if (i < numPrefix)
                {
                    isBold = true; // 箇条書の箇所はBoldにしておく
                    isItalic = false;
                }

                // Each class reads one resolved slot. If that slot found a theme font or FontInfo,
                // FindBestFont is used with the fallback fonts; otherwise the font is looked up by
                // the slot's name.
                Font r = null;
                switch (state)
                {
                    case ScriptDirection.WEAK:
                        if (!useMinorThemeLatin)
                            r = ModelConverter.FindBestFont(fc, fonts, fontInfoLatin, themeFontLatin, isBold, isItalic);
                        else
                            r = fc.FindFamilyName(themeLatinName, isBold, isItalic);
                        break;
                    case ScriptDirection.COMPLEX_SCRIPT:
                        if (!useMinorThemeEastAsia)
                            r = ModelConverter.FindBestFont(fc, fonts, fontInfoEastAsia, themeFontEastAsia, isBold, isItalic);
                        else
                            r = fc.FindFamilyName(themeEastAsiaName, isBold, isItalic);
                        break;
                    case ScriptDirection.EAST_ASIA:
                        if (!useMinorThemeComplexScript)
                            r = ModelConverter.FindBestFont(fc, fonts, fontInfoComplexScript, themeFontComplexScript, isBold, isItalic);
                        else
                            r = fc.FindFamilyName(themeComplexScriptName, isBold, isItalic);
                        break;
                    case ScriptDirection.LATIN:
                        if (!useMinorThemeOther)
                            r = ModelConverter.FindBestFont(fc, fonts, fontInfoOther, themeFontOther, isBold, isItalic);
                        else
                            r = fc.FindFamilyName(themeOtherName, isBold, isItalic);
                        break;
                }

                // Any lookup that returns null gets the collection's default font, so a Fonts
                // entry is null only if DefaultFont is null.
                rs[i] = r ?? fc.DefaultFont;
            }

            // All three arrays have resultLength entries, and Length was set to the same value
            // when buf was created.
            this.charFonts = rs;
            this.scripts = states;
        }
    }
}
