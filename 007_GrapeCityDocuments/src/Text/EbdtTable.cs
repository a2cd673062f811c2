/*
 * Parses embedded bitmap tables, either EBDT with its EBLC index or the colour pair CBDT with
 * CBLC, into per-strike maps from glyph index to image format, data offset and length. The
 * constructor walks every index subtable in the location table to build these maps and to measure
 * how many bytes of each table are referenced, then keeps only those bytes.
 * AddReferencedGlyphIndices uses the maps to follow composite bitmaps to their components. The
 * writers then emit the kept tables byte for byte. EblcPpemTable separately reads only each
 * strike's size and glyph range, for quick availability checks.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// Embedded bitmaps: 'EBDT' with its 'EBLC' index, or the colour pair 'CBDT' and 'CBLC'. Both
    /// tables are kept as data, with the location of each glyph's image per strike.
    /// </summary>
    internal class EbdtTable : TagWriterBase
    {
        /// <summary>
        /// A strike holds the images of one pixel size.
        /// </summary>
        internal sealed class Strike
        {
            internal byte PpemX;
            internal byte PpemY;
            /// <summary>(image format, offset in the data table, length) by glyph.</summary>
            internal readonly Dictionary<ushort, (int format, int offset, int length)> Glyphs = new Dictionary<ushort, (int, int, int)>();
        }

        internal readonly bool IsColor;
        internal readonly byte[] LocationData;
        internal readonly Strike[] Strikes;

        internal unsafe EbdtTable(byte* data, byte* location, bool color)
        {
            IsColor = color;
            TableTag = color ? TableTag.CBDT : TableTag.EBDT;
            // The location table holds a 4-byte version, a 32-bit size count at 4, and 48-byte
            // size records from 8. locEnd starts past those records, and dataEnd starts past the
            // data table's 4-byte version.
            int numSizes = BigEndian.ReadBe32At(location, 4);
            int locEnd = 8 + numSizes * 48;
            int dataEnd = 4;
            Strikes = new Strike[numSizes];
            for (int s = 0; s < numSizes; s++)
            {
                byte* size = location + 8 + s * 48;
                // In a size record, bytes 0-11 give the subtable array offset, its total size and
                // the subtable count; bytes 44-45 give the horizontal and vertical ppem.
                int arrayOff = BigEndian.ReadBe32At(size, 0);
                int tablesSize = BigEndian.ReadBe32At(size, 4);
                int count = BigEndian.ReadBe32At(size, 8);
                locEnd = Math.Max(locEnd, arrayOff + tablesSize);
                var strike = new Strike { PpemX = size[44], PpemY = size[45] };
                for (int k = 0; k < count; k++)
                {
                    // Each 8-byte array element names a glyph range and its subtable's offset from
                    // the array start. The subtable header gives the index format, the image
                    // format and the image data offset in the data table.
                    byte* rec = location + arrayOff + k * 8;
                    int first = BigEndian.ReadUShortBeAt(rec, 0);
                    int last = BigEndian.ReadUShortBeAt(rec, 2);
                    byte* sub = location + arrayOff + BigEndian.ReadBe32At(rec, 4);
                    int indexFormat = BigEndian.ReadUShortBeAt(sub, 0);
                    int imageFormat = BigEndian.ReadUShortBeAt(sub, 2);
                    int imageOffset = BigEndian.ReadBe32At(sub, 4);
                    int n = last - first + 1;
                    // Other index formats add no glyphs and do not extend dataEnd.
                    switch (indexFormat)
                    {
                        case 1:
                        case 3:
                            // Formats 1 and 3 hold n + 1 offsets from imageOffset (32-bit and
                            // 16-bit respectively). For example, first 10 with offsets 0, 20, 20,
                            // 50 gives glyph 10 20 bytes, glyph 11 no image, and glyph 12 30 bytes
                            // at imageOffset + 20.
                            for (int g = 0; g < n; g++)
                            {
                                int a = indexFormat == 1 ? BigEndian.ReadBe32At(sub, 8 + g * 4) : BigEndian.ReadUShortBeAt(sub, 8 + g * 2);
                                int b = indexFormat == 1 ? BigEndian.ReadBe32At(sub, 12 + g * 4) : BigEndian.ReadUShortBeAt(sub, 10 + g * 2);
                                // Equal offsets mean no image. A glyph named again by a later
                                // subtable of the strike takes that later entry.
                                if (b > a)
                                    strike.Glyphs[(ushort)(first + g)] = (imageFormat, imageOffset + a, b - a);
                                // dataEnd grows to the end of the furthest image, so the data copy
                                // covers every referenced byte.
                                dataEnd = Math.Max(dataEnd, imageOffset + b);
                            }
                            break;
                        case 2:
                        {
                            // Format 2 stores one image size for all glyphs of the range, with
                            // images laid out back to back.
                            int imageSize = BigEndian.ReadBe32At(sub, 8);
                            for (int g = 0; g < n; g++)
                                strike.Glyphs[(ushort)(first + g)] = (imageFormat, imageOffset + g * imageSize, imageSize);
                            dataEnd = Math.Max(dataEnd, imageOffset + n * imageSize);
                            break;
                        }
                        case 4:
                        {
                            // Format 4 holds num + 1 (glyph, offset) pairs from byte 12; each
                            // image ends at the next pair's offset, read at 18 + g*4.
                            int num = BigEndian.ReadBe32At(sub, 8);
                            for (int g = 0; g < num; g++)
                            {
                                int gid = BigEndian.ReadUShortBeAt(sub, 12 + g * 4);
                                int a = BigEndian.ReadUShortBeAt(sub, 14 + g * 4);
                                int b = BigEndian.ReadUShortBeAt(sub, 18 + g * 4);
                                if (b > a)
                                    strike.Glyphs[(ushort)gid] = (imageFormat, imageOffset + a, b - a);
                                dataEnd = Math.Max(dataEnd, imageOffset + b);
                            }
                            break;
                        }
                        case 5:
                        {
                            // Format 5 has a fixed image size, 8 bytes of metrics, a glyph count
                            // at 20 and the glyph ids from 24, with images stored in that order.
                            int imageSize = BigEndian.ReadBe32At(sub, 8);
                            int num = BigEndian.ReadBe32At(sub, 20);
                            for (int g = 0; g < num; g++)
                                strike.Glyphs[BigEndian.ReadUShortBeAt(sub, 24 + g * 2)] = (imageFormat, imageOffset + g * imageSize, imageSize);
                            dataEnd = Math.Max(dataEnd, imageOffset + num * imageSize);
                            break;
                        }
                    }
                }
                Strikes[s] = strike;
            }
            // Each table is cut to its referenced length: the data up to dataEnd and the location
            // table up to locEnd.
            RawData = ByteArrayCopier.CopyFromPointer(data, dataEnd);
            LocationData = ByteArrayCopier.CopyFromPointer(location, locEnd);
        }

        /// <summary>Adds the component glyphs of the composite bitmaps (formats 8 and 9) of the set.</summary>
        internal void AddReferencedGlyphIndices(HashSet<ushort> set)
        {
            // Seeding a stack with the whole set makes the walk transitive. Each newly added
            // component is pushed and searched in turn, and set.Add returning false stops repeats
            // and cycles.
            var stack = new Stack<ushort>(set);
            while (stack.Count > 0)
            {
                var g = stack.Pop();
                foreach (var s in Strikes)
                {
                    if (!s.Glyphs.TryGetValue(g, out var img) || (img.format != 8 && img.format != 9))
                        continue;
                    // The component count follows the glyph metrics: 6 bytes (small metrics plus a
                    // pad byte) in format 8, and 8 bytes (big metrics) in format 9.
                    int pos = img.offset + (img.format == 8 ? 6 : 8);
                    if (pos + 2 > RawData.Length)
                        continue;
                    int n = RawData[pos] << 8 | RawData[pos + 1];
                    // Components are 4 bytes each, glyph index first; both the count and each
                    // component are bounds-checked against the kept data.
                    for (int k = 0; k < n && pos + 2 + k * 4 + 2 <= RawData.Length; k++)
                    {
                        var c = (ushort)(RawData[pos + 2 + k * 4] << 8 | RawData[pos + 3 + k * 4]);
                        if (set.Add(c))
                            stack.Push(c);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the bitmap tables when a glyph of the set (or any, when null) has a bitmap; the
        /// tables are kept whole. Returns false, writing nothing, when no kept glyph has one.
        /// </summary>
        internal bool WriteSubset(FontWriter writer, List<TableTagRecord> entries, HashSet<ushort> glyphIndices)
        {
            // The scan stops at the first kept glyph of any strike.
            bool any = false;
            foreach (var s in Strikes)
            {
                foreach (var g in s.Glyphs.Keys)
                    if (glyphIndices == null || glyphIndices.Contains(g))
                    {
                        any = true;
                        break;
                    }
                if (any)
                    break;
            }
            if (!any)
                return false;
            // The tables are written whole, including bitmaps of glyphs outside the set.
            WriteTables(writer, entries);
            return true;
        }

        void WriteTables(FontWriter writer, List<TableTagRecord> entries)
        {
            // The data table is written before its location table.
            WriteBytes(writer, entries, IsColor ? TableTag.CBDT : TableTag.EBDT, RawData);
            WriteBytes(writer, entries, IsColor ? TableTag.CBLC : TableTag.EBLC, LocationData);
        }

        /// <summary>Writes the bitmap tables of the first source that has them.</summary>
        internal static void WriteMerged(FontWriter writer, List<TableTagRecord> entries, List<FontTables> sources, bool color)
        {
            // Only one source's pair is written, so bitmaps of later sources are dropped; nothing
            // is written when no source has the pair.
            foreach (var s in sources)
            {
                var t = color ? s.ColorBitmapData : s.EmbeddedBitmapData;
                if (t != null)
                {
                    t.WriteTables(writer, entries);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The sizes ('EBLC' bitmap strikes) at which a font has embedded bitmaps.
    /// </summary>
    internal class EblcPpemTable : TagWriterBase
    {
        /// <summary>
        /// Each entry holds ppemX, ppemY, first glyph and last glyph, read from bytes 44, 45, 40
        /// and 42 of each 48-byte size record.
        /// </summary>
        internal readonly (byte ppemX, byte ppemY, ushort startGlyph, ushort endGlyph)[] Sizes;

        internal unsafe EblcPpemTable(byte* p)
        {
            TableTag = TableTag.EBLC;
            int n = BigEndian.ReadBe32At(p, 4);
            Sizes = new (byte, byte, ushort, ushort)[n];
            for (int i = 0; i < n; i++)
            {
                byte* s = p + 8 + i * 48;
                Sizes[i] = (s[44], s[45], BigEndian.ReadUShortBeAt(s, 40), BigEndian.ReadUShortBeAt(s, 42));
            }
        }

        /// <summary>Tells whether the font has bitmaps for the glyph at the size.</summary>
        internal bool HasBitmap(int ppem, int glyphIndex)
        {
            // Only ppemY is compared. A glyph counts as present when it falls inside the strike's
            // glyph range.
            foreach (var s in Sizes)
                if (s.ppemY == ppem && glyphIndex >= s.startGlyph && glyphIndex <= s.endGlyph)
                    return true;
            return false;
        }
    }
}
