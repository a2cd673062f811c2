using System;
using System.Collections.Generic;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// The 'loca' table: where each glyph's data starts in 'glyf' (numGlyphs + 1 offsets).
    /// </summary>
    internal class LocaTable
    {
        internal readonly int[] Offsets;

        internal unsafe LocaTable(byte* p, int length, int numGlyphs, bool longOffsets)
        {
            Offsets = new int[numGlyphs + 1];
            int size = longOffsets ? 4 : 2;
            int count = Math.Min(numGlyphs + 1, length / size);
            for (int i = 0; i < count; i++)
                Offsets[i] = longOffsets ? BigEndian.ReadBe32At(p, i * 4) : BigEndian.ReadUShortBeAt(p, i * 2) * 2;
            for (int i = count; i <= numGlyphs; i++)
                Offsets[i] = count > 0 ? Offsets[count - 1] : 0;
        }

        /// <summary>The byte length of glyph <paramref name="i"/>'s data (0 for an empty glyph).</summary>
        internal int GetLength(int i) => Math.Max(0, Offsets[i + 1] - Offsets[i]);
    }

    /// <summary>
    /// The 'glyf' table as data: each glyph's bytes and bounds, the components of composite
    /// glyphs, and the writers of subset and merged 'glyf' and 'loca' tables.
    /// </summary>
    internal class GlyphOutlineTable : TagWriterBase
    {
        /// <summary>One glyph's data.</summary>
        internal sealed class Glyph
        {
            internal byte[] Data;
            internal short NumberOfContours;
            internal short XMin;
            internal short YMin;
            internal short XMax;
            internal short YMax;
            /// <summary>The glyphs a composite glyph is made of; null for a simple glyph.</summary>
            internal ushort[] Components;

            internal bool IsComposite => NumberOfContours < 0;
        }

        /// <summary>The glyphs by index; null for a glyph without an outline (such as a space).</summary>
        internal readonly Glyph[] Glyphs;

        internal unsafe GlyphOutlineTable(byte* p, LocaTable loca, int numGlyphs)
        {
            TableTag = TableTag.glyf;
            Glyphs = new Glyph[numGlyphs];
            for (int i = 0; i < numGlyphs; i++)
            {
                int len = loca.GetLength(i);
                if (len < 10)
                    continue;
                byte* gp = p + loca.Offsets[i];
                var glyph = new Glyph
                {
                    Data = ByteArrayCopier.CopyFromPointer(gp, len),
                    NumberOfContours = BigEndian.ReadInt16BeAt(gp, 0),
                    XMin = BigEndian.ReadInt16BeAt(gp, 2),
                    YMin = BigEndian.ReadInt16BeAt(gp, 4),
                    XMax = BigEndian.ReadInt16BeAt(gp, 6),
                    YMax = BigEndian.ReadInt16BeAt(gp, 8),
                };
                if (glyph.IsComposite)
                    glyph.Components = ReadComponents(glyph.Data);
                Glyphs[i] = glyph;
            }
        }

        /// <summary>The component glyph indices of composite glyph data.</summary>
        internal static ushort[] ReadComponents(byte[] d)
        {
            var list = new List<ushort>();
            int pos = 10;
            while (pos + 4 <= d.Length)
            {
                int flags = d[pos] << 8 | d[pos + 1];
                list.Add((ushort)(d[pos + 2] << 8 | d[pos + 3]));
                pos += 4;
                pos += (flags & 0x0001) != 0 ? 4 : 2;       // ARG_1_AND_2_ARE_WORDS
                if ((flags & 0x0008) != 0)                  // WE_HAVE_A_SCALE
                    pos += 2;
                else if ((flags & 0x0040) != 0)             // WE_HAVE_AN_X_AND_Y_SCALE
                    pos += 4;
                else if ((flags & 0x0080) != 0)             // WE_HAVE_A_TWO_BY_TWO
                    pos += 8;
                if ((flags & 0x0020) == 0)                  // MORE_COMPONENTS
                    break;
            }
            return list.ToArray();
        }

        /// <summary>Adds the components of the composite glyphs in the set, recursively.</summary>
        internal void AddReferencedGlyphIndices(HashSet<ushort> set)
        {
            var stack = new Stack<ushort>(set);
            while (stack.Count > 0)
            {
                int gi = stack.Pop();
                if (gi >= Glyphs.Length)
                    continue;
                var comps = Glyphs[gi]?.Components;
                if (comps == null)
                    continue;
                foreach (var c in comps)
                    if (set.Add(c))
                        stack.Push(c);
            }
        }

        /// <summary>
        /// Writes 'glyf' and 'loca' keeping the glyph indices: the glyphs in the set (all when the
        /// set is null) keep their data, the others become empty. Short offsets are used when
        /// <paramref name="longLoca"/> is false and the data fits; else it is set to true.
        /// </summary>
        internal void WriteSubset(FontWriter writer, List<TableTagRecord> entries, HashSet<ushort> glyphIndices, ref bool longLoca)
        {
            var chosen = new Glyph[Glyphs.Length];
            for (int i = 0; i < Glyphs.Length; i++)
                if (glyphIndices == null || glyphIndices.Contains((ushort)i))
                    chosen[i] = Glyphs[i];
            WriteGlyphs(writer, entries, chosen, ref longLoca);
        }

        /// <summary>
        /// Writes 'glyf' and 'loca' for <paramref name="numGlyphs"/> glyphs, each taken from the
        /// first source (in list order) that has an outline for it.
        /// </summary>
        internal static void WriteMerged(FontWriter writer, List<TableTagRecord> entries, List<FontTables> sources, ref bool longLoca, int numGlyphs)
        {
            var chosen = new Glyph[numGlyphs];
            for (int i = 0; i < numGlyphs; i++)
            {
                foreach (var s in sources)
                {
                    var gl = s.GlyphOutlines?.Glyphs;
                    if (gl != null && i < gl.Length && gl[i] != null)
                    {
                        chosen[i] = gl[i];
                        break;
                    }
                }
            }
            WriteGlyphs(writer, entries, chosen, ref longLoca);
        }

        static void WriteGlyphs(FontWriter writer, List<TableTagRecord> entries, Glyph[] glyphs, ref bool longLoca)
        {
            var offsets = new int[glyphs.Length + 1];
            var glyf = new TableTagRecord { Tag = TableTag.glyf, Offset = writer.Position };
            int pos = 0;
            for (int i = 0; i < glyphs.Length; i++)
            {
                offsets[i] = pos;
                var d = glyphs[i]?.Data;
                if (d != null)
                {
                    writer.WriteByteArray(d);
                    pos += d.Length;
                    // Each glyph starts on an even offset, as short 'loca' offsets need.
                    if ((pos & 1) != 0)
                    {
                        writer.WriteByte(0);
                        pos++;
                    }
                }
            }
            offsets[glyphs.Length] = pos;
            glyf.Size = writer.Position - glyf.Offset;
            entries.Add(glyf);
            writer.PadToWordBoundary();

            if (pos > 0x1FFFE)
                longLoca = true;
            var loca = new TableTagRecord { Tag = TableTag.loca, Offset = writer.Position };
            foreach (var o in offsets)
            {
                if (longLoca)
                    writer.WriteInt32(o);
                else
                    writer.WriteUInt16FromInt(o >> 1);
            }
            loca.Size = writer.Position - loca.Offset;
            entries.Add(loca);
            writer.PadToWordBoundary();
        }
    }

    /// <summary>
    /// Long metrics ('hmtx' or 'vmtx'): an advance and a side bearing per glyph, where the glyphs
    /// past the last long metric repeat its advance.
    /// </summary>
    internal abstract class LongMetricsTable : TagWriterBase
    {
        internal readonly ushort[] Advances;
        internal readonly short[] SideBearings;

        internal unsafe LongMetricsTable(TableTag tag, byte* p, int numGlyphs, int numMetrics, int length)
        {
            TableTag = tag;
            Advances = new ushort[numGlyphs];
            SideBearings = new short[numGlyphs];
            numMetrics = Math.Max(0, Math.Min(numMetrics, Math.Min(numGlyphs, length / 4)));
            ushort last = 0;
            for (int i = 0; i < numMetrics; i++)
            {
                last = Advances[i] = BigEndian.ReadUShortBeAt(p, i * 4);
                SideBearings[i] = BigEndian.ReadInt16BeAt(p, i * 4 + 2);
            }
            int pos = numMetrics * 4;
            for (int i = numMetrics; i < numGlyphs; i++)
            {
                Advances[i] = last;
                if (pos + 2 <= length)
                {
                    SideBearings[i] = BigEndian.ReadInt16BeAt(p, pos);
                    pos += 2;
                }
            }
        }

        protected ushort GetAdvance(int glyphIndex)
        {
            if (Advances.Length == 0)
                return 0;
            return glyphIndex >= 0 && glyphIndex < Advances.Length ? Advances[glyphIndex] : Advances[Advances.Length - 1];
        }

        protected short GetBearing(int glyphIndex)
        {
            return glyphIndex >= 0 && glyphIndex < SideBearings.Length ? SideBearings[glyphIndex] : (short)0;
        }

        /// <summary>Writes the metrics of <paramref name="numGlyphs"/> glyphs with <paramref name="numMetrics"/> long ones.</summary>
        internal void Write(FontWriter writer, List<TableTagRecord> entries, int numGlyphs, int numMetrics)
        {
            WriteMetrics(writer, entries, TableTag, numGlyphs, numMetrics, i => this);
        }

        /// <summary>
        /// Writes the metrics of each glyph from the first source that has an outline for it
        /// (the first source with these metrics when none has).
        /// </summary>
        protected static void WriteMerged(FontWriter writer, List<TableTagRecord> entries, TableTag tag, List<FontTables> sources,
            int numGlyphs, int numMetrics, Func<FontTables, LongMetricsTable> get)
        {
            WriteMetrics(writer, entries, tag, numGlyphs, numMetrics, i =>
            {
                LongMetricsTable fallback = null;
                foreach (var s in sources)
                {
                    var m = get(s);
                    if (m == null || i >= m.Advances.Length)
                        continue;
                    if (fallback == null)
                        fallback = m;
                    var gl = s.GlyphOutlines?.Glyphs;
                    if (gl != null && i < gl.Length && gl[i] != null)
                        return m;
                }
                return fallback;
            });
        }

        static void WriteMetrics(FontWriter writer, List<TableTagRecord> entries, TableTag tag, int numGlyphs, int numMetrics,
            Func<int, LongMetricsTable> source)
        {
            var rec = new TableTagRecord { Tag = tag, Offset = writer.Position };
            numMetrics = Math.Max(1, Math.Min(numMetrics, numGlyphs));
            for (int i = 0; i < numGlyphs; i++)
            {
                var m = source(i);
                ushort adv = m != null ? m.GetAdvance(i) : (ushort)0;
                short sb = m != null ? m.GetBearing(i) : (short)0;
                if (i < numMetrics)
                    writer.WriteUInt16(adv);
                writer.WriteInt16(sb);
            }
            rec.Size = writer.Position - rec.Offset;
            entries.Add(rec);
            writer.PadToWordBoundary();
        }
    }

    /// <summary>The 'hmtx' table: advance widths and left side bearings.</summary>
    internal class HorizontalMetricsTable : LongMetricsTable
    {
        internal unsafe HorizontalMetricsTable(byte* p, int numGlyphs, int numMetrics, int length)
            : base(TableTag.hmtx, p, numGlyphs, numMetrics, length)
        {
        }

        internal ushort GetGlyphWidth(int glyphIndex) => GetAdvance(glyphIndex);

        internal ushort GetAdvanceWidth(int glyphIndex) => GetAdvance(glyphIndex);

        internal short GetLeftSideBearing(int glyphIndex) => GetBearing(glyphIndex);

        internal static void WriteMerged(FontWriter writer, List<TableTagRecord> entries, List<FontTables> sources, int numGlyphs, int numMetrics)
        {
            WriteMerged(writer, entries, TableTag.hmtx, sources, numGlyphs, numMetrics, s => s.HorizontalMetrics);
        }
    }

    /// <summary>The 'vmtx' table: advance heights and top side bearings.</summary>
    internal class VerticalMetricsTable : LongMetricsTable
    {
        internal unsafe VerticalMetricsTable(byte* p, int numGlyphs, int numMetrics, int length)
            : base(TableTag.vmtx, p, numGlyphs, numMetrics, length)
        {
        }

        internal ushort GetGlyphHeight(int glyphIndex) => GetAdvance(glyphIndex);

        internal short GetTopSideBearing(int glyphIndex) => GetBearing(glyphIndex);

        internal ushort GetAdvanceHeight(int glyphIndex) => GetAdvance(glyphIndex);

        /// <summary>The distance from the vertical origin down to the top of the glyph (its top side bearing).</summary>
        internal short GetVerticalOffset(int glyphIndex) => GetBearing(glyphIndex);

        internal short d(int glyphIndex) => GetBearing(glyphIndex);

        internal static void WriteMerged(FontWriter writer, List<TableTagRecord> entries, List<FontTables> sources, int numGlyphs, int numMetrics)
        {
            WriteMerged(writer, entries, TableTag.vmtx, sources, numGlyphs, numMetrics, s => s.VerticalMetrics);
        }
    }

    /// <summary>
    /// The 'VORG' table: the vertical origin of the glyphs of a CFF font.
    /// </summary>
    internal class VerticalOriginTable : TagWriterBase
    {
        readonly short _default;
        readonly Dictionary<ushort, short> _origins = new Dictionary<ushort, short>();

        internal unsafe VerticalOriginTable(byte* p)
        {
            TableTag = TableTag.VORG;
            _default = BigEndian.ReadInt16BeAt(p, 4);
            int n = BigEndian.ReadUShortBeAt(p, 6);
            for (int i = 0; i < n; i++)
                _origins[BigEndian.ReadUShortBeAt(p, 8 + i * 4)] = BigEndian.ReadInt16BeAt(p, 10 + i * 4);
        }

        internal short GetVertOriginY(int glyphIndex)
        {
            return _origins.TryGetValue((ushort)glyphIndex, out var y) ? y : _default;
        }

        internal short GetGlyphYOrigin(int glyphIndex) => GetVertOriginY(glyphIndex);

        /// <summary>Writes the table with the entries of the glyphs in the set (all when null).</summary>
        internal void WriteSubset(FontWriter writer, List<TableTagRecord> entries, HashSet<ushort> glyphIndices)
        {
            var keys = new List<ushort>();
            foreach (var k in _origins.Keys)
                if (glyphIndices == null || glyphIndices.Contains(k))
                    keys.Add(k);
            keys.Sort();
            var rec = new TableTagRecord { Tag = TableTag.VORG, Offset = writer.Position };
            writer.WriteUInt16(1);
            writer.WriteUInt16(0);
            writer.WriteInt16(_default);
            writer.WriteUInt16FromInt(keys.Count);
            foreach (var k in keys)
            {
                writer.WriteUInt16(k);
                writer.WriteInt16(_origins[k]);
            }
            rec.Size = writer.Position - rec.Offset;
            entries.Add(rec);
            writer.PadToWordBoundary();
        }
    }
}
