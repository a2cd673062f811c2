using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Text
{
    public partial class TextLayout
    {
        /// <summary>
        /// The bidirectional type of a code point, from its script and general category: Hebrew
        /// and the other right-to-left scripts are R, Arabic script AL, ASCII and other decimal
        /// digits EN (Arabic-Indic digits AN), marks NSM, spaces WS, tabs S, other letters L and
        /// everything else ON. (The first commit's full Unicode tables are not in this build.)
        /// </summary>
        internal static BidiClass GetBidiClass(int cp)
        {
            if (cp == '\t' || cp == 0x1F || cp == 0x0B) return BidiClass.S;
            if (cp == '\n' || cp == '\r' || cp == 0x1C || cp == 0x1D || cp == 0x1E || cp == 0x85 || cp == 0x2029) return BidiClass.B;
            if (cp == 0x200E) return BidiClass.L;
            if (cp == 0x200F) return BidiClass.R;
            if (cp == 0x061C) return BidiClass.AL;
            if (cp >= 0x0660 && cp <= 0x0669 || cp >= 0x066B && cp <= 0x066C || cp >= 0x0600 && cp <= 0x0605) return BidiClass.AN;
            if (cp >= 0x06F0 && cp <= 0x06F9) return BidiClass.EN;
            if (cp < 0x10000 && (cp == '+' || cp == '-' || cp == 0x207A || cp == 0x207B || cp == 0x2212)) return BidiClass.ES;
            if (cp == '#' || cp == '$' || cp == '%' || cp >= 0xA2 && cp <= 0xA5 || cp == 0xB0 || cp == 0xB1 || cp >= 0x20A0 && cp <= 0x20CF || cp == 0x2030 || cp == 0x2031) return BidiClass.ET;
            if (cp == ',' || cp == '.' || cp == '/' || cp == ':' || cp == 0xA0 || cp == 0x060C || cp == 0x202F || cp == 0x2044) return BidiClass.CS;
            UnicodeCategory cat;
            try { cat = CharUnicodeInfo.GetUnicodeCategory(cp); }
            catch (ArgumentOutOfRangeException) { return BidiClass.ON; }
            bool rtlBlock = cp >= 0x0590 && cp <= 0x05FF || cp >= 0x07C0 && cp <= 0x085F || cp >= 0xFB1D && cp <= 0xFB4F
                || cp >= 0x10800 && cp <= 0x10FFF || cp >= 0x1E800 && cp <= 0x1EDFF;
            bool arabicBlock = cp >= 0x0600 && cp <= 0x07BF || cp >= 0x0860 && cp <= 0x08FF || cp >= 0xFB50 && cp <= 0xFDFF
                || cp >= 0xFE70 && cp <= 0xFEFF || cp >= 0x1EE00 && cp <= 0x1EEFF;
            switch (cat)
            {
                case UnicodeCategory.NonSpacingMark:
                case UnicodeCategory.EnclosingMark:
                    return BidiClass.NSM;
                case UnicodeCategory.Format:
                    return BidiClass.BN;
                case UnicodeCategory.SpaceSeparator:
                    return BidiClass.WS;
                case UnicodeCategory.LineSeparator:
                    return BidiClass.WS;
                case UnicodeCategory.ParagraphSeparator:
                    return BidiClass.B;
                case UnicodeCategory.DecimalDigitNumber:
                    return arabicBlock ? BidiClass.AN : BidiClass.EN;
                case UnicodeCategory.UppercaseLetter:
                case UnicodeCategory.LowercaseLetter:
                case UnicodeCategory.TitlecaseLetter:
                case UnicodeCategory.ModifierLetter:
                case UnicodeCategory.OtherLetter:
                case UnicodeCategory.SpacingCombiningMark:
                case UnicodeCategory.LetterNumber:
                    return arabicBlock ? BidiClass.AL : rtlBlock ? BidiClass.R : BidiClass.L;
                case UnicodeCategory.PrivateUse:
                    return BidiClass.L;
                default:
                    return arabicBlock ? BidiClass.AL : rtlBlock ? BidiClass.R : BidiClass.ON;
            }
        }

        /// <summary>The code point a glyph shows mirrored in right-to-left text (brackets and the like), or the code point itself.</summary>
        internal static int GetMirroredCodePoint(int cp)
        {
            switch (cp)
            {
                case '(': return ')';
                case ')': return '(';
                case '[': return ']';
                case ']': return '[';
                case '{': return '}';
                case '}': return '{';
                case '<': return '>';
                case '>': return '<';
                case 0xAB: return 0xBB;
                case 0xBB: return 0xAB;
                case 0x2039: return 0x203A;
                case 0x203A: return 0x2039;
                case 0x2264: return 0x2265;
                case 0x2265: return 0x2264;
                default: return cp;
            }
        }

        /// <summary>
        /// Gives each item its embedding level (UAX #9, simplified: no explicit embeddings or
        /// isolates): the paragraph level is 1 in a <see cref="RightToLeft"/> layout, else 0;
        /// strong types take the level of their direction, numbers go one or two levels up in
        /// right-to-left context, neutrals between two runs of one direction take it and others
        /// the paragraph's level, marks follow the code point before them. Glyphs of code points
        /// that mirror are remapped on odd levels. Returns true when some level is not 0.
        /// </summary>
        bool ResolveBidiLevels(List<Item> items)
        {
            bool any = false;
            int start = 0;
            while (start < items.Count)
            {
                int end = start;
                while (end < items.Count && !IsLineBreak(items[end].CodePoint) && items[end].CodePoint != '\r')
                    end++;
                any |= ResolveParagraphLevels(items, start, end);
                if (end < items.Count)
                    items[end].Level = (byte)(RightToLeft ? 1 : 0);
                start = end + 1;
            }
            return any;
        }

        bool ResolveParagraphLevels(List<Item> items, int start, int end)
        {
            byte p = (byte)(RightToLeft ? 1 : 0);
            int n = end - start;
            if (n <= 0)
                return p != 0;
            var types = new BidiClass[n];
            bool hasRtl = p != 0;
            for (int i = 0; i < n; i++)
            {
                var it = items[start + i];
                var t = it.Object != null ? BidiClass.ON : GetBidiClass(it.CodePoint);
                types[i] = t;
                if (t == BidiClass.R || t == BidiClass.AL || t == BidiClass.AN)
                    hasRtl = true;
            }
            if (!hasRtl)
            {
                for (int i = 0; i < n; i++)
                    items[start + i].Level = 0;
                return false;
            }
            BidiClass sos = p == 0 ? BidiClass.L : BidiClass.R;
            // W1: marks take the type before them.
            for (int i = 0; i < n; i++)
                if (types[i] == BidiClass.NSM)
                    types[i] = i == 0 ? sos : types[i - 1];
            // W2: European numbers after Arabic letters are Arabic numbers; W3: AL is R.
            BidiClass lastStrong = sos;
            for (int i = 0; i < n; i++)
            {
                var t = types[i];
                if (t == BidiClass.L || t == BidiClass.R || t == BidiClass.AL)
                    lastStrong = t;
                else if (t == BidiClass.EN && lastStrong == BidiClass.AL)
                    types[i] = BidiClass.AN;
            }
            for (int i = 0; i < n; i++)
                if (types[i] == BidiClass.AL)
                    types[i] = BidiClass.R;
            // W4: one separator between two numbers of a kind joins them.
            for (int i = 1; i + 1 < n; i++)
            {
                if (types[i] == BidiClass.ES && types[i - 1] == BidiClass.EN && types[i + 1] == BidiClass.EN)
                    types[i] = BidiClass.EN;
                else if (types[i] == BidiClass.CS && types[i - 1] == types[i + 1] && (types[i - 1] == BidiClass.EN || types[i - 1] == BidiClass.AN))
                    types[i] = types[i - 1];
            }
            // W5: terminators next to European numbers are numbers too.
            for (int i = 0; i < n; i++)
            {
                if (types[i] != BidiClass.ET)
                    continue;
                int j = i;
                while (j < n && types[j] == BidiClass.ET)
                    j++;
                bool touches = (i > 0 && types[i - 1] == BidiClass.EN) || (j < n && types[j] == BidiClass.EN);
                for (int k = i; k < j; k++)
                    types[k] = touches ? BidiClass.EN : BidiClass.ON;
                i = j - 1;
            }
            // W6: leftover separators and terminators are neutral; W7: European numbers after L are L.
            lastStrong = sos;
            for (int i = 0; i < n; i++)
            {
                var t = types[i];
                if (t == BidiClass.ES || t == BidiClass.ET || t == BidiClass.CS || t == BidiClass.BN)
                    types[i] = t = BidiClass.ON;
                if (t == BidiClass.L || t == BidiClass.R)
                    lastStrong = t;
                else if (t == BidiClass.EN && lastStrong == BidiClass.L)
                    types[i] = BidiClass.L;
            }
            // N1/N2: a run of neutrals between the same direction takes it, else the paragraph's.
            for (int i = 0; i < n; i++)
            {
                if (!IsNeutral(types[i]))
                    continue;
                int j = i;
                while (j < n && IsNeutral(types[j]))
                    j++;
                var before = i == 0 ? sos : StrongDirection(types[i - 1]);
                var after = j == n ? sos : StrongDirection(types[j]);
                var t = before == after ? before : (p == 0 ? BidiClass.L : BidiClass.R);
                for (int k = i; k < j; k++)
                    types[k] = t;
                i = j - 1;
            }
            // I1/I2: the levels.
            for (int i = 0; i < n; i++)
            {
                var t = types[i];
                byte level;
                if (p == 0)
                    level = (byte)(t == BidiClass.R ? 1 : t == BidiClass.AN || t == BidiClass.EN ? 2 : 0);
                else
                    level = (byte)(t == BidiClass.L || t == BidiClass.EN || t == BidiClass.AN ? 2 : 1);
                var it = items[start + i];
                it.Level = level;
                if ((level & 1) != 0 && it.Object == null && it.Format?.Tables != null)
                {
                    int m = GetMirroredCodePoint(it.CodePoint);
                    if (m != it.CodePoint)
                    {
                        ushort g = it.Format.Tables.MapChar(m);
                        if (g != 0)
                            it.Glyph = g;
                    }
                }
            }
            return true;
        }

        static bool IsNeutral(BidiClass t) => t == BidiClass.ON || t == BidiClass.WS || t == BidiClass.S || t == BidiClass.B;

        static BidiClass StrongDirection(BidiClass t) => t == BidiClass.L ? BidiClass.L : BidiClass.R;

        /// <summary>
        /// The visual order of the items [start, end) of a line (UAX #9 L1, L2): whitespace at the
        /// line's end goes to the paragraph's level, then each run at a level or higher is
        /// reversed, from the highest level down to the lowest odd one. Null when the line reads
        /// left to right as it is.
        /// </summary>
        int[] VisualOrder(List<Item> items, int start, int end)
        {
            byte p = (byte)(RightToLeft ? 1 : 0);
            int n = end - start;
            if (n <= 0)
                return null;
            var levels = new byte[n];
            byte max = 0, minOdd = byte.MaxValue;
            for (int i = n - 1, trailing = 1; i >= 0; i--)
            {
                var it = items[start + i];
                if (trailing != 0 && (it.IsSpace || it.IsTab))
                    levels[i] = p;
                else
                {
                    trailing = 0;
                    levels[i] = it.Level;
                }
                if (it.IsTab)
                    levels[i] = p;
            }
            for (int i = 0; i < n; i++)
            {
                max = Math.Max(max, levels[i]);
                if ((levels[i] & 1) != 0)
                    minOdd = Math.Min(minOdd, levels[i]);
            }
            if (max == 0)
                return null;
            if (minOdd == byte.MaxValue)
                minOdd = (byte)(max - 1 | 1);
            var order = new int[n];
            for (int i = 0; i < n; i++)
                order[i] = start + i;
            for (int level = max; level >= minOdd && level > 0; level--)
            {
                for (int i = 0; i < n; i++)
                {
                    if (levels[order[i] - start] < level)
                        continue;
                    int j = i;
                    while (j < n && levels[order[j] - start] >= level)
                        j++;
                    Array.Reverse(order, i, j - i);
                    i = j;
                }
            }
            return order;
        }

        /// <summary>The level an item shows at in its line (see <see cref="VisualOrder"/>).</summary>
        byte DisplayLevel(List<Item> items, int index, int end)
        {
            var it = items[index];
            if (it.IsTab)
                return (byte)(RightToLeft ? 1 : 0);
            for (int i = index; i < end; i++)
                if (!items[i].IsSpace && !items[i].IsTab)
                    return it.Level;
            return (byte)(RightToLeft ? 1 : 0);
        }
    }
}
