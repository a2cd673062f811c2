/*
 * Reads and rewrites the colour-glyph tables of an OpenType font: SVG documents, sbix bitmap
 * strikes, COLR version 0 layers and CPAL palettes. Each constructor parses a big-endian table at
 * a raw pointer into managed arrays or dictionaries. For subsetting, AddReferencedGlyphIndices
 * first grows the glyph set with glyphs that kept glyphs depend on. WriteSubset then emits only
 * what the set still needs, leaving glyph indices unchanged. WriteMerged instead combines several
 * fonts' tables, and the first source wins on conflicts. Every writer records the table's start
 * offset and unpadded size in the entries list, then pads to a word boundary.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// The 'SVG ' table: SVG documents for ranges of glyphs. A subset keeps the documents of the
    /// glyphs it keeps.
    /// </summary>
    internal class SvgTable : TagWriterBase
    {
        /// <summary>
        /// An SVG document record: the document serves every glyph from StartGlyph to EndGlyph
        /// inclusive.
        /// </summary>
        internal sealed class Entry
        {
            internal ushort StartGlyph;
            internal ushort EndGlyph;
            internal byte[] Document;
        }

        /// <summary>
        /// Entries are kept in table order, and GetDocument scans them first to last, so with
        /// overlapping ranges the earlier entry wins.
        /// </summary>
        internal readonly Entry[] Entries;

        internal unsafe SvgTable(byte* p)
        {
            TableTag = TableTag.SVG;
            // The 32-bit offset at byte 2 locates the document list. The list starts with a
            // two-byte entry count, followed by 12-byte records: start glyph, end glyph, a 32-bit
            // document offset and a 32-bit length. The offset counts from the list start, not the
            // table start.
            byte* list = p + BigEndian.ReadBe32At(p, 2);
            int n = BigEndian.ReadUShortBeAt(list, 0);
            Entries = new Entry[n];
            for (int i = 0; i < n; i++)
            {
                byte* e = list + 2 + i * 12;
                Entries[i] = new Entry
                {
                    StartGlyph = BigEndian.ReadUShortBeAt(e, 0),
                    EndGlyph = BigEndian.ReadUShortBeAt(e, 2),
                    Document = ByteArrayCopier.CopyFromPointer(list + BigEndian.ReadBe32At(e, 4), BigEndian.ReadBe32At(e, 8)),
                };
            }
        }

        /// <summary>The SVG document that holds the glyph, or null.</summary>
        internal byte[] GetDocument(int glyphIndex)
        {
            foreach (var e in Entries)
                if (glyphIndex >= e.StartGlyph && glyphIndex <= e.EndGlyph)
                    return e.Document;
            return null;
        }

        /// <summary>Writes the entries that hold a glyph of the set; false (nothing written) when none does.</summary>
        internal bool WriteSubset(FontWriter writer, List<TableTagRecord> entries, HashSet<ushort> glyphIndices)
        {
            var kept = new List<Entry>();
            foreach (var e in Entries)
            {
                // A null set keeps every entry. Otherwise the range is scanned glyph by glyph, and
                // the loop stops at the first glyph found in the set.
                bool any = glyphIndices == null;
                for (int g = e.StartGlyph; !any && g <= e.EndGlyph; g++)
                    any = glyphIndices.Contains((ushort)g);
                if (any)
                    kept.Add(e);
            }
            if (kept.Count == 0)
                return false;
            // A kept entry is written whole with its original range, so it may still cover glyphs
            // that were dropped.
            WriteEntries(writer, entries, kept);
            return true;
        }

        /// <summary>Writes the entries of all sources; a glyph range already covered by an earlier source is skipped.</summary>
        internal static void WriteMerged(FontWriter writer, List<TableTagRecord> entries, List<FontTables> sources)
        {
            var kept = new List<Entry>();
            foreach (var s in sources)
            {
                var t = s.SvgDocuments;
                if (t == null)
                    continue;
                foreach (var e in t.Entries)
                {
                    // Two inclusive ranges overlap when each starts no later than the other ends;
                    // for example, 10-20 and 20-30 overlap at 20, so the whole later entry is
                    // skipped, including glyphs only it covers.
                    bool overlaps = false;
                    foreach (var k in kept)
                        if (e.StartGlyph <= k.EndGlyph && e.EndGlyph >= k.StartGlyph)
                            overlaps = true;
                    if (!overlaps)
                        kept.Add(e);
                }
            }
            // Sorting by start glyph puts the ranges back in order after entries from several
            // sources were interleaved.
            kept.Sort((a, b) => a.StartGlyph.CompareTo(b.StartGlyph));
            WriteEntries(writer, entries, kept);
        }

        static void WriteEntries(FontWriter writer, List<TableTagRecord> entries, List<Entry> kept)
        {
            // Offset is taken before any byte is written, so Size, computed after the documents,
            // excludes the padding added at the end.
            var rec = new TableTagRecord { Tag = TableTag.SVG, Offset = writer.Position };
            writer.WriteUInt16(0);
            // The header is version 0, then the document list offset 10 (the header length: 2 + 4
            // + 4), then a reserved zero.
            writer.WriteInt32(10);
            writer.WriteInt32(0);
            writer.WriteUInt16FromInt(kept.Count);
            // Document offsets count from the list start, past the 2-byte count and the 12-byte
            // records; with two entries the first document starts at 26 and the second at 26 plus
            // the first's length.
            int docOffset = 2 + kept.Count * 12;
            foreach (var e in kept)
            {
                writer.WriteUInt16(e.StartGlyph);
                writer.WriteUInt16(e.EndGlyph);
                writer.WriteInt32(docOffset);
                writer.WriteInt32(e.Document.Length);
                docOffset += e.Document.Length;
            }
            // Documents follow in the same order as their records, so the running offsets written
            // above match them.
            foreach (var e in kept)
                writer.WriteByteArray(e.Document);
            rec.Size = writer.Position - rec.Offset;
            entries.Add(rec);
            writer.PadToWordBoundary();
        }
    }

    /// <summary>
    /// The 'sbix' table: bitmap glyph images per strike (size). Kept as data; a subset keeps the
    /// images of the glyphs it keeps.
    /// </summary>
    internal class SbixTable : TagWriterBase
    {
        /// <summary>
        /// One strike: the images for a single ppem size at Ppi resolution, indexed by glyph.
        /// </summary>
        internal sealed class Strike
        {
            internal ushort Ppem;
            internal ushort Ppi;
            /// <summary>The image record of each glyph (origin, type and data), or null.</summary>
            internal byte[][] Glyphs;
        }

        internal readonly ushort Flags;
        internal readonly Strike[] Strikes;
        readonly int _numGlyphs;

        internal unsafe SbixTable(byte* p, int numGlyphs)
        {
            TableTag = TableTag.sbix;
            _numGlyphs = numGlyphs;
            // Bytes 0-1 hold the version and are skipped; the flags are carried to the output
            // unchanged. The strike count is a 32-bit value at byte 4, and the strike offsets
            // follow from byte 8.
            Flags = BigEndian.ReadUShortBeAt(p, 2);
            int n = BigEndian.ReadBe32At(p, 4);
            Strikes = new Strike[n];
            for (int i = 0; i < n; i++)
            {
                byte* s = p + BigEndian.ReadBe32At(p, 8 + i * 4);
                // A strike starts with ppem and ppi, then numGlyphs + 1 offsets from the strike
                // start, so glyph g's record spans from offset g to offset g + 1.
                var strike = new Strike { Ppem = BigEndian.ReadUShortBeAt(s, 0), Ppi = BigEndian.ReadUShortBeAt(s, 2), Glyphs = new byte[numGlyphs][] };
                for (int g = 0; g < numGlyphs; g++)
                {
                    int a = BigEndian.ReadBe32At(s, 4 + g * 4);
                    int b = BigEndian.ReadBe32At(s, 8 + g * 4);
                    // Equal consecutive offsets mean the glyph has no image, and its slot stays
                    // null.
                    if (b > a)
                        strike.Glyphs[g] = ByteArrayCopier.CopyFromPointer(s + a, b - a);
                }
                Strikes[i] = strike;
            }
        }

        /// <summary>Adds the glyphs that 'dupe' images point to.</summary>
        internal void AddReferencedGlyphIndices(HashSet<ushort> set)
        {
            // Found glyphs are collected first, because adding to the set while enumerating it
            // would throw; only glyphs present in the set on entry are examined.
            var added = new List<ushort>();
            foreach (var s in Strikes)
            {
                foreach (var g in set)
                {
                    var d = g < s.Glyphs.Length ? s.Glyphs[g] : null;
                    // At least 10 bytes are needed: a 4-byte origin, the 4-byte graphic type tag,
                    // and the 2-byte big-endian glyph index that a 'dupe' record points to.
                    if (d != null && d.Length >= 10 && d[4] == 'd' && d[5] == 'u' && d[6] == 'p' && d[7] == 'e')
                        added.Add((ushort)(d[8] << 8 | d[9]));
                }
            }
            foreach (var g in added)
                set.Add(g);
        }

        internal void WriteSubset(FontWriter writer, List<TableTagRecord> entries, HashSet<ushort> glyphIndices, int numGlyphs)
        {
            // The glyph count stays numGlyphs; glyphs outside the set keep their slot but get no
            // image, so indices are unchanged.
            Write(writer, entries, Flags, Strikes, numGlyphs, (strike, g) =>
                glyphIndices == null || glyphIndices.Contains((ushort)g) ? (g < strike.Glyphs.Length ? strike.Glyphs[g] : null) : null);
        }

        /// <summary>Writes the strikes of the first source that has the table, each glyph's image from the first source that has one at that strike.</summary>
        internal static void WriteMerged(FontWriter writer, List<TableTagRecord> entries, List<FontTables> sources, int numGlyphs)
        {
            // The first source with an sbix table supplies the flags and the list of strikes;
            // strikes that only later sources have are not written.
            SbixTable first = null;
            foreach (var s in sources)
                if ((first = s.StandardBitmapGraphics) != null)
                    break;
            if (first == null)
                return;
            Write(writer, entries, first.Flags, first.Strikes, numGlyphs, (strike, g) =>
            {
                // Strikes are matched by ppem alone. The first source that has an image for the
                // glyph at that ppem wins, and a glyph that no source has is written without an
                // image.
                foreach (var s in sources)
                {
                    var t = s.StandardBitmapGraphics;
                    if (t == null)
                        continue;
                    foreach (var st in t.Strikes)
                        if (st.Ppem == strike.Ppem && g < st.Glyphs.Length && st.Glyphs[g] != null)
                            return st.Glyphs[g];
                }
                return null;
            });
        }

        static void Write(FontWriter writer, List<TableTagRecord> entries, ushort flags, Strike[] strikes, int numGlyphs, Func<Strike, int, byte[]> image)
        {
            var rec = new TableTagRecord { Tag = TableTag.sbix, Offset = writer.Position };
            writer.WriteUInt16(1);
            writer.WriteUInt16(flags);
            writer.WriteInt32(strikes.Length);
            // Strike bodies begin after the 8-byte header and one 4-byte offset per strike.
            int offset = 8 + strikes.Length * 4;
            // Images are fetched once in this first pass and stored. Each strike's size must be
            // known so that every strike offset can be written before any body.
            var bodies = new List<byte[][]>();
            foreach (var s in strikes)
            {
                var imgs = new byte[numGlyphs][];
                // A strike body holds 4 bytes of ppem and ppi, numGlyphs + 1 glyph offsets, then
                // the image bytes; with 2 glyphs whose images are 10 bytes and none, that is 4 +
                // 12 + 10 = 26.
                int size = 4 + (numGlyphs + 1) * 4;
                for (int g = 0; g < numGlyphs; g++)
                {
                    imgs[g] = image(s, g);
                    size += imgs[g]?.Length ?? 0;
                }
                bodies.Add(imgs);
                writer.WriteInt32(offset);
                offset += size;
            }
            for (int i = 0; i < strikes.Length; i++)
            {
                var imgs = bodies[i];
                writer.WriteUInt16(strikes[i].Ppem);
                writer.WriteUInt16(strikes[i].Ppi);
                // Glyph offsets count from the strike start and begin after the offset array; for
                // the same example they are 16, 26, 26, and the last one closes the final glyph's
                // record.
                int o = 4 + (numGlyphs + 1) * 4;
                // The extra iteration at g == numGlyphs writes the end offset only, without
                // advancing it.
                for (int g = 0; g <= numGlyphs; g++)
                {
                    writer.WriteInt32(o);
                    if (g < numGlyphs)
                        o += imgs[g]?.Length ?? 0;
                }
                // Null images write no bytes, which matches the equal offsets written for them.
                foreach (var d in imgs)
                    if (d != null)
                        writer.WriteByteArray(d);
            }
            rec.Size = writer.Position - rec.Offset;
            entries.Add(rec);
            writer.PadToWordBoundary();
        }
    }

    /// <summary>
    /// The 'COLR' table (version 0): colour glyphs as layers of other glyphs with palette colours.
    /// </summary>
    internal class ColrTable : TagWriterBase
    {
        /// <summary>The layers (glyph, palette index) of each colour glyph.</summary>
        internal readonly Dictionary<ushort, (ushort glyph, ushort palette)[]> Layers = new Dictionary<ushort, (ushort, ushort)[]>();

        internal unsafe ColrTable(byte* p, int length) : base(TableTag.COLR, p, length)
        {
            // The header holds the version at 0, the base glyph count at 2, the 32-bit offsets of
            // the base glyph and layer arrays at 4 and 8, and the layer count at 12. Base records
            // are 6 bytes (glyph, first layer, layer count) and layer records are 4 bytes (glyph,
            // palette index).
            int numBase = BigEndian.ReadUShortBeAt(p, 2);
            int baseOff = BigEndian.ReadBe32At(p, 4);
            int layerOff = BigEndian.ReadBe32At(p, 8);
            var bases = new List<BaseGlyphRecord>();
            for (int i = 0; i < numBase; i++)
            {
                byte* b = p + baseOff + i * 6;
                ushort gid = BigEndian.ReadUShortBeAt(b, 0);
                int first = BigEndian.ReadUShortBeAt(b, 2);
                int count = BigEndian.ReadUShortBeAt(b, 4);
                var layers = new (ushort, ushort)[count];
                for (int k = 0; k < count; k++)
                {
                    byte* l = p + layerOff + (first + k) * 4;
                    layers[k] = (BigEndian.ReadUShortBeAt(l, 0), BigEndian.ReadUShortBeAt(l, 2));
                }
                // A glyph listed twice keeps the layers of its last record in Layers, while
                // BaseGlyphs keeps both records.
                Layers[gid] = layers;
                bases.Add(new BaseGlyphRecord { GlyphIndex = gid, FirstLayer = first, LayerCount = count });
            }
            // BaseGlyphs keeps file order, and FindBaseGlyph's binary search relies on that order
            // being ascending by glyph index.
            BaseGlyphs = bases.ToArray();
            int numLayers = BigEndian.ReadUShortBeAt(p, 12);
            LayerRecords = new LayerRecord[numLayers];
            // LayerRecords copies the whole layer array, including any layer that no base record
            // points to.
            for (int i = 0; i < numLayers; i++)
                LayerRecords[i] = new LayerRecord { GlyphIndex = BigEndian.ReadUShortBeAt(p + layerOff + i * 4, 0), PaletteIndex = BigEndian.ReadUShortBeAt(p + layerOff + i * 4, 2) };
        }

        /// <summary>A colour glyph: its layers are LayerRecords[FirstLayer] to LayerRecords[FirstLayer + LayerCount - 1].</summary>
        internal struct BaseGlyphRecord
        {
            internal ushort GlyphIndex;
            internal int FirstLayer;
            internal int LayerCount;
        }

        /// <summary>A layer: glyph GlyphIndex painted with palette entry PaletteIndex (0xFFFF: the text colour).</summary>
        internal struct LayerRecord
        {
            internal ushort GlyphIndex;
            internal ushort PaletteIndex;
        }

        /// <summary>The colour glyphs, by glyph index (the table keeps them sorted).</summary>
        internal readonly BaseGlyphRecord[] BaseGlyphs;

        /// <summary>The layers of all colour glyphs.</summary>
        internal readonly LayerRecord[] LayerRecords;

        /// <summary>The index in <see cref="BaseGlyphs"/> of the colour glyph, or -1 when the glyph has no layers.</summary>
        internal int FindBaseGlyph(int glyphIndex)
        {
            // Binary search over BaseGlyphs; for example, with glyphs 5, 9, 12, a search for 12
            // checks mid 1 (glyph 9), moves lo to 2 and finds it there.
            int lo = 0, hi = BaseGlyphs.Length - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) >> 1;
                int g = BaseGlyphs[mid].GlyphIndex;
                if (g == glyphIndex)
                    return mid;
                if (g < glyphIndex)
                    lo = mid + 1;
                else
                    hi = mid - 1;
            }
            return -1;
        }

        /// <summary>Adds the layer glyphs of the colour glyphs in the set.</summary>
        internal void AddReferencedGlyphIndices(HashSet<ushort> set)
        {
            // Layer glyphs are added after the loop because the set cannot change during
            // enumeration; only base glyphs present on entry are expanded.
            var added = new List<ushort>();
            foreach (var g in set)
                if (Layers.TryGetValue(g, out var layers))
                    foreach (var l in layers)
                        added.Add(l.glyph);
            foreach (var g in added)
                set.Add(g);
        }

        /// <summary>Writes the colour glyphs of the set; false (nothing written) when none is left.</summary>
        internal bool WriteSubset(FontWriter writer, List<TableTagRecord> entries, HashSet<ushort> glyphIndices)
        {
            // A SortedDictionary writes base records in ascending glyph order, which
            // FindBaseGlyph's binary search needs when the table is read back.
            var kept = new SortedDictionary<ushort, (ushort, ushort)[]>();
            foreach (var kv in Layers)
                if (glyphIndices == null || glyphIndices.Contains(kv.Key))
                    kept[kv.Key] = kv.Value;
            if (kept.Count == 0)
                return false;
            WriteLayers(writer, entries, kept);
            return true;
        }

        /// <summary>Writes the colour glyphs of all sources; a glyph keeps the first source's layers.</summary>
        internal static void WriteMerged(FontWriter writer, List<TableTagRecord> entries, List<FontTables> sources)
        {
            var kept = new SortedDictionary<ushort, (ushort, ushort)[]>();
            foreach (var s in sources)
            {
                var t = s.ColorTable;
                if (t == null)
                    continue;
                foreach (var kv in t.Layers)
                    if (!kept.ContainsKey(kv.Key))
                        kept[kv.Key] = kv.Value;
            }
            // Unlike WriteSubset, this always writes a table, even one with no base records.
            WriteLayers(writer, entries, kept);
        }

        static void WriteLayers(FontWriter writer, List<TableTagRecord> entries, SortedDictionary<ushort, (ushort glyph, ushort palette)[]> kept)
        {
            var rec = new TableTagRecord { Tag = TableTag.COLR, Offset = writer.Position };
            // The total layer count is needed up front for the header.
            int layerCount = 0;
            foreach (var v in kept.Values)
                layerCount += v.Length;
            // The 14-byte header is version 0, the base count, base array offset 14, the layer
            // array offset after the 6-byte base records, and the layer count.
            writer.WriteUInt16(0);
            writer.WriteUInt16FromInt(kept.Count);
            writer.WriteInt32(14);
            writer.WriteInt32(14 + kept.Count * 6);
            writer.WriteUInt16FromInt(layerCount);
            // Layers are numbered consecutively in base glyph order; with two glyphs of 3 and 2
            // layers, the first indices are 0 and 3, and the layer array starts at 14 + 12 = 26.
            int first = 0;
            foreach (var kv in kept)
            {
                writer.WriteUInt16(kv.Key);
                writer.WriteUInt16FromInt(first);
                writer.WriteUInt16FromInt(kv.Value.Length);
                first += kv.Value.Length;
            }
            // Iterating Values in the same sorted order places each glyph's layers where its first
            // index points.
            foreach (var v in kept.Values)
                foreach (var l in v)
                {
                    writer.WriteUInt16(l.glyph);
                    writer.WriteUInt16(l.palette);
                }
            rec.Size = writer.Position - rec.Offset;
            entries.Add(rec);
            writer.PadToWordBoundary();
        }
    }

    /// <summary>
    /// One colour palette of a font: its colours as 0xAARRGGBB values.
    /// </summary>
    public class CpalPalette
    {
        /// <summary>
        /// CpalDrawTable passes a null label here; Load fills it later from the 'name' table.
        /// </summary>
        internal CpalPalette(uint[] colors, string label, int type)
        {
            Colors = colors;
            Label = label;
            Type = type;
        }

        /// <summary>The colours, as 0xAARRGGBB.</summary>
        public uint[] Colors { get; }

        /// <summary>The palette's name from the 'name' table, or null.</summary>
        public string Label { get; internal set; }

        /// <summary>The palette type flags (1: usable on a light background, 2: on a dark one).</summary>
        public int Type { get; }
    }

    /// <summary>
    /// The 'CPAL' table read for drawing: the palettes, and their labels once the 'name' table is
    /// given to <see cref="Load"/>.
    /// </summary>
    internal class CpalDrawTable : TagWriterBase
    {
        /// <summary>
        /// The name id of each palette's label, where 0xFFFF means none; the ids are kept until
        /// Load resolves them.
        /// </summary>
        readonly int[] _labelNameIds;
        /// <summary>
        /// The name id of each palette entry's label, shared by all palettes; the array is empty
        /// when the table has no entry labels.
        /// </summary>
        readonly int[] _entryLabelNameIds;

        internal CpalPalette[] Palettes;
        /// <summary>
        /// Entry labels by entry index. Load sets them only when the table has entry labels;
        /// otherwise they stay null.
        /// </summary>
        internal string[] Labels;
        internal bool IsLoaded;

        internal unsafe CpalDrawTable(byte* p)
        {
            TableTag = TableTag.CPAL;
            // The header holds the version, entries per palette and palette count; it skips the
            // colour record count at 6, then reads the 32-bit colour record array offset at 8.
            // Each palette's first record index follows from byte 12.
            int version = BigEndian.ReadUShortBeAt(p, 0);
            int numEntries = BigEndian.ReadUShortBeAt(p, 2);
            int numPalettes = BigEndian.ReadUShortBeAt(p, 4);
            int recordsOff = BigEndian.ReadBe32At(p, 8);
            int typesOff = 0, labelsOff = 0, entryLabelsOff = 0;
            int afterIndices = 12 + numPalettes * 2;
            // Version 1 adds the offsets of the type, label and entry label arrays after the
            // indices; a zero offset means that array is absent.
            if (version >= 1)
            {
                typesOff = BigEndian.ReadBe32At(p, afterIndices);
                labelsOff = BigEndian.ReadBe32At(p, afterIndices + 4);
                entryLabelsOff = BigEndian.ReadBe32At(p, afterIndices + 8);
            }
            Palettes = new CpalPalette[numPalettes];
            _labelNameIds = new int[numPalettes];
            for (int i = 0; i < numPalettes; i++)
            {
                // Each palette reads numEntries consecutive colour records, starting from its own
                // first index.
                int first = BigEndian.ReadUShortBeAt(p, 12 + i * 2);
                var colors = new uint[numEntries];
                for (int k = 0; k < numEntries; k++)
                {
                    // For example, bytes 10 20 30 FF give 0xFF302010.
                    byte* c = p + recordsOff + (first + k) * 4;
                    // Records are stored blue, green, red, alpha.
                    colors[k] = (uint)c[3] << 24 | (uint)c[2] << 16 | (uint)c[1] << 8 | c[0];
                }
                // Without a type array, every palette's type is 0.
                int type = typesOff != 0 ? BigEndian.ReadBe32At(p, typesOff + i * 4) : 0;
                // Without a label array, each label id is 0xFFFF, which Load skips.
                _labelNameIds[i] = labelsOff != 0 ? BigEndian.ReadUShortBeAt(p, labelsOff + i * 2) : 0xFFFF;
                Palettes[i] = new CpalPalette(colors, null, type);
            }
            // Entry label ids are read only when version 1 supplied their offset.
            _entryLabelNameIds = new int[entryLabelsOff != 0 ? numEntries : 0];
            for (int k = 0; k < _entryLabelNameIds.Length; k++)
                _entryLabelNameIds[k] = BigEndian.ReadUShortBeAt(p, entryLabelsOff + k * 2);
        }

        /// <summary>Resolves the palette and entry labels from the 'name' table.</summary>
        internal void Load(FontNameTable name)
        {
            // Palettes without a label id keep a null Label.
            for (int i = 0; i < Palettes.Length; i++)
                if (_labelNameIds[i] != 0xFFFF)
                    Palettes[i].Label = Font.SelectNameRecord(name.Records, _labelNameIds[i]);
            if (_entryLabelNameIds.Length > 0)
            {
                Labels = new string[_entryLabelNameIds.Length];
                for (int k = 0; k < Labels.Length; k++)
                    if (_entryLabelNameIds[k] != 0xFFFF)
                        Labels[k] = Font.SelectNameRecord(name.Records, _entryLabelNameIds[k]);
            }
            // IsLoaded is set even when no labels exist; it marks the names as resolved.
            IsLoaded = true;
        }
    }
}
