using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Text
{
    public partial class TextLayout
    {
        /// <summary>How an Arabic-script letter joins its neighbours.</summary>
        enum JoiningKind : byte
        {
            /// <summary>Joins neither neighbour.</summary>
            None,
            /// <summary>Joins the letter before it only (alef, dal, reh, waw...).</summary>
            Right,
            /// <summary>Joins both neighbours.</summary>
            Dual,
            /// <summary>A mark: skipped when neighbours are looked for.</summary>
            Transparent,
        }

        /// <summary>The right-joining letters of the Arabic blocks (the others are dual-joining).</summary>
        static readonly HashSet<int> s_rightJoining = new HashSet<int>
        {
            0x0622, 0x0623, 0x0624, 0x0625, 0x0627, 0x0629, 0x062F, 0x0630, 0x0631, 0x0632, 0x0648,
            0x0671, 0x0672, 0x0673, 0x0675, 0x0676, 0x0677, 0x0688, 0x0689, 0x068A, 0x068B, 0x068C,
            0x068D, 0x068E, 0x068F, 0x0690, 0x0691, 0x0692, 0x0693, 0x0694, 0x0695, 0x0696, 0x0697,
            0x0698, 0x0699, 0x06C0, 0x06C3, 0x06C4, 0x06C5, 0x06C6, 0x06C7, 0x06C8, 0x06C9, 0x06CA,
            0x06CB, 0x06CD, 0x06CF, 0x06D2, 0x06D3, 0x06D5, 0x06EE, 0x06EF, 0x0759, 0x075A, 0x075B,
            0x076B, 0x076C, 0x0771, 0x0773, 0x0774, 0x0778, 0x0779,
        };

        static JoiningKind GetJoiningKind(int cp)
        {
            bool arabic = cp >= 0x0600 && cp <= 0x06FF || cp >= 0x0750 && cp <= 0x077F || cp >= 0x08A0 && cp <= 0x08FF;
            if (!arabic)
                return cp == 0x200D ? JoiningKind.Dual : JoiningKind.None;
            var cat = CharUnicodeInfo.GetUnicodeCategory(cp);
            if (cat == UnicodeCategory.NonSpacingMark || cat == UnicodeCategory.EnclosingMark || cat == UnicodeCategory.Format)
                return cp == 0x0600 || cp == 0x0601 || cp == 0x0602 || cp == 0x0603 || cp == 0x0604 || cp == 0x0605 ? JoiningKind.None : JoiningKind.Transparent;
            if (cp == 0x0640)
                return JoiningKind.Dual; // tatweel
            if (cat != UnicodeCategory.OtherLetter)
                return JoiningKind.None;
            if (cp == 0x0621 || cp == 0x0674)
                return JoiningKind.None; // hamza
            return s_rightJoining.Contains(cp) ? JoiningKind.Right : JoiningKind.Dual;
        }

        /// <summary>
        /// Gives Arabic-script letters their positional forms (isolated, initial, medial, final)
        /// from the font's GSUB 'isol'/'init'/'medi'/'fina' substitutions, by how each letter joins
        /// the letters of the same font before and after it (marks between are skipped), and
        /// measures the new glyphs.
        /// </summary>
        void ApplyJoiningForms(List<Item> items)
        {
            int n = items.Count;
            JoiningKind[] kinds = null;
            for (int i = 0; i < n; i++)
            {
                var it = items[i];
                if (it.Object != null || it.CodePoint < 0x0600 || it.Format?.Tables?.GlyphSubstitution == null)
                    continue;
                if (kinds == null)
                {
                    kinds = new JoiningKind[n];
                    for (int k = 0; k < n; k++)
                        kinds[k] = items[k].Object != null ? JoiningKind.None : GetJoiningKind(items[k].CodePoint);
                }
                var kind = kinds[i];
                if (kind != JoiningKind.Dual && kind != JoiningKind.Right)
                    continue;
                int prev = i - 1;
                while (prev >= 0 && kinds[prev] == JoiningKind.Transparent)
                    prev--;
                int next = i + 1;
                while (next < n && kinds[next] == JoiningKind.Transparent)
                    next++;
                var tables = it.Format.Tables;
                // A letter joins the one before it when that one joins on both sides; the one
                // after it when this one does and that one joins at all.
                bool joinsBefore = prev >= 0 && kinds[prev] == JoiningKind.Dual && ReferenceEquals(items[prev].Format.Tables, tables);
                bool joinsAfter = kind == JoiningKind.Dual && next < n && (kinds[next] == JoiningKind.Dual || kinds[next] == JoiningKind.Right)
                    && ReferenceEquals(items[next].Format.Tables, tables);
                string feature = joinsBefore ? (joinsAfter ? "medi" : "fina") : (joinsAfter ? "init" : "isol");
                ushort glyph = tables.GlyphSubstitution.Substitute(feature, it.Glyph);
                if (glyph == it.Glyph)
                    continue;
                it.Glyph = glyph;
                it.AdvanceUnits = tables.GetGlyphWidth(glyph);
                var f = it.Format.Format;
                it.Advance = it.AdvanceUnits * it.Format.UnitsToSize * (f.HasCharWidthFactor ? f.CharWidthFactor : 1f) * f.GlyphAdvanceFactor + f.GlyphAdvanceOffset * Resolution / 72f;
            }
            if (kinds == null)
                return;
            // Required ligatures (lam with alef): the first letter takes the ligature glyph and
            // shows the second one's code point too; the second shows nothing.
            for (int i = 0; i + 1 < n; i++)
            {
                var a = items[i];
                var b = items[i + 1];
                if (a.Object != null || b.Object != null || a.Merged || a.CodePoint < 0x0600 || b.CodePoint < 0x0600
                    || !ReferenceEquals(a.Format, b.Format) || a.Format?.Tables?.GlyphSubstitution == null)
                    continue;
                var tables = a.Format.Tables;
                ushort ligature = tables.GlyphSubstitution.RequiredLigature(a.Glyph, b.Glyph);
                if (ligature == 0)
                    continue;
                var f = a.Format.Format;
                a.Glyph = ligature;
                a.AdvanceUnits = tables.GetGlyphWidth(ligature);
                a.Advance = a.AdvanceUnits * a.Format.UnitsToSize * (f.HasCharWidthFactor ? f.CharWidthFactor : 1f) * f.GlyphAdvanceFactor + f.GlyphAdvanceOffset * Resolution / 72f;
                a.ExtraCodePoints++;
                b.Merged = true;
                b.AdvanceUnits = 0;
                b.Advance = 0f;
                i++;
            }
        }
    }
}
