/*
 * Parses the TrueType 'glyf' outlines for drawing and hinting. The constructor copies each glyph's
 * bytes at the loca offsets and lengths, then wraps them in a simple or composite entry, chosen by
 * the sign of the contour count. Points are decoded lazily: a glyph's UpdatePointCash calls back
 * into the table's AddPoints, which decodes simple glyphs directly and recurses through composite
 * components. Each component's transform is composed with its parent's, so the glyph ends up with
 * one flat list of absolute points, on-curve flags and contour ranges. GetX and AbsX read that
 * cache, so UpdatePointCash, Load, Contours or Flags must run first.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// The 'glyf' table read for drawing: each glyph's contours as absolute points with their
    /// on-curve flags; composite glyphs are flattened into the points of their components.
    /// </summary>
    internal class GlyfTable : TagWriterBase
    {
        /// <summary>The first and last point of one contour.</summary>
        internal struct ContourRange
        {
            /// <summary>
            /// Both indices are inclusive positions in the glyph's flattened point arrays, so later
            /// components of a composite get ranges shifted past the earlier components' points.
            /// </summary>
            internal int StartIndex;
            internal int EndIndex;

            internal ContourRange(int start, int end)
            {
                StartIndex = start;
                EndIndex = end;
            }

            internal int Start => StartIndex;
            internal int End => EndIndex;
        }

        /// <summary>One glyph: its bounds, and its points once <see cref="UpdatePointCash"/> has run.</summary>
        internal class GlyfGlyph
        {
            readonly GlyfTable _table;
            readonly int _index;
            internal readonly short MinX, MinY, MaxX, MaxY;
            internal short YMax => MaxY;
            internal short XMin => MinX;
            internal short YMin => MinY;
            internal short XMax => MaxX;

            /// <summary>
            /// Null until UpdatePointCash fills it; reading Contours decodes it first.
            /// </summary>
            internal ContourRange[] gpContours;
            internal byte[] onCurveBits;
            float[] _xs;
            float[] _ys;

            internal GlyfGlyph(GlyfTable table, int index, byte[] data)
            {
                _table = table;
                _index = index;
                // The header is big-endian: bytes 0 and 1 hold the contour count, and bytes 2 to 9
                // hold the signed 16-bit bounds read here.
                MinX = (short)(data[2] << 8 | data[3]);
                MinY = (short)(data[4] << 8 | data[5]);
                MaxX = (short)(data[6] << 8 | data[7]);
                MaxY = (short)(data[8] << 8 | data[9]);
            }

            /// <summary>Decodes the points once.</summary>
            internal void UpdatePointCash()
            {
                // _xs doubles as the done marker; it is assigned after every other cache, so
                // non-null means all arrays are ready.
                if (_xs != null)
                    return;
                var xs = new List<float>();
                var ys = new List<float>();
                var on = new List<bool>();
                var contours = new List<ContourRange>();
                // The identity matrix starts the recursion, and composite components multiply
                // their own transforms onto it; depth 0 lets AddPoints stop after eight nested
                // levels.
                _table.AddPoints(_index, System.Numerics.Matrix3x2.Identity, xs, ys, on, contours, 0);
                // Bytes are packed lowest bit first; 10 points need (10 + 7) / 8 = 2 bytes, plus
                // one spare, giving 3.
                var bits = new byte[(on.Count + 7) / 8 + 1];
                for (int i = 0; i < on.Count; i++)
                    if (on[i])
                        bits[i >> 3] |= (byte)(1 << (i & 7));
                onCurveBits = bits;
                gpContours = contours.ToArray();
                _ys = ys.ToArray();
                _xs = xs.ToArray();
            }

            internal float AbsX(int i) => _xs[i];

            internal float AbsY(int i) => _ys[i];

            /// <summary>
            /// Zero until the points are decoded, so call Load first when the count matters.
            /// </summary>
            internal int PointCount => _xs?.Length ?? 0;

            /// <summary>Decodes the points once (<see cref="UpdatePointCash"/>).</summary>
            internal void Load() => UpdatePointCash();

            /// <summary>The contours, the points decoded first.</summary>
            internal ContourRange[] Contours
            {
                get
                {
                    UpdatePointCash();
                    return gpContours;
                }
            }

            /// <summary>
            /// The on-curve flags as 32-bit words, one bit a point (the lowest bit first), with room
            /// for the four phantom points a hinter adds after the outline points.
            /// </summary>
            internal uint[] Flags
            {
                get
                {
                    if (_flagWords == null)
                    {
                        UpdatePointCash();
                        // Four extra bits are reserved for the phantom points and stay clear; with
                        // 30 outline points, (30 + 4 + 31) >> 5 gives 2 words, while 28 points fit
                        // in 1.
                        var words = new uint[(PointCount + 4 + 31) >> 5];
                        for (int i = 0; i < PointCount; i++)
                            if ((onCurveBits[i >> 3] & (1 << (i & 7))) != 0)
                                words[i >> 5] |= 1u << (i & 31);
                        _flagWords = words;
                    }
                    return _flagWords;
                }
            }
            uint[] _flagWords;

            /// <summary>The x of point i, in font units.</summary>
            internal float GetX(int i) => _xs[i];

            /// <summary>The y of point i, in font units.</summary>
            internal float GetY(int i) => _ys[i];

            /// <summary>The glyph's hinting instructions (empty when it has none).</summary>
            internal byte[] Instructions
            {
                get
                {
                    // Read from the raw bytes on first use; the null check works as a cache marker
                    // because ReadInstructions always returns an array.
                    if (_instructions == null)
                        _instructions = _table.ReadInstructions(_index);
                    return _instructions;
                }
            }
            byte[] _instructions;
        }

        /// <summary>A glyph drawn by its own contours.</summary>
        internal sealed class SimpleGlyphEntry : GlyfGlyph
        {
            internal SimpleGlyphEntry(GlyfTable table, int index, byte[] data) : base(table, index, data)
            {
            }
        }

        /// <summary>A glyph made of other glyphs; its contours are theirs, in the order of <see cref="Components"/>.</summary>
        internal sealed class CompositeGlyphEntry : GlyfGlyph
        {
            /// <summary>
            /// Only the glyph index is kept; AddComposite decodes offsets and transforms again from
            /// the raw bytes.
            /// </summary>
            internal sealed class ComponentRef
            {
                internal int GlyphIndex;
            }

            internal readonly List<ComponentRef> Components = new List<ComponentRef>();

            internal CompositeGlyphEntry(GlyfTable table, int index, byte[] data) : base(table, index, data)
            {
                // Runs in the constructor, so the component list is complete as soon as the entry
                // exists.
                WalkComponents(data, (glyph, flags) => Components.Add(new ComponentRef { GlyphIndex = glyph }));
            }
        }

        /// <summary>Calls the action with each component's glyph index and flags; returns the position after the last component.</summary>
        static int WalkComponents(byte[] d, Action<int, int> component)
        {
            // Components start right after the 10-byte header.
            int pos = 10;
            // Stops when fewer than four bytes remain for flags and glyph index, so a truncated
            // record ends the walk.
            while (pos + 4 <= d.Length)
            {
                int flags = d[pos] << 8 | d[pos + 1];
                component(d[pos + 2] << 8 | d[pos + 3], flags);
                // Skips flags and glyph index, then the two arguments: two 16-bit words when flag
                // 1 is set, two bytes otherwise.
                pos += 4 + ((flags & 1) != 0 ? 4 : 2);
                // Transform size: flag 0x0008 one scale (2 bytes), 0x0040 separate x and y scales
                // (4), 0x0080 a 2x2 matrix (8); the first set flag wins.
                if ((flags & 0x0008) != 0)
                    pos += 2;
                else if ((flags & 0x0040) != 0)
                    pos += 4;
                else if ((flags & 0x0080) != 0)
                    pos += 8;
                if ((flags & 0x0020) == 0)
                    break;
            }
            return pos;
        }

        /// <summary>The instructions of a glyph: after the contour ends of a simple glyph, after the components of a composite one (when its last component says it has some).</summary>
        byte[] ReadInstructions(int index)
        {
            var d = _data[index];
            // The cast to short makes the count signed, so a composite's negative count takes the
            // second branch.
            int nContours = (short)(d[0] << 8 | d[1]);
            int pos;
            // In a simple glyph the instruction length follows one 2-byte end index per contour;
            // with 3 contours it sits at offset 16.
            if (nContours >= 0)
                pos = 10 + nContours * 2;
            else
            {
                int lastFlags = 0;
                pos = WalkComponents(d, (glyph, flags) => lastFlags = flags);
                // A composite has instructions only when its last component's flags carry 0x0100.
                if ((lastFlags & 0x0100) == 0)
                    return new byte[0];
            }
            if (pos + 2 > d.Length)
                return new byte[0];
            // The stated length is clamped to the bytes left after the 2-byte length field, so an
            // overlong length copies only what is present.
            int len = Math.Min(d[pos] << 8 | d[pos + 1], d.Length - pos - 2);
            var instructions = new byte[len];
            Array.Copy(d, pos + 2, instructions, 0, len);
            return instructions;
        }

        /// <summary>
        /// Raw glyph bytes by glyph index; null where the loca length is under the 10-byte header.
        /// </summary>
        readonly byte[][] _data;
        readonly GlyfGlyph[] _glyphs;

        internal unsafe GlyfTable(byte* p, LocaTable loca, int numGlyphs)
        {
            TableTag = TableTag.glyf;
            _data = new byte[numGlyphs][];
            _glyphs = new GlyfGlyph[numGlyphs];
            for (int i = 0; i < numGlyphs; i++)
            {
                // A length under 10 cannot hold the header, so such glyphs, including empty ones,
                // stay null in both arrays.
                int len = loca.GetLength(i);
                if (len >= 10)
                {
                    _data[i] = ByteArrayCopier.CopyFromPointer(p + loca.Offsets[i], len);
                    _glyphs[i] = (short)(_data[i][0] << 8 | _data[i][1]) >= 0 ? new SimpleGlyphEntry(this, i, _data[i]) : new CompositeGlyphEntry(this, i, _data[i]);
                }
            }
        }

        /// <summary>The glyphs by index; null for a glyph without an outline.</summary>
        internal GlyfGlyph[] Glyphs => _glyphs;

        internal GlyfGlyph[] GpGlyphEntries => _glyphs;

        /// <summary>The most points a glyph has, composite glyphs counted with all their components' points.</summary>
        internal int MaxPointCount
        {
            get
            {
                // -1 means not yet computed; the scan over all glyphs runs once.
                if (_maxPointCount < 0)
                {
                    var counts = new int[_data.Length];
                    int max = 0;
                    for (int i = 0; i < _data.Length; i++)
                        max = Math.Max(max, CountPoints(i, counts, 0));
                    _maxPointCount = max;
                }
                return _maxPointCount;
            }
        }
        int _maxPointCount = -1;

        /// <summary>The points of a glyph from its header (a simple glyph's last contour end; the sum of a composite's components).</summary>
        int CountPoints(int index, int[] counts, int depth)
        {
            // Missing glyphs and nesting past eight levels count as zero points, which also ends
            // components that refer back to themselves.
            if (index < 0 || index >= _data.Length || _data[index] == null || depth > 8)
                return 0;
            // Entries store count + 1, so 0 means not yet computed while a zero-point glyph is
            // still cached.
            if (counts[index] > 0)
                return counts[index] - 1;
            var d = _data[index];
            int nContours = (short)(d[0] << 8 | d[1]);
            int n = 0;
            // The last end index sits at 8 + nContours * 2; with two contours ending at 4 and 9
            // the glyph has 10 points. Zero contours give zero points.
            if (nContours > 0)
                n = (d[8 + nContours * 2] << 8 | d[9 + nContours * 2]) + 1;
            else if (nContours < 0)
                WalkComponents(d, (glyph, flags) => n += CountPoints(glyph, counts, depth + 1));
            counts[index] = n + 1;
            return n;
        }

        /// <summary>Appends the glyph's points, transformed, to the lists.</summary>
        void AddPoints(int index, System.Numerics.Matrix3x2 m, List<float> xs, List<float> ys, List<bool> on, List<ContourRange> contours, int depth)
        {
            // Bad indices and nesting past eight levels add nothing, which stops endless recursion
            // through components.
            if (index < 0 || index >= _data.Length || depth > 8)
                return;
            var d = _data[index];
            if (d == null)
                return;
            int nContours = (short)(d[0] << 8 | d[1]);
            if (nContours >= 0)
                AddSimple(d, nContours, m, xs, ys, on, contours);
            else
                AddComposite(d, m, xs, ys, on, contours, depth);
        }

        static void AddSimple(byte[] d, int nContours, System.Numerics.Matrix3x2 m, List<float> xs, List<float> ys, List<bool> on, List<ContourRange> contours)
        {
            int pos = 10;
            var ends = new int[nContours];
            for (int i = 0; i < nContours; i++, pos += 2)
                ends[i] = d[pos] << 8 | d[pos + 1];
            // The point count is the last end index plus one; zero contours give no points.
            int nPoints = nContours > 0 ? ends[nContours - 1] + 1 : 0;
            int instrLen = d[pos] << 8 | d[pos + 1];
            pos += 2 + instrLen;
            var flags = new byte[nPoints];
            // Flags are run-length coded: flag 8 means the next byte repeats this flag that many
            // more times, so 0x09 then 3 gives four on-curve flags. If the data runs out, the
            // remaining flags stay 0.
            for (int i = 0; i < nPoints && pos < d.Length;)
            {
                byte f = d[pos++];
                flags[i++] = f;
                if ((f & 8) != 0 && pos < d.Length)
                {
                    int rep = d[pos++];
                    for (int r = 0; r < rep && i < nPoints; r++)
                        flags[i++] = f;
                }
            }
            var x = new int[nPoints];
            var y = new int[nPoints];
            int v = 0;
            // X deltas accumulate into absolute values: flag 2 means one unsigned byte, positive
            // when flag 16 is set; otherwise flag 16 means x is unchanged and its absence a signed
            // 16-bit delta. x at 100 with flags 2 and 16 and byte 5 becomes 105.
            for (int i = 0; i < nPoints; i++)
            {
                byte f = flags[i];
                if ((f & 2) != 0)
                    v += (f & 16) != 0 ? d[pos++] : -d[pos++];
                else if ((f & 16) == 0)
                {
                    v += (short)(d[pos] << 8 | d[pos + 1]);
                    pos += 2;
                }
                x[i] = v;
            }
            v = 0;
            // Y deltas follow all x deltas and use flags 4 and 32 the same way, starting again
            // from 0.
            for (int i = 0; i < nPoints; i++)
            {
                byte f = flags[i];
                if ((f & 4) != 0)
                    v += (f & 32) != 0 ? d[pos++] : -d[pos++];
                else if ((f & 32) == 0)
                {
                    v += (short)(d[pos] << 8 | d[pos + 1]);
                    pos += 2;
                }
                y[i] = v;
            }
            // Points already in the lists belong to earlier components, so this glyph's contour
            // indices are shifted by their count.
            int baseIndex = xs.Count;
            for (int i = 0; i < nPoints; i++)
            {
                // Applies m as a row-vector transform: x' = x*M11 + y*M21 + M31 and y' = x*M12 +
                // y*M22 + M32.
                xs.Add(x[i] * m.M11 + y[i] * m.M21 + m.M31);
                ys.Add(x[i] * m.M12 + y[i] * m.M22 + m.M32);
                on.Add((flags[i] & 1) != 0);
            }
            int start = 0;
            for (int c = 0; c < nContours; c++)
            {
                // A contour whose end is below its start is skipped, but start still moves past
                // it.
                if (ends[c] >= start)
                    contours.Add(new ContourRange(baseIndex + start, baseIndex + ends[c]));
                start = ends[c] + 1;
            }
        }

        void AddComposite(byte[] d, System.Numerics.Matrix3x2 m, List<float> xs, List<float> ys, List<bool> on, List<ContourRange> contours, int depth)
        {
            int pos = 10;
            while (pos + 4 <= d.Length)
            {
                int flags = d[pos] << 8 | d[pos + 1];
                int glyph = d[pos + 2] << 8 | d[pos + 3];
                pos += 4;
                int dx, dy;
                if ((flags & 1) != 0)
                {
                    // Word arguments are signed 16-bit values; byte arguments are signed bytes, so
                    // 0xFF gives -1.
                    dx = (short)(d[pos] << 8 | d[pos + 1]);
                    dy = (short)(d[pos + 2] << 8 | d[pos + 3]);
                    pos += 4;
                }
                else
                {
                    dx = (sbyte)d[pos];
                    dy = (sbyte)d[pos + 1];
                    pos += 2;
                }
                // Point-matching arguments (ARGS_ARE_XY_VALUES clear) place no offset.
                if ((flags & 2) == 0)
                    dx = dy = 0;
                // a, b, c, e form the 2x2 part, which stays the identity unless a scale flag is
                // set.
                float a = 1, b = 0, c = 0, e = 1;
                if ((flags & 0x0008) != 0)
                {
                    a = e = F2Dot14(d, pos);
                    pos += 2;
                }
                else if ((flags & 0x0040) != 0)
                {
                    a = F2Dot14(d, pos);
                    e = F2Dot14(d, pos + 2);
                    pos += 4;
                }
                else if ((flags & 0x0080) != 0)
                {
                    a = F2Dot14(d, pos);
                    b = F2Dot14(d, pos + 2);
                    c = F2Dot14(d, pos + 4);
                    e = F2Dot14(d, pos + 6);
                    pos += 8;
                }
                // The constructor puts a, b into M11, M12, c, e into M21, M22 and the offset into
                // M31, M32, matching the formula in AddSimple.
                var local = new System.Numerics.Matrix3x2(a, b, c, e, dx, dy);
                // local * m applies the component's own transform first and then the parent's, so
                // nested points land in the outer glyph's space; points are appended in component
                // order.
                AddPoints(glyph, local * m, xs, ys, on, contours, depth + 1);
                if ((flags & 0x0020) == 0)
                    break;
            }
        }

        /// <summary>
        /// Signed 2.14 fixed point: 0x4000 is 1.0, 0x2000 is 0.5 and 0xC000 is -1.0.
        /// </summary>
        static float F2Dot14(byte[] d, int pos) => (short)(d[pos] << 8 | d[pos + 1]) / 16384f;
    }
}
