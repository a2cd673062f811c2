using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A cell format of the style sheet (an &lt;xf&gt; of cellXfs): indexes into the style sheet's
    /// tables (number format s, font nhj, fill nhk, border nhl), its own alignment (nhm) and
    /// protection (nhn), the named style it is based on (nho), the quote prefix (n), the cell
    /// control (t set, u its index), and for each part whether the cell format sets it itself
    /// rather than taking it from the named style (nhp number format, nhq font, nhr fill, k
    /// border, l alignment, m protection). p marks a freed slot of the table. A value: the style
    /// sheet copies a record, edits the copy and stores it back (b copies the alignment too).
    /// The readable names are the same fields.
    /// </summary>
    internal struct CellFormatRecord : IEquatable<CellFormatRecord>
    {
        public int s;

        public int nhj;

        public int nhk;

        public int nhl;

        public AlignmentInfo nhm;

        public CellProtection nhn;

        public int nho;

        public bool nhp;

        public bool nhq;

        public bool nhr;

        public bool k;

        public bool l;

        public bool m;

        public bool n;

        public bool t;

        public int u;

        public bool p;

        public int NumberFormatId { get => s; set => s = value; }

        public int NumberFormat { get => s; set => s = value; }

        public int FontId { get => nhj; set => nhj = value; }

        public int Font { get => nhj; set => nhj = value; }

        public int FillId { get => nhk; set => nhk = value; }

        public int Fill { get => nhk; set => nhk = value; }

        public int BorderId { get => nhl; set => nhl = value; }

        public int Border { get => nhl; set => nhl = value; }

        public AlignmentInfo Alignment { get => nhm; set => nhm = value; }

        public CellProtection Protection { get => nhn; set => nhn = value; }

        public int StyleXfId { get => nho; set => nho = value; }

        public bool ApplyNumberFormat { get => nhp; set => nhp = value; }

        public bool ApplyFont { get => nhq; set => nhq = value; }

        public bool ApplyFill { get => nhr; set => nhr = value; }

        public bool ApplyBorder { get => k; set => k = value; }

        public bool ApplyAlignment { get => l; set => l = value; }

        public bool ApplyProtection { get => m; set => m = value; }

        public bool QuotePrefix { get => n; set => n = value; }

        /// <summary>Whether the format has a cell control (a check box and the like), written as the format's complement.</summary>
        public bool HasComplement { get => t; set => t = value; }

        public int ComplementIndex { get => u; set => u = value; }

        /// <summary>The pivot button is not kept by this record.</summary>
        public bool PivotButton => false;

        /// <summary>
        /// The cell format 0 of a new style sheet: every index 0 (the first font, fill and border,
        /// the General number format, the Normal style), no alignment, no part of its own.
        /// </summary>
        public static CellFormatRecord a()
        {
            return default(CellFormatRecord);
        }

        public static CellFormatRecord CreateDefault() => a();

        /// <summary>A copy whose alignment is its own.</summary>
        public CellFormatRecord b()
        {
            CellFormatRecord copy = this;
            copy.nhm = nhm?.b();
            return copy;
        }

        /// <summary>The font index the record resolves to in the style sheet.</summary>
        public int d(StyleSheet sheet) => Clamp(nhj, sheet.Borders);

        /// <summary>The fill index the record resolves to in the style sheet.</summary>
        public int e(StyleSheet sheet) => Clamp(nhk, sheet.Fonts);

        /// <summary>The border index the record resolves to in the style sheet.</summary>
        public int f(StyleSheet sheet) => Clamp(nhl, sheet.CellStyles);

        private static int Clamp<T>(int index, T[] table)
        {
            return table == null || index < 0 || index >= table.Length ? 0 : index;
        }

        /// <summary>
        /// The whole cell format the record stands for: copies of its font, fill and border from
        /// the style sheet's tables, its alignment and protection, its number format's code, the
        /// quote prefix and the cell control, every part marked as set.
        /// </summary>
        public CellFormat4 c(StyleSheet sheet)
        {
            var format = new CellFormat4();
            if (sheet.Borders != null && sheet.Borders.Length > 0)
                format.Font = sheet.Borders[d(sheet)]?.Clone();
            if (sheet.Fonts != null && sheet.Fonts.Length > 0)
                format.Fill = sheet.Fonts[e(sheet)]?.Clone();
            if (sheet.CellStyles != null && sheet.CellStyles.Length > 0)
                format.Border = sheet.CellStyles[f(sheet)]?.b();
            format.Alignment = nhm?.b();
            format.Protection = nhn;
            if (sheet.Patterns != null && s >= 0 && s < sheet.Patterns.Length)
                format.FormatCode = sheet.Patterns[s].FormulaText;
            format.QuotePrefix = n;
            if (t && u >= 0)
                format.CellControl = sheet.GetCellControlType(u);
            format.appliedFlags = StyleParts.All;
            return format;
        }

        public CellFormat4 ToCellFormat(StyleSheet sheet) => c(sheet);

        public bool Equals(CellFormatRecord other)
        {
            return s == other.s && nhj == other.nhj && nhk == other.nhk && nhl == other.nhl && nho == other.nho
                && (nhm == null ? other.nhm == null : nhm.Equals(other.nhm)) && nhn.Equals(other.nhn)
                && nhp == other.nhp && nhq == other.nhq && nhr == other.nhr && k == other.k && l == other.l && m == other.m
                && n == other.n && t == other.t && (!t || u == other.u) && p == other.p;
        }

        public override bool Equals(object obj) => obj is CellFormatRecord other && Equals(other);

        public override int GetHashCode()
        {
            return HashCode.Combine(s, nhj, nhk, nhl, nho, nhm?.GetHashCode() ?? 0, n, t ? u : -1);
        }
    }

    /// <summary>
    /// A named style's format in the style sheet (an &lt;xf&gt; of cellStyleXfs): indexes into the
    /// style sheet's tables (font nhf, fill nhg, border nhh, number format o), its alignment (e) and
    /// protection (f), and which parts the style applies, in the file's order: g number format,
    /// h font, i fill, j border, k alignment, l protection (the cell formats based on the style
    /// take those parts from it: StyleSheet.ApplyCellRef, RemapCellFormats). A value like
    /// CellFormatRecord; b copies the alignment too. The readable names are the same fields.
    /// </summary>
    internal struct CellRefEntry : IEquatable<CellRefEntry>
    {
        public int nhf;

        public int nhg;

        public int nhh;

        public int o;

        public AlignmentInfo e;

        public CellProtection f;

        public bool g;

        public bool h;

        public bool i;

        public bool j;

        public bool k;

        public bool l;

        public bool QuotePrefix;

        public int FontId { get => nhf; set => nhf = value; }

        public int FillId { get => nhg; set => nhg = value; }

        public int BorderId { get => nhh; set => nhh = value; }

        public int NumberFormatId { get => o; set => o = value; }

        public AlignmentInfo Alignment { get => e; set => e = value; }

        public CellProtection Protection { get => f; set => f = value; }

        public bool ApplyNumberFormat { get => g; set => g = value; }

        public bool ApplyFont { get => h; set => h = value; }

        public bool ApplyFill { get => i; set => i = value; }

        public bool ApplyBorder { get => j; set => j = value; }

        public bool ApplyAlignment { get => k; set => k = value; }

        public bool ApplyProtection { get => l; set => l = value; }

        /// <summary>The pivot button is not kept by this record.</summary>
        public bool PivotButton => false;

        /// <summary>A copy whose alignment is its own.</summary>
        public CellRefEntry b()
        {
            CellRefEntry copy = this;
            copy.e = e?.b();
            return copy;
        }

        /// <summary>Whether the other entry is the same named style format.</summary>
        public bool d(CellRefEntry other) => Equals(other);

        /// <summary>
        /// The named style as a style state: copies of its font, fill and border from the style
        /// sheet's tables with their indexes, its alignment, protection and number format code,
        /// and the parts it applies.
        /// </summary>
        public CellFormatState a(StyleSheet sheet)
        {
            var format = new CellFormat4();
            var state = new CellFormatState { Format = format };
            if (sheet.Borders != null && nhf >= 0 && nhf < sheet.Borders.Length)
            {
                format.Font = sheet.Borders[nhf]?.Clone();
                state.FontIndex = nhf;
            }
            if (sheet.Fonts != null && nhg >= 0 && nhg < sheet.Fonts.Length)
            {
                format.Fill = sheet.Fonts[nhg]?.Clone();
                state.FillIndex = nhg;
            }
            if (sheet.CellStyles != null && nhh >= 0 && nhh < sheet.CellStyles.Length)
            {
                format.Border = sheet.CellStyles[nhh]?.b();
                state.BorderIndex = nhh;
            }
            format.Alignment = e?.b();
            format.Protection = f;
            if (sheet.Patterns != null && o >= 0 && o < sheet.Patterns.Length)
            {
                format.FormatCode = sheet.Patterns[o].FormulaText;
                state.FormatCodeText = format.FormatCode;
            }
            format.QuotePrefix = QuotePrefix;
            format.appliedFlags = StyleParts.All;
            state.IncludeFormatCode = g;
            state.IncludeFont = h;
            state.IncludeFill = i;
            state.IncludeBorder = j;
            state.IncludeAlignment = k;
            state.IncludeProtection = l;
            state.IncludeQuotePrefix = QuotePrefix;
            return state;
        }

        public bool Equals(CellRefEntry other)
        {
            return nhf == other.nhf && nhg == other.nhg && nhh == other.nhh && o == other.o
                && (e == null ? other.e == null : e.Equals(other.e)) && f.Equals(other.f)
                && g == other.g && h == other.h && i == other.i && j == other.j && k == other.k && l == other.l
                && QuotePrefix == other.QuotePrefix;
        }

        public override bool Equals(object obj) => obj is CellRefEntry other && Equals(other);

        public override int GetHashCode()
        {
            return HashCode.Combine(nhf, nhg, nhh, o, e?.GetHashCode() ?? 0, g, h, HashCode.Combine(i, j, k, l, QuotePrefix));
        }
    }
}
