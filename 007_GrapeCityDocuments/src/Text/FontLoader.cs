/*
 * Turns raw font bytes, read whole from a file or a stream, into Font objects by checking the
 * leading four-byte tag and choosing the collection, WOFF or single-font path. Every public entry
 * point ends in the private Load, which takes a font index to keep, an optional full name to
 * match, and a list to fill. The file entry points pass the path so their fonts keep it; the
 * stream and array entry points pass no path, so their fonts keep the bytes. TryLoad then reads
 * each font's table directory, filters by name, and loads metrics only for the fonts it keeps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// Creates <see cref="Font"/> objects from font files, byte arrays and streams: TrueType and
    /// OpenType fonts, font collections (TTC/OTC) and WOFF fonts.
    /// </summary>
    internal static class FontLoader
    {
        const uint TagTrue = 0x74727565;   // 'true'
        const uint TagOtto = 0x4F54544F;   // 'OTTO'
        const uint TagTtcf = 0x74746366;   // 'ttcf'
        const uint TagWoff = 0x774F4646;   // 'wOFF'
        const uint TagWoff2 = 0x774F4632;  // 'wOF2'

        /// <summary>The first font of the file.</summary>
        internal static Font LoadFile(string path, bool initCodeMap, string[] eudcNames)
        {
            // Index 0 means only the first font of a collection is built; for a single font or
            // WOFF data the index plays no part.
            var data = ReadFile(path);
            var fonts = new List<Font>();
            Load(data, path, fonts, 0, null, initCodeMap, eudcNames);
            return fonts.Count > 0 ? fonts[0] : null;
        }

        /// <summary>The font of the file whose full name is the given one, or null.</summary>
        internal static Font LoadFileByName(string path, string fullFontName)
        {
            var data = ReadFile(path);
            var fonts = new List<Font>();
            // Index -1 lets Load try every font of a collection, and the name makes it stop at the
            // first match; a code map is always built on this path.
            Load(data, path, fonts, -1, fullFontName, true, null);
            return fonts.Count > 0 ? fonts[0] : null;
        }

        /// <summary>Adds every font of the file to the list; returns how many were added.</summary>
        internal static int LoadAllFromFile(string path, List<Font> fonts, bool initCodeMap)
        {
            var data = ReadFile(path);
            return Load(data, path, fonts, -1, null, initCodeMap, null);
        }

        internal static Font LoadStream(Stream stream, int bytesToRead, bool initCodeMap, string[] eudcNames)
        {
            return LoadData(ReadStream(stream, bytesToRead), initCodeMap, eudcNames);
        }

        internal static Font LoadStreamByName(Stream stream, string fullFontName, int bytesToRead)
        {
            return LoadDataByName(ReadStream(stream, bytesToRead), fullFontName);
        }

        internal static int LoadAllFromStream(Stream stream, List<Font> fonts, int bytesToRead, bool initCodeMap)
        {
            return LoadAllFromData(ReadStream(stream, bytesToRead), fonts, initCodeMap);
        }

        internal static Font LoadData(byte[] fontData, bool initCodeMap, string[] eudcNames)
        {
            if (fontData == null)
                throw new ArgumentNullException(nameof(fontData));
            var fonts = new List<Font>();
            Load(fontData, null, fonts, 0, null, initCodeMap, eudcNames);
            return fonts.Count > 0 ? fonts[0] : null;
        }

        internal static Font LoadDataByName(byte[] fontData, string fullFontName)
        {
            if (fontData == null)
                throw new ArgumentNullException(nameof(fontData));
            var fonts = new List<Font>();
            Load(fontData, null, fonts, -1, fullFontName, true, null);
            return fonts.Count > 0 ? fonts[0] : null;
        }

        internal static int LoadAllFromData(byte[] fontData, List<Font> fonts, bool initCodeMap)
        {
            if (fontData == null)
                throw new ArgumentNullException(nameof(fontData));
            return Load(fontData, null, fonts, -1, null, initCodeMap, null);
        }

        static byte[] ReadFile(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            return File.ReadAllBytes(path);
        }

        static byte[] ReadStream(Stream stream, int bytesToRead)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            // A count of zero or more is read through StreamHelper; a negative count copies the
            // stream from its current position to its end.
            if (bytesToRead >= 0)
                return StreamHelper.ReadStream(stream, bytesToRead);
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reads the fonts of the data into the list. <paramref name="onlyIndex"/> &gt;= 0 takes that
        /// font of a collection alone; <paramref name="fullFontName"/> takes the font of that full
        /// name alone. A font made from a file keeps the path (its tables are read from the file
        /// when needed); one made from data keeps the data.
        /// </summary>
        static unsafe int Load(byte[] data, string path, List<Font> fonts, int onlyIndex, string fullFontName,
            bool initCodeMap, string[] eudcNames)
        {
            if (fonts == null)
                throw new ArgumentNullException(nameof(fonts));
            // Twelve bytes cover the largest fixed header read below, the collection's four-byte
            // font count at offset 8.
            if (data.Length < 12)
                throw new InvalidDataException("The data is too short to be a font.");
            int added = 0;
            fixed (byte* p = data)
            {
                uint tag = BigEndian.ReadBe32UnsignedAt(p, 0);
                if (tag == TagTtcf)
                {
                    // A count of 3 needs 12 + 3 * 4 = 24 bytes, with the three font offsets at 12,
                    // 16 and 20.
                    int count = BigEndian.ReadBe32At(p, 8);
                    if (count <= 0 || 12 + count * 4 > data.Length)
                        throw new InvalidDataException("The font collection header is invalid.");
                    for (int n = 0; n < count; n++)
                    {
                        // With onlyIndex 1 in a three-font collection, fonts 0 and 2 are skipped
                        // and never built.
                        if (onlyIndex >= 0 && n != onlyIndex)
                            continue;
                        int offset = BigEndian.ReadBe32At(p, 12 + n * 4);
                        // Each member needs at least its 12-byte offset table inside the data
                        // before its tag and directory are read.
                        if (offset < 0 || offset + 12 > data.Length)
                            throw new InvalidDataException("A font offset of the collection is out of range.");
                        bool postScript = BigEndian.ReadBe32UnsignedAt(p, offset) == TagOtto;
                        // Each member gets the collection's font count and whether its own offset
                        // table starts with OTTO; the third argument is false here and true only
                        // on the WOFF path.
                        var font = new Font(count, postScript, false);
                        if (TryLoad(font, p, offset, data, path, fullFontName, initCodeMap, eudcNames))
                        {
                            fonts.Add(font);
                            added++;
                            // When matching by name, the first font that matches ends the search,
                            // so the list gains at most one font.
                            if (fullFontName != null)
                                break;
                        }
                    }
                }
                else if (tag == TagWoff)
                {
                    // The WOFF header keeps the wrapped font's flavor at offset 4, so OTTO there
                    // marks CFF outlines.
                    bool postScript = BigEndian.ReadBe32UnsignedAt(p, 4) == TagOtto;
                    var font = new Font(0, postScript, true);
                    if (TryLoad(font, p, 0, data, path, fullFontName, initCodeMap, eudcNames))
                    {
                        fonts.Add(font);
                        added++;
                    }
                }
                else if (tag == 0x00010000 || tag == TagTrue || tag == TagOtto)
                {
                    var font = new Font(0, tag == TagOtto, false);
                    if (TryLoad(font, p, 0, data, path, fullFontName, initCodeMap, eudcNames))
                    {
                        fonts.Add(font);
                        added++;
                    }
                }
                else if (tag == TagWoff2)
                {
                    throw new NotSupportedException("WOFF2 fonts are not supported.");
                }
                else
                {
                    throw new InvalidDataException("The data is not a TrueType or OpenType font.");
                }
            }
            // The result is zero when no font matched the name, and the single-font loaders then
            // return null.
            return added;
        }

        static unsafe bool TryLoad(Font font, byte* p, int offset, byte[] data, string path, string fullFontName,
            bool initCodeMap, string[] eudcNames)
        {
            // The source is set before the table directory is read; a font built from a file keeps
            // only the path and not the bytes.
            if (path != null)
                font.FontPath = path;
            else
                font.FontData = data;
            // The offset is the member's own offset table inside a collection, and 0 for a single
            // font or WOFF data.
            font.ReadTableDirectory(p, offset);
            if (fullFontName != null)
            {
                var name = font.ReadFamilyName(p);
                // The match is ordinal and ignores case, so "Arial" matches "ARIAL"; a mismatch
                // returns before LoadMetrics, so the caller drops the font without loading its
                // metrics.
                if (!string.Equals(name, fullFontName, StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            font.LoadMetrics(p, initCodeMap, eudcNames);
            return true;
        }
    }
}
