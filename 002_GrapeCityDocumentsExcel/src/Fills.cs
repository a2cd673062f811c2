using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The fill of a cell format (a &lt;fill&gt; of the styles part): a pattern fill or a gradient
    /// fill. Fills are kept in the style sheet's fill table and found by value; a marks a freed
    /// entry of that table. aqg is Add (the merge the style sheet does), aqj Compact.
    /// </summary>
    internal abstract class SortFormat : IEquatable<SortFormat>
    {
        public bool a;

        /// <summary>Whether the fill is one the user set on the cell (the JSON writer writes those); a new fill is.</summary>
        public bool IsUserSet = true;

        public abstract SortFormat Clone();

        /// <summary>
        /// Merges b in: with overwrite what b sets wins; without, it fills in only what is not
        /// set here. Fills of another kind are not merged.
        /// </summary>
        public abstract void Add(SortFormat b, bool overwrite = true);

        public void aqg(SortFormat b, bool overwrite) => Add(b, overwrite);

        /// <summary>Equal values; with flags, equal set parts too.</summary>
        public abstract bool Equals(SortFormat b, bool flags);

        /// <summary>Marks as set what the fill holds.</summary>
        public abstract void Compact();

        public void aqj() => Compact();

        /// <summary>Marks every part as set.</summary>
        public abstract void Normalize();

        public void aqd() => Normalize();

        /// <summary>Unsets every part.</summary>
        public abstract void Clear();

        public void aqe() => Clear();

        /// <summary>Whether the fill sets anything.</summary>
        public abstract bool IsEnabled { get; }

        /// <summary>Rebuilds the set parts from the values without clearing any (flags are only added).</summary>
        public abstract void Trim();

        /// <summary>Whether every part is set.</summary>
        public abstract bool IsEmpty();

        /// <summary>Unsets the parts set here to the same value as in b; true when any was unset.</summary>
        public abstract bool Contains(SortFormat b);

        /// <summary>Unsets the parts set here that b does not set to the same value; true when any was unset.</summary>
        public abstract bool Remove(SortFormat b);

        /// <summary>With same, Remove (keep what equals b); else Contains (keep what differs).</summary>
        public bool Compare(SortFormat b, bool same) => same ? Remove(b) : Contains(b);

        public bool Equals(SortFormat other)
        {
            return Equals(other, true);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SortFormat, true);
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }
    }

    /// <summary>
    /// A pattern fill: the pattern (ncj), its foreground colour (nck, the colour of a solid
    /// fill), its background colour (ncl), and which of them are set (nci). vi marks a fill the
    /// user set on the cell (one the JSON writer writes).
    /// </summary>
    internal class PatternFill : SortFormat
    {
        public FillParts nci;

        public PatternType2 ncj;

        public ThemeColor2 nck;

        public ThemeColor2 ncl;


        public FillParts Flags { get => nci; set => nci = value; }

        public FillParts Parts { get => nci; set => nci = value; }

        public FillParts Modified { get => nci; set => nci = value; }

        public FillParts patternTemplate { get => nci; set => nci = value; }

        public PatternType2 PatternType { get => ncj; set => ncj = value; }

        public PatternType2 Pattern { get => ncj; set => ncj = value; }

        public PatternType2 patternType { get => ncj; set => ncj = value; }

        public ThemeColor2 ForegroundColor { get => nck; set => nck = value; }

        public ThemeColor2 foregroundColor { get => nck; set => nck = value; }

        public ThemeColor2 BackgroundColor { get => ncl; set => ncl = value; }

        public ThemeColor2 backgroundColor { get => ncl; set => ncl = value; }

        public override SortFormat Clone()
        {
            return (PatternFill)MemberwiseClone();
        }

        public override void Add(SortFormat b, bool overwrite = true)
        {
            var other = b as PatternFill;
            if (other == null)
                return;
            if ((other.nci & FillParts.PatterType) == FillParts.PatterType && (overwrite || (nci & FillParts.PatterType) == 0))
            {
                ncj = other.ncj;
                nci |= FillParts.PatterType;
            }
            if ((other.nci & FillParts.Foreground) == FillParts.Foreground)
            {
                if ((nci & FillParts.Foreground) == FillParts.Foreground)
                    nck.Add(other.nck, overwrite);
                else
                    nck = other.nck;
                nci |= FillParts.Foreground;
            }
            if ((other.nci & FillParts.Background) == FillParts.Background)
            {
                if ((nci & FillParts.Background) == FillParts.Background)
                    ncl.Add(other.ncl, overwrite);
                else
                    ncl = other.ncl;
                nci |= FillParts.Background;
            }
        }

        public override bool Equals(SortFormat b, bool flags)
        {
            var other = b as PatternFill;
            if (other == null || other.GetType() != GetType())
                return false;
            if (flags && nci != other.nci)
                return false;
            return ncj == other.ncj && nck.IsSameAs(other.nck, flags) && ncl.IsSameAs(other.ncl, flags);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ncj, nck, ncl);
        }

        public override void Compact()
        {
            nck.Compact();
            ncl.Compact();
            Trim();
        }

        public override void Normalize()
        {
            nci = FillParts.All;
            nck.Normalize();
            ncl.Normalize();
        }

        public override void Clear()
        {
            ncj = PatternType2.None;
            nck = default(ThemeColor2);
            ncl = default(ThemeColor2);
            nci = FillParts.All;
        }

        public override bool IsEnabled => nci != FillParts.None;

        /// <summary>Marks set the pattern and the colours the fill has.</summary>
        public override void Trim()
        {
            if (ncj != PatternType2.None)
                nci |= FillParts.PatterType;
            if (nck.Kind != ColorKind.None)
                nci |= FillParts.Foreground;
            if (ncl.Kind != ColorKind.None)
                nci |= FillParts.Background;
        }

        public override bool IsEmpty() => nci == FillParts.All;

        public override bool Contains(SortFormat b) => Diff(b as PatternFill, false);

        public override bool Remove(SortFormat b) => Diff(b as PatternFill, true);

        private bool Diff(PatternFill b, bool same)
        {
            var diff = new PartDiff((long)nci, b == null ? 0 : (long)b.nci, same);
            diff.Part((long)FillParts.PatterType, b != null && ncj == b.ncj);
            diff.Part((long)FillParts.Foreground, b != null && nck.Equals(b.nck));
            diff.Part((long)FillParts.Background, b != null && ncl.Equals(b.ncl));
            nci = (FillParts)diff.Flags;
            return diff.Changed;
        }

        /// <summary>
        /// A solid fill as the file writes it: the colour is the foreground, the background is the
        /// automatic colour (index 64) when none is given.
        /// </summary>
        public void NormalizeSolid()
        {
            if (ncj != PatternType2.Solid)
                return;
            if (nck.Kind == ColorKind.None && ncl.Kind != ColorKind.None)
                nck = ncl;
            if (ncl.Kind == ColorKind.None || ncl.Equals(nck))
            {
                ncl = new ThemeColor2 { Kind = ColorKind.Index, Value = 64, Flags = ColorComponents.All };
            }
            nci |= FillParts.Foreground | FillParts.Background;
        }
    }

    /// <summary>One colour stop of a gradient fill: position (nco, 0..1; -1 unset), colour (ncp), set parts (ncq).</summary>
    internal class GradientStop3 : IEquatable<GradientStop3>
    {
        public double nco = -1.0;

        public ThemeColor2 ncp;

        public ColorStopFlags ncq;

        public double Position { get => nco; set => nco = value; }

        public double position { get => nco; set => nco = value; }

        public ThemeColor2 Color { get => ncp; set => ncp = value; }

        public ThemeColor2 color { get => ncp; set => ncp = value; }

        public ColorStopFlags Flags { get => ncq; set => ncq = value; }

        public ColorStopFlags trans { get => ncq; set => ncq = value; }

        public GradientStop3 Clone()
        {
            return (GradientStop3)MemberwiseClone();
        }

        public bool Equals(GradientStop3 other)
        {
            return other != null && nco.Equals(other.nco) && ncp.Equals(other.ncp);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GradientStop3);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(nco, ncp);
        }
    }

    /// <summary>
    /// A gradient fill: linear at an angle (a, degrees) or a path gradient inside the rectangle c
    /// left, d right, e top, m bottom (fractions of the cell), through the stops n; ncn the type,
    /// ncm the parts set.
    /// </summary>
    internal class GradientFill3 : SortFormat
    {
        public double a;

        public double c;

        public double d;

        public double e;

        public double m;

        public List<GradientStop3> n;

        public GradientParts ncm;

        public GradientFillType ncn;

        public double Degree { get => a; set => a = value; }

        public double angle { get => a; set => a = value; }

        /// <summary>The angle in whole degrees.</summary>
        public int Angle { get => (int)a; set => a = value; }

        public double Left { get => c; set => c = value; }

        public double Right { get => d; set => d = value; }

        public double Top { get => e; set => e = value; }

        public double Bottom { get => m; set => m = value; }

        public List<GradientStop3> Stops { get => n; set => n = value; }

        public List<GradientStop3> gradientStops { get => n; set => n = value; }

        public GradientParts Parts { get => ncm; set => ncm = value; }

        public GradientParts colorsType { get => ncm; set => ncm = value; }

        public GradientFillType GradientType { get => ncn; set => ncn = value; }

        public GradientFillType Type { get => ncn; set => ncn = value; }

        public GradientFillType fillType { get => ncn; set => ncn = value; }

        public override SortFormat Clone()
        {
            var copy = (GradientFill3)MemberwiseClone();
            if (n != null)
                copy.n = n.ConvertAll(s => s.Clone());
            return copy;
        }

        public override void Add(SortFormat b, bool overwrite = true)
        {
            var other = b as GradientFill3;
            if (other == null)
                return;
            bool Take(GradientParts part) => (other.ncm & part) == part && (overwrite || (ncm & part) == 0);
            if (Take(GradientParts.Degree)) { a = other.a; ncm |= GradientParts.Degree; }
            if (Take(GradientParts.Left)) { c = other.c; ncm |= GradientParts.Left; }
            if (Take(GradientParts.Right)) { d = other.d; ncm |= GradientParts.Right; }
            if (Take(GradientParts.Top)) { e = other.e; ncm |= GradientParts.Top; }
            if (Take(GradientParts.Bottom)) { m = other.m; ncm |= GradientParts.Bottom; }
            if (Take(GradientParts.FillType)) { ncn = other.ncn; ncm |= GradientParts.FillType; }
            if (Take(GradientParts.Stops))
            {
                n = other.n?.ConvertAll(s => s.Clone());
                ncm |= GradientParts.Stops;
            }
        }

        public override bool Equals(SortFormat b, bool flags)
        {
            var other = b as GradientFill3;
            if (other == null || other.GetType() != GetType())
                return false;
            if (flags && ncm != other.ncm)
                return false;
            if (a != other.a || c != other.c || d != other.d || e != other.e || m != other.m || ncn != other.ncn)
                return false;
            int count = n?.Count ?? 0;
            if (count != (other.n?.Count ?? 0))
                return false;
            for (int i = 0; i < count; i++)
            {
                if (!n[i].Equals(other.n[i]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(a, c, d, e, m, ncn, n?.Count ?? 0);
        }

        public override void Compact()
        {
            if (a != 0.0) ncm |= GradientParts.Degree;
            if (c != 0.0) ncm |= GradientParts.Left;
            if (d != 0.0) ncm |= GradientParts.Right;
            if (e != 0.0) ncm |= GradientParts.Top;
            if (m != 0.0) ncm |= GradientParts.Bottom;
            if (ncn != GradientFillType.None) ncm |= GradientParts.FillType;
            if (n != null && n.Count > 0) ncm |= GradientParts.Stops;
        }

        public override void Normalize()
        {
            ncm = GradientParts.Degree | GradientParts.Left | GradientParts.Right | GradientParts.Top
                | GradientParts.Bottom | GradientParts.Stops | GradientParts.FillType;
            if (n != null)
            {
                foreach (var stop in n)
                {
                    stop.ncq = ColorStopFlags.All;
                    stop.ncp.Normalize();
                }
            }
        }

        public override bool IsEnabled => ncm != GradientParts.None;

        public override void Trim() => Compact();

        public override bool IsEmpty()
        {
            GradientParts all = GradientParts.Degree | GradientParts.Left | GradientParts.Right | GradientParts.Top
                | GradientParts.Bottom | GradientParts.Stops | GradientParts.FillType;
            return (ncm & all) == all;
        }

        public override bool Contains(SortFormat b) => Diff(b as GradientFill3, false);

        public override bool Remove(SortFormat b) => Diff(b as GradientFill3, true);

        private bool Diff(GradientFill3 b, bool same)
        {
            var diff = new PartDiff((long)ncm, b == null ? 0 : (long)b.ncm, same);
            diff.Part((long)GradientParts.Degree, b != null && a == b.a);
            diff.Part((long)GradientParts.Left, b != null && c == b.c);
            diff.Part((long)GradientParts.Right, b != null && d == b.d);
            diff.Part((long)GradientParts.Top, b != null && e == b.e);
            diff.Part((long)GradientParts.Bottom, b != null && m == b.m);
            diff.Part((long)GradientParts.FillType, b != null && ncn == b.ncn);
            diff.Part((long)GradientParts.Stops, b != null && StopsEqual(n, b.n));
            ncm = (GradientParts)diff.Flags;
            return diff.Changed;
        }

        private static bool StopsEqual(List<GradientStop3> x, List<GradientStop3> y)
        {
            int count = x?.Count ?? 0;
            if (count != (y?.Count ?? 0))
                return false;
            for (int i = 0; i < count; i++)
            {
                if (!x[i].Equals(y[i]))
                    return false;
            }
            return true;
        }

        public override void Clear()
        {
            a = c = d = e = m = 0.0;
            n = null;
            ncn = GradientFillType.None;
            ncm = GradientParts.None;
        }
    }
}
