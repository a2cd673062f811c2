namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The part operations a cell format calls on its font, as on its other parts (alignment,
    /// border, fill; the model the first commit documents on CellProtection): Clear/aqe the
    /// default font with every part set, Normalize/aqd every part set, Compact/aqj and Trim mark
    /// set what differs from the default (flags are only added), IsEmpty every part set,
    /// Contains/Remove unset the parts equal to / differing from another font's, Add merges
    /// another font in, a compares values (with flags also the set parts).
    /// </summary>
    internal sealed partial class FontInfo2
    {
        private static readonly FontProperties[] Parts =
        {
            FontProperties.Name, FontProperties.Size, FontProperties.Bold, FontProperties.Italic,
            FontProperties.Underline, FontProperties.Strike, FontProperties.VertAlign, FontProperties.Shadow,
            FontProperties.Outline, FontProperties.Color, FontProperties.Scheme, FontProperties.Family,
            FontProperties.CharSet, FontProperties.Condense, FontProperties.Extend,
        };

        /// <summary>Whether the part holds the same value in both fonts.</summary>
        private bool SameValue(FontProperties part, FontInfo2 b)
        {
            switch (part)
            {
                case FontProperties.Name: return ncu == b.ncu;
                case FontProperties.Size: return r == b.r;
                case FontProperties.Bold: return h == b.h;
                case FontProperties.Italic: return i == b.i;
                case FontProperties.Underline: return j == b.j;
                case FontProperties.Strike: return k == b.k;
                case FontProperties.VertAlign: return l == b.l;
                case FontProperties.Shadow: return m == b.m;
                case FontProperties.Outline: return n == b.n;
                case FontProperties.Color: return ncs.Equals(b.ncs);
                case FontProperties.Scheme: return g == b.g;
                case FontProperties.Family: return ncv == b.ncv;
                case FontProperties.CharSet: return charSet == b.charSet;
                case FontProperties.Condense: return condense == b.condense;
                case FontProperties.Extend: return extend == b.extend;
            }
            return true;
        }

        /// <summary>Takes the part's value from b.</summary>
        private void TakeValue(FontProperties part, FontInfo2 b)
        {
            switch (part)
            {
                case FontProperties.Name: ncu = b.ncu; break;
                case FontProperties.Size: r = b.r; break;
                case FontProperties.Bold: h = b.h; break;
                case FontProperties.Italic: i = b.i; break;
                case FontProperties.Underline: j = b.j; break;
                case FontProperties.Strike: k = b.k; break;
                case FontProperties.VertAlign: l = b.l; break;
                case FontProperties.Shadow: m = b.m; break;
                case FontProperties.Outline: n = b.n; break;
                case FontProperties.Color: ncs = b.ncs; break;
                case FontProperties.Scheme: g = b.g; break;
                case FontProperties.Family: ncv = b.ncv; break;
                case FontProperties.CharSet: charSet = b.charSet; break;
                case FontProperties.Condense: condense = b.condense; break;
                case FontProperties.Extend: extend = b.extend; break;
            }
        }

        /// <summary>The default font: no name or size of its own, nothing on, no colour; every part set.</summary>
        public void Clear()
        {
            ncu = null;
            r = 0;
            h = i = k = m = n = false;
            j = UnderlineType.None;
            l = default(ScriptPosition);
            ncs = default(ThemeColor2);
            g = ThemeFont.None;
            ncv = 0;
            charSet = 0;
            condense = extend = false;
            ncr = FontProperties.All;
        }

        public void aqe() => Clear();

        public void Normalize()
        {
            ncr = FontProperties.All;
            ncs.Normalize();
        }

        public void aqd() => Normalize();

        /// <summary>Marks set what differs from the default font (flags are only added).</summary>
        public void Compact()
        {
            ncs.Compact();
            Trim();
        }

        public void aqj() => Compact();

        public void Trim()
        {
            FontInfo2 empty = new FontInfo2();
            empty.Clear();
            foreach (FontProperties part in Parts)
            {
                if (!SameValue(part, empty))
                    ncr |= part;
            }
        }

        public bool IsEmpty() => ncr == FontProperties.All;

        public bool Contains(FontInfo2 b) => Diff(b, false);

        public bool Remove(FontInfo2 b) => Diff(b, true);

        private bool Diff(FontInfo2 b, bool same)
        {
            var diff = new PartDiff((long)ncr, b == null ? 0 : (long)b.ncr, same);
            foreach (FontProperties part in Parts)
                diff.Part((long)part, b != null && SameValue(part, b));
            ncr = (FontProperties)diff.Flags;
            return diff.Changed;
        }

        /// <summary>Merges b in: with overwrite the parts b sets win; without, they fill in only the parts not set here.</summary>
        /// <summary>The theme font (Scheme) as the rich text writers name it.</summary>
        public ThemeFont ThemeFont { get => g; set => g = value; }

        /// <summary>Add under the letter the style sheet's font merge calls it by.</summary>
        public void aqg(FontInfo2 b, bool overwrite = true) => Add(b, overwrite);

        public void Add(FontInfo2 b, bool overwrite = true)
        {
            if (b == null)
                return;
            foreach (FontProperties part in Parts)
            {
                if ((b.ncr & part) == part && (overwrite || (ncr & part) == 0))
                {
                    TakeValue(part, b);
                    ncr |= part;
                }
            }
        }

        /// <summary>Equal values; with flags, equal set parts too.</summary>
        /// <summary>The comparison under the name the cell format compares its parts by (a).</summary>
        public bool Equals(FontInfo2 other, bool flags) => a(other, flags);

        public bool a(FontInfo2 b, bool flags)
        {
            if (b == null)
                return false;
            if (flags && ncr != b.ncr)
                return false;
            foreach (FontProperties part in Parts)
            {
                if (!SameValue(part, b))
                    return false;
            }
            return true;
        }
    }
}
