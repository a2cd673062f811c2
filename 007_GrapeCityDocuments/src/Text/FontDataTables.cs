/*
 * Reads OpenType and TrueType tables from big-endian bytes reached through a pointer to the start
 * of each table. Some tables are kept only as bytes to be written out again: cvt, MERG, gasp,
 * LTSH, hdmx and VDMX. Their constructors work out how many bytes belong to the table from its
 * header. Other tables are decoded into lookup structures when constructed: kerning pairs from
 * 'kern' and 'GPOS', Arabic positional forms and required ligatures from 'GSUB', glyph classes
 * from 'GDEF', horizontal baselines from 'BASE', and extender glyphs from 'JSTF'. `LayoutTable`
 * reads the script, feature and lookup lists, which `GsubTable` and `GposTable` then walk feature
 * by feature.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{
    /// <summary>The 'cvt ' table: TrueType control values, kept as data.</summary>
    internal class CvtTable : TagWriterBase
    {
        internal unsafe CvtTable(byte* p, int length) : base(TableTag.cvt, p, length)
        {
        }

        internal CvtTable(byte[] data) : base(TableTag.cvt, data)
        {
        }

        /// <summary>The control values (FWORDs).</summary>
        internal short[] GetValues()
        {
            // Each value is two bytes, high byte first, read as signed: 0xFF 0xF6 gives -10. An
            // odd trailing byte is dropped by the integer division.
            var d = RawData;
            var r = new short[d.Length / 2];
            for (int i = 0; i < r.Length; i++)
                r[i] = (short)(d[i * 2] << 8 | d[i * 2 + 1]);
            return r;
        }
    }

    /// <summary>The 'MERG' table, kept as data.</summary>
    internal class MergTable : TagWriterBase
    {
        internal unsafe MergTable(byte* p, int length) : base(TableTag.MERG, p, length)
        {
        }

        internal MergTable(byte[] data) : base(TableTag.MERG, data)
        {
        }
    }

    /// <summary>The 'gasp' table: grid-fitting and smoothing by size.</summary>
    internal class GaspTable : TagWriterBase
    {
        internal readonly (ushort maxPpem, ushort behavior)[] Ranges;

        /// <summary>
        /// The length is a 4-byte header (version, range count) plus 4 bytes per range. The count
        /// is read in the base call and read again here, because the base call needs it before the
        /// body runs.
        /// </summary>
        internal unsafe GaspTable(byte* p) : base(TableTag.gasp, p, 4 + 4 * BigEndian.ReadUShortBeAt(p, 2))
        {
            int n = BigEndian.ReadUShortBeAt(p, 2);
            Ranges = new (ushort, ushort)[n];
            for (int i = 0; i < n; i++)
                Ranges[i] = (BigEndian.ReadUShortBeAt(p, 4 + i * 4), BigEndian.ReadUShortBeAt(p, 6 + i * 4));
        }

        /// <summary>The behaviour flags for the size in pixels per em.</summary>
        internal ushort GetBehavior(int ppem)
        {
            // Ranges are checked in stored order; the first whose maximum is at least ppem wins.
            // With ranges (8, 2) and (65535, 15), ppem 8 gives 2 and ppem 12 gives 15. Past the
            // last range, the last range's flags are used; a table without ranges gives 0.
            foreach (var r in Ranges)
                if (ppem <= r.maxPpem)
                    return r.behavior;
            return Ranges.Length > 0 ? Ranges[Ranges.Length - 1].behavior : (ushort)0;
        }
    }

    /// <summary>The 'LTSH' table: the size from which each glyph scales linearly.</summary>
    internal class LtshTable : TagWriterBase
    {
        /// <summary>
        /// The length is a 4-byte header, whose second field is the glyph count, plus one byte per
        /// glyph.
        /// </summary>
        internal unsafe LtshTable(byte* p) : base(TableTag.LTSH, p, 4 + BigEndian.ReadUShortBeAt(p, 2))
        {
        }
    }

    /// <summary>
    /// The 'hdmx' table: device advance widths per size. Written for the font's glyph count.
    /// </summary>
    internal class HdmxTable : TagWriterBase
    {
        readonly int _numGlyphs;

        /// <summary>
        /// The length is the 8-byte header plus the record count (int16 at 2) times the record size
        /// (int32 at 4).
        /// </summary>
        internal unsafe HdmxTable(byte* p, int numGlyphs)
            : base(TableTag.hdmx, p, 8 + BigEndian.ReadInt16BeAt(p, 2) * BigEndian.ReadBe32At(p, 4))
        {
            // The glyph count that the stored records are sized for.
            _numGlyphs = numGlyphs;
        }

        /// <summary>Writes the records sized for <paramref name="numGlyphs"/> glyphs (missing widths are 0).</summary>
        internal void Write(FontWriter writer, List<TableTagRecord> entries, int numGlyphs)
        {
            var d = RawData;
            // When the glyph count is unchanged, or the data is too short to hold a header, the
            // table is written as stored through the two-argument `Write`.
            if (numGlyphs == _numGlyphs || d.Length < 8)
            {
                Write(writer, entries);
                return;
            }
            // The record count and the old record size are read from the stored header.
            int records = d[2] << 8 | d[3];
            int oldSize = d[4] << 24 | d[5] << 16 | d[6] << 8 | d[7];
            // A device record holds the pixel size, the maximum width, then one width per glyph,
            // rounded up to a multiple of 4. For 5 glyphs, 2 + 5 = 7; adding 3 and clearing the
            // low two bits gives 8.
            int newSize = (2 + numGlyphs + 3) & ~3;
            // The offset is taken before writing, so the size is the difference in writer position
            // afterwards.
            var rec = new TableTagRecord { Tag = TableTag.hdmx, Offset = writer.Position };
            writer.WriteUInt16(0);
            writer.WriteUInt16FromInt(records);
            writer.WriteInt32(newSize);
            for (int r = 0; r < records; r++)
            {
                int src = 8 + r * oldSize;
                for (int k = 0; k < newSize; k++)
                {
                    // A byte is copied only while it lies within both the new unpadded record and
                    // the old record; every other byte is 0. Shrinking therefore cuts widths off,
                    // and growing fills zeros. For example, with old size 12 and 5 new glyphs,
                    // bytes 0 to 6 are copied and byte 7 is 0.
                    int idx = k < 2 + numGlyphs && k < oldSize ? src + k : -1;
                    writer.WriteByte(idx >= 0 && idx < d.Length ? d[idx] : (byte)0);
                }
            }
            // The size is taken before the padding, so the table record excludes the pad bytes.
            rec.Size = writer.Position - rec.Offset;
            entries.Add(rec);
            writer.PadToWordBoundary();
        }
    }

    /// <summary>The 'VDMX' table: vertical device metrics by size, kept as data.</summary>
    internal class VdmxTable : TagWriterBase
    {
        internal unsafe VdmxTable(byte* p) : base(TableTag.VDMX, p, Measure(p))
        {
        }

        static unsafe int Measure(byte* p)
        {
            // The header holds version, record count and ratio count (at 4). Ratio records of 4
            // bytes start at 6, followed by one group offset per ratio. Each group is a 4-byte
            // header plus 6 bytes per entry. With one ratio, the offsets end at 12; a group at 12
            // with 3 entries ends at 12 + 4 + 18 = 34.
            int numRatios = BigEndian.ReadUShortBeAt(p, 4);
            int offsetsAt = 6 + numRatios * 4;
            int end = offsetsAt + numRatios * 2;
            for (int i = 0; i < numRatios; i++)
            {
                int g = BigEndian.ReadUShortBeAt(p, offsetsAt + i * 2);
                int recs = BigEndian.ReadUShortBeAt(p, g);
                end = Math.Max(end, g + 4 + recs * 6);
            }
            return end;
        }
    }

    /// <summary>
    /// The 'kern' table: pairs of glyphs and the kerning between them (the horizontal format 0
    /// subtables of the Windows and Apple layouts).
    /// </summary>
    internal class KernTable : TagWriterBase
    {
        readonly Dictionary<uint, short> _pairs = new Dictionary<uint, short>();

        /// <summary>
        /// No byte range is given to the base; only the decoded pairs are kept.
        /// </summary>
        internal unsafe KernTable(byte* p)
        {
            TableTag = TableTag.kern;
            // Version 0 is the layout with a 16-bit version and table count. Any other value is
            // read as the layout with a 32-bit version and the table count at 4.
            int version = BigEndian.ReadUShortBeAt(p, 0);
            if (version == 0)
            {
                int n = BigEndian.ReadUShortBeAt(p, 2);
                int pos = 4;
                for (int t = 0; t < n; t++)
                {
                    // Each subtable starts with a 6-byte header: version, length and coverage.
                    int length = BigEndian.ReadUShortBeAt(p, pos + 2);
                    int coverage = BigEndian.ReadUShortBeAt(p, pos + 4);
                    // Horizontal (bit 0), not minimum values (bit 1), not cross-stream (bit 2), format 0.
                    if ((coverage & 0x7) == 1 && (coverage >> 8) == 0)
                        ReadFormat0(p + pos + 6);
                    // Each step advances by the stated length, but at least by the header size, so
                    // a zero or short length cannot stall the loop.
                    pos += Math.Max(length, 6);
                }
            }
            else
            {
                int n = BigEndian.ReadBe32At(p, 4);
                int pos = 8;
                for (int t = 0; t < n; t++)
                {
                    // This layout's subtable header is 8 bytes: a 32-bit length, coverage, and a
                    // tuple index.
                    int length = BigEndian.ReadBe32At(p, pos);
                    int coverage = BigEndian.ReadUShortBeAt(p, pos + 4);
                    // Apple: not vertical (0x8000), not cross-stream (0x4000), no variation (0x2000), format 0.
                    if ((coverage & 0xE0FF) == 0)
                        ReadFormat0(p + pos + 8);
                    // As above, a short length still advances past the header.
                    pos += Math.Max(length, 8);
                }
            }
        }

        unsafe void ReadFormat0(byte* s)
        {
            // The format 0 body holds the pair count, three search fields, then from offset 8 the
            // 6-byte pairs. A pair's left and right glyphs are read together as one 32-bit key,
            // followed by the signed value.
            int nPairs = BigEndian.ReadUShortBeAt(s, 0);
            for (int i = 0; i < nPairs; i++)
            {
                uint key = BigEndian.ReadBe32UnsignedAt(s, 8 + i * 6);
                // When several subtables list the same pair, the first one read keeps it.
                if (!_pairs.ContainsKey(key))
                    _pairs[key] = BigEndian.ReadInt16BeAt(s, 12 + i * 6);
            }
        }

        /// <summary>The kerning between the two glyphs, in font units.</summary>
        internal short GetKerning(ushort left, ushort right)
        {
            // The key is built like the stored keys, with left in the high 16 bits: left 3 and
            // right 7 give 0x00030007. A missing pair gives 0.
            return _pairs.TryGetValue((uint)left << 16 | right, out var v) ? v : (short)0;
        }

        internal int PairCount => _pairs.Count;
    }

    /// <summary>
    /// The baseline tags of the 'BASE' table.
    /// </summary>
    internal enum BaselineTag
    {
        /// <summary>
        /// The member names are spelled exactly as the four-letter tags, so `Enum.TryParse` maps
        /// tags straight to them. `Unknown` is the default value.
        /// </summary>
        Unknown,
        hang,
        icfb,
        icft,
        ideo,
        idtp,
        math,
        romn,
    }

    /// <summary>
    /// The 'BASE' table: baseline positions by script, for the horizontal axis.
    /// </summary>
    internal class BaselineTable : TagWriterBase
    {
        internal sealed class Coord
        {
            /// <summary>The coordinate in font units.</summary>
            internal short Value;
        }

        internal sealed class Values
        {
            /// <summary>
            /// The index of the script's default baseline among the axis tags, as stored.
            /// </summary>
            internal int DefaultIndex;
            /// <summary>One coordinate per baseline tag of the axis.</summary>
            internal Coord[] Coords;
        }

        internal sealed class ScriptRecord
        {
            /// <summary>
            /// The four tag bytes, packed big-endian.
            /// </summary>
            internal uint Tag;
            /// <summary>The baseline values, or null when the script has none.</summary>
            internal Values BaseValues;
        }

        internal sealed class Axis
        {
            /// <summary>The baseline tags.</summary>
            internal BaselineTag[] Tags;
            /// <summary>The scripts.</summary>
            internal ScriptRecord[] Scripts;
        }

        /// <summary>The horizontal axis, or null.</summary>
        internal Axis HorizontalAxis;

        internal unsafe BaselineTable(byte* p)
        {
            TableTag = TableTag.BASE;
            // The BASE header is a 4-byte version followed by the horizontal axis offset at 4. The
            // vertical axis offset is not read; an offset of 0 leaves the axis null.
            int horiz = BigEndian.ReadUShortBeAt(p, 4);
            if (horiz != 0)
                HorizontalAxis = ReadAxis(p + horiz);
        }

        static unsafe Axis ReadAxis(byte* a)
        {
            var axis = new Axis();
            // Both list offsets are relative to the axis table; 0 means the list is absent.
            int tagList = BigEndian.ReadUShortBeAt(a, 0);
            int scriptList = BigEndian.ReadUShortBeAt(a, 2);
            if (tagList != 0)
            {
                int n = BigEndian.ReadUShortBeAt(a + tagList, 0);
                axis.Tags = new BaselineTag[n];
                for (int i = 0; i < n; i++)
                {
                    uint t = BigEndian.ReadBe32UnsignedAt(a + tagList, 2 + i * 4);
                    // The four tag bytes become a string. Tags that are not enum member names,
                    // compared case-sensitively, become `Unknown`.
                    var s = new string(new[] { (char)(t >> 24), (char)((t >> 16) & 0xFF), (char)((t >> 8) & 0xFF), (char)(t & 0xFF) });
                    axis.Tags[i] = Enum.TryParse<BaselineTag>(s, out var bt) ? bt : BaselineTag.Unknown;
                }
            }
            var scripts = new List<ScriptRecord>();
            if (scriptList != 0)
            {
                byte* sl = a + scriptList;
                int n = BigEndian.ReadUShortBeAt(sl, 0);
                for (int i = 0; i < n; i++)
                {
                    // Script records are 6 bytes: the tag, then the offset of the script table
                    // from the start of the script list.
                    var rec = new ScriptRecord { Tag = BigEndian.ReadBe32UnsignedAt(sl, 2 + i * 6) };
                    byte* script = sl + BigEndian.ReadUShortBeAt(sl, 6 + i * 6);
                    // The script table's first field is the offset of its values. When it is 0,
                    // `BaseValues` stays null.
                    int valuesOff = BigEndian.ReadUShortBeAt(script, 0);
                    if (valuesOff != 0)
                    {
                        byte* v = script + valuesOff;
                        // The values hold the default index and the coordinate count, then
                        // coordinate offsets relative to the values table.
                        var values = new Values { DefaultIndex = BigEndian.ReadUShortBeAt(v, 0) };
                        int count = BigEndian.ReadUShortBeAt(v, 2);
                        values.Coords = new Coord[count];
                        for (int k = 0; k < count; k++)
                        {
                            byte* coord = v + BigEndian.ReadUShortBeAt(v, 4 + k * 2);
                            // Every coordinate format keeps the coordinate at offset 2. Any fields
                            // after it are ignored.
                            values.Coords[k] = new Coord { Value = BigEndian.ReadInt16BeAt(coord, 2) };
                        }
                        rec.BaseValues = values;
                    }
                    scripts.Add(rec);
                }
            }
            // With no script list this is an empty array. `Tags` instead stays null when there is
            // no tag list.
            axis.Scripts = scripts.ToArray();
            return axis;
        }
    }

    /// <summary>
    /// The scripts, language systems and features of a 'GSUB' or 'GPOS' table, and the
    /// lookup types of its lookups.
    /// </summary>
    internal abstract class LayoutTable : TagWriterBase
    {
        internal readonly uint[] ScriptTags;
        internal readonly uint[] FeatureTags;
        /// <summary>The lookup indices of each feature.</summary>
        internal readonly ushort[][] FeatureLookups;
        internal readonly ushort[] LookupTypes;

        /// <summary>
        /// After a 4-byte version, the header holds the script, feature and lookup list offsets at
        /// 4, 6 and 8. A zero offset yields an empty array.
        /// </summary>
        internal unsafe LayoutTable(TableTag tag, byte* p)
        {
            TableTag = tag;
            int scriptList = BigEndian.ReadUShortBeAt(p, 4);
            int featureList = BigEndian.ReadUShortBeAt(p, 6);
            int lookupList = BigEndian.ReadUShortBeAt(p, 8);
            int n = scriptList != 0 ? BigEndian.ReadUShortBeAt(p + scriptList, 0) : 0;
            ScriptTags = new uint[n];
            for (int i = 0; i < n; i++)
                ScriptTags[i] = BigEndian.ReadBe32UnsignedAt(p + scriptList, 2 + i * 6);
            n = featureList != 0 ? BigEndian.ReadUShortBeAt(p + featureList, 0) : 0;
            FeatureTags = new uint[n];
            FeatureLookups = new ushort[n][];
            for (int i = 0; i < n; i++)
            {
                FeatureTags[i] = BigEndian.ReadBe32UnsignedAt(p + featureList, 2 + i * 6);
                // Feature offsets are relative to the feature list. A feature table holds a params
                // offset, the lookup index count at 2, then the indices from 4.
                byte* f = p + featureList + BigEndian.ReadUShortBeAt(p + featureList, 6 + i * 6);
                int cnt = BigEndian.ReadUShortBeAt(f, 2);
                var lookups = new ushort[cnt];
                for (int k = 0; k < cnt; k++)
                    lookups[k] = BigEndian.ReadUShortBeAt(f, 4 + k * 2);
                FeatureLookups[i] = lookups;
            }
            n = lookupList != 0 ? BigEndian.ReadUShortBeAt(p + lookupList, 0) : 0;
            LookupTypes = new ushort[n];
            for (int i = 0; i < n; i++)
                LookupTypes[i] = BigEndian.ReadUShortBeAt(p + lookupList + BigEndian.ReadUShortBeAt(p + lookupList, 2 + i * 2), 0);
        }

        /// <summary>Tells whether the table has a feature of the tag (such as 'liga' or 'kern').</summary>
        internal bool HasFeature(string tag)
        {
            // The four characters are packed big-endian like stored tags: "kern" gives 0x6B65726E.
            // A tag shorter than four characters throws `IndexOutOfRangeException`.
            uint t = (uint)tag[0] << 24 | (uint)tag[1] << 16 | (uint)tag[2] << 8 | tag[3];
            return Array.IndexOf(FeatureTags, t) >= 0;
        }
    }

    /// <summary>
    /// The 'GSUB' table, with the single substitutions (lookup type 1, also inside extension
    /// lookups) of the Arabic positional forms: the features 'isol', 'init', 'medi' and 'fina'.
    /// </summary>
    internal class GsubTable : LayoutTable
    {
        static readonly string[] s_formFeatures = { "isol", "init", "medi", "fina" };
        /// <summary>
        /// For each positional feature tag, a map from glyph to replacement glyph.
        /// </summary>
        readonly Dictionary<uint, Dictionary<ushort, ushort>> _single = new Dictionary<uint, Dictionary<ushort, ushort>>();
        /// <summary>The required ligatures ('rlig', lookup type 4): by first glyph, the other components and the ligature.</summary>
        readonly Dictionary<ushort, List<(ushort[] rest, ushort ligature)>> _requiredLigatures = new Dictionary<ushort, List<(ushort[], ushort)>>();

        internal unsafe GsubTable(byte* p) : base(TableTag.GSUB, p)
        {
            // The lookup list offset is read again because the base keeps only lookup types, not
            // offsets. Without a lookup list, no substitutions are read.
            int lookupList = BigEndian.ReadUShortBeAt(p, 8);
            if (lookupList == 0)
                return;
            ReadRequiredLigatures(p, lookupList);
            foreach (var name in s_formFeatures)
            {
                uint tag = (uint)name[0] << 24 | (uint)name[1] << 16 | (uint)name[2] << 8 | name[3];
                for (int f = 0; f < FeatureTags.Length; f++)
                {
                    if (FeatureTags[f] != tag)
                        continue;
                    // Feature records sharing a tag, as for different scripts, fill one map, and
                    // the first lookup that gives a glyph keeps it.
                    if (!_single.TryGetValue(tag, out var map))
                        _single[tag] = map = new Dictionary<ushort, ushort>();
                    foreach (var li in FeatureLookups[f])
                    {
                        // Lookup indices past the lookup list are skipped.
                        if (li >= LookupTypes.Length)
                            continue;
                        byte* lookup = p + lookupList + BigEndian.ReadUShortBeAt(p + lookupList, 2 + li * 2);
                        int type = BigEndian.ReadUShortBeAt(lookup, 0);
                        // A lookup holds type, flags, subtable count (at 4), then subtable offsets
                        // from 6, relative to the lookup.
                        int count = BigEndian.ReadUShortBeAt(lookup, 4);
                        for (int k = 0; k < count; k++)
                        {
                            byte* sub = lookup + BigEndian.ReadUShortBeAt(lookup, 6 + k * 2);
                            int subType = type;
                            // An extension subtable (type 7) holds a format, the real lookup type
                            // at 2, and a 32-bit offset at 4, relative to the extension subtable.
                            if (type == 7)
                            {
                                subType = BigEndian.ReadUShortBeAt(sub, 2);
                                sub += BigEndian.ReadBe32At(sub, 4);
                            }
                            if (subType == 1)
                                ReadSingle(sub, map);
                        }
                    }
                }
            }
        }

        unsafe void ReadRequiredLigatures(byte* p, int lookupList)
        {
            for (int f = 0; f < FeatureTags.Length; f++)
            {
                if (FeatureTags[f] != 0x726C6967u) // 'rlig'
                    continue;
                foreach (var li in FeatureLookups[f])
                {
                    if (li >= LookupTypes.Length)
                        continue;
                    byte* lookup = p + lookupList + BigEndian.ReadUShortBeAt(p + lookupList, 2 + li * 2);
                    int type = BigEndian.ReadUShortBeAt(lookup, 0);
                    int count = BigEndian.ReadUShortBeAt(lookup, 4);
                    for (int k = 0; k < count; k++)
                    {
                        byte* sub = lookup + BigEndian.ReadUShortBeAt(lookup, 6 + k * 2);
                        int subType = type;
                        if (type == 7)
                        {
                            subType = BigEndian.ReadUShortBeAt(sub, 2);
                            sub += BigEndian.ReadBe32At(sub, 4);
                        }
                        // Only ligature substitution, format 1, is read.
                        if (subType != 4 || BigEndian.ReadUShortBeAt(sub, 0) != 1)
                            continue;
                        var covered = ReadCoverage(sub + BigEndian.ReadUShortBeAt(sub, 2));
                        int sets = BigEndian.ReadUShortBeAt(sub, 4);
                        // Ligature sets run parallel to the coverage glyphs; sets beyond the
                        // coverage count are ignored.
                        for (int i = 0; i < sets && i < covered.Count; i++)
                        {
                            byte* set = sub + BigEndian.ReadUShortBeAt(sub, 6 + i * 2);
                            int ligs = BigEndian.ReadUShortBeAt(set, 0);
                            for (int j = 0; j < ligs; j++)
                            {
                                // A ligature holds the ligature glyph, the component count, then
                                // the components after the first. The first component is the
                                // covered glyph itself.
                                byte* lig = set + BigEndian.ReadUShortBeAt(set, 2 + j * 2);
                                int comps = BigEndian.ReadUShortBeAt(lig, 2);
                                // A component count of 0 or 1 gives an empty rest.
                                var rest = new ushort[Math.Max(0, comps - 1)];
                                for (int c = 0; c < rest.Length; c++)
                                    rest[c] = BigEndian.ReadUShortBeAt(lig, 4 + c * 2);
                                if (!_requiredLigatures.TryGetValue(covered[i], out var list))
                                    _requiredLigatures[covered[i]] = list = new List<(ushort[], ushort)>();
                                list.Add((rest, BigEndian.ReadUShortBeAt(lig, 0)));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The required ligature ('rlig') of <paramref name="first"/> followed by <paramref name="second"/>
        /// (such as lam with alef), or 0 when the font has none.
        /// </summary>
        internal ushort RequiredLigature(ushort first, ushort second)
        {
            if (_requiredLigatures.TryGetValue(first, out var list))
                foreach (var (rest, ligature) in list)
                    if (rest.Length == 1 && rest[0] == second)
                        return ligature;
            return 0;
        }

        static unsafe void ReadSingle(byte* sub, Dictionary<ushort, ushort> map)
        {
            int format = BigEndian.ReadUShortBeAt(sub, 0);
            var covered = ReadCoverage(sub + BigEndian.ReadUShortBeAt(sub, 2));
            if (format == 1)
            {
                // In format 1, a signed delta is added and wrapped to 16 bits. Glyph 10 with delta
                // -3 gives 7, while glyph 2 with delta -3 wraps to 65535. A glyph already mapped
                // by an earlier lookup keeps its mapping.
                int delta = (short)BigEndian.ReadUShortBeAt(sub, 4);
                foreach (var g in covered)
                    if (!map.ContainsKey(g))
                        map[g] = (ushort)(g + delta);
            }
            else if (format == 2)
            {
                // In format 2, the substitute array runs parallel to the coverage glyphs, and the
                // shorter of the two bounds the loop.
                int n = BigEndian.ReadUShortBeAt(sub, 4);
                for (int i = 0; i < covered.Count && i < n; i++)
                    if (!map.ContainsKey(covered[i]))
                        map[covered[i]] = BigEndian.ReadUShortBeAt(sub, 6 + i * 2);
            }
        }

        /// <summary>The glyphs of a coverage table, in coverage index order.</summary>
        static unsafe List<ushort> ReadCoverage(byte* c)
        {
            var list = new List<ushort>();
            int format = BigEndian.ReadUShortBeAt(c, 0);
            // In format 1, the count is a glyph count; in format 2, it is a count of 6-byte ranges
            // (start, end, start index). Ranges are expanded in stored order. Any other format
            // gives an empty list.
            int n = BigEndian.ReadUShortBeAt(c, 2);
            if (format == 1)
            {
                for (int i = 0; i < n; i++)
                    list.Add(BigEndian.ReadUShortBeAt(c, 4 + i * 2));
            }
            else if (format == 2)
            {
                for (int i = 0; i < n; i++)
                {
                    int start = BigEndian.ReadUShortBeAt(c, 4 + i * 6);
                    int end = BigEndian.ReadUShortBeAt(c, 6 + i * 6);
                    for (int g = start; g <= end; g++)
                        list.Add((ushort)g);
                }
            }
            return list;
        }

        /// <summary>
        /// The glyph that a single substitution of the feature ('isol', 'init', 'medi' or 'fina')
        /// puts for <paramref name="glyph"/>; the glyph itself when there is none.
        /// </summary>
        internal ushort Substitute(string feature, ushort glyph)
        {
            // An unknown feature or glyph returns the glyph unchanged.
            uint tag = (uint)feature[0] << 24 | (uint)feature[1] << 16 | (uint)feature[2] << 8 | feature[3];
            return _single.TryGetValue(tag, out var map) && map.TryGetValue(glyph, out var g) ? g : glyph;
        }
    }

    /// <summary>
    /// The 'GPOS' table, with the pair adjustments (kerning) of the lookups of its 'kern'
    /// feature: glyph pairs (format 1) and class pairs (format 2), also inside extension lookups.
    /// </summary>
    internal class GposTable : LayoutTable
    {
        /// <summary>
        /// Glyph-pair adjustments keyed as left &lt;&lt; 16 | right, and class-pair subtables kept
        /// in lookup order.
        /// </summary>
        readonly Dictionary<uint, short> _pairs = new Dictionary<uint, short>();
        readonly List<ClassPairs> _classPairs = new List<ClassPairs>();

        /// <summary>
        /// `Values` is a flattened grid indexed by class1 * `Class2Count` + class2.
        /// </summary>
        sealed class ClassPairs
        {
            internal HashSet<ushort> Coverage;
            internal Dictionary<ushort, ushort> Class1;
            internal Dictionary<ushort, ushort> Class2;
            internal int Class2Count;
            internal short[] Values;
        }

        internal unsafe GposTable(byte* p) : base(TableTag.GPOS, p)
        {
            int lookupList = BigEndian.ReadUShortBeAt(p, 8);
            if (lookupList == 0)
                return;
            // Records which lookups have been read, so that a lookup shared by several 'kern'
            // feature records is read once.
            var done = new HashSet<int>();
            for (int f = 0; f < FeatureTags.Length; f++)
            {
                if (FeatureTags[f] != 0x6B65726Eu) // 'kern'
                    continue;
                foreach (var li in FeatureLookups[f])
                {
                    if (li >= LookupTypes.Length || !done.Add(li))
                        continue;
                    byte* lookup = p + lookupList + BigEndian.ReadUShortBeAt(p + lookupList, 2 + li * 2);
                    int type = BigEndian.ReadUShortBeAt(lookup, 0);
                    int count = BigEndian.ReadUShortBeAt(lookup, 4);
                    for (int k = 0; k < count; k++)
                    {
                        byte* sub = lookup + BigEndian.ReadUShortBeAt(lookup, 6 + k * 2);
                        int subType = type;
                        // Type 9 is an extension positioning lookup, laid out like the GSUB
                        // extension.
                        if (type == 9)
                        {
                            subType = BigEndian.ReadUShortBeAt(sub, 2);
                            sub += BigEndian.ReadBe32At(sub, 4);
                        }
                        // Only pair adjustment (type 2) subtables are read.
                        if (subType == 2)
                            ReadPairPos(sub);
                    }
                }
            }
        }

        /// <summary>
        /// Each set bit of a value format adds one 2-byte field: format 0x0005 has two bits set and
        /// gives 4 bytes.
        /// </summary>
        static int ValueSize(int format)
        {
            int n = 0;
            for (int b = format; b != 0; b >>= 1)
                n += b & 1;
            return n * 2;
        }

        /// <summary>The XAdvance of a value record (0 when the format has none).</summary>
        static unsafe short XAdvance(byte* v, int format)
        {
            if ((format & 0x0004) == 0)
                return 0;
            // XAdvance follows XPlacement (bit 0) and YPlacement (bit 1) when they are present:
            // format 0x0007 puts it at offset 4.
            int offset = ((format & 1) != 0 ? 2 : 0) + ((format & 2) != 0 ? 2 : 0);
            return BigEndian.ReadInt16BeAt(v, offset);
        }

        unsafe void ReadPairPos(byte* sub)
        {
            int format = BigEndian.ReadUShortBeAt(sub, 0);
            var coverage = ReadCoverage(sub + BigEndian.ReadUShortBeAt(sub, 2));
            // These are the value formats of the first and second glyphs. Only the first glyph's
            // XAdvance is kept, but both sizes are needed to step over whole records.
            int vf1 = BigEndian.ReadUShortBeAt(sub, 4);
            int vf2 = BigEndian.ReadUShortBeAt(sub, 6);
            int size1 = ValueSize(vf1), size2 = ValueSize(vf2);
            if (format == 1)
            {
                int setCount = BigEndian.ReadUShortBeAt(sub, 8);
                for (int i = 0; i < setCount && i < coverage.Count; i++)
                {
                    byte* set = sub + BigEndian.ReadUShortBeAt(sub, 10 + i * 2);
                    int pairs = BigEndian.ReadUShortBeAt(set, 0);
                    // A pair record is the second glyph followed by both value records.
                    int rec = 2 + size1 + size2;
                    for (int k = 0; k < pairs; k++)
                    {
                        byte* r = set + 2 + k * rec;
                        ushort second = BigEndian.ReadUShortBeAt(r, 0);
                        short adv = XAdvance(r + 2, vf1);
                        uint key = (uint)coverage[i] << 16 | second;
                        // Zero adjustments are not stored, and a pair already set by an earlier
                        // lookup is kept.
                        if (adv != 0 && !_pairs.ContainsKey(key))
                            _pairs[key] = adv;
                    }
                }
            }
            else if (format == 2)
            {
                var cp = new ClassPairs
                {
                    Coverage = new HashSet<ushort>(coverage),
                    Class1 = ReadClassDef(sub + BigEndian.ReadUShortBeAt(sub, 8)),
                    Class2 = ReadClassDef(sub + BigEndian.ReadUShortBeAt(sub, 10)),
                };
                // The class 1 and class 2 counts are followed, from offset 16, by the records in
                // row-major order, each holding both value records.
                int c1 = BigEndian.ReadUShortBeAt(sub, 12);
                cp.Class2Count = BigEndian.ReadUShortBeAt(sub, 14);
                cp.Values = new short[c1 * cp.Class2Count];
                int rec = size1 + size2;
                for (int i = 0; i < c1; i++)
                    for (int j = 0; j < cp.Class2Count; j++)
                        cp.Values[i * cp.Class2Count + j] = XAdvance(sub + 16 + (i * cp.Class2Count + j) * rec, vf1);
                _classPairs.Add(cp);
            }
        }

        static unsafe List<ushort> ReadCoverage(byte* c)
        {
            var r = new List<ushort>();
            int format = BigEndian.ReadUShortBeAt(c, 0);
            int n = BigEndian.ReadUShortBeAt(c, 2);
            if (format == 1)
            {
                for (int i = 0; i < n; i++)
                    r.Add(BigEndian.ReadUShortBeAt(c, 4 + i * 2));
            }
            else if (format == 2)
            {
                for (int i = 0; i < n; i++)
                {
                    int s = BigEndian.ReadUShortBeAt(c, 4 + i * 6);
                    int e = BigEndian.ReadUShortBeAt(c, 6 + i * 6);
                    for (int g = s; g <= e; g++)
                        r.Add((ushort)g);
                }
            }
            return r;
        }

        /// <summary>
        /// Glyphs that are not listed are absent from the map, so lookups treat them as class 0.
        /// </summary>
        static unsafe Dictionary<ushort, ushort> ReadClassDef(byte* c)
        {
            var r = new Dictionary<ushort, ushort>();
            int format = BigEndian.ReadUShortBeAt(c, 0);
            if (format == 1)
            {
                int start = BigEndian.ReadUShortBeAt(c, 2);
                int n = BigEndian.ReadUShortBeAt(c, 4);
                for (int i = 0; i < n; i++)
                    r[(ushort)(start + i)] = BigEndian.ReadUShortBeAt(c, 6 + i * 2);
            }
            else if (format == 2)
            {
                int n = BigEndian.ReadUShortBeAt(c, 2);
                for (int i = 0; i < n; i++)
                {
                    int s = BigEndian.ReadUShortBeAt(c, 4 + i * 6);
                    int e = BigEndian.ReadUShortBeAt(c, 6 + i * 6);
                    ushort cls = BigEndian.ReadUShortBeAt(c, 8 + i * 6);
                    for (int g = s; g <= e; g++)
                        r[(ushort)g] = cls;
                }
            }
            return r;
        }

        /// <summary>The kerning (XAdvance of the first glyph) of the pair, in font units; the first lookup that has the pair wins.</summary>
        internal short GetKerning(ushort left, ushort right)
        {
            // Glyph pairs from all lookups are checked before any class-pair subtable.
            if (_pairs.TryGetValue((uint)left << 16 | right, out var v))
                return v;
            foreach (var cp in _classPairs)
            {
                if (!cp.Coverage.Contains(left))
                    continue;
                // A glyph with no class is read as class 0, through the default value of
                // `TryGetValue`.
                cp.Class1.TryGetValue(left, out var c1);
                cp.Class2.TryGetValue(right, out var c2);
                int idx = c1 * cp.Class2Count + c2;
                // A zero or out-of-range value does not end the search; the next class-pair
                // subtable is tried.
                if (idx < cp.Values.Length && cp.Values[idx] != 0)
                    return cp.Values[idx];
            }
            return 0;
        }

        internal bool HasKerning => _pairs.Count > 0 || _classPairs.Count > 0;
    }

    /// <summary>
    /// The 'GDEF' table: the class of each glyph (base, ligature, mark, component).
    /// </summary>
    internal class GdefTable : TagWriterBase
    {
        /// <summary>The glyph class of each glyph (0 when the font gives none).</summary>
        internal readonly byte[] GlyphClasses;

        /// <summary>
        /// `GlyphClasses` is sized to the font's glyph count. The class definition offset sits at
        /// 4, after the 4-byte version.
        /// </summary>
        internal unsafe GdefTable(byte* p, int numGlyphs)
        {
            TableTag = TableTag.GDEF;
            GlyphClasses = new byte[numGlyphs];
            int classDef = BigEndian.ReadUShortBeAt(p, 4);
            if (classDef != 0)
                ReadClassDef(p + classDef, GlyphClasses);
        }

        /// <summary>
        /// Glyphs at or beyond the glyph count are ignored, and each class is stored as a byte.
        /// </summary>
        static unsafe void ReadClassDef(byte* c, byte[] classes)
        {
            int format = BigEndian.ReadUShortBeAt(c, 0);
            if (format == 1)
            {
                int start = BigEndian.ReadUShortBeAt(c, 2);
                int count = BigEndian.ReadUShortBeAt(c, 4);
                for (int i = 0; i < count; i++)
                    if (start + i < classes.Length)
                        classes[start + i] = (byte)BigEndian.ReadUShortBeAt(c, 6 + i * 2);
            }
            else if (format == 2)
            {
                int count = BigEndian.ReadUShortBeAt(c, 2);
                for (int i = 0; i < count; i++)
                {
                    int s = BigEndian.ReadUShortBeAt(c, 4 + i * 6);
                    int e = BigEndian.ReadUShortBeAt(c, 6 + i * 6);
                    byte cls = (byte)BigEndian.ReadUShortBeAt(c, 8 + i * 6);
                    for (int g = s; g <= e && g < classes.Length; g++)
                        classes[g] = cls;
                }
            }
        }

        /// <summary>Tells whether the glyph is a mark (class 3).</summary>
        internal bool IsMark(int glyphIndex) => glyphIndex >= 0 && glyphIndex < GlyphClasses.Length && GlyphClasses[glyphIndex] == 3;
    }

    /// <summary>
    /// The 'JSTF' table: per script, the glyphs that may be inserted to stretch a line.
    /// </summary>
    internal class JstfTable : TagWriterBase
    {
        internal sealed class ScriptRecord
        {
            internal ScriptTag Tag;
            internal ushort[] ExtenderGlyphs;
        }

        internal readonly ScriptRecord[] ScriptRecords;

        internal unsafe JstfTable(byte* p)
        {
            TableTag = TableTag.JSTF;
            // After the 4-byte version, the script count is at 4. Records of 6 bytes from offset 6
            // hold a tag and an offset relative to the table.
            int n = BigEndian.ReadUShortBeAt(p, 4);
            var list = new List<ScriptRecord>(n);
            for (int i = 0; i < n; i++)
            {
                uint tag = BigEndian.ReadBe32UnsignedAt(p, 6 + i * 6);
                byte* script = p + BigEndian.ReadUShortBeAt(p, 10 + i * 6);
                // The script table's first field is the offset of its extender glyph list. When it
                // is 0, the glyphs stay null.
                int ext = BigEndian.ReadUShortBeAt(script, 0);
                ushort[] glyphs = null;
                if (ext != 0)
                {
                    int cnt = BigEndian.ReadUShortBeAt(script + ext, 0);
                    glyphs = new ushort[cnt];
                    for (int k = 0; k < cnt; k++)
                        glyphs[k] = BigEndian.ReadUShortBeAt(script + ext, 2 + k * 2);
                }
                // The tag bytes become a string, trimmed of padding spaces. Scripts whose trimmed
                // tag `Enum.TryParse` cannot map to `ScriptTag` are dropped.
                var s = new string(new[] { (char)(tag >> 24), (char)((tag >> 16) & 0xFF), (char)((tag >> 8) & 0xFF), (char)(tag & 0xFF) }).Trim();
                if (Enum.TryParse<ScriptTag>(s, out var st))
                    list.Add(new ScriptRecord { Tag = st, ExtenderGlyphs = glyphs });
            }
            ScriptRecords = list.ToArray();
        }
    }
}
