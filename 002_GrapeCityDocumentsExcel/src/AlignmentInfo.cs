using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The alignment of a cell format (an &lt;alignment&gt; of the styles part): horizontal (nau)
    /// and vertical (nav) alignment, indent (naw), wrap (nax), shrink to fit (f), text rotation
    /// (g, degrees 0..180 with 255 for vertical text), reading order, last-line justification and
    /// relative indent, and which of them are set (nat). The readable names are the same fields.
    /// </summary>
    internal sealed class AlignmentInfo : IEquatable<AlignmentInfo>
    {
        public AlignmentProperties nat;

        public HorizontalAlignment nau;

        public VerticalAlignment nav = VerticalAlignment.Bottom;

        public int naw;

        public bool nax;

        public bool f;

        public double g;

        private ReadingOrder readingOrder;

        private bool justifyLastLine;

        private int relativeIndent;

        public AlignmentProperties Flags { get => nat; set => nat = value; }

        /// <summary>nat, nau and nav under the letters the pivot layout and the sheet's style model use.</summary>
        public AlignmentProperties nok { get => nat; set => nat = value; }

        public HorizontalAlignment nol { get => nau; set => nau = value; }

        public VerticalAlignment nom { get => nav; set => nav = value; }

        public AlignmentProperties AppliedProperties { get => nat; set => nat = value; }

        public HorizontalAlignment Horizontal { get => nau; set => nau = value; }

        public HorizontalAlignment HorizontalAlign { get => nau; set => nau = value; }

        public VerticalAlignment Vertical { get => nav; set => nav = value; }

        public VerticalAlignment VerticalAlign { get => nav; set => nav = value; }

        public int Indent { get => naw; set => naw = value; }

        public bool WrapText { get => nax; set => nax = value; }

        public bool ShrinkToFit { get => f; set => f = value; }

        public double TextRotation { get => g; set => g = value; }

        public double Rotation { get => g; set => g = value; }

        public ReadingOrder ReadingOrder { get => readingOrder; set => readingOrder = value; }

        /// <summary>
        /// The parts after the rotation under the letters the page renderers use, in the order
        /// they are kept: h the reading order, i justify-last-line, j the relative indent; and
        /// non/noo the indent and the wrap switch of the nok/nol/nom letter set.
        /// </summary>
        public ReadingOrder h { get => readingOrder; set => readingOrder = value; }

        public bool i { get => justifyLastLine; set => justifyLastLine = value; }

        public int j { get => relativeIndent; set => relativeIndent = value; }

        public int non { get => naw; set => naw = value; }

        /// <summary>The horizontal and vertical alignment and the set parts under the JSON sheet reader's names.</summary>
        public HorizontalAlignment HorizontalAlignment { get => nau; set => nau = value; }

        public VerticalAlignment VerticalAlignment { get => nav; set => nav = value; }

        public AlignmentProperties SetFlags { get => nat; set => nat = value; }

        public bool noo { get => nax; set => nax = value; }

        public bool JustifyLastLine { get => justifyLastLine; set => justifyLastLine = value; }

        public int RelativeIndent { get => relativeIndent; set => relativeIndent = value; }

        /// <summary>A copy.</summary>
        public AlignmentInfo b()
        {
            return (AlignmentInfo)MemberwiseClone();
        }

        public AlignmentInfo Clone() => b();

        /// <summary>The default alignment (general, bottom, no wrap, no rotation), every part set.</summary>
        public void Clear()
        {
            nau = HorizontalAlignment.General;
            nav = VerticalAlignment.Bottom;
            naw = 0;
            nax = false;
            f = false;
            g = 0.0;
            readingOrder = default(ReadingOrder);
            justifyLastLine = false;
            relativeIndent = 0;
            nat = AlignmentProperties.All;
        }

        public void aqe() => Clear();

        public void Normalize()
        {
            nat = AlignmentProperties.All;
        }

        public void aqd() => Normalize();

        /// <summary>Marks as set what differs from the default alignment.</summary>
        public void Compact()
        {
            if (nau != HorizontalAlignment.General) nat |= AlignmentProperties.HAlignment;
            if (nav != VerticalAlignment.Bottom) nat |= AlignmentProperties.VAlignment;
            if (naw != 0) nat |= AlignmentProperties.Indent;
            if (nax) nat |= AlignmentProperties.WrapText;
            if (f) nat |= AlignmentProperties.ShrinkToFit;
            if (g != 0.0) nat |= AlignmentProperties.TextRotation;
            if (readingOrder != default(ReadingOrder)) nat |= AlignmentProperties.ReadingOrder;
            if (justifyLastLine) nat |= AlignmentProperties.JustifyLastLine;
            if (relativeIndent != 0) nat |= AlignmentProperties.RelativeIndent;
        }

        public void aqj() => Compact();

        /// <summary>Rebuilds the set parts from the values without clearing any: what differs from the default is marked set.</summary>
        public void Trim() => Compact();

        /// <summary>Whether every part is set.</summary>
        public bool IsEmpty() => nat == AlignmentProperties.All;

        /// <summary>Unsets the parts set here to the same value as in b; true when any was unset.</summary>
        public bool Contains(AlignmentInfo b) => Diff(b, false);

        /// <summary>Unsets the parts set here that b does not set to the same value; true when any was unset.</summary>
        public bool Remove(AlignmentInfo b) => Diff(b, true);

        /// <summary>
        /// The parts set here compared with b's: a part differs when b does not set it or sets it
        /// to another value; with same the differing parts are unset, else the equal ones.
        /// </summary>
        private bool Diff(AlignmentInfo b, bool same)
        {
            var diff = new PartDiff((long)nat, b == null ? 0 : (long)b.nat, same);
            diff.Part((long)AlignmentProperties.HAlignment, b != null && nau == b.nau);
            diff.Part((long)AlignmentProperties.VAlignment, b != null && nav == b.nav);
            diff.Part((long)AlignmentProperties.Indent, b != null && naw == b.naw);
            diff.Part((long)AlignmentProperties.WrapText, b != null && nax == b.nax);
            diff.Part((long)AlignmentProperties.ShrinkToFit, b != null && f == b.f);
            diff.Part((long)AlignmentProperties.TextRotation, b != null && g == b.g);
            diff.Part((long)AlignmentProperties.ReadingOrder, b != null && readingOrder == b.readingOrder);
            diff.Part((long)AlignmentProperties.JustifyLastLine, b != null && justifyLastLine == b.justifyLastLine);
            diff.Part((long)AlignmentProperties.RelativeIndent, b != null && relativeIndent == b.relativeIndent);
            nat = (AlignmentProperties)diff.Flags;
            return diff.Changed;
        }

        /// <summary>
        /// Merges b in: with overwrite the parts b sets win; without, they fill in only the parts
        /// not set here.
        /// </summary>
        public void Add(AlignmentInfo b, bool overwrite = true)
        {
            if (b == null)
                return;
            bool Take(AlignmentProperties part) => (b.nat & part) == part && (overwrite || (nat & part) == 0);
            if (Take(AlignmentProperties.HAlignment)) { nau = b.nau; nat |= AlignmentProperties.HAlignment; }
            if (Take(AlignmentProperties.VAlignment)) { nav = b.nav; nat |= AlignmentProperties.VAlignment; }
            if (Take(AlignmentProperties.Indent)) { naw = b.naw; nat |= AlignmentProperties.Indent; }
            if (Take(AlignmentProperties.WrapText)) { nax = b.nax; nat |= AlignmentProperties.WrapText; }
            if (Take(AlignmentProperties.ShrinkToFit)) { f = b.f; nat |= AlignmentProperties.ShrinkToFit; }
            if (Take(AlignmentProperties.TextRotation)) { g = b.g; nat |= AlignmentProperties.TextRotation; }
            if (Take(AlignmentProperties.ReadingOrder)) { readingOrder = b.readingOrder; nat |= AlignmentProperties.ReadingOrder; }
            if (Take(AlignmentProperties.JustifyLastLine)) { justifyLastLine = b.justifyLastLine; nat |= AlignmentProperties.JustifyLastLine; }
            if (Take(AlignmentProperties.RelativeIndent)) { relativeIndent = b.relativeIndent; nat |= AlignmentProperties.RelativeIndent; }
        }

        public void aqg(AlignmentInfo b, bool overwrite) => Add(b, overwrite);

        /// <summary>Equal values; with flags, equal set parts too.</summary>
        /// <summary>The comparison under the name the cell format compares its parts by (a).</summary>
        public bool Equals(AlignmentInfo other, bool flags) => a(other, flags);

        public bool a(AlignmentInfo b, bool flags)
        {
            if (b == null)
                return false;
            if (flags && nat != b.nat)
                return false;
            return nau == b.nau && nav == b.nav && naw == b.naw && nax == b.nax && f == b.f && g == b.g
                && readingOrder == b.readingOrder && justifyLastLine == b.justifyLastLine && relativeIndent == b.relativeIndent;
        }

        public bool Equals(AlignmentInfo other)
        {
            return a(other, true);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AlignmentInfo);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(nat, nau, nav, naw, nax, f, g, readingOrder);
        }
    }
}
