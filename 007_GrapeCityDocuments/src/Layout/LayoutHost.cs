/*
 * Lays out rectangles held in one or more views. The host keeps a dirty flag raised by new views,
 * Invalidate and Freeze. PerformLayout then runs a fresh LayoutSolver for each view, and Freeze
 * solves once more before stripping the constraints. The solver gives each rect four unknowns and
 * turns its position, size and minimum-size constraints into equations in Build. Propagate fills
 * in values while single unknowns remain. SolveRemaining repeats a Gauss-Jordan solve up to four
 * times until the min/max choices settle, and Solve copies the values into each rect's x0, x1, y0
 * and y1.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Layout
{
    /// <summary>
    /// Owns one or more <see cref="LayoutView"/> objects and computes the positions of their
    /// rects from the constraints set on them.
    /// </summary>
    public class LayoutHost
    {
        readonly List<LayoutView> views = new List<LayoutView>();
        /// <summary>
        /// Raised by CreateView, Invalidate and Freeze, and lowered only after every view has been
        /// solved, so a solver that throws leaves it set and the next PerformLayout tries again.
        /// </summary>
        bool dirty;
        /// <summary>
        /// Set at the end of Freeze and never cleared; PerformLayout checks it first, so Invalidate
        /// after freezing changes nothing.
        /// </summary>
        bool frozen;

        /// <summary>Creates a view of the given size.</summary>
        public LayoutView CreateView(float width, float height)
        {
            var v = new LayoutView(this, width, height);
            views.Add(v);
            // Raising the flag makes the next PerformLayout solve all views, the older ones
            // included.
            dirty = true;
            return v;
        }

        /// <summary>Gets the views of this host.</summary>
        public IReadOnlyList<LayoutView> Views => views;

        /// <summary>Gets whether the host was frozen; a frozen host keeps the positions it has.</summary>
        public bool IsFrozen => frozen;

        /// <summary>
        /// Only raises the flag; no layout runs until PerformLayout is called.
        /// </summary>
        internal void Invalidate()
        {
            dirty = true;
        }

        /// <summary>
        /// Computes the positions and sizes of all rects of all views. Does nothing when no
        /// constraint changed since the last call.
        /// </summary>
        public void PerformLayout()
        {
            if (frozen || !dirty)
                return;
            // Each view gets a new solver, so no solver state survives between layouts; views are
            // solved in the order they were created.
            for (int i = 0; i < views.Count; ++i)
                new LayoutSolver(views[i]).Solve();
            dirty = false;
        }

        /// <summary>
        /// Lays out for the last time and drops all constraints: the rects keep their positions,
        /// later changes are ignored.
        /// </summary>
        public void Freeze()
        {
            if (frozen)
                return;
            // Forcing the flag makes the final layout run even when nothing changed. It must come
            // before the constraints are cleared, because the solver reads them.
            dirty = true;
            PerformLayout();
            for (int i = 0; i < views.Count; ++i)
            {
                var rects = views[i].Rects;
                for (int j = 0; j < rects.Count; ++j)
                    rects[j].ClearConstraints();
            }
            // Set last, because PerformLayout returns at once on a frozen host.
            frozen = true;
        }
    }

    /// <summary>
    /// Solves the constraints of one view. Every rect has four unknowns, the left, right, top
    /// and bottom of the area it covers in view coordinates. The constraints become linear
    /// equations (and min/max rules); values are propagated while an equation has a single
    /// unknown left, and what remains (chains closed at both ends, star sizes, cycles) is solved
    /// as one linear system.
    /// </summary>
    internal sealed class LayoutSolver
    {
        /// <summary>
        /// A sparse linear expression: the sum of Coefs[i] times values[Vars[i]], plus Const. Vars
        /// holds each variable once, because Add merges repeats.
        /// </summary>
        sealed class Expr
        {
            internal readonly List<int> Vars = new List<int>(4);
            internal readonly List<double> Coefs = new List<double>(4);
            internal double Const;

            /// <summary>
            /// Merging can leave a zero coefficient, for example when v is added with 1 and later
            /// with -1; CountUnknown skips such terms.
            /// </summary>
            internal void Add(int v, double c)
            {
                for (int i = 0; i < Vars.Count; ++i)
                {
                    if (Vars[i] == v)
                    {
                        Coefs[i] += c;
                        return;
                    }
                }
                Vars.Add(v);
                Coefs.Add(c);
            }

            /// <summary>
            /// Adds e scaled by factor; Build uses -1 to form target minus value, an expression
            /// that must equal 0.
            /// </summary>
            internal void Add(Expr e, double factor)
            {
                for (int i = 0; i < e.Vars.Count; ++i)
                    Add(e.Vars[i], e.Coefs[i] * factor);
                Const += e.Const * factor;
            }
        }

        sealed class Equation
        {
            // Linear: Expr == 0. Otherwise Target == clamp(max(Mins), min(Maxs)).
            internal Expr Linear;
            internal Expr Target;
            internal List<Expr> Mins;
            internal List<Expr> Maxs;
            /// <summary>
            /// Marks an equation that is solved or has nothing left unknown; Propagate and
            /// SolveLinear both skip it.
            /// </summary>
            internal bool Done;
            /// <summary>
            /// An index into the Mins followed by the Maxs, read by SolveLinear while a bound is
            /// still unknown; it starts at 0, the first entry.
            /// </summary>
            internal int Chosen;
        }

        /// <summary>
        /// A star size: the span from MinVar to MaxVar equals Weight times a unit that SolveLinear
        /// shares across each connected group.
        /// </summary>
        sealed class Star
        {
            internal int MinVar;
            internal int MaxVar;
            internal double Weight;
        }

        // Page variables of a rect: 0 = left, 1 = right, 2 = top, 3 = bottom.
        // For each rotation and local edge (left, right, top, bottom): the page variable and the
        // sign of the local axis relative to the page axis.
        static readonly int[,] edgeVar =
        {
            { 0, 1, 2, 3 },
            { 2, 3, 1, 0 },
            { 1, 0, 3, 2 },
            { 3, 2, 0, 1 },
        };
        /// <summary>
        /// Example: rotation 1 maps local top and bottom to page right and left with sign -1, so
        /// moving down the rect's local axis moves left in the view.
        /// </summary>
        static readonly int[,] edgeSign =
        {
            { 1, 1, 1, 1 },
            { 1, 1, -1, -1 },
            { -1, -1, -1, -1 },
            { -1, -1, 1, 1 },
        };

        readonly LayoutView view;
        readonly List<LayoutRect> rects;
        readonly List<Equation> equations = new List<Equation>();
        readonly List<Star> stars = new List<Star>();
        /// <summary>
        /// values and known have four slots per rect, at solverIndex plus the page variable; for
        /// example, the top of the third rect is slot 10.
        /// </summary>
        double[] values;
        bool[] known;

        internal LayoutSolver(LayoutView view)
        {
            this.view = view;
            // A copy, so the rect list stays the same for the whole solve.
            rects = new List<LayoutRect>(view.Rects);
        }

        internal void Solve()
        {
            int n = rects.Count;
            for (int i = 0; i < n; ++i)
            {
                // All indices are set before any Build call, because Build uses InSolve on
                // anchors, and InSolve needs the solverIndex of every rect in this view.
                rects[i].solverIndex = i * 4;
                rects[i].angleState = 0;
            }
            for (int i = 0; i < n; ++i)
                rects[i].ResolveAngle();
            values = new double[n * 4];
            known = new bool[n * 4];
            for (int i = 0; i < n; ++i)
                Build(rects[i]);

            Propagate();
            // Propagate alone settles chains fixed from one end. Whatever is left, such as a span
            // closed at both ends or a cycle, goes to the linear system.
            if (HasUnknown())
            {
                SolveRemaining();
                Propagate();
            }
            for (int i = 0; i < n; ++i)
            {
                var r = rects[i];
                int b = r.solverIndex;
                r.x0 = (float)values[b];
                r.x1 = (float)values[b + 1];
                r.y0 = (float)values[b + 2];
                r.y1 = (float)values[b + 3];
                r.resolved = true;
                // With solverIndex back at -1, InSolve is false for this rect from now on, so
                // later solves read its stored x0..y1 through PageVar as constants.
                r.solverIndex = -1;
            }
        }

        #region building

        /// <summary>
        /// Whole quarter turns modulo 4: 270 gives 3, 45 gives 0, and -90 gives -1 &amp; 3 = 3.
        /// </summary>
        static int Rot(int angle) => (angle / 90) & 3;

        /// <summary>
        /// Rects of another view, or not part of this solve, count as fixed.
        /// </summary>
        bool InSolve(LayoutRect r) => r != null && r.solverIndex >= 0 && r.View == view;

        Expr PageVar(LayoutRect r, int pv)
        {
            var e = new Expr();
            if (InSolve(r))
                e.Add(r.solverIndex + pv, 1.0);
            else
            {
                // Outside the solve, the edge is a constant read from the rect's last stored
                // position.
                switch (pv)
                {
                    case 0: e.Const = r.x0; break;
                    case 1: e.Const = r.x1; break;
                    case 2: e.Const = r.y0; break;
                    default: e.Const = r.y1; break;
                }
            }
            return e;
        }

        /// <summary>
        /// The view coordinate of an anchor's edge or centre line on the given page axis
        /// (0 = X, 1 = Y), or null when that edge does not lie across this axis.
        /// </summary>
        Expr AnchorValue(LayoutRect a, AnchorParam p, int axis)
        {
            // A null anchor refers to the view's Root.
            if (a == null)
                a = view.Root;
            int rot = Rot(a.angle);
            switch (p)
            {
                case AnchorParam.Left:
                case AnchorParam.Right:
                case AnchorParam.Top:
                case AnchorParam.Bottom:
                {
                    int pv = edgeVar[rot, LayoutRect.EdgeOf(p)];
                    // Variables 0 and 1 lie on the X axis and 2 and 3 on Y, so pv / 2 is the page
                    // axis. An anchor edge across the other axis gives null, and Build then drops
                    // that constraint.
                    if (pv / 2 != axis)
                        return null;
                    return PageVar(a, pv);
                }
                case AnchorParam.HorizontalCenter:
                case AnchorParam.VerticalCenter:
                {
                    // A centre line is the average of a local edge and the edge after it, such as
                    // left and right for HorizontalCenter.
                    int first = p == AnchorParam.HorizontalCenter ? LayoutRect.EdgeLeft : LayoutRect.EdgeTop;
                    int pv0 = edgeVar[rot, first];
                    int pv1 = edgeVar[rot, first + 1];
                    if (pv0 / 2 != axis)
                        return null;
                    var e = new Expr();
                    e.Add(PageVar(a, pv0), 0.5);
                    e.Add(PageVar(a, pv1), 0.5);
                    return e;
                }
                default:
                    return null;
            }
        }

        /// <summary>The extent of a rect along its own width (local axis 0) or height (local axis 1).</summary>
        Expr Extent(LayoutRect a, int localAxis)
        {
            if (a == null)
                a = view.Root;
            int rot = Rot(a.angle);
            // Odd rotations swap axes: at 90 degrees the local width lies along page Y, so the
            // extent is variable 3 minus variable 2.
            int pageAxis = ((rot & 1) == 0) ? localAxis : 1 - localAxis;
            var e = new Expr();
            e.Add(PageVar(a, pageAxis * 2 + 1), 1.0);
            e.Add(PageVar(a, pageAxis * 2), -1.0);
            return e;
        }

        /// <summary>
        /// Top, Bottom, VerticalCenter and Height measure against the anchor's height; every other
        /// parameter measures against its width.
        /// </summary>
        Expr AnchorExtent(LayoutRect a, AnchorParam p)
        {
            switch (p)
            {
                case AnchorParam.Height:
                case AnchorParam.Top:
                case AnchorParam.Bottom:
                case AnchorParam.VerticalCenter:
                    return Extent(a, 1);
                default:
                    return Extent(a, 0);
            }
        }

        /// <summary>
        /// Adds one equation for each local edge (0 to 3) or centre line (4 and 5) that has
        /// positions, then size and minimum-size equations for each local axis.
        /// </summary>
        void Build(LayoutRect r)
        {
            int rot = Rot(r.angle);
            int b = r.solverIndex;
            for (int edge = 0; edge < 6; ++edge)
            {
                var list = r.GetPositions(edge);
                if (list == null || list.Count == 0)
                    continue;
                var target = new Expr();
                int sign, axis;
                if (edge < 4)
                {
                    int pv = edgeVar[rot, edge];
                    sign = edgeSign[rot, edge];
                    axis = pv / 2;
                    target.Add(b + pv, 1.0);
                }
                else
                {
                    int first = edge == LayoutRect.EdgeHCenter ? LayoutRect.EdgeLeft : LayoutRect.EdgeTop;
                    int pv0 = edgeVar[rot, first];
                    int pv1 = edgeVar[rot, first + 1];
                    sign = edgeSign[rot, first];
                    axis = pv0 / 2;
                    target.Add(b + pv0, 0.5);
                    target.Add(b + pv1, 0.5);
                }
                Expr exact = null;
                List<Expr> mins = null, maxs = null;
                for (int i = 0; i < list.Count; ++i)
                {
                    var c = list[i];
                    // A constraint whose anchor edge lies across the other page axis is dropped
                    // here.
                    var value = AnchorValue(c.Anchor, c.AnchorParam, axis);
                    if (value == null)
                        continue;
                    // The offset runs along the rect's local axis, and sign turns it into a page
                    // direction: at rotation 2, an offset of 10 becomes the anchor value minus 10.
                    value.Const += sign * c.Offset;
                    var kind = c.Kind;
                    // A lower bound along a reversed local axis is an upper bound in the view.
                    if (sign < 0 && kind != PositionKind.Exact)
                        kind = kind == PositionKind.Min ? PositionKind.Max : PositionKind.Min;
                    // A later Exact overwrites an earlier one, and once any Exact exists, the Min
                    // and Max entries of this edge are ignored.
                    if (kind == PositionKind.Exact)
                        exact = value;
                    else if (kind == PositionKind.Min)
                        (mins ??= new List<Expr>()).Add(value);
                    else
                        (maxs ??= new List<Expr>()).Add(value);
                }
                if (exact != null)
                {
                    var e = new Expr();
                    e.Add(target, 1.0);
                    e.Add(exact, -1.0);
                    equations.Add(new Equation { Linear = e });
                }
                else if (mins != null || maxs != null)
                {
                    // Without an exact position, the edge is held between the largest minimum and
                    // the smallest maximum, resolved later.
                    equations.Add(new Equation { Target = target, Mins = mins, Maxs = maxs });
                }
            }
            for (int localAxis = 0; localAxis < 2; ++localAxis)
            {
                var size = localAxis == 0 ? r.WidthConstraint : r.HeightConstraint;
                var minSizes = localAxis == 0 ? r.MinWidths : r.MinHeights;
                int pageAxis = ((rot & 1) == 0) ? localAxis : 1 - localAxis;
                var extent = new Expr();
                extent.Add(b + pageAxis * 2 + 1, 1.0);
                extent.Add(b + pageAxis * 2, -1.0);
                if (size != null)
                {
                    if (size.IsStar)
                    {
                        // Star sizes add no equation here; SolveLinear turns them into rows once
                        // the groups are known.
                        stars.Add(new Star { MinVar = b + pageAxis * 2, MaxVar = b + pageAxis * 2 + 1, Weight = size.Value });
                    }
                    else
                    {
                        var e = new Expr();
                        e.Add(extent, 1.0);
                        if (size.IsRelative)
                            e.Add(AnchorExtent(size.Anchor, size.AnchorParam), -size.Factor);
                        // The equation is the extent, minus Factor times the anchor's extent,
                        // minus Value, equal to 0. Example: Factor 0.5 of a 200-wide anchor plus
                        // Value 10 gives an extent of 110.
                        e.Const -= size.Value;
                        equations.Add(new Equation { Linear = e });
                    }
                }
                if (minSizes != null && minSizes.Count > 0)
                {
                    var mins = new List<Expr>(minSizes.Count);
                    for (int i = 0; i < minSizes.Count; ++i)
                    {
                        var c = minSizes[i];
                        var e = new Expr();
                        if (c.IsRelative)
                            e.Add(AnchorExtent(c.Anchor, c.AnchorParam), c.Factor);
                        e.Const += c.Value;
                        mins.Add(e);
                    }
                    // With Mins only, the extent becomes the largest of the minimum sizes.
                    equations.Add(new Equation { Target = extent, Mins = mins });
                }
            }
        }

        #endregion

        #region propagation

        /// <summary>
        /// Counts variables that have a nonzero coefficient and are not yet known. unknownIndex is
        /// the position of the last one in Vars, which is the only one when the count is 1.
        /// </summary>
        int CountUnknown(Expr e, out int unknownIndex)
        {
            int count = 0;
            unknownIndex = -1;
            for (int i = 0; i < e.Vars.Count; ++i)
            {
                if (e.Coefs[i] != 0.0 && !known[e.Vars[i]])
                {
                    ++count;
                    unknownIndex = i;
                }
            }
            return count;
        }

        /// <summary>
        /// Const plus the known terms, leaving out position skip (-1 keeps them all); unknown terms
        /// are simply not added.
        /// </summary>
        double KnownSum(Expr e, int skip)
        {
            double s = e.Const;
            for (int i = 0; i < e.Vars.Count; ++i)
            {
                if (i != skip && known[e.Vars[i]])
                    s += e.Coefs[i] * values[e.Vars[i]];
            }
            return s;
        }

        /// <summary>
        /// A missing list counts as all known.
        /// </summary>
        bool AllKnown(List<Expr> list)
        {
            if (list == null)
                return true;
            for (int i = 0; i < list.Count; ++i)
            {
                if (CountUnknown(list[i], out _) != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Takes the largest minimum, then lowers it to any smaller maximum. Example: mins 10 and
        /// 30 with a max of 20 give 30 and then 20, so a max wins over a conflicting min.
        /// </summary>
        double Bound(Equation eq)
        {
            double v = 0.0;
            bool has = false;
            if (eq.Mins != null)
            {
                for (int i = 0; i < eq.Mins.Count; ++i)
                {
                    double x = KnownSum(eq.Mins[i], -1);
                    if (!has || x > v)
                        v = x;
                    has = true;
                }
            }
            if (eq.Maxs != null)
            {
                for (int i = 0; i < eq.Maxs.Count; ++i)
                {
                    double x = KnownSum(eq.Maxs[i], -1);
                    if (!has || x < v)
                        v = x;
                    has = true;
                }
            }
            return v;
        }

        /// <summary>
        /// Sweeps until a whole pass solves nothing, since a value found late in the list can
        /// unlock equations earlier in it.
        /// </summary>
        void Propagate()
        {
            bool progress = true;
            while (progress)
            {
                progress = false;
                for (int i = 0; i < equations.Count; ++i)
                {
                    var eq = equations[i];
                    if (eq.Done)
                        continue;
                    if (eq.Linear != null)
                    {
                        int count = CountUnknown(eq.Linear, out int u);
                        if (count == 0)
                            eq.Done = true;
                        else if (count == 1)
                        {
                            int v = eq.Linear.Vars[u];
                            // A single unknown in c*u + rest = 0 gives u = -rest / c. Example: x1
                            // - x0 - 100 = 0 with x0 = 20 gives x1 = 120.
                            values[v] = -KnownSum(eq.Linear, u) / eq.Linear.Coefs[u];
                            known[v] = true;
                            eq.Done = true;
                            progress = true;
                        }
                    }
                    else
                    {
                        // A min/max rule fixes its target only when every bound is known; until
                        // then it waits for the linear system.
                        int count = CountUnknown(eq.Target, out int u);
                        if (count == 0)
                            eq.Done = true;
                        else if (count == 1 && AllKnown(eq.Mins) && AllKnown(eq.Maxs))
                        {
                            int v = eq.Target.Vars[u];
                            // Solves target = Bound for the one unknown. For a centre line, 0.5*x0
                            // + 0.5*x1 = 150 with x0 = 100 gives x1 = (150 - 50) / 0.5 = 200.
                            values[v] = (Bound(eq) - KnownSum(eq.Target, u)) / eq.Target.Coefs[u];
                            known[v] = true;
                            eq.Done = true;
                            progress = true;
                        }
                    }
                }
            }
        }

        bool HasUnknown()
        {
            for (int i = 0; i < known.Length; ++i)
            {
                if (!known[i])
                    return true;
            }
            return false;
        }

        #endregion

        #region linear system

        /// <summary>
        /// Solves what propagation could not: the equations left with two or more unknowns, the
        /// min/max rules whose bounds are not known yet (each taken as an equation with the
        /// bound that wins, found in up to four rounds), and the star sizes, which share one
        /// unknown unit per connected group.
        /// </summary>
        void SolveRemaining()
        {
            // The snapshot taken after propagation lets each round start from the same partly
            // known state, so values from a round with other choices do not leak into the next.
            var savedValues = (double[])values.Clone();
            var savedKnown = (bool[])known.Clone();
            for (int round = 0; round < 4; ++round)
            {
                if (round > 0)
                {
                    Array.Copy(savedValues, values, values.Length);
                    Array.Copy(savedKnown, known, known.Length);
                }
                SolveLinear();
                bool changed = false;
                for (int i = 0; i < equations.Count; ++i)
                {
                    var eq = equations[i];
                    if (eq.Done || eq.Linear != null)
                        continue;
                    // BestEntry evaluates the entries with the values this round just produced.
                    int best = BestEntry(eq);
                    if (best != eq.Chosen)
                    {
                        eq.Chosen = best;
                        changed = true;
                    }
                }
                // Stops once no rule changes its entry; after four rounds, the last solve stands
                // even if the choices still differ.
                if (!changed)
                    break;
            }
            // Every variable now counts as known, so the Propagate that follows only closes the
            // remaining equations.
            for (int i = 0; i < known.Length; ++i)
                known[i] = true;
        }

        int EntryCount(Equation eq) => (eq.Mins?.Count ?? 0) + (eq.Maxs?.Count ?? 0);

        /// <summary>
        /// Entries are numbered across the Mins and then the Maxs: with 2 mins, index 2 is the
        /// first max.
        /// </summary>
        Expr Entry(Equation eq, int index)
        {
            int m = eq.Mins?.Count ?? 0;
            return index < m ? eq.Mins[index] : eq.Maxs[index - m];
        }

        /// <summary>The entry that decides the bound with the current values.</summary>
        int BestEntry(Equation eq)
        {
            // The first entry always sets the running value, and each later one must beat it by
            // more than 1e-6, so near ties keep the earlier entry and rounds do not flip between
            // equal bounds.
            int best = eq.Chosen;
            double bestValue = 0.0;
            bool has = false;
            int m = eq.Mins?.Count ?? 0;
            if (m > 0)
            {
                for (int i = 0; i < m; ++i)
                {
                    double x = Evaluate(eq.Mins[i]);
                    if (!has || x > bestValue + 1e-6)
                    {
                        best = i;
                        bestValue = x;
                        has = true;
                    }
                }
            }
            if (eq.Maxs != null)
            {
                for (int i = 0; i < eq.Maxs.Count; ++i)
                {
                    double x = Evaluate(eq.Maxs[i]);
                    // Maxima compete against a running value that already includes the minima, in
                    // the same order as Bound, so a maximum below the largest minimum is chosen.
                    if (!has || x < bestValue - 1e-6)
                    {
                        best = m + i;
                        bestValue = x;
                        has = true;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Uses every value, known or not; it is called after SolveLinear has filled them all in.
        /// </summary>
        double Evaluate(Expr e)
        {
            double s = e.Const;
            for (int i = 0; i < e.Vars.Count; ++i)
                s += e.Coefs[i] * values[e.Vars[i]];
            return s;
        }

        /// <summary>
        /// Builds one row per open equation, groups the unknowns, adds a unit column for each group
        /// that holds a star, and writes the Gauss-Jordan result into values.
        /// </summary>
        void SolveLinear()
        {
            var rows = new List<Expr>();
            for (int i = 0; i < equations.Count; ++i)
            {
                var eq = equations[i];
                if (eq.Done)
                    continue;
                if (eq.Linear != null)
                {
                    rows.Add(eq.Linear);
                    continue;
                }
                var e = new Expr();
                e.Add(eq.Target, 1.0);
                // A rule whose bounds are all known becomes target = Bound; otherwise it becomes
                // target = the chosen entry, with Chosen clamped to the last entry.
                if (AllKnown(eq.Mins) && AllKnown(eq.Maxs))
                    e.Const -= Bound(eq);
                else
                    e.Add(Entry(eq, Math.Min(eq.Chosen, EntryCount(eq) - 1)), -1.0);
                rows.Add(e);
            }

            // Columns are the unknown variables; star groups add one unit column each.
            var column = new Dictionary<int, int>();
            // The unknown variable numbers, in column order.
            var unknowns = new List<int>();
            for (int i = 0; i < known.Length; ++i)
            {
                if (!known[i])
                {
                    column[i] = unknowns.Count;
                    unknowns.Add(i);
                }
            }
            int n = unknowns.Count;
            // Union-find over the columns: unknowns that share a row end up in one group.
            var parent = new int[n];
            for (int i = 0; i < n; ++i)
                parent[i] = i;
            foreach (var row in rows)
            {
                int first = -1;
                for (int i = 0; i < row.Vars.Count; ++i)
                {
                    if (column.TryGetValue(row.Vars[i], out int c))
                    {
                        if (first < 0)
                            first = c;
                        else
                            Union(parent, first, c);
                    }
                }
            }
            // A star rect joins the groups of its two edges: the whole chain shares one unit.
            foreach (var s in stars)
            {
                if (column.TryGetValue(s.MinVar, out int c0) && column.TryGetValue(s.MaxVar, out int c1))
                    Union(parent, c0, c1);
            }
            var unitColumn = new Dictionary<int, int>();
            var starRows = new List<(Star star, int unit)>();
            int columns = n;
            foreach (var s in stars)
            {
                int c;
                // Takes the column of MinVar, or else that of MaxVar; a star whose two edges are
                // both already known gets no row.
                if (!column.TryGetValue(s.MinVar, out c) && !column.TryGetValue(s.MaxVar, out c))
                    continue;
                // Example: two stars of weights 1 and 2 in one chain that leaves 300 free share
                // one unit, which solves to 100, giving sizes 100 and 200.
                int root = Find(parent, c);
                if (!unitColumn.TryGetValue(root, out int unit))
                {
                    unit = columns++;
                    unitColumn[root] = unit;
                }
                starRows.Add((s, unit));
            }
            // With no unknowns there is nothing to solve.
            if (n == 0)
                return;

            int m = rows.Count + starRows.Count;
            // The augmented matrix has one row per equation and per star, one column per unknown
            // and per unit, and the right-hand side last.
            var a = new double[m, columns + 1];
            int r = 0;
            foreach (var row in rows)
            {
                // A row states that its terms plus Const equal 0, so Const and the known terms
                // move to the right-hand side with their signs flipped.
                double rhs = -row.Const;
                for (int i = 0; i < row.Vars.Count; ++i)
                {
                    if (column.TryGetValue(row.Vars[i], out int c))
                        a[r, c] += row.Coefs[i];
                    else
                        rhs -= row.Coefs[i] * values[row.Vars[i]];
                }
                a[r, columns] = rhs;
                ++r;
            }
            foreach (var (s, unit) in starRows)
            {
                double rhs = 0.0;
                if (column.TryGetValue(s.MaxVar, out int cmax))
                    a[r, cmax] += 1.0;
                else
                    rhs -= values[s.MaxVar];
                if (column.TryGetValue(s.MinVar, out int cmin))
                    a[r, cmin] -= 1.0;
                else
                    rhs += values[s.MinVar];
                // The star row reads: max edge minus min edge minus Weight times unit equals 0,
                // with known edges moved to the right.
                a[r, unit] = -s.Weight;
                a[r, columns] = rhs;
                ++r;
            }

            // Only the first n results are variables; the unit values in later columns are
            // dropped.
            var solution = Eliminate(a, m, columns);
            for (int i = 0; i < n; ++i)
            {
                values[unknowns[i]] = solution[i];
                known[unknowns[i]] = true;
            }
        }

        static int Find(int[] parent, int i)
        {
            while (parent[i] != i)
            {
                // Path halving: each step points a node at its grandparent, which shortens later
                // searches.
                parent[i] = parent[parent[i]];
                i = parent[i];
            }
            return i;
        }

        static void Union(int[] parent, int a, int b)
        {
            a = Find(parent, a);
            b = Find(parent, b);
            // The root of b is placed under the root of a.
            if (a != b)
                parent[b] = a;
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting. Rows that reduce to nothing (repeated
        /// or conflicting equations) are skipped; columns without a pivot (free unknowns) are 0.
        /// </summary>
        static double[] Eliminate(double[,] a, int rows, int columns)
        {
            // Entries of 1e-9 or less count as zero, both when choosing a pivot and when deciding
            // that a column is free.
            const double eps = 1e-9;
            var pivotColumnOfRow = new int[rows];
            int pivotRow = 0;
            for (int c = 0; c < columns && pivotRow < rows; ++c)
            {
                int best = -1;
                double bestAbs = eps;
                for (int r = pivotRow; r < rows; ++r)
                {
                    double abs = Math.Abs(a[r, c]);
                    if (abs > bestAbs)
                    {
                        bestAbs = abs;
                        best = r;
                    }
                }
                // No usable pivot: the column is free, and pivotRow stays for the next column.
                if (best < 0)
                    continue;
                if (best != pivotRow)
                {
                    for (int k = 0; k <= columns; ++k)
                    {
                        double t = a[best, k];
                        a[best, k] = a[pivotRow, k];
                        a[pivotRow, k] = t;
                    }
                }
                // Scaling from column c onward makes the pivot 1.
                double p = a[pivotRow, c];
                for (int k = c; k <= columns; ++k)
                    a[pivotRow, k] /= p;
                // Clears column c in every other row, above as well as below, so the end result is
                // reduced and each pivot row holds a single unknown.
                for (int r = 0; r < rows; ++r)
                {
                    if (r == pivotRow)
                        continue;
                    double f = a[r, c];
                    if (f == 0.0)
                        continue;
                    for (int k = c; k <= columns; ++k)
                        a[r, k] -= f * a[pivotRow, k];
                }
                // Records which column this row solves, read when the solution is collected.
                pivotColumnOfRow[pivotRow] = c;
                ++pivotRow;
            }
            var x = new double[columns];
            // Free columns are 0, so each pivot row gives its unknown directly.
            for (int r = 0; r < pivotRow; ++r)
                x[pivotColumnOfRow[r]] = a[r, columns];
            return x;
        }

        #endregion
    }
}
