using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A font of the workbook's style sheet (a &lt;font&gt; of the styles part): name, size,
    /// bold, italic, underline, strike, vertical alignment (super- and subscript), shadow,
    /// outline, condense, extend, colour, theme font (scheme), family and character set, and
    /// which of them the font sets (ncr, Flags, AppliedProperties). Fonts are kept in a table
    /// and looked up by value, so two fonts with the same values are equal; q marks a free entry
    /// of that table. The parts of the code read the values by name or by the letters the style
    /// sheet uses: ncu name, r size, h bold, i italic, j underline, k strike, l vertical
    /// alignment, m shadow, n outline, ncs colour, g scheme, ncv family.
    /// </summary>
    internal sealed partial class FontInfo2 : IEquatable<FontInfo2>
    {
        public string ncu;
        public double r;
        public bool h;
        public bool i;
        public UnderlineType j;
        public bool k;
        public ScriptPosition l;
        public bool m;
        public bool n;
        public ThemeColor2 ncs;
        public ThemeFont g;
        public int ncv;
        public FontProperties ncr;
        public bool q;

        private bool condense;
        private bool extend;
        private int charSet;

        public string Name { get { return this.ncu; } set { this.ncu = value; } }

        public string FontName { get { return this.ncu; } set { this.ncu = value; } }

        public double Size { get { return this.r; } set { this.r = value; } }

        public bool Bold { get { return this.h; } set { this.h = value; } }

        public bool Italic { get { return this.i; } set { this.i = value; } }

        public UnderlineType Underline { get { return this.j; } set { this.j = value; } }

        public bool Strike { get { return this.k; } set { this.k = value; } }

        public bool Strikethrough { get { return this.k; } set { this.k = value; } }

        public ScriptPosition VerticalAlignment { get { return this.l; } set { this.l = value; } }

        public bool Shadow { get { return this.m; } set { this.m = value; } }

        public bool Outline { get { return this.n; } set { this.n = value; } }

        public bool Condense { get { return this.condense; } set { this.condense = value; } }

        public bool Extend { get { return this.extend; } set { this.extend = value; } }

        public ThemeColor2 Color { get { return this.ncs; } set { this.ncs = value; } }

        public ThemeFont Scheme { get { return this.g; } set { this.g = value; } }

        public int Family { get { return this.ncv; } set { this.ncv = value; } }

        public int CharSet { get { return this.charSet; } set { this.charSet = value; } }

        public int Charset { get { return this.charSet; } set { this.charSet = value; } }

        /// <summary>The properties the font sets (the others come from the style it is laid over).</summary>
        public FontProperties Flags { get { return this.ncr; } set { this.ncr = value; } }

        public FontProperties AppliedProperties { get { return this.ncr; } set { this.ncr = value; } }

        /// <summary>Which values the font sets, as the cell view model names them (StyleFlags: None, Size, Color, All).</summary>
        public FontProperties nqj { get { return this.ncr; } set { this.ncr = value; } }

        public bool IsBold { get { return this.h; } }

        public bool IsItalic { get { return this.i; } }

        public bool IsStrikethrough { get { return this.k; } }

        public bool IsShadow { get { return this.m; } }

        public bool IsOutline { get { return this.n; } }

        public bool IsCondensed { get { return this.condense; } }

        public bool IsExtended { get { return this.extend; } }

        // The names another version of the code reads the same fields by (joined with FontFormat).
        public string nqm { get { return this.ncu; } set { this.ncu = value; } }

        public ref ThemeColor2 nqk => ref this.ncs;

        public int nqn { get { return this.ncv; } set { this.ncv = value; } }

        public int f { get { return this.charSet; } set { this.charSet = value; } }

        public string Font { get { return this.ncu; } set { this.ncu = value; } }

        public double FontSize { get { return this.r; } set { this.r = value; } }

        public ThemeColor2 FontColor { get { return this.ncs; } set { this.ncs = value; } }

        public int FontCharSet { get { return this.charSet; } set { this.charSet = value; } }

        public int FontFamilyId { get { return this.ncv; } set { this.ncv = value; } }

        public ThemeFont FontScheme { get { return this.g; } set { this.g = value; } }

        public ScriptPosition VertAlign { get { return this.l; } set { this.l = value; } }

        public FontProperties RPrProperties { get { return this.ncr; } set { this.ncr = value; } }

        public FontProperties Armed { get { return this.ncr; } set { this.ncr = value; } }

        public FontInfo2 Clone()
        {
            return (FontInfo2)this.MemberwiseClone();
        }

        public bool Equals(FontInfo2 other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return this.ncu == other.ncu && this.r.Equals(other.r) && this.h == other.h && this.i == other.i
                && this.j == other.j && this.k == other.k && this.l == other.l && this.m == other.m && this.n == other.n
                && this.condense == other.condense && this.extend == other.extend && this.ncs.Equals(other.ncs)
                && this.g == other.g && this.ncv == other.ncv && this.charSet == other.charSet && this.ncr == other.ncr
                && this.q == other.q;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as FontInfo2);
        }

        public override int GetHashCode()
        {
            HashCode hash = new HashCode();
            hash.Add(this.ncu);
            hash.Add(this.r);
            hash.Add(this.h);
            hash.Add(this.i);
            hash.Add(this.j);
            hash.Add(this.k);
            hash.Add(this.l);
            hash.Add(this.m);
            hash.Add(this.n);
            hash.Add(this.condense);
            hash.Add(this.extend);
            hash.Add(this.ncs);
            hash.Add(this.g);
            hash.Add(this.ncv);
            hash.Add(this.charSet);
            hash.Add(this.ncr);
            hash.Add(this.q);
            return hash.ToHashCode();
        }
    }
}
