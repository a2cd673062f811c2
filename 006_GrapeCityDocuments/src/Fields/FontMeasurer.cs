/*
 * Turns a run's text into an array of Unicode code points, then picks a script class and a
 * concrete font for each one. The constructor prepends an optional label and uppercases the text
 * for caps formatting. It then counts code points in one pass and fills them in a second. Next it
 * resolves four font slots from the Word font, through either the theme or the context's font
 * infos, and classifies each code point by range, East Asian hint and direction to pick a slot.
 * The results are three arrays of equal length, all indexed by code point. ResolveFonts repeats
 * these steps for a bare LayoutContext and Word font, with no label, and returns only the code
 * points and fonts.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    // TextContent with font settings
    internal class FontMeasurer : RunPart
    {
        /// <summary>
        /// These are the UTF-16 surrogate bounds. HighSurrogateEnd is an exclusive bound equal to
        /// LowSurrogateStart, and LowSurrogateEnd is inclusive, so the whole block tested below is
        /// 0xD800–0xDFFF.
        /// </summary>
        private const int HighSurrogateStart = 0xD800;
        private const int HighSurrogateEnd = 0xDC00;
        private const int LowSurrogateStart = 0xDC00;
        private const int LowSurrogateEnd = 0xDFFF;
        /// <summary>
        /// Folds the standard decode (high - 0xD800) * 0x400 + (low - 0xDC00) + 0x10000 into (high
        /// &lt;&lt; 10) + low - 0x35FDC00. For example, D800 DC00 gives 0x3600000 + 0xDC00 -
        /// 0x35FDC00 = 0x10000, and D83D DE00 gives 0x361D200 - 0x35FDC00 = 0x1F600.
        /// </summary>
        private const int SurrogateOffset = 0x35FDC00;
        /// <summary>
        /// U+2028 line separator. Every lone '\n', every lone '\r' and every CRLF pair becomes this
        /// single code point, and the classifier puts it in the same class as ASCII.
        /// </summary>
        private const int NewLine = 0x2028;

        private readonly RunLayout runLayout;

        /// <summary>
        /// FontSet, Context and Style all read through the run given to the constructor. FontSet
        /// supplies the theme, font infos, font collection and fallback fonts used to resolve
        /// fonts.
        /// </summary>
        public LayoutContext FontSet { get { return runLayout.Context; } }

        public ParagraphLayout Context { get { return runLayout.Paragraph; } }

        public RunLayout Style { get { return runLayout; } }

        /// <summary>
        /// Holds one entry per code point after surrogate pairs are joined, lone surrogates dropped
        /// and line breaks mapped to NewLine. ScriptClasses and Fonts use the same indexing.
        /// </summary>
        private readonly int[] codePoints;

        public int[] CodePoints { get { return codePoints; } }

        /// <summary>
        /// Always equals codePoints.Length, because the array is allocated with exactly this count.
        /// </summary>
        private readonly int codePointCount;
        public int CodePointCount { get { return codePointCount; } }

        private readonly ParagraphDirection[] scriptClasses;
        public ParagraphDirection[] ScriptClasses { get { return scriptClasses; } }

        private readonly Text.Font[] itemFonts;
        public Text.Font[] Fonts { get { return itemFonts; } }


        /// <summary>
        /// Requires text to be non-null, since ToUpper and Length are called on it. The label may
        /// be null. A label is prepended after uppercasing, so it keeps its own case, and its code
        /// points always get a bold, non-italic font.
        /// </summary>
        internal FontMeasurer(string text, RunLayout run, string label)
        {
            runLayout = run;

            var font = run.Font;

            // Tracks the label's length in code points so the font loop can recognise label
            // entries purely by index.
            int labelLength = 0;
            // String.ToUpper with no argument uses the current culture, so the resulting
            // characters, and therefore the fonts picked, can depend on it.
            if (font.AllCaps || font.SmallCaps)
                text = text.ToUpper();
            if (label != null)
            {
                labelLength = label.Length;
                text = label + text;
            }
            int length = text.Length;

            // remove surrogates

            int lastIndex = length - 1;

            // Starts at the UTF-16 length and is decremented for every char that will not yield
            // its own code point. A valid surrogate pair counts once, a lone surrogate not at all,
            // and a CRLF once. For example, "a\r\nb" (4 chars) gives 3.
            int len2 = length;

            for (int pos = 0; pos < length; pos++)
            {
                int ch = text[pos];

                if ((ch >= HighSurrogateStart && ch <= LowSurrogateEnd))
                {
                    len2--;

                    // A surrogate inside the label shortens the label by one code point, keeping
                    // labelLength in step with the code point indices used later.
                    if (pos < labelLength)
                        labelLength--;

                    // For a high surrogate followed by a valid low one, the low char is skipped so
                    // the pair is not counted twice. A lone low surrogate just falls through after
                    // the decrement.
                    if (ch < LowSurrogateStart)
                    {
                        if (pos < lastIndex)
                        {
                            ch = text[pos + 1];
                            if (ch >= LowSurrogateStart && ch <= LowSurrogateEnd)
                            {
                                pos++;
                            }
                        }
                    }
                }
                else if (ch == '\r')
                {
                    // A CRLF collapses to one entry, while a lone '\r' still counts as one.
                    if ((pos < lastIndex && text[pos + 1] == '\n'))
                    {
                        len2--;
                        pos++;
                    }
                }
            }

            // Sized from the first pass, so the second pass below must follow exactly the same
            // rules. Any mismatch either overruns the array with an IndexOutOfRangeException or
            // leaves trailing zero entries.
            var points = new int[len2];

            codePointCount = len2;

            int count = 0;

            for (int i = 0; i < length; i++)
            {
                int cp = text[i];

                // Only chars outside the whole surrogate block are copied or mapped here.
                // Surrogates are handled in the branch below or dropped.
                if (cp < HighSurrogateStart || cp > LowSurrogateEnd)
                {
                    if (cp == '\n')
                    {
                        points[count] = NewLine;
                    }
                    else if (cp == '\r')
                    {
                        // assume word always has '\n' after '\r'
                        points[count] = NewLine;

                        // Skips the '\n' of a CRLF so the pair yields the single NewLine written
                        // above, matching the first pass.
                        if (i < lastIndex)
                        {
                            if (text[i + 1] == '\n')
                            {
                                i++;
                            }
                        }
                    }
                    else
                        points[count] = cp;

                    count++;
                }
                else if (cp < HighSurrogateEnd)
                {
                    // Joins a high surrogate with a following low one. A high surrogate at the end
                    // or before a non-low char adds nothing, and a lone low surrogate matches
                    // neither branch, so both are dropped as the first pass counted them.
                    if (i < length - 1)
                    {
                        int lowSurr = text[i + 1];
                        if (lowSurr >= LowSurrogateStart && lowSurr <= LowSurrogateEnd)
                        {
                            points[count] = ((cp) << 10) + lowSurr - SurrogateOffset;
                            count++;
                            i++;
                        }
                    }
                }
            }

            codePoints = points;

            // Reads the font tables from the run's layout context. They are read once here and
            // shared by every code point in the loop below.
            LayoutContext layoutContext = this.FontSet;

            // Each slot is filled either from the theme (a ThemeFont plus a name dictionary) or
            // from a named FontInfo. In the switch below, the ascii slot serves class b, the
            // eastAsia slot class d, the bidi slot class e and the complex slot class c.
            ThemeFont majorAsciiFont = null;
            ThemeFont majorEastAsiaFont = null;
            ThemeFont majorBidiFont = null;
            ThemeFont majorComplexFont = null;
            IDictionary<string, string> majorOtherFonts = null;
            IDictionary<string, string> majorEastAsiaOtherFonts = null;
            IDictionary<string, string> majorBidiOtherFonts = null;
            IDictionary<string, string> majorComplexOtherFonts = null;

            FontInfo majorAsciiFontInfo = null;
            FontInfo majorEastAsiaFontInfo = null;
            FontInfo majorBidiFontInfo = null;
            FontInfo majorComplexFontInfo = null;

            FontScheme theme = layoutContext.ao;
            FontInfoCollection fontInfos = layoutContext.ap;
            FontCollection fonts = layoutContext.aq;
            Text.Font[] fallbackFonts = layoutContext.@as;

            // Stays true when neither the theme nor the font infos supplied anything. In that case
            // the slot is looked up by family name only.
            bool noAsciiInfo = true;

            // When c returns false, its out type is resolved against the theme through
            // ColorConverter.b. When it returns true, the out name is looked up in the font infos.
            // If there are no font infos, the flag stays true and the name is used directly.
            if (!font.c(out string majorAsciiFontName, out var majorAsciiType))
            {
                ColorConverter.b(theme, majorAsciiType, ref majorAsciiFont, ref majorOtherFonts);
                noAsciiInfo = majorAsciiFont == null && majorOtherFonts == null;
            }
            else if (fontInfos != null)
            {
                majorAsciiFontInfo = fontInfos.Find(majorAsciiFontName);
                noAsciiInfo = majorAsciiFontInfo == null;
            }


            bool noEastAsiaInfo = true;

            // Same resolution as above, for the slot filled through e and used by class d.
            if (!font.e(out var majorEastAsiaFontName, out var majorEastAsiaType))
            {
                ColorConverter.b(theme, majorEastAsiaType, ref majorEastAsiaFont, ref majorEastAsiaOtherFonts);
                noEastAsiaInfo = majorEastAsiaFont == null && majorEastAsiaOtherFonts == null;
            }
            else if (fontInfos != null)
            {
                majorEastAsiaFontInfo = fontInfos.Find(majorEastAsiaFontName);
                noEastAsiaInfo = majorEastAsiaFontInfo == null;
            }


            bool noBidiInfo = true;

            // Same resolution, for the slot filled through f and used by class e. This slot's
            // charset also drives eastAsiaGB2312 below.
            if (!font.f(out var majorBidiFontName, out var majorBidiType))
            {
                ColorConverter.b(theme, majorBidiType, ref majorBidiFont, ref majorBidiOtherFonts);
                noBidiInfo = majorBidiFont == null && majorBidiOtherFonts == null;
            }
            else if (fontInfos != null)
            {
                majorBidiFontInfo = fontInfos.Find(majorBidiFontName);
                noBidiInfo = majorBidiFontInfo == null;
            }


            bool noComplexInfo = true;

            // Same resolution, for the slot filled through d and used by class c.
            if (!font.d(out var majorComplexFontName, out var majorComplexType))
            {
                ColorConverter.b(theme, majorComplexType, ref majorComplexFont, ref majorComplexOtherFonts);
                noComplexInfo = majorComplexFont == null && majorComplexOtherFonts == null;
            }
            else if (fontInfos != null)
            {
                majorComplexFontInfo = fontInfos.Find(majorComplexFontName);
                noComplexInfo = majorComplexFontInfo == null;
            }



            var hintType = font.HintType;

            // Either property turns on the right-to-left override applied after classification.
            bool rtl = font.Bidi || font.RightToLeft;

            bool eastAsiaHint = false;
            bool eastAsiaZh = false;
            bool eastAsiaGB2312 = false;

            // The three East Asian flags can only become true under the EastAsia hint, so with any
            // other hint every hint-dependent branch below takes its non-East-Asian choice.
            if (hintType == FontHintType.EastAsia)
            {
                eastAsiaHint = true;
                // Assumes LocaleNameFarEast is non-null under this hint, since StartsWith is
                // called on it directly.
                if (font.LocaleNameFarEast.StartsWith("zh"))
                    eastAsiaZh = true;

                // Prefers the FontInfo's charset over the theme font's. With neither present, the
                // flag stays false.
                if (majorBidiFontInfo != null)
                    eastAsiaGB2312 = majorBidiFontInfo.CharSet == FontCharSet.GB2312 || majorBidiFontInfo.CharSet == FontCharSet.Big5;
                else if (majorBidiFont != null)
                    eastAsiaGB2312 = majorBidiFont.CharSet == FontCharSet.GB2312 || majorBidiFont.CharSet == FontCharSet.Big5;
            }


            var itemScript = new ParagraphDirection[len2];
            var itemFont = new Text.Font[len2];

            for (int index = 0; index < len2; index++)
            {
                int codePoint = points[index];

                // The value a marks a code point that no range test claims. It is replaced from
                // hintType after the after label, so it never reaches the font switch.
                ParagraphDirection script = ParagraphDirection.a;

                // ASCII and the mapped line breaks always fall in class b, unless the
                // right-to-left override below changes them.
                if (codePoint < 128 || codePoint == NewLine)
                {
                    script = ParagraphDirection.b;
                    goto after;
                }
                else if (codePoint < 0x2000)
                {
                    // Covers 0x80–0x1FFF with nested range tests. Each leaf either assigns a class
                    // or leaves a and jumps to after.
                    if (codePoint < 0x500)
                    {
                        if (codePoint < 0x2b0)
                        {
                            // Handles 0x100–0x2AF, which become c, or e when the hint is EastAsia
                            // and either the locale starts with zh or the slot charset is GB2312
                            // or Big5. The non-short-circuit & and | give the same result as &&
                            // and || here.
                            if (codePoint >= 0x100)
                            {
                                script = ParagraphDirection.c;

                                if (eastAsiaHint & (eastAsiaZh | eastAsiaGB2312))
                                    script = ParagraphDirection.e;
                                goto after;
                            }
                            else if (codePoint < 0xa0)
                            {
                                goto after;
                            }
                            else
                            {
                                // Handles 0xA0–0xFF, which default to c. Under the EastAsia hint,
                                // a fixed set of nine code points, then 0xB0–0xBF except 181 and
                                // 187, then, for zh locales only, twelve more code points become
                                // e.
                                script = ParagraphDirection.c;
                                if (eastAsiaHint)
                                {
                                    switch (codePoint)
                                    {
                                        case 161:
                                        case 164:
                                        case 167:
                                        case 168:
                                        case 170:
                                        case 173:
                                        case 175:
                                        case 215:
                                        case 247:
                                            script = ParagraphDirection.e;
                                            goto after;
                                        default:
                                            break;
                                    }

                                    // Clearing the low four bits matches exactly 0xB0–0xBF. For
                                    // example, 0xB7 & 0xFFFFFFF0 = 0xB0, while 0xC0 stays 0xC0.
                                    if ((codePoint & 0xfffffff0) == 0xb0 && codePoint != 181 && codePoint != 187)
                                    {
                                        script = ParagraphDirection.e;
                                        goto after;
                                    }
                                    else
                                    {
                                        // Code points outside this list keep c even for zh
                                        // locales, because the default case also jumps to after.
                                        if (eastAsiaZh)
                                        {
                                            switch (codePoint)
                                            {
                                                case 224:
                                                case 225:
                                                case 232:
                                                case 233:
                                                case 234:
                                                case 236:
                                                case 237:
                                                case 242:
                                                case 243:
                                                case 249:
                                                case 250:
                                                case 252:
                                                    script = ParagraphDirection.e;
                                                    goto after;
                                                default:
                                                    goto after;
                                            }
                                        }
                                    }
                                }
                                goto after;
                            }
                        }
                        else if (eastAsiaHint)
                        {
                            script = ParagraphDirection.e;
                        }
                        else
                        {
                            script = ParagraphDirection.c;
                        }
                        goto after;
                    }
                    else if (codePoint < 0x1200)
                    {
                        // 500 - 1200
                        if (codePoint >= 0x1100)
                        {
                            // Korean - hangul jamo
                            script = ParagraphDirection.e;
                            goto after;
                        }
                        else if (codePoint >= 0x0590 && codePoint < 0x07c0)
                        {
                            // hebrew & arabic
                            script = ParagraphDirection.b;
                            goto after;
                        }
                        else
                        {
                            // others - use default font for script.
                            goto after;
                        }
                    }
                    else if (codePoint >= 0x1e00)
                    {
                        // 1e00 - 1fff
                        script = ParagraphDirection.c;
                        // Only 0x1E00–0x1EFF can switch to e, and only when the EastAsia hint and
                        // a zh locale are both present. 0x1F00–0x1FFF always stays c.
                        if (codePoint < 0x1f00 && eastAsiaHint && eastAsiaZh)
                        {
                            script = ParagraphDirection.e;
                        }
                        goto after;
                    }
                    else
                    {
                        // others - use default font for script.
                        goto after;
                    }
                }
                else if (codePoint < 0xd7b0)
                {
                    // 0x2000–0x27BF is decided by the hint alone.
                    if (codePoint < 0x27c0)
                    {
                        script = eastAsiaHint ? ParagraphDirection.e : ParagraphDirection.c;
                        goto after;
                    }
                    else if (codePoint >= 0xac00 || (codePoint >= 0x4e00 && codePoint < 0x9fb0) ||
                        (codePoint >= 0x3200 && codePoint < 0x4dc0) || (codePoint >= 0xa000 && codePoint < 0xa4d0) ||
                        (codePoint >= 0x2ff0 && codePoint < 0x31a0) || (codePoint >= 0x2e80 && codePoint < 0x2fe0))
                    {
                        // hangul syllables, cjk ideographs & ext A,
                        // cjk radicals supplement, kangxi radicals,
                        // cjk symbols & punctuation, kana, yi
                        script = ParagraphDirection.e;
                        goto after;
                    }
                }
                else if (codePoint >= 0x10000)
                {
                    // supplementary planes
                    script = ParagraphDirection.e;
                    goto after;
                }
                else if (codePoint < 0xf900)
                {
                    if (codePoint >= 0xe000)
                    {
                        // private use area
                        script = eastAsiaHint ? ParagraphDirection.e : ParagraphDirection.c;
                        goto after;
                    }
                }
                else if (codePoint < 0xfe00)
                {
                    if (codePoint >= 0xfb1d)
                    {
                        // hebrew & arabic presentation forms
                        script = ParagraphDirection.b;
                        goto after;
                    }
                    else if (codePoint >= 0xfb00)
                    {
                        script = eastAsiaHint ? ParagraphDirection.e : ParagraphDirection.c;
                        goto after;
                    }
                    else
                    {
                        script = ParagraphDirection.e;
                        goto after;
                    }
                }
                else if (codePoint >= 0xfe70 && codePoint < 0xfeff)
                {
                    // arabic
                    script = ParagraphDirection.b;
                    goto after;
                }
                else if (codePoint >= 0xfe30 && codePoint < 0xfe70 ||
                    codePoint >= 0xff00 && codePoint < 0xfff0)
                {
                    // cjk compatibility forms, half/full width forms
                    script = ParagraphDirection.e;
                    goto after;
                }

                after:;

                // Under right-to-left, every code point becomes d except e-class code points when
                // the EastAsia hint is set. For example, 'A' in a right-to-left run with no
                // EastAsia hint ends up d and uses BoldBi and ItalicBi.
                if (rtl)
                {
                    if (script != ParagraphDirection.e || !eastAsiaHint)
                    {
                        script = ParagraphDirection.d;
                        goto getfonts;
                    }
                }

                // Resolves unclaimed code points from the hint. For example, 0x85 becomes d under
                // ComplexScript and c under the default hint.
                if (script == ParagraphDirection.a)
                {
                    if (hintType == FontHintType.EastAsia)
                        script = ParagraphDirection.e;
                    else if (hintType == FontHintType.ComplexScript)
                        script = ParagraphDirection.d;
                    else
                        script = ParagraphDirection.c;
                }

                // Reached either straight from the right-to-left override or after the hint
                // fallback, so script is always one of b, c, d or e here and the switch always
                // hits a case.
                getfonts:;

                itemScript[index] = script;

                bool bold = font.Bold;
                bool italic = font.Italic;

                // Class d takes its weight and slant from the Bi properties instead of Bold and
                // Italic.
                if (script == ParagraphDirection.d)
                {
                    bold = font.BoldBi;
                    italic = font.ItalicBi;
                }

                // Checked after the class-based choice, so label characters are bold and upright
                // whatever their class or the run's formatting.
                if (index < labelLength) // label
                {
                    bold = true;
                    italic = false;
                }

                Text.Font itemWordFont = null;

                switch (script)
                {
                    case ParagraphDirection.b:
                        if (!noAsciiInfo)
                        {
                            // With theme or info data for the slot, ColorConverter.d receives the
                            // collection, the fallback fonts, and whichever of the FontInfo and
                            // ThemeFont were set; only one of them is set by the resolution above.
                            itemWordFont = ColorConverter.d(fonts, fallbackFonts, majorAsciiFontInfo, majorAsciiFont, bold, italic);
                        }
                        else
                            itemWordFont = fonts.FindFamilyName(majorAsciiFontName, bold, italic);
                        // Without slot data, the lookup uses only the family name that c reported,
                        // plus the computed bold and italic.
                        break;
                    case ParagraphDirection.d:
                        if (!noEastAsiaInfo)
                        {
                            itemWordFont = ColorConverter.d(fonts, fallbackFonts, majorEastAsiaFontInfo, majorEastAsiaFont, bold, italic);
                        }
                        else
                            itemWordFont = fonts.FindFamilyName(majorEastAsiaFontName, bold, italic);
                        break;
                    case ParagraphDirection.e:
                        if (!noBidiInfo)
                        {
                            itemWordFont = ColorConverter.d(fonts, fallbackFonts, majorBidiFontInfo, majorBidiFont, bold, italic);
                        }
                        else
                            itemWordFont = fonts.FindFamilyName(majorBidiFontName, bold, italic);
                        break;
                    case ParagraphDirection.c:
                        if (!noComplexInfo)
                        {
                            itemWordFont = ColorConverter.d(fonts, fallbackFonts, majorComplexFontInfo, majorComplexFont, bold, italic);
                        }
                        else
                            itemWordFont = fonts.FindFamilyName(majorComplexFontName, bold, italic);
                        break;
                }

                // A null result from either lookup falls back to the collection's DefaultFont.
                itemFont[index] = itemWordFont ?? fonts.DefaultFont;
            }

            // The arrays are published only after every entry is filled.
            itemFonts = itemFont;
            scriptClasses = itemScript;
        }

        /// <summary>
        /// Runs the same code point and font pipeline as the constructor for callers that have only
        /// a context and a Word font. It takes no label and forces no bold, keeps no script
        /// classes, and returns through out parameters two arrays of equal length. The text must be
        /// non-null.
        /// </summary>
        internal static void ResolveFonts(LayoutContext context, Word.Font font, string text, out int[] codePoints, out Text.Font[] itemFonts)
        {
            if (font.AllCaps || font.SmallCaps)
                text = text.ToUpper();
            int length = text.Length;

            // remove surrogates

            int lastIndex = length - 1;

            // Counted exactly as in the constructor: a valid pair counts once, a lone surrogate
            // not at all, and a CRLF once.
            int len2 = length;

            for (int i = 0; i < length; i++)
            {
                int cp = text[i];

                if ((cp >= HighSurrogateStart && cp <= LowSurrogateEnd))
                {
                    len2--;

                    if (cp < LowSurrogateStart)
                    {
                        if (i < lastIndex)
                        {
                            cp = text[i + 1];
                            if (cp >= LowSurrogateStart && cp <= LowSurrogateEnd)
                            {
                                i++;
                            }
                        }
                    }
                }
                else if (cp == '\r')
                {
                    if ((i < lastIndex && text[i + 1] == '\n'))
                    {
                        len2--;
                        i++;
                    }
                }
            }

            var surrogateToFull = new int[len2];
            // The out array is the same instance filled below, so it is complete only when the
            // method returns.
            codePoints = surrogateToFull;

            int count = 0;

            // This fill must mirror the counting loop above, or count overruns the array or leaves
            // trailing zeros.
            for (int i = 0; i < length; i++)
            {
                int cp = text[i];

                if (cp < HighSurrogateStart || cp > LowSurrogateEnd)
                {
                    if (cp == '\n')
                    {
                        surrogateToFull[count] = NewLine;
                    }
                    else if (cp == '\r')
                    {
                        // assume word always has '\n' after '\r'
                        surrogateToFull[count] = NewLine;

                        if (i < lastIndex)
                        {
                            if (text[i + 1] == '\n')
                            {
                                i++;
                            }
                        }
                    }
                    else
                        surrogateToFull[count] = cp;

                    count++;
                }
                else if (cp < HighSurrogateEnd)
                {
                    if (i < length - 1)
                    {
                        int lowSurr = text[i + 1];
                        if (lowSurr >= LowSurrogateStart && lowSurr <= LowSurrogateEnd)
                        {
                            // Decoded with the same folded formula, so D800 DC00 becomes 0x10000.
                            surrogateToFull[count] = ((cp) << 10) + lowSurr - SurrogateOffset;
                            count++;
                            i++;
                        }
                    }
                }
            }

            LayoutContext layoutContext = context;

            ThemeFont majorAsciiFont = null;
            ThemeFont majorEastAsiaFont = null;
            ThemeFont majorBidiFont = null;
            ThemeFont majorComplexFont = null;
            IDictionary<string, string> majorOtherFonts = null;
            IDictionary<string, string> majorEastAsiaOtherFonts = null;
            IDictionary<string, string> majorBidiOtherFonts = null;
            IDictionary<string, string> majorComplexOtherFonts = null;

            FontInfo majorAsciiFontInfo = null;
            FontInfo majorEastAsiaFontInfo = null;
            FontInfo majorBidiFontInfo = null;
            FontInfo majorComplexFontInfo = null;

            // The context is read directly here, rather than through a run as in the constructor.
            FontScheme theme = layoutContext.ao;
            FontInfoCollection fontInfos = layoutContext.ap;
            FontCollection fonts = layoutContext.aq;
            Text.Font[] fallbackFonts = layoutContext.@as;

            bool noAsciiInfo = true;

            // When c returns false, the slot comes from the theme. Otherwise it comes from the
            // font info named by c, if font infos exist.
            if (!font.c(out string majorAsciiFontName, out var majorAsciiType))
            {
                ColorConverter.b(theme, majorAsciiType, ref majorAsciiFont, ref majorOtherFonts);
                noAsciiInfo = majorAsciiFont == null && majorOtherFonts == null;
            }
            else if (fontInfos != null)
            {
                majorAsciiFontInfo = fontInfos.Find(majorAsciiFontName);
                noAsciiInfo = majorAsciiFontInfo == null;
            }


            bool noEastAsiaInfo = true;

            if (!font.e(out var majorEastAsiaFontName, out var majorEastAsiaType))
            {
                ColorConverter.b(theme, majorEastAsiaType, ref majorEastAsiaFont, ref majorEastAsiaOtherFonts);
                noEastAsiaInfo = majorEastAsiaFont == null && majorEastAsiaOtherFonts == null;
            }
            else if (fontInfos != null)
            {
                majorEastAsiaFontInfo = fontInfos.Find(majorEastAsiaFontName);
                noEastAsiaInfo = majorEastAsiaFontInfo == null;
            }


            bool noBidiInfo = true;

            if (!font.f(out var majorBidiFontName, out var majorBidiType))
            {
                ColorConverter.b(theme, majorBidiType, ref majorBidiFont, ref majorBidiOtherFonts);
                noBidiInfo = majorBidiFont == null && majorBidiOtherFonts == null;
            }
            else if (fontInfos != null)
            {
                majorBidiFontInfo = fontInfos.Find(majorBidiFontName);
                noBidiInfo = majorBidiFontInfo == null;
            }


            bool noComplexInfo = true;

            if (!font.d(out var majorComplexFontName, out var majorComplexType))
            {
                ColorConverter.b(theme, majorComplexType, ref majorComplexFont, ref majorComplexOtherFonts);
                noComplexInfo = majorComplexFont == null && majorComplexOtherFonts == null;
            }
            else if (fontInfos != null)
            {
                majorComplexFontInfo = fontInfos.Find(majorComplexFontName);
                noComplexInfo = majorComplexFontInfo == null;
            }



            // Hint, direction and East Asian flags are derived exactly as in the constructor.
            var hintType = font.HintType;

            bool rtl = font.Bidi || font.RightToLeft;

            bool eastAsiaHint = false;
            bool eastAsiaZh = false;
            bool eastAsiaGB2312 = false;

            if (hintType == FontHintType.EastAsia)
            {
                eastAsiaHint = true;
                if (font.LocaleNameFarEast.StartsWith("zh"))
                    eastAsiaZh = true;

                if (majorBidiFontInfo != null)
                    eastAsiaGB2312 = majorBidiFontInfo.CharSet == FontCharSet.GB2312 || majorBidiFontInfo.CharSet == FontCharSet.Big5;
                else if (majorBidiFont != null)
                    eastAsiaGB2312 = majorBidiFont.CharSet == FontCharSet.GB2312 || majorBidiFont.CharSet == FontCharSet.Big5;
            }

            // Sized to the code point count, with one font per code point.
            itemFonts = new Text.Font[len2];

            for (int index = 0; index < len2; index++)
            {
                int codePoint = surrogateToFull[index];

                ParagraphDirection script = ParagraphDirection.a;

                // The classification from here to getfonts matches the constructor's branch for
                // branch, so a change to one copy must be made in the other to keep both producing
                // the same fonts.
                if (codePoint < 128 || codePoint == NewLine)
                {
                    script = ParagraphDirection.b;
                    goto after;
                }
                else if (codePoint < 0x2000)
                {
                    if (codePoint < 0x500)
                    {
                        if (codePoint < 0x2b0)
                        {
                            if (codePoint >= 0x100)
                            {
                                script = ParagraphDirection.c;

                                if (eastAsiaHint & (eastAsiaZh | eastAsiaGB2312))
                                    script = ParagraphDirection.e;
                                goto after;
                            }
                            else if (codePoint < 0xa0)
                            {
                                goto after;
                            }
                            else
                            {
                                script = ParagraphDirection.c;
                                if (eastAsiaHint)
                                {
                                    switch (codePoint)
                                    {
                                        case 161:
                                        case 164:
                                        case 167:
                                        case 168:
                                        case 170:
                                        case 173:
                                        case 175:
                                        case 215:
                                        case 247:
                                            script = ParagraphDirection.e;
                                            goto after;
                                        default:
                                            break;
                                    }

                                    // Matches 0xB0–0xBF except 181 and 187, as in the constructor.
                                    if ((codePoint & 0xfffffff0) == 0xb0 && codePoint != 181 && codePoint != 187)
                                    {
                                        script = ParagraphDirection.e;
                                        goto after;
                                    }
                                    else
                                    {
                                        if (eastAsiaZh)
                                        {
                                            switch (codePoint)
                                            {
                                                case 224:
                                                case 225:
                                                case 232:
                                                case 233:
                                                case 234:
                                                case 236:
                                                case 237:
                                                case 242:
                                                case 243:
                                                case 249:
                                                case 250:
                                                case 252:
                                                    script = ParagraphDirection.e;
                                                    goto after;
                                                default:
                                                    goto after;
                                            }
                                        }
                                    }
                                }
                                goto after;
                            }
                        }
                        else if (eastAsiaHint)
                        {
                            script = ParagraphDirection.e;
                        }
                        else
                        {
                            script = ParagraphDirection.c;
                        }
                        goto after;
                    }
                    else if (codePoint < 0x1200)
                    {
                        // 500 - 1200
                        if (codePoint >= 0x1100)
                        {
                            // Korean - hangul jamo
                            script = ParagraphDirection.e;
                            goto after;
                        }
                        else if (codePoint >= 0x0590 && codePoint < 0x07c0)
                        {
                            // hebrew & arabic
                            script = ParagraphDirection.b;
                            goto after;
                        }
                        else
                        {
                            // others - use default font for script.
                            goto after;
                        }
                    }
                    else if (codePoint >= 0x1e00)
                    {
                        // 1e00 - 1fff
                        script = ParagraphDirection.c;
                        if (codePoint < 0x1f00 && eastAsiaHint && eastAsiaZh)
                        {
                            script = ParagraphDirection.e;
                        }
                        goto after;
                    }
                    else
                    {
                        // others - use default font for script.
                        goto after;
                    }
                }
                else if (codePoint < 0xd7b0)
                {
                    if (codePoint < 0x27c0)
                    {
                        script = eastAsiaHint ? ParagraphDirection.e : ParagraphDirection.c;
                        goto after;
                    }
                    else if (codePoint >= 0xac00 || (codePoint >= 0x4e00 && codePoint < 0x9fb0) ||
                        (codePoint >= 0x3200 && codePoint < 0x4dc0) || (codePoint >= 0xa000 && codePoint < 0xa4d0) ||
                        (codePoint >= 0x2ff0 && codePoint < 0x31a0) || (codePoint >= 0x2e80 && codePoint < 0x2fe0))
                    {
                        // hangul syllables, cjk ideographs & ext A,
                        // cjk radicals supplement, kangxi radicals,
                        // cjk symbols & punctuation, kana, yi
                        script = ParagraphDirection.e;
                        goto after;
                    }
                }
                else if (codePoint >= 0x10000)
                {
                    // supplementary planes
                    script = ParagraphDirection.e;
                    goto after;
                }
                else if (codePoint < 0xf900)
                {
                    if (codePoint >= 0xe000)
                    {
                        // private use area
                        script = eastAsiaHint ? ParagraphDirection.e : ParagraphDirection.c;
                        goto after;
                    }
                }
                else if (codePoint < 0xfe00)
                {
                    if (codePoint >= 0xfb1d)
                    {
                        // hebrew & arabic presentation forms
                        script = ParagraphDirection.b;
                        goto after;
                    }
                    else if (codePoint >= 0xfb00)
                    {
                        script = eastAsiaHint ? ParagraphDirection.e : ParagraphDirection.c;
                        goto after;
                    }
                    else
                    {
                        script = ParagraphDirection.e;
                        goto after;
                    }
                }
                else if (codePoint >= 0xfe70 && codePoint < 0xfeff)
                {
                    // arabic
                    script = ParagraphDirection.b;
                    goto after;
                }
                else if (codePoint >= 0xfe30 && codePoint < 0xfe70 ||
                    codePoint >= 0xff00 && codePoint < 0xfff0)
                {
                    // cjk compatibility forms, half/full width forms
                    script = ParagraphDirection.e;
                    goto after;
                }

                after:;

                // The same right-to-left override applies: everything becomes d unless it is e
                // with the EastAsia hint.
                if (rtl)
                {
                    if (script != ParagraphDirection.e || !eastAsiaHint)
                    {
                        script = ParagraphDirection.d;
                        goto getfonts;
                    }
                }

                // The value a left by the range tests is resolved from hintType, so the switch
                // always hits a case.
                if (script == ParagraphDirection.a)
                {
                    if (hintType == FontHintType.EastAsia)
                        script = ParagraphDirection.e;
                    else if (hintType == FontHintType.ComplexScript)
                        script = ParagraphDirection.d;
                    else
                        script = ParagraphDirection.c;
                }

                getfonts:;


                // Unlike the constructor, there is no label here, so only the class-based bold and
                // italic choice applies.
                bool bold = font.Bold;
                bool italic = font.Italic;

                if (script == ParagraphDirection.d)
                {
                    bold = font.BoldBi;
                    italic = font.ItalicBi;
                }

                Text.Font itemWordFont = null;

                // Uses the same slot-to-class mapping as the constructor: ascii to b, eastAsia to
                // d, bidi to e and complex to c.
                switch (script)
                {
                    case ParagraphDirection.b:
                        if (!noAsciiInfo)
                        {
                            itemWordFont = ColorConverter.d(fonts, fallbackFonts, majorAsciiFontInfo, majorAsciiFont, bold, italic);
                        }
                        else
                            itemWordFont = fonts.FindFamilyName(majorAsciiFontName, bold, italic);
                        break;
                    case ParagraphDirection.d:
                        if (!noEastAsiaInfo)
                        {
                            itemWordFont = ColorConverter.d(fonts, fallbackFonts, majorEastAsiaFontInfo, majorEastAsiaFont, bold, italic);
                        }
                        else
                            itemWordFont = fonts.FindFamilyName(majorEastAsiaFontName, bold, italic);
                        break;
                    case ParagraphDirection.e:
                        if (!noBidiInfo)
                        {
                            itemWordFont = ColorConverter.d(fonts, fallbackFonts, majorBidiFontInfo, majorBidiFont, bold, italic);
                        }
                        else
                            itemWordFont = fonts.FindFamilyName(majorBidiFontName, bold, italic);
                        break;
                    case ParagraphDirection.c:
                        if (!noComplexInfo)
                        {
                            itemWordFont = ColorConverter.d(fonts, fallbackFonts, majorComplexFontInfo, majorComplexFont, bold, italic);
                        }
                        else
                            itemWordFont = fonts.FindFamilyName(majorComplexFontName, bold, italic);
                        break;
                }

                // A failed lookup falls back to DefaultFont, as in the constructor.
                itemFonts[index] = itemWordFont ?? fonts.DefaultFont;
            }
        }
    }
}
