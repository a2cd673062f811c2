/*
 * Represents SVG path data as a list of commands that keep the numbers as written, including their
 * relative or absolute form. Parse reads the 'd' grammar into that list and stops at the first
 * error, keeping what came before. SvgPathBuilder produces the same list for shapes built in code.
 * AddTo replays the list into an IPath, resolving relative numbers, smooth-curve reflections and
 * closes into absolute figures. It carries the current point, the figure start, the last control
 * point and the previous command from one segment to the next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Svg
{
    /// <summary>The commands of SVG path data, by their letters M L H V C S Q T A Z.</summary>
    public enum SvgPathCommand
    {
        MoveTo,
        LineTo,
        HorizontalLineTo,
        VerticalLineTo,
        CurveTo,
        SmoothCurveTo,
        QuadraticCurveTo,
        SmoothQuadraticCurveTo,
        ArcTo,
        ClosePath,
    }

    /// <summary>
    /// One command of path data with its numbers as written (relative when its letter is lower
    /// case). An arc's numbers are rx, ry, x-axis rotation, large-arc flag, sweep flag, x, y.
    /// </summary>
    public readonly struct SvgPathSegment
    {
        public SvgPathSegment(SvgPathCommand command, bool relative, params float[] values)
        {
            Command = command;
            Relative = relative;
            // A null array becomes empty, so Values is never null, even for ClosePath.
            Values = values ?? Array.Empty<float>();
        }

        public SvgPathCommand Command { get; }
        public bool Relative { get; }
        public float[] Values { get; }

        /// <summary>
        /// The letter order must match the SvgPathCommand enum order, because TryGetCommand and
        /// ToString convert between them by index.
        /// </summary>
        private static readonly string Letters = "MLHVCSQTAZ";

        /// <summary>
        /// Gives how many numbers one instance of the command consumes. Parse uses it to size each
        /// segment's array, and ClosePath takes none.
        /// </summary>
        internal static int ArgCount(SvgPathCommand c)
        {
            switch (c)
            {
                case SvgPathCommand.MoveTo:
                case SvgPathCommand.LineTo:
                case SvgPathCommand.SmoothQuadraticCurveTo: return 2;
                case SvgPathCommand.HorizontalLineTo:
                case SvgPathCommand.VerticalLineTo: return 1;
                case SvgPathCommand.CurveTo: return 6;
                case SvgPathCommand.SmoothCurveTo:
                case SvgPathCommand.QuadraticCurveTo: return 4;
                case SvgPathCommand.ArcTo: return 7;
                default: return 0;
            }
        }

        internal static bool TryGetCommand(char letter, out SvgPathCommand command, out bool relative)
        {
            // Case is folded only for lookup; the original case decides Relative, so 'l' gives
            // LineTo and relative. For an unknown letter, the index is clamped to 0 so the out
            // value is a defined command, but the return value is false.
            int i = Letters.IndexOf(char.ToUpperInvariant(letter));
            command = (SvgPathCommand)Math.Max(i, 0);
            relative = char.IsLower(letter);
            return i >= 0;
        }

        public override string ToString()
        {
            // Indexes Letters by the enum value and restores lower case for relative segments, so
            // a relative line prints as "l 10 20".
            char c = Letters[(int)Command];
            var sb = new StringBuilder();
            sb.Append(Relative ? char.ToLowerInvariant(c) : c);
            foreach (var v in Values)
                sb.Append(' ').Append(v.ToString("R", CultureInfo.InvariantCulture));
            return sb.ToString();
        }
    }

    /// <summary>
    /// The data of a path element ('d'): a list of commands, read by the SVG path grammar, that
    /// builds into a graphics path.
    /// </summary>
    public sealed class SvgPathData
    {
        private readonly List<SvgPathSegment> _segments;

        public SvgPathData(IEnumerable<SvgPathSegment> segments)
        {
            _segments = new List<SvgPathSegment>(segments ?? Array.Empty<SvgPathSegment>());
        }

        public IReadOnlyList<SvgPathSegment> Segments => _segments;

        /// <summary>True when there is nothing to draw (no segment after a move).</summary>
        public bool IsEmpty => _segments.TrueForAll(s => s.Command == SvgPathCommand.MoveTo);

        /// <summary>
        /// Reads path data. As SVG says for errors, the commands read before the first bad one are
        /// kept and the rest is dropped; a path that does not start with a move is empty.
        /// </summary>
        public static SvgPathData Parse(string text)
        {
            var list = new List<SvgPathSegment>();
            var s = text ?? string.Empty;
            int i = 0;
            // cmd and rel persist across loop iterations, so numbers with no letter before them
            // repeat the last command. For example, "L1 2 3 4" yields two LineTo segments.
            SvgPathCommand cmd = SvgPathCommand.MoveTo;
            bool rel = false, haveCommand = false;
            while (true)
            {
                // A comma is never skipped here, only between a segment's own numbers (k > 0).
                SkipSeparators(s, ref i, false);
                if (i >= s.Length)
                    break;
                if (char.IsLetter(s[i]))
                {
                    // An unknown letter ends parsing, and the segments read so far are kept.
                    if (!SvgPathSegment.TryGetCommand(s[i], out cmd, out rel))
                        break;
                    // The first command must be a move, so "L1 2" yields an empty path.
                    if (list.Count == 0 && cmd != SvgPathCommand.MoveTo)
                        break;
                    haveCommand = true;
                    i++;
                    if (cmd == SvgPathCommand.ClosePath)
                    {
                        list.Add(new SvgPathSegment(cmd, rel));
                        continue;
                    }
                }
                else if (!haveCommand || cmd == SvgPathCommand.ClosePath)
                {
                    // A number with no command before it, or numbers after Z, end the data.
                    break;
                }
                // A partly read segment is never added: if any of its n numbers fails, the loop
                // breaks before the Add.
                int n = SvgPathSegment.ArgCount(cmd);
                var v = new float[n];
                bool ok = true;
                for (int k = 0; k < n && ok; k++)
                {
                    // Before the first number only whitespace is skipped; before the later ones a
                    // comma is skipped as well.
                    SkipSeparators(s, ref i, k > 0);
                    // The arc's two flags are single digits and may touch what follows ("a1 1 0 00 1 1").
                    if (cmd == SvgPathCommand.ArcTo && (k == 3 || k == 4))
                    {
                        // Each flag is exactly one character, '0' or '1'. In "a1 1 0 00 1 1" this
                        // gives rx=1, ry=1, rotation=0, both flags 0, x=1, y=1.
                        ok = i < s.Length && (s[i] == '0' || s[i] == '1');
                        if (ok)
                            v[k] = s[i++] - '0';
                    }
                    else
                    {
                        // The number reader advances i past what it consumes; a failure ends
                        // parsing and drops this segment.
                        ok = SvgNumberReader.TryReadNumber(s, ref i, out v[k]);
                    }
                }
                if (!ok)
                    break;
                // After the Add, cmd may switch from MoveTo to LineTo, but rel is kept, so "m1 1 2
                // 2" continues as a relative line.
                list.Add(new SvgPathSegment(cmd, rel, v));
                // Numbers after a move are lines.
                if (cmd == SvgPathCommand.MoveTo)
                    cmd = SvgPathCommand.LineTo;
            }
            return new SvgPathData(list);
        }

        private static void SkipSeparators(string s, ref int i, bool comma)
        {
            while (i < s.Length && (char.IsWhiteSpace(s[i]) || (s[i] == ',' && comma)))
                i++;
        }

        public override string ToString()
        {
            return string.Join(" ", _segments);
        }

        /// <summary>
        /// Adds the path's figures to path, in absolute coordinates: smooth curves reflect the
        /// previous control point, and a close returns to the figure's start.
        /// </summary>
        public void AddTo(IPath path)
        {
            PointF cur = PointF.Empty, start = PointF.Empty, lastCtrl = PointF.Empty;
            SvgPathCommand prev = SvgPathCommand.MoveTo;
            foreach (var seg in _segments)
            {
                var v = seg.Values;
                // Relative numbers are offsets from the current point as it was before this
                // segment, so a relative "l 5 0" from (10,10) ends at (15,10).
                float ox = seg.Relative ? cur.X : 0f, oy = seg.Relative ? cur.Y : 0f;
                // Reads the pair of numbers at index k as a point, resolved against this segment's
                // origin.
                PointF P(int k) => new PointF(ox + v[k], oy + v[k + 1]);
                switch (seg.Command)
                {
                    case SvgPathCommand.MoveTo:
                        // A move while a figure is open ends that figure as open, or cancels it if
                        // it has no segments yet.
                        EndOpenFigure(path);
                        cur = start = P(0);
                        path.BeginFigure(cur);
                        break;
                    case SvgPathCommand.LineTo:
                        cur = P(0);
                        path.AddLine(cur);
                        break;
                    case SvgPathCommand.HorizontalLineTo:
                        cur = new PointF(ox + v[0], cur.Y);
                        path.AddLine(cur);
                        break;
                    case SvgPathCommand.VerticalLineTo:
                        cur = new PointF(cur.X, oy + v[0]);
                        path.AddLine(cur);
                        break;
                    case SvgPathCommand.CurveTo:
                        lastCtrl = P(2);
                        path.AddBezier(P(0), lastCtrl, cur = P(4));
                        break;
                    case SvgPathCommand.SmoothCurveTo:
                        {
                            // The first control point is the previous second control point
                            // mirrored through the current point, but only after C or S. For
                            // example, with cur (10,0) and lastCtrl (8,2), c1 is (12,-2). After
                            // any other command, c1 is the current point.
                            var c1 = prev == SvgPathCommand.CurveTo || prev == SvgPathCommand.SmoothCurveTo
                                ? new PointF(2 * cur.X - lastCtrl.X, 2 * cur.Y - lastCtrl.Y) : cur;
                            lastCtrl = P(0);
                            path.AddBezier(c1, lastCtrl, cur = P(2));
                            break;
                        }
                    case SvgPathCommand.QuadraticCurveTo:
                        lastCtrl = P(0);
                        path.AddQuadraticBezier(lastCtrl, cur = P(2));
                        break;
                    case SvgPathCommand.SmoothQuadraticCurveTo:
                        // Follows the same reflection rule as S, but only after Q or T. lastCtrl
                        // is shared with cubic curves, so the prev check keeps a cubic's control
                        // point from being mirrored into a quadratic.
                        lastCtrl = prev == SvgPathCommand.QuadraticCurveTo || prev == SvgPathCommand.SmoothQuadraticCurveTo
                            ? new PointF(2 * cur.X - lastCtrl.X, 2 * cur.Y - lastCtrl.Y) : cur;
                        path.AddQuadraticBezier(lastCtrl, cur = P(0));
                        break;
                    case SvgPathCommand.ArcTo:
                        {
                            // The radii are taken as absolute values and the flags are read as
                            // nonzero or zero. The arc's start is the current point already in the
                            // path.
                            var end = P(5);
                            path.AddArc(new ArcSegment
                            {
                                Point = end,
                                Size = new SizeF(Math.Abs(v[0]), Math.Abs(v[1])),
                                RotationAngle = v[2],
                                ArcSize = v[3] != 0 ? ArcSize.Large : ArcSize.Small,
                                SweepDirection = v[4] != 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                            });
                            cur = end;
                            break;
                        }
                    case SvgPathCommand.ClosePath:
                        // Z closes a figure that has segments and cancels one that has none. A Z
                        // directly after another Z therefore cancels the empty figure the first
                        // one began.
                        if (path.FigureStarted && path.FigureHasSegments)
                            path.EndFigure(FigureEnd.Closed);
                        else if (path.FigureStarted)
                            path.CancelFigure();
                        // Both relative and absolute Z return to the last move's point, so a
                        // relative command that follows is measured from there.
                        cur = start;
                        // A command after a close starts a new figure at the same point.
                        path.BeginFigure(cur);
                        break;
                }
                prev = seg.Command;
            }
            // Ends whatever the last move or Z left open. This includes the empty figure a
            // trailing Z begins, which is cancelled.
            EndOpenFigure(path);
        }

        /// <summary>
        /// The same open-or-cancel rule serves both a new move and the end of the data, so no
        /// figure without segments is ever left in the path.
        /// </summary>
        private static void EndOpenFigure(IPath path)
        {
            if (path.FigureStarted)
            {
                if (path.FigureHasSegments)
                    path.EndFigure(FigureEnd.Open);
                else
                    path.CancelFigure();
            }
        }
    }

    /// <summary>
    /// Builds path data command by command, for the shapes that are drawn as paths.
    /// </summary>
    public sealed class SvgPathBuilder
    {
        private readonly List<SvgPathSegment> _segments = new List<SvgPathSegment>();

        public void AddMoveTo(bool relative, float x, float y)
        {
            _segments.Add(new SvgPathSegment(SvgPathCommand.MoveTo, relative, x, y));
        }

        public void AddLineTo(bool relative, float x, float y)
        {
            _segments.Add(new SvgPathSegment(SvgPathCommand.LineTo, relative, x, y));
        }

        public void AddEllipticalArc(bool relative, float rx, float ry, float xAxisRotation, ArcSize arcSize, SweepDirection sweepDirection, float x, float y)
        {
            // Encodes the enums as the 1/0 flag numbers that Parse produces and AddTo tests
            // against zero.
            _segments.Add(new SvgPathSegment(SvgPathCommand.ArcTo, relative, rx, ry, xAxisRotation,
                arcSize == ArcSize.Large ? 1f : 0f, sweepDirection == SweepDirection.Clockwise ? 1f : 0f, x, y));
        }

        public void AddClosePath(bool relative)
        {
            _segments.Add(new SvgPathSegment(SvgPathCommand.ClosePath, relative));
        }

        public SvgPathData ToPathData()
        {
            // The list is copied by the SvgPathData constructor, so later Add calls on the builder
            // do not change path data already returned.
            return new SvgPathData(_segments);
        }
    }
}
