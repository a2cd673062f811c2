using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One edge of a cell border: its line style (nbf), its colour (nbe) and which of the two are
    /// set (nbd). A part set with no flag counts as unset, so a differential style changes only
    /// the parts it flags. Style, Color and Flags (and LineStyle) are the same three fields under
    /// the names the writers use.
    /// </summary>
    internal struct BorderEdge : IRangeSet<BorderEdge>, IEquatable<BorderEdge>
    {
        public BorderPartFlags nbd;

        public ThemeColor2 nbe;

        public BorderLineStyle nbf;

        public BorderLineStyle Style
        {
            get => nbf;
            set => nbf = value;
        }

        public BorderLineStyle LineStyle
        {
            get => nbf;
            set => nbf = value;
        }

        public ThemeColor2 Color
        {
            get => nbe;
            set => nbe = value;
        }

        /// <summary>The set parts under the JSON sheet reader's name.</summary>
        public BorderPartFlags SetParts { get => nbd; set => nbd = value; }

        public BorderPartFlags Flags
        {
            get => nbd;
            set => nbd = value;
        }

        /// <summary>The names the time slicer style tables initialise an edge with.</summary>
        public BorderLineStyle style
        {
            get => nbf;
            set => nbf = value;
        }

        public ThemeColor2 color
        {
            get => nbe;
            set => nbe = value;
        }

        public BorderPartFlags edge
        {
            get => nbd;
            set => nbd = value;
        }

        /// <summary>No line: style None, no colour, and both parts marked as set.</summary>
        public void Clear()
        {
            nbf = BorderLineStyle.None;
            nbe = default(ThemeColor2);
            nbd = BorderPartFlags.All;
        }

        /// <summary>Clear (the edge's form in the style records).</summary>
        public void aqe() => Clear();

        /// <summary>Forgets the edge: nothing set, nothing flagged.</summary>
        public void f()
        {
            this = default(BorderEdge);
        }

        /// <summary>Marks both parts as set, with the colour's components all set too.</summary>
        public void Normalize()
        {
            nbd = BorderPartFlags.All;
            nbe.Normalize();
        }

        public void aqd() => Normalize();

        /// <summary>Whether both parts are set (the form of a stored border).</summary>
        public bool IsEmpty()
        {
            return nbd == BorderPartFlags.All;
        }

        /// <summary>
        /// Merges b in: with overwrite its flagged parts replace these; without, they fill in only
        /// the parts not set here.
        /// </summary>
        public void Add(BorderEdge b, bool overwrite = true)
        {
            if ((b.nbd & BorderPartFlags.Style) == BorderPartFlags.Style
                && (overwrite || (nbd & BorderPartFlags.Style) != BorderPartFlags.Style))
            {
                nbf = b.nbf;
                nbd |= BorderPartFlags.Style;
            }
            if ((b.nbd & BorderPartFlags.Color) == BorderPartFlags.Color)
            {
                if ((nbd & BorderPartFlags.Color) == BorderPartFlags.Color)
                    nbe.Add(b.nbe, overwrite);
                else
                    nbe = b.nbe;
                nbd |= BorderPartFlags.Color;
            }
        }

        public void aqg(BorderEdge b, bool overwrite) => Add(b, overwrite);

        /// <summary>Unsets the parts set here to the same value as in b; true when any was unset.</summary>
        public bool Contains(BorderEdge b)
        {
            return Diff(b, false);
        }

        /// <summary>Unsets the parts set here that b does not set to the same value; true when any was unset.</summary>
        public bool Remove(BorderEdge b)
        {
            return Diff(b, true);
        }

        /// <summary>
        /// The parts set here compared with b's: a part differs when b does not set it or sets it
        /// to another value; with same the differing parts are unset, else the equal ones.
        /// </summary>
        private bool Diff(BorderEdge b, bool same)
        {
            var diff = new PartDiff((long)nbd, (long)b.nbd, same);
            diff.Part((long)BorderPartFlags.Style, nbf == b.nbf);
            diff.Part((long)BorderPartFlags.Color, nbe.Equals(b.nbe));
            nbd = (BorderPartFlags)diff.Flags;
            return diff.Changed;
        }

        /// <summary>
        /// Marks as set the parts the edge has (a line style other than None, a colour of some
        /// kind); a line of style None keeps no colour.
        /// </summary>
        public void Compact()
        {
            if (nbf == BorderLineStyle.None)
                nbe = default(ThemeColor2);
            nbe.Compact();
            nbd = (nbf != BorderLineStyle.None ? BorderPartFlags.Style : BorderPartFlags.None)
                | (nbe.Kind != ColorKind.None ? BorderPartFlags.Color : BorderPartFlags.None);
        }

        /// <summary>Marks as set the parts that hold something (flags are only added).</summary>
        public void Trim()
        {
            if (nbf != BorderLineStyle.None)
                nbd |= BorderPartFlags.Style;
            if (nbe.Kind != ColorKind.None)
                nbd |= BorderPartFlags.Color;
        }

        /// <summary>Equal style and colour; with flags, equal set parts too.</summary>
        public bool IsSameAs(BorderEdge b, bool flags)
        {
            if (flags && nbd != b.nbd)
                return false;
            return nbf == b.nbf && nbe.IsSameAs(b.nbe, flags);
        }

        public bool Equals(BorderEdge other)
        {
            return nbd == other.nbd && nbf == other.nbf && nbe.Equals(other.nbe);
        }

        public override bool Equals(object obj)
        {
            return obj is BorderEdge other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(nbd, nbf, nbe);
        }

        public override string ToString()
        {
            return nbf.ToString();
        }
    }

    /// <summary>
    /// The borders of a cell format: the four outer edges (naz left, nba right, nbb top, nbc
    /// bottom), the inner edges of a range (f horizontal, g vertical), one diagonal edge (h) shared
    /// by its two directions (i down, j up), the outline flag (k), the free-slot mark of the style
    /// sheet's border table (l), and which of them are set (nay). The readable names (Left, ...,
    /// Sides/Flags) are the same fields.
    /// </summary>
    internal class BorderCollection : IRangeSet<BorderCollection>, IEquatable<BorderCollection>
    {
        public BorderSides nay;

        public BorderEdge naz;

        public BorderEdge nba;

        public BorderEdge nbb;

        public BorderEdge nbc;

        public BorderEdge f;

        public BorderEdge g;

        public BorderEdge h;

        public bool i;

        public bool j;

        public bool k;

        public bool l;

        public BorderSides Flags { get => nay; set => nay = value; }

        public BorderSides Sides { get => nay; set => nay = value; }

        public BorderSides edge { get => nay; set => nay = value; }

        public BorderEdge Left { get => naz; set => naz = value; }

        public BorderEdge Right { get => nba; set => nba = value; }

        public BorderEdge Top { get => nbb; set => nbb = value; }

        public BorderEdge Bottom { get => nbc; set => nbc = value; }

        public BorderEdge Horizontal { get => f; set => f = value; }

        public BorderEdge Vertical { get => g; set => g = value; }

        public BorderEdge Diagonal { get => h; set => h = value; }

        public BorderEdge left { get => naz; set => naz = value; }

        public BorderEdge right { get => nba; set => nba = value; }

        public BorderEdge top { get => nbb; set => nbb = value; }

        public BorderEdge bottom { get => nbc; set => nbc = value; }

        public bool DiagonalDown { get => i; set => i = value; }

        /// <summary>The inside edges (as variables, for the JSON sheet reader's ref arguments), the diagonal switches and the set sides under that reader's names.</summary>
        public ref BorderEdge InsideHorizontal => ref f;

        public ref BorderEdge InsideVertical => ref g;

        public bool ShowDiagonalDown { get => i; set => i = value; }

        public bool ShowDiagonalUp { get => j; set => j = value; }

        public BorderSides SetSides { get => nay; set => nay = value; }

        /// <summary>A copy of the border (what the styles part writer compacts and writes).</summary>
        public BorderCollection ToBorder() => b();

        public bool DiagonalUp { get => j; set => j = value; }

        public bool Outline { get => k; set => k = value; }

        /// <summary>A copy (the edges are values, so nothing is shared).</summary>
        public BorderCollection b()
        {
            return (BorderCollection)MemberwiseClone();
        }

        public BorderCollection Clone() => b();

        private static readonly (BorderSides side, int index)[] Edges =
        {
            (BorderSides.Left, 0), (BorderSides.Right, 1), (BorderSides.Top, 2), (BorderSides.Bottom, 3),
            (BorderSides.Horizontal, 4), (BorderSides.Vertical, 5), (BorderSides.Diagonal, 6),
        };

        private ref BorderEdge EdgeAt(int index)
        {
            switch (index)
            {
                case 0: return ref naz;
                case 1: return ref nba;
                case 2: return ref nbb;
                case 3: return ref nbc;
                case 4: return ref f;
                case 5: return ref g;
                default: return ref h;
            }
        }

        /// <summary>No borders: every edge cleared and set, no diagonal, no outline.</summary>
        public void Clear()
        {
            foreach (var e in Edges)
                EdgeAt(e.index).Clear();
            i = j = k = false;
            nay = BorderSides.All;
        }

        public void aqe() => Clear();

        /// <summary>Every part marked as set (the form the border table hashes).</summary>
        public void Normalize()
        {
            foreach (var e in Edges)
                EdgeAt(e.index).Normalize();
            nay = BorderSides.All;
        }

        public void aqd() => Normalize();

        /// <summary>Whether every side and every part of every edge is set (the form of a stored border).</summary>
        public bool IsEmpty()
        {
            if (nay != BorderSides.All)
                return false;
            foreach (var e in Edges)
            {
                if (!EdgeAt(e.index).IsEmpty())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Merges b in, edge by edge and flag by flag: with overwrite what b sets wins; without, it
        /// fills in only what is not set here.
        /// </summary>
        public void Add(BorderCollection b, bool overwrite = true)
        {
            if (b == null)
                return;
            foreach (var e in Edges)
            {
                // An edge counts as given when its side is flagged or the edge itself sets a part
                // (the range accessors set one edge and leave the sides to it).
                if ((b.nay & e.side) != e.side && b.EdgeAt(e.index).nbd == BorderPartFlags.None)
                    continue;
                ref BorderEdge mine = ref EdgeAt(e.index);
                if ((nay & e.side) == e.side)
                    mine.Add(b.EdgeAt(e.index), overwrite);
                else
                    mine = b.EdgeAt(e.index);
                nay |= e.side;
            }
            if ((b.nay & BorderSides.DiagonalDown) == BorderSides.DiagonalDown && (overwrite || (nay & BorderSides.DiagonalDown) == 0))
            {
                i = b.i;
                nay |= BorderSides.DiagonalDown;
            }
            if ((b.nay & BorderSides.DiagonalUp) == BorderSides.DiagonalUp && (overwrite || (nay & BorderSides.DiagonalUp) == 0))
            {
                j = b.j;
                nay |= BorderSides.DiagonalUp;
            }
            if ((b.nay & BorderSides.Outline) == BorderSides.Outline && (overwrite || (nay & BorderSides.Outline) == 0))
            {
                k = b.k;
                nay |= BorderSides.Outline;
            }
        }

        public void aqg(BorderCollection b, bool overwrite) => Add(b, overwrite);

        /// <summary>Unsets what is set here to the same value as in b, edge by edge; true when anything was unset.</summary>
        public bool Contains(BorderCollection b)
        {
            return Diff(b, false);
        }

        /// <summary>Unsets what is set here that b does not set to the same value; true when anything was unset.</summary>
        public bool Remove(BorderCollection b)
        {
            return Diff(b, true);
        }

        /// <summary>
        /// The sides set here compared with b's, part by part: with same what differs is unset,
        /// else what is equal; a side whose edge keeps no part is unset too.
        /// </summary>
        private bool Diff(BorderCollection b, bool same)
        {
            bool changed = false;
            foreach (var e in Edges)
            {
                if ((nay & e.side) != e.side)
                    continue;
                ref BorderEdge mine = ref EdgeAt(e.index);
                if (b == null || (b.nay & e.side) != e.side)
                {
                    if (same)
                    {
                        mine.nbd = BorderPartFlags.None;
                        nay &= ~e.side;
                        changed = true;
                    }
                    continue;
                }
                if (same ? mine.Remove(b.EdgeAt(e.index)) : mine.Contains(b.EdgeAt(e.index)))
                    changed = true;
                if (mine.nbd == BorderPartFlags.None)
                    nay &= ~e.side;
            }
            var switches = new PartDiff((long)nay, b == null ? 0 : (long)b.nay, same);
            switches.Part((long)BorderSides.DiagonalDown, b != null && i == b.i);
            switches.Part((long)BorderSides.DiagonalUp, b != null && j == b.j);
            switches.Part((long)BorderSides.Outline, b != null && k == b.k);
            nay = (BorderSides)switches.Flags;
            return changed | switches.Changed;
        }

        /// <summary>Marks as set the edges and switches that hold something (flags are only added).</summary>
        public void Trim()
        {
            foreach (var e in Edges)
                EdgeAt(e.index).Trim();
            MarkHeldSides();
        }

        /// <summary>Marks as set the sides whose edge sets a part, and the diagonal directions and the outline that are on.</summary>
        private void MarkHeldSides()
        {
            foreach (var e in Edges)
            {
                if (EdgeAt(e.index).nbd != BorderPartFlags.None)
                    nay |= e.side;
            }
            if (i)
                nay |= BorderSides.DiagonalDown;
            if (j)
                nay |= BorderSides.DiagonalUp;
            if (k)
                nay |= BorderSides.Outline;
        }

        /// <summary>
        /// Every edge compacted and the edges that have a line or a colour marked as set, with the
        /// diagonal directions and the outline that are on: what a stored border holds then
        /// counts as set, so a merge that must not overwrite only fills in what it lacks.
        /// </summary>
        public void Compact()
        {
            if (!i && !j)
                h.nbf = BorderLineStyle.None;
            foreach (var e in Edges)
                EdgeAt(e.index).Compact();
            MarkHeldSides();
        }

        public void aqj() => Compact();

        /// <summary>Equal edges and directions; with flags, equal set parts too.</summary>
        /// <summary>The comparison under the name the cell format compares its parts by (a).</summary>
        public bool Equals(BorderCollection other, bool flags) => a(other, flags);

        public bool a(BorderCollection b, bool flags)
        {
            if (b == null)
                return false;
            if (flags && nay != b.nay)
                return false;
            foreach (var e in Edges)
            {
                if (!EdgeAt(e.index).IsSameAs(b.EdgeAt(e.index), flags))
                    return false;
            }
            return i == b.i && j == b.j && k == b.k;
        }

        public bool Equals(BorderCollection other)
        {
            return other != null && nay == other.nay && a(other, true);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BorderCollection);
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(nay);
            foreach (var e in Edges)
                hash.Add(EdgeAt(e.index));
            hash.Add(i);
            hash.Add(j);
            hash.Add(k);
            return hash.ToHashCode();
        }
    }
}
