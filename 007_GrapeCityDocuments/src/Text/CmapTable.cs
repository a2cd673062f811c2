/*
 * Reads a font's character-to-glyph table into a dictionary and writes new tables from it. The
 * constructor ranks the encoding records, reads one subtable through ReadSubtable, and every
 * mapping passes through Add. The lookup and set methods then answer queries from that dictionary.
 * The three Write methods each build a sorted code-point-to-glyph map for a subset, a glyph filter
 * or a merge, and hand it to WriteCmap. WriteCmap always emits a format 4 subtable, and adds a
 * format 12 subtable only when code points above U+FFFF exist.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// The 'cmap' table: maps code points to glyph indices. The best Unicode subtable is read
    /// (full repertoire format 12, else the BMP format 4, else a symbol or Macintosh one) and kept
    /// as a dictionary; subset and merged tables are written as format 4 plus format 12 when
    /// supplementary code points are present.
    /// </summary>
    internal class CmapTable : TagWriterBase
    {
        /// <summary>
        /// Holds code point to glyph index pairs. Add keeps the first glyph seen for a code point
        /// and never stores glyph 0, so a missing key means .notdef.
        /// </summary>
        readonly Dictionary<int, ushort> _map = new Dictionary<int, ushort>();

        /// <summary>True for a Unicode map, false for a symbol font's map (codes at U+F000 and up).</summary>
        internal bool IsUnicode;

        /// <summary>The largest mapped code point.</summary>
        internal int MaxCodePoint;

        /// <summary>
        /// p must point at the start of the table. The header holds numTables at byte 2, followed
        /// by 8-byte encoding records (platform, encoding, offset) starting at byte 4.
        /// </summary>
        internal unsafe CmapTable(byte* p)
        {
            TableTag = TableTag.cmap;
            int count = BigEndian.ReadUShortBeAt(p, 2);
            // A lower rank is better. Because the test is strict, the first record in table order
            // wins a tie.
            int best = -1, bestRank = int.MaxValue;
            bool symbol = false;
            for (int i = 0; i < count; i++)
            {
                int platform = BigEndian.ReadUShortBeAt(p, 4 + i * 8);
                int encoding = BigEndian.ReadUShortBeAt(p, 6 + i * 8);
                int offset = BigEndian.ReadBe32At(p, 8 + i * 8);
                int format = BigEndian.ReadUShortBeAt(p, offset);
                int rank;
                if (format == 12 && (platform == 3 && encoding == 10 || platform == 0 && (encoding == 4 || encoding == 6)))
                    rank = 0;
                else if (format == 4 && (platform == 3 && encoding == 1 || platform == 0))
                    rank = 1;
                else if (platform == 3 && encoding == 0 && (format == 4 || format == 12))
                    rank = 2;
                else if (platform == 1 && encoding == 0 && (format == 0 || format == 6 || format == 4))
                    rank = 3;
                else
                    continue;
                if (rank < bestRank)
                {
                    bestRank = rank;
                    best = offset;
                    // Only a Windows symbol subtable (rank 2) marks the font as a symbol font, and
                    // only it triggers the U+F0xx copying below.
                    symbol = rank == 2;
                }
            }
            IsUnicode = !symbol;
            if (best >= 0)
                ReadSubtable(p + best, bestRank == 3);
            if (symbol)
            {
                // Symbol fonts map U+F020..U+F0FF; the same glyphs are reachable from U+0020..U+00FF.
                var extra = new List<KeyValuePair<int, ushort>>();
                foreach (var kv in _map)
                    if (kv.Key >= 0xF000 && kv.Key <= 0xF0FF && !_map.ContainsKey(kv.Key - 0xF000))
                        extra.Add(new KeyValuePair<int, ushort>(kv.Key - 0xF000, kv.Value));
                foreach (var kv in extra)
                    _map[kv.Key] = kv.Value;
            }
            // Stays 0 when nothing was mapped.
            MaxCodePoint = 0;
            foreach (var k in _map.Keys)
                if (k > MaxCodePoint)
                    MaxCodePoint = k;
        }

        /// <summary>
        /// s points at the chosen subtable, and its format number is at offset 0. Formats other
        /// than 0, 4, 6 and 12 add nothing to the map.
        /// </summary>
        unsafe void ReadSubtable(byte* s, bool macRoman)
        {
            int format = BigEndian.ReadUShortBeAt(s, 0);
            switch (format)
            {
                case 0:
                    for (int c = 0; c < 256; c++)
                        Add(macRoman ? MacRomanToUnicode(c) : c, s[6 + c]);
                    break;
                case 4:
                {
                    int segX2 = BigEndian.ReadUShortBeAt(s, 6);
                    int segs = segX2 / 2;
                    byte* ends = s + 14;
                    // Skips the 2-byte reserved pad between the end-code and start-code arrays.
                    byte* starts = ends + segX2 + 2;
                    byte* deltas = starts + segX2;
                    byte* ranges = deltas + segX2;
                    for (int i = 0; i < segs; i++)
                    {
                        int end = BigEndian.ReadUShortBeAt(ends, i * 2);
                        int start = BigEndian.ReadUShortBeAt(starts, i * 2);
                        int delta = BigEndian.ReadInt16BeAt(deltas, i * 2);
                        int rangeOffset = BigEndian.ReadUShortBeAt(ranges, i * 2);
                        if (start > end)
                            continue;
                        // Stops before 0xFFFF, which the format reserves for its terminating
                        // segment.
                        for (int c = start; c <= end && c != 0xFFFF; c++)
                        {
                            int gid;
                            if (rangeOffset == 0)
                                gid = (c + delta) & 0xFFFF;
                            else
                            {
                                // The offset is counted from the address of this segment's own
                                // idRangeOffset entry, and then moved by 2 bytes per code past
                                // start.
                                byte* gp = ranges + i * 2 + rangeOffset + (c - start) * 2;
                                gid = BigEndian.ReadUShortBeAt(gp, 0);
                                // Glyph 0 from the array stays 0. Add then discards it.
                                if (gid != 0)
                                    gid = (gid + delta) & 0xFFFF;
                            }
                            Add(macRoman ? MacRomanToUnicode(c) : c, gid);
                        }
                    }
                    break;
                }
                case 6:
                {
                    int first = BigEndian.ReadUShortBeAt(s, 6);
                    int cnt = BigEndian.ReadUShortBeAt(s, 8);
                    for (int i = 0; i < cnt; i++)
                        Add(macRoman ? MacRomanToUnicode(first + i) : first + i, BigEndian.ReadUShortBeAt(s, 10 + i * 2));
                    break;
                }
                case 12:
                {
                    int groups = BigEndian.ReadBe32At(s, 12);
                    for (int i = 0; i < groups; i++)
                    {
                        int start = BigEndian.ReadBe32At(s, 16 + i * 12);
                        int end = BigEndian.ReadBe32At(s, 20 + i * 12);
                        int gid = BigEndian.ReadBe32At(s, 24 + i * 12);
                        // The loop is capped at U+10FFFF. The glyph id grows by one per code in
                        // the group, and ids above 0xFFFF are dropped by Add.
                        for (int c = start; c <= end && c <= 0x10FFFF; c++)
                            Add(c, gid + (c - start));
                    }
                    break;
                }
            }
        }

        void Add(int codePoint, int glyph)
        {
            // Drops glyph 0, glyph ids that do not fit a ushort, and negative codes. A code point
            // that is already present keeps its earlier glyph.
            if (glyph > 0 && glyph <= 0xFFFF && codePoint >= 0 && !_map.ContainsKey(codePoint))
                _map[codePoint] = (ushort)glyph;
        }

        static int MacRomanToUnicode(int c)
        {
            // Codes below 0x80 are the same in Mac Roman and Unicode.
            if (c < 0x80)
                return c;
            // Passes the single byte to FontNameTable.DecodeMacRoman and uses the first char of
            // the result as the code point.
            var s = FontNameTable.DecodeMacRoman(new[] { (byte)c }, 0, 1);
            return s[0];
        }

        /// <summary>Adds every mapped code point to the set.</summary>
        internal void AddCodePoints(HashSet<int> codePoints)
        {
            foreach (var k in _map.Keys)
                codePoints.Add(k);
        }

        /// <summary>The glyph index of the code point, 0 (.notdef) when unmapped.</summary>
        internal int GlyphIndexOf(int codePoint) => MapChar(codePoint);

        internal ushort MapChar(int codePoint)
        {
            // Returns 0 for any code point that is not present in the dictionary.
            return _map.TryGetValue(codePoint, out var gid) ? gid : (ushort)0;
        }

        /// <summary>Adds to <paramref name="mappedChars"/> each character of the set that has a glyph.</summary>
        internal void MapChars(HashSet<int> unicodeChars, HashSet<int> mappedChars)
        {
            foreach (var c in unicodeChars)
                if (_map.ContainsKey(c))
                    mappedChars.Add(c);
        }

        /// <summary>
        /// Behaves the same as AddCodePoints.
        /// </summary>
        internal void GetUnicodeChars(HashSet<int> set) => AddCodePoints(set);

        /// <summary>Writes a cmap that maps the characters of the set (and only those).</summary>
        internal void WriteForChars(FontWriter writer, List<TableTagRecord> entries, HashSet<int> unicodeChars)
        {
            // Code points in the set that have no glyph are left out.
            var m = new SortedDictionary<int, ushort>();
            foreach (var c in unicodeChars)
                if (_map.TryGetValue(c, out var gid))
                    m[c] = gid;
            WriteCmap(writer, entries, m);
        }

        /// <summary>Writes a cmap that maps the characters whose glyphs are in the set (all when null).</summary>
        internal void WriteForGlyphs(FontWriter writer, List<TableTagRecord> entries, HashSet<ushort> glyphIndices)
        {
            var m = new SortedDictionary<int, ushort>();
            foreach (var kv in _map)
                if (glyphIndices == null || glyphIndices.Contains(kv.Value))
                    m[kv.Key] = kv.Value;
            WriteCmap(writer, entries, m);
        }

        /// <summary>Writes the union of the sources' maps; a code point keeps the first source's glyph.</summary>
        internal void WriteMerged(FontWriter writer, List<TableTagRecord> entries, List<FontTables> sources)
        {
            var m = new SortedDictionary<int, ushort>();
            // The order of the sources decides priority, because a code point keeps the glyph from
            // the first source that maps it.
            foreach (var s in sources)
            {
                var cm = s.CharacterMap;
                // Sources without a character map are skipped.
                if (cm == null)
                    continue;
                foreach (var kv in cm._map)
                    if (!m.ContainsKey(kv.Key))
                        m[kv.Key] = kv.Value;
            }
            WriteCmap(writer, entries, m);
        }

        static void WriteCmap(FontWriter writer, List<TableTagRecord> entries, SortedDictionary<int, ushort> map)
        {
            var bmp = new List<KeyValuePair<int, ushort>>();
            bool hasSupplementary = false;
            foreach (var kv in map)
            {
                // Code point 0xFFFF itself goes into neither subtable. Only codes above it switch
                // on the format 12 subtable, which then receives the whole map, BMP included.
                if (kv.Key < 0xFFFF)
                    bmp.Add(kv);
                else if (kv.Key > 0xFFFF)
                    hasSupplementary = true;
            }
            var rec = new TableTagRecord { Tag = TableTag.cmap, Offset = writer.Position };
            int numTables = hasSupplementary ? 2 : 1;
            writer.WriteUInt16(0);
            writer.WriteUInt16FromInt(numTables);
            // The 4-byte header is followed by one 8-byte record per subtable. For example, with
            // two subtables the format 4 data starts at byte 20 and the format 12 data at 20 plus
            // the format 4 length.
            int f4Offset = 4 + numTables * 8;
            var f4 = BuildFormat4(bmp);
            writer.WriteUInt16(3);
            writer.WriteUInt16(1);
            writer.WriteInt32(f4Offset);
            if (hasSupplementary)
            {
                writer.WriteUInt16(3);
                writer.WriteUInt16(10);
                writer.WriteInt32(f4Offset + f4.Length);
            }
            writer.WriteByteArray(f4);
            if (hasSupplementary)
                writer.WriteByteArray(BuildFormat12(map));
            // The size is measured before the padding, so the padding bytes are not counted in the
            // table length.
            rec.Size = writer.Position - rec.Offset;
            entries.Add(rec);
            writer.PadToWordBoundary();
        }

        /// <summary>A format 4 subtable: one segment per run of consecutive codes with consecutive glyphs.</summary>
        static byte[] BuildFormat4(List<KeyValuePair<int, ushort>> bmp)
        {
            var starts = new List<int>();
            var ends = new List<int>();
            var deltas = new List<int>();
            for (int i = 0; i < bmp.Count;)
            {
                int start = bmp[i].Key;
                // The delta is the glyph minus the code. A run continues only while codes are
                // consecutive and each keeps the same delta. For example, A to 36, B to 37 and C
                // to 38 form one segment with delta -29.
                int delta = bmp[i].Value - start;
                int j = i + 1;
                while (j < bmp.Count && bmp[j].Key == bmp[j - 1].Key + 1 && bmp[j].Value - bmp[j].Key == delta)
                    j++;
                starts.Add(start);
                ends.Add(bmp[j - 1].Key);
                deltas.Add(delta);
                i = j;
            }
            // The format requires a final 0xFFFF segment. With delta 1 that code maps to glyph 0.
            starts.Add(0xFFFF);
            ends.Add(0xFFFF);
            deltas.Add(1);
            int segs = starts.Count;
            // The 14-byte header plus the 2-byte pad, plus four arrays of 2 bytes per segment.
            int length = 16 + segs * 8;
            var d = new byte[length];
            int pos = 0;
            void W(int v) { d[pos++] = (byte)(v >> 8); d[pos++] = (byte)v; }
            int floorLog2 = 0;
            // Finds the largest power of two not above segs. For example, with 5 segments
            // floorLog2 is 2, searchRange is 8 and rangeShift is 10 - 8 = 2.
            while ((2 << floorLog2) <= segs)
                floorLog2++;
            int searchRange = 2 * (1 << floorLog2);
            W(4);
            W(length);
            W(0);
            W(segs * 2);
            W(searchRange);
            W(floorLog2);
            W(segs * 2 - searchRange);
            foreach (var e in ends) W(e);
            W(0);
            foreach (var s in starts) W(s);
            // A negative delta is written as its 16-bit two's complement.
            foreach (var dl in deltas) W(dl & 0xFFFF);
            // Every idRangeOffset is 0, so readers compute each glyph only as code plus delta.
            for (int i = 0; i < segs; i++) W(0);
            return d;
        }

        static byte[] BuildFormat12(SortedDictionary<int, ushort> map)
        {
            var groups = new List<(int start, int end, int gid)>();
            foreach (var kv in map)
            {
                if (groups.Count > 0)
                {
                    var last = groups[groups.Count - 1];
                    // A mapping extends the last group only when both the code and the glyph
                    // follow on by one. For example, U+1F600 to 5 and U+1F601 to 6 become the
                    // single group (0x1F600, 0x1F601, 5).
                    if (kv.Key == last.end + 1 && kv.Value == last.gid + (kv.Key - last.start))
                    {
                        groups[groups.Count - 1] = (last.start, kv.Key, last.gid);
                        continue;
                    }
                }
                groups.Add((kv.Key, kv.Key, kv.Value));
            }
            int length = 16 + groups.Count * 12;
            var d = new byte[length];
            int pos = 0;
            void W32(int v) { d[pos++] = (byte)(v >> 24); d[pos++] = (byte)(v >> 16); d[pos++] = (byte)(v >> 8); d[pos++] = (byte)v; }
            // Format 12 as a 16-bit value, followed by a 16-bit reserved field.
            d[pos++] = 0; d[pos++] = 12; d[pos++] = 0; d[pos++] = 0;
            W32(length);
            // Language field, set to 0.
            W32(0);
            W32(groups.Count);
            foreach (var gr in groups)
            {
                W32(gr.start);
                W32(gr.end);
                W32(gr.gid);
            }
            return d;
        }
    }
}
