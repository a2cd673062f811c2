/*
 * Reads a Compact Font Format program from raw memory, keeping its INDEX items, DICT entries and
 * side tables in a form that can be written back. It also wraps each glyph program in a CharString
 * that decodes its outline lazily through the nested Type 2 interpreter. The constructor reads the
 * header and the Name, Top DICT, String and Global Subr INDEXes in sequence, then follows Top DICT
 * offsets to CharStrings, FDArray, Private DICTs with their local subroutines, FDSelect, charset
 * and encoding. While doing so it tracks the furthest byte reached to size RawData. Build lays the
 * data out anew, fixing DICT sizes with 5-byte placeholder offsets before filling in real
 * positions. The interpreter reads subroutines and widths from the table by Font DICT index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// The 'CFF ' table (Compact Font Format 1): the font name, Top DICT, charset, CID data, the
    /// glyph programs (Type 2 charstrings) and their subroutines. Outlines are decoded from the
    /// charstrings; the table is written back whole or with only some glyphs' programs kept (the
    /// glyph indices stay the same).
    /// </summary>
    public class CffTable : TagWriterBase
    {
        /// <summary>A DICT entry: the operator (12 xx as 1200 + xx) and its encoded operands.</summary>
        internal sealed class DictEntry
        {
            /// <summary>
            /// An escaped two-byte operator is stored as 1200 plus its second byte, so 12 7
            /// (FontMatrix) becomes 1207.
            /// </summary>
            internal int Op;
            /// <summary>
            /// The raw operand bytes that preceded the operator. EncodeDict writes them back
            /// unchanged for every entry it is not told to replace.
            /// </summary>
            internal byte[] Operands;
            /// <summary>
            /// The decoded operands in order. The constructor reads offsets and widths from these.
            /// </summary>
            internal List<double> Values = new List<double>();
        }

        /// <summary>
        /// One glyph program, with its outline and bounds once decoded.
        /// </summary>
        public sealed class CharString
        {
            /// <summary>
            /// The program bytes exactly as stored in the CharStrings INDEX. Build writes them back
            /// without decoding them.
            /// </summary>
            internal readonly byte[] Program;
            /// <summary>
            /// The index into the per-Font-DICT arrays, selecting which local subroutines the
            /// interpreter uses. It is 0 for non-CID fonts.
            /// </summary>
            internal readonly int FontDict;
            /// <summary>
            /// Null means not decoded yet; an empty array means the program could not be decoded.
            /// </summary>
            CharStringCommand[] _commands;
            /// <summary>
            /// In charstring units, not em units. These are zero until CalcExtents runs.
            /// </summary>
            public float XMin, YMin, XMax, YMax;

            internal CharString(byte[] program, int fontDict)
            {
                Program = program;
                FontDict = fontDict;
            }

            /// <summary>Decodes the outline, or returns an empty one when the program is invalid.</summary>
            internal CharStringCommand[] ParseSafe(CffTable cff)
            {
                // An empty result from a failed decode is cached too, so a bad program is run only
                // once until DropOutline clears it.
                if (_commands == null)
                {
                    try
                    {
                        // Each decode uses a new interpreter, so no stack or position state
                        // carries over between glyphs.
                        _commands = new Type2Interpreter(cff, FontDict).Run(Program);
                    }
                    catch (Exception e) when (e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException)
                    {
                        // Only these three exception types are turned into an empty outline; any
                        // other exception propagates to the caller.
                        _commands = new CharStringCommand[0];
                    }
                }
                return _commands;
            }

            /// <summary>Drops the decoded outline, which is decoded again when needed.</summary>
            internal void DropOutline(CffTable cff)
            {
                // Only the cache is cleared; the program bytes are kept for the next ParseSafe
                // call.
                _commands = null;
            }

            /// <summary>Sets the bounds from the outline's points and control points.</summary>
            internal void CalcExtents(CffTable cff)
            {
                // Decodes the outline through ParseSafe if needed, so a program that cannot be
                // decoded yields an all-zero box.
                var cmds = ParseSafe(cff);
                if (cmds.Length == 0)
                {
                    XMin = YMin = XMax = YMax = 0;
                    return;
                }
                // The box covers every end point and every cubic control point. Since a Bezier
                // curve lies inside its control points' hull, the box encloses the outline, though
                // it may be larger than the tightest fit.
                float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
                void P(float x, float y)
                {
                    x0 = Math.Min(x0, x); x1 = Math.Max(x1, x);
                    y0 = Math.Min(y0, y); y1 = Math.Max(y1, y);
                }
                foreach (var c in cmds)
                {
                    P(c.EndX, c.EndY);
                    if (c is CubicCurveCommand cc)
                    {
                        P(cc.Control1X, cc.Control1Y);
                        P(cc.Control2X, cc.Control2Y);
                    }
                }
                XMin = x0; YMin = y0; XMax = x1; YMax = y1;
            }
        }

        /// <summary>
        /// The raw items of the Name, String and Global Subr INDEXes, kept so Build can write them
        /// back unchanged.
        /// </summary>
        readonly byte[][] _names;
        readonly List<DictEntry> _topDict;
        readonly byte[][] _strings;
        readonly byte[][] _globalSubrs;
        /// <summary>
        /// The raw bytes of the charset, encoding and FDSelect tables, copied as they are. Each is
        /// null when the font has none of its own.
        /// </summary>
        readonly byte[] _charsetData;
        readonly byte[] _encodingData;
        readonly byte[] _fdSelectData;
        /// <summary>
        /// Null for a non-CID font. In that case _topDict supplies the single Private entry and
        /// every per-FD array has length 1.
        /// </summary>
        readonly List<DictEntry>[] _fontDicts;
        readonly List<DictEntry>[] _privateDicts;
        readonly byte[][][] _localSubrs;
        readonly float[] _defaultWidth;
        readonly float[] _nominalWidth;
        /// <summary>
        /// Maps glyph index to SID, or to CID in a CID-keyed font. It defaults to the identity when
        /// no charset table is read.
        /// </summary>
        readonly ushort[] _charset;
        readonly CharString[] _charStrings;
        /// <summary>
        /// The CFF default FontMatrix, 1000 units per em. A FontMatrix entry in the Top DICT
        /// overwrites it.
        /// </summary>
        readonly float[] _fontMatrix = { 0.001f, 0f, 0f, 0.001f, 0f, 0f };

        /// <summary>
        /// p must point at the table's first byte. Every offset read from the DICTs is relative to
        /// p.
        /// </summary>
        internal unsafe CffTable(byte* p)
        {
            TableTag = TableTag.CFF;
            // Byte 2 of the CFF header is its size, so the Name INDEX starts there. end starts
            // there and is raised past each structure read, so that RawData covers all of them.
            int end = p[2];
            int pos = p[2];
            _names = ReadIndex(p, ref pos);
            var top = ReadIndex(p, ref pos);
            _strings = ReadIndex(p, ref pos);
            _globalSubrs = ReadIndex(p, ref pos);
            end = Math.Max(end, pos);
            // Only the first Top DICT is used; the font is treated as holding a single font.
            if (top.Length == 0)
                throw new InvalidDataException("The CFF table has no Top DICT.");
            _topDict = ParseDict(top[0]);

            // Operator 12 7, FontMatrix. It is applied only when all six numbers are present.
            var fm = Find(_topDict, 1207);
            if (fm != null && fm.Values.Count >= 6)
                for (int i = 0; i < 6; i++)
                    _fontMatrix[i] = (float)fm.Values[i];

            var cs = Find(_topDict, 17);
            if (cs == null)
                throw new InvalidDataException("The CFF table has no CharStrings.");
            // Operator 17 gives the CharStrings INDEX offset. The number of items in that INDEX
            // sets the glyph count used for every per-glyph array below.
            int csPos = (int)cs.Values[0];
            var programs = ReadIndex(p, ref csPos);
            end = Math.Max(end, csPos);
            int nGlyphs = programs.Length;

            // Operator 12 36 is the FDArray. Without it there is one implicit Font DICT, and the
            // Top DICT plays that role.
            int nFd = 1;
            var fdArray = Find(_topDict, 1236);
            if (fdArray != null)
            {
                int fdPos = (int)fdArray.Values[0];
                var fds = ReadIndex(p, ref fdPos);
                end = Math.Max(end, fdPos);
                nFd = fds.Length;
                _fontDicts = new List<DictEntry>[nFd];
                for (int i = 0; i < nFd; i++)
                    _fontDicts[i] = ParseDict(fds[i]);
            }
            // One slot per Font DICT. A missing or short Private entry leaves an empty DICT, no
            // local subroutines and zero widths for that slot.
            _privateDicts = new List<DictEntry>[nFd];
            _localSubrs = new byte[nFd][][];
            _defaultWidth = new float[nFd];
            _nominalWidth = new float[nFd];
            for (int i = 0; i < nFd; i++)
            {
                var priv = Find(_fontDicts != null ? _fontDicts[i] : _topDict, 18);
                if (priv == null || priv.Values.Count < 2)
                {
                    _privateDicts[i] = new List<DictEntry>();
                    continue;
                }
                // The Private operator takes the size first and then the offset. The DICT bytes
                // are copied out before parsing.
                int size = (int)priv.Values[0], off = (int)priv.Values[1];
                _privateDicts[i] = ParseDict(ByteArrayCopier.CopyFromPointer(p + off, size));
                end = Math.Max(end, off + size);
                var subrs = Find(_privateDicts[i], 19);
                if (subrs != null)
                {
                    // Operator 19, Subrs, gives an offset from the start of its own Private DICT,
                    // not from the start of the table.
                    int sp = off + (int)subrs.Values[0];
                    _localSubrs[i] = ReadIndex(p, ref sp);
                    end = Math.Max(end, sp);
                }
                // Operators 20 and 21 are defaultWidthX and nominalWidthX; each is 0 when absent.
                _defaultWidth[i] = (float)(Find(_privateDicts[i], 20)?.Values[0] ?? 0);
                _nominalWidth[i] = (float)(Find(_privateDicts[i], 21)?.Values[0] ?? 0);
            }

            // Without FDSelect (operator 12 37) every glyph maps to Font DICT 0.
            var fdOfGlyph = new int[nGlyphs];
            var fdSelect = Find(_topDict, 1237);
            if (fdSelect != null)
            {
                int sp = (int)fdSelect.Values[0];
                int start = sp;
                // Format 0 has one byte per glyph. Format 3 uses ranges. Other formats assign
                // nothing, and only the format byte is recorded.
                int format = p[sp++];
                if (format == 0)
                {
                    for (int g = 0; g < nGlyphs; g++)
                        fdOfGlyph[g] = p[sp++];
                }
                else if (format == 3)
                {
                    // Each format 3 range is 3 bytes: the first glyph (2 bytes) and the Font DICT
                    // (1 byte). A 2-byte sentinel glyph follows the last range.
                    int nRanges = BigEndian.ReadUShortBeAt(p, sp);
                    sp += 2;
                    for (int r = 0; r < nRanges; r++)
                    {
                        int first = BigEndian.ReadUShortBeAt(p, sp);
                        int fd = p[sp + 2];
                        // The next range's first glyph ends this range; for the last range it is
                        // the sentinel. With ranges (0, fd 0) and (5, fd 1) and sentinel 10,
                        // glyphs 0-4 use fd 0 and glyphs 5-9 use fd 1.
                        int next = BigEndian.ReadUShortBeAt(p, sp + 3);
                        for (int g = first; g < next && g < nGlyphs; g++)
                            fdOfGlyph[g] = fd;
                        sp += 3;
                    }
                    // Steps over the sentinel, so the copied bytes include it.
                    sp += 2;
                }
                _fdSelectData = ByteArrayCopier.CopyFromPointer(p + start, sp - start);
                end = Math.Max(end, sp);
            }

            // Glyph g maps to g unless a charset table says otherwise.
            _charset = new ushort[nGlyphs];
            for (int g = 0; g < nGlyphs; g++)
                _charset[g] = (ushort)g;
            var charsetEntry = Find(_topDict, 15);
            int charsetOffset = charsetEntry != null ? (int)charsetEntry.Values[0] : 0;
            // Charset offsets 0 to 2 name the predefined CFF charsets. These are not read here, so
            // the identity mapping stays in place and no charset bytes are kept.
            if (charsetOffset > 2)
            {
                int sp = charsetOffset;
                int format = p[sp++];
                // Glyph 0 is .notdef and is not listed in the table, so reading starts at glyph 1.
                int g = 1;
                if (format == 0)
                {
                    for (; g < nGlyphs; g++, sp += 2)
                        _charset[g] = BigEndian.ReadUShortBeAt(p, sp);
                }
                else
                {
                    while (g < nGlyphs)
                    {
                        int first = BigEndian.ReadUShortBeAt(p, sp);
                        // Format 1 stores the count of remaining glyphs in 1 byte; format 2 stores
                        // it in 2 bytes. A range covers left + 1 glyphs, so first 100 with left 2
                        // assigns 100, 101 and 102.
                        int left = format == 1 ? p[sp + 2] : BigEndian.ReadUShortBeAt(p, sp + 2);
                        sp += format == 1 ? 3 : 4;
                        for (int k = 0; k <= left && g < nGlyphs; k++)
                            _charset[g++] = (ushort)(first + k);
                    }
                }
                // Only the bytes actually walked are kept, up to the glyph count.
                _charsetData = ByteArrayCopier.CopyFromPointer(p + charsetOffset, sp - charsetOffset);
                end = Math.Max(end, sp);
            }

            var encEntry = Find(_topDict, 16);
            int encOffset = encEntry != null ? (int)encEntry.Values[0] : 0;
            // Encoding offsets 0 and 1 name the predefined encodings, so only a custom encoding is
            // measured and copied.
            if (encOffset > 1)
            {
                int sp = encOffset;
                int format = p[sp++];
                int n = p[sp++];
                // Format 0 has one code byte per glyph and format 1 has two bytes per range. With
                // n counting codes or ranges, this skips the table body.
                sp += (format & 0x7F) == 0 ? n : n * 2;
                // When the high bit is set, a supplement follows: a count byte, then 3 bytes per
                // entry.
                if ((format & 0x80) != 0)
                    sp += 1 + p[sp] * 3;
                _encodingData = ByteArrayCopier.CopyFromPointer(p + encOffset, sp - encOffset);
                end = Math.Max(end, sp);
            }

            _charStrings = new CharString[nGlyphs];
            // A Font DICT index beyond the FDArray falls back to 0, so later per-FD lookups stay
            // in range.
            for (int g = 0; g < nGlyphs; g++)
                _charStrings[g] = new CharString(programs[g], fdOfGlyph[g] < nFd ? fdOfGlyph[g] : 0);
            // RawData covers the table from its start to the furthest byte read. Any padding or
            // unused bytes beyond that are not included.
            RawData = ByteArrayCopier.CopyFromPointer(p, end);
        }

        /// <summary>The glyph programs by glyph index.</summary>
        public CharString[] CharStrings => _charStrings;

        /// <summary>The font's PostScript name.</summary>
        public string FontName => _names.Length > 0 ? System.Text.Encoding.ASCII.GetString(_names[0]) : null;

        /// <summary>True for a CID-keyed font (its charset holds CIDs).</summary>
        public bool IsCIDFont => Find(_topDict, 1230) != null;

        /// <summary>The factor from charstring units to em units, horizontally.</summary>
        public float CharSpaceToEmX => _fontMatrix[0];

        /// <summary>The factor from charstring units to em units, vertically.</summary>
        public float CharSpaceToEmY => _fontMatrix[3];

        /// <summary>The glyph of a CID (CID-keyed fonts).</summary>
        public bool TryGetGID(ushort cid, out ushort gid)
        {
            // This is a linear scan that returns the first glyph with that value. It costs
            // O(glyphs) per call.
            for (int g = 0; g < _charset.Length; g++)
            {
                if (_charset[g] == cid)
                {
                    gid = (ushort)g;
                    return true;
                }
            }
            gid = 0;
            return false;
        }

        /// <summary>The string ID (the CID in a CID-keyed font) of a glyph.</summary>
        public bool TryGetSID(ushort gid, out ushort sid)
        {
            // Any glyph within range answers, including glyph 0 and fonts whose charset is only
            // the identity mapping.
            if (gid < _charset.Length)
            {
                sid = _charset[gid];
                return true;
            }
            sid = 0;
            return false;
        }

        internal byte[][] GlobalSubrs => _globalSubrs;

        /// <summary>
        /// These return null or 0 for an out-of-range Font DICT, so the interpreter can ask with
        /// any index.
        /// </summary>
        internal byte[][] GetLocalSubrs(int fd) => fd >= 0 && fd < _localSubrs.Length ? _localSubrs[fd] : null;

        internal float GetNominalWidth(int fd) => fd >= 0 && fd < _nominalWidth.Length ? _nominalWidth[fd] : 0f;

        internal float GetDefaultWidth(int fd) => fd >= 0 && fd < _defaultWidth.Length ? _defaultWidth[fd] : 0f;

        #region reading
        static unsafe byte[][] ReadIndex(byte* p, ref int pos)
        {
            // An empty INDEX is only its 2-byte count, with no offSize or offsets, so pos moves by
            // just 2.
            int count = BigEndian.ReadUShortBeAt(p, pos);
            if (count == 0)
            {
                pos += 2;
                return new byte[0][];
            }
            int offSize = p[pos + 2];
            int offsetsAt = pos + 3;
            // Offsets are 1-based from the byte before the data, hence the -1. With count 2,
            // offSize 1 and offsets 1, 4, 6, the items are 3 and 2 bytes long.
            int dataAt = offsetsAt + (count + 1) * offSize - 1;
            var items = new byte[count][];
            int prev = ReadOffset(p + offsetsAt, offSize);
            for (int i = 0; i < count; i++)
            {
                int next = ReadOffset(p + offsetsAt + (i + 1) * offSize, offSize);
                // A non-increasing offset gives an empty item instead of a negative length.
                items[i] = next > prev ? ByteArrayCopier.CopyFromPointer(p + dataAt + prev, next - prev) : new byte[0];
                prev = next;
            }
            // The last offset marks the end of the data, so pos ends just past the INDEX.
            pos = dataAt + prev;
            return items;
        }

        static unsafe int ReadOffset(byte* p, int size)
        {
            // Reads an offset of 1 to 4 bytes, most significant byte first.
            int v = 0;
            for (int i = 0; i < size; i++)
                v = v << 8 | p[i];
            return v;
        }

        internal static List<DictEntry> ParseDict(byte[] d)
        {
            var list = new List<DictEntry>();
            var values = new List<double>();
            int operandStart = 0;
            int i = 0;
            while (i < d.Length)
            {
                // Operands accumulate until an operator byte (0-21) arrives. The operator then
                // takes the values gathered so far.
                int b0 = d[i];
                if (b0 <= 21)
                {
                    int op = b0;
                    int opStart = i;
                    i++;
                    // Escape byte 12 reads one more byte, so 12 36 becomes 1236.
                    if (b0 == 12)
                        op = 1200 + d[i++];
                    // The list of values is handed to the entry and then replaced, so each entry
                    // owns its own list.
                    var e = new DictEntry { Op = op, Values = values, Operands = new byte[opStart - operandStart] };
                    Array.Copy(d, operandStart, e.Operands, 0, e.Operands.Length);
                    list.Add(e);
                    values = new List<double>();
                    operandStart = i;
                }
                else if (b0 == 28)
                {
                    // Byte 28 is followed by a signed 16-bit big-endian integer. For example, 28
                    // FF FE gives -2.
                    values.Add((short)(d[i + 1] << 8 | d[i + 2]));
                    i += 3;
                }
                else if (b0 == 29)
                {
                    // Byte 29 is followed by a signed 32-bit big-endian integer. This is also the
                    // form Int5 writes.
                    values.Add(d[i + 1] << 24 | d[i + 2] << 16 | d[i + 3] << 8 | d[i + 4]);
                    i += 5;
                }
                else if (b0 == 30)
                {
                    // Byte 30 starts a real number written in nibbles, ended by nibble 15. For
                    // example, E2 A2 5F reads as "-2.25".
                    i++;
                    var sb = new System.Text.StringBuilder();
                    bool done = false;
                    while (!done && i < d.Length)
                    {
                        int b = d[i++];
                        for (int k = 0; k < 2 && !done; k++)
                        {
                            // The high nibble is read before the low nibble. Nibble 13 is ignored,
                            // and the digits 0-9 are appended as characters.
                            int nib = k == 0 ? b >> 4 : b & 15;
                            switch (nib)
                            {
                                case 10: sb.Append('.'); break;
                                case 11: sb.Append('E'); break;
                                case 12: sb.Append("E-"); break;
                                case 14: sb.Append('-'); break;
                                case 15: done = true; break;
                                case 13: break;
                                default: sb.Append((char)('0' + nib)); break;
                            }
                        }
                    }
                    // A real number that does not parse is stored as 0.
                    double.TryParse(sb.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v);
                    values.Add(v);
                }
                else if (b0 >= 32 && b0 <= 246)
                {
                    // A single-byte integer from -107 to 107; byte 139 is 0.
                    values.Add(b0 - 139);
                    i++;
                }
                else if (b0 >= 247 && b0 <= 250)
                {
                    // Two bytes give 108 to 1131; for example, 247 0 gives 108.
                    values.Add((b0 - 247) * 256 + d[i + 1] + 108);
                    i += 2;
                }
                else if (b0 >= 251 && b0 <= 254)
                {
                    // Two bytes give -108 to -1131, the mirror of the range above.
                    values.Add(-(b0 - 251) * 256 - d[i + 1] - 108);
                    i += 2;
                }
                else
                {
                    // Any other byte (22-27, 31 or 255) is skipped on its own, with no value
                    // added.
                    i++;
                }
            }
            return list;
        }

        static DictEntry Find(List<DictEntry> dict, int op)
        {
            // Returns the first entry with the operator, or null when the DICT is absent or the
            // operator is not present.
            if (dict == null)
                return null;
            foreach (var e in dict)
                if (e.Op == op)
                    return e;
            return null;
        }
        #endregion

        #region writing
        /// <summary>Writes the CFF data with the programs of the glyphs in the set (all when null).</summary>
        internal void WriteFont(FontWriter writer, HashSet<ushort> glyphIndices) => SubsetCff(writer, glyphIndices);

        /// <summary>Writes the 'CFF ' table of an OpenType font subset.</summary>
        internal void WriteSubset(FontWriter writer, List<TableTagRecord> entries, HashSet<ushort> glyphIndices)
        {
            // The record's offset and size span only the CFF bytes; the padding added afterwards
            // is outside them.
            var rec = new TableTagRecord { Tag = TableTag.CFF, Offset = writer.Position };
            SubsetCff(writer, glyphIndices);
            rec.Size = writer.Position - rec.Offset;
            entries.Add(rec);
            writer.PadToWordBoundary();
        }

        /// <summary>
        /// Writes the CFF data. The glyphs not in the set get an empty program (endchar), so the
        /// glyph indices do not change; null keeps every glyph.
        /// </summary>
        internal void SubsetCff(FontWriter writer, HashSet<ushort> glyphIndices)
        {
            writer.WriteByteArray(Build(glyphIndices));
        }

        byte[] Build(HashSet<ushort> glyphIndices)
        {
            // The header holds major 1, minor 0, header size 4 and offSize 4. The Name INDEX
            // therefore always starts at byte 4 of the output.
            var header = new byte[] { 1, 0, 4, 4 };
            var nameIndex = BuildIndex(_names);
            var stringIndex = BuildIndex(_strings);
            var gsubrIndex = BuildIndex(_globalSubrs);
            var programs = new byte[_charStrings.Length][];
            for (int g = 0; g < programs.Length; g++)
                programs[g] = glyphIndices == null || glyphIndices.Contains((ushort)g) || g == 0 ? _charStrings[g].Program : new byte[] { 14 };
            var charStringsIndex = BuildIndex(programs);
            int nFd = _privateDicts.Length;
            var privateSizes = new int[nFd];

            // Private DICTs, each followed by its local subroutines; the Subrs offset is the DICT's size.
            var privates = new byte[nFd][];
            for (int i = 0; i < nFd; i++)
            {
                var dict = new List<DictEntry>();
                foreach (var e in _privateDicts[i])
                    if (e.Op != 19)
                        dict.Add(e);
                // Local subroutines are written whole; unused ones are not removed.
                byte[] subrs = _localSubrs[i] != null ? BuildIndex(_localSubrs[i]) : null;
                byte[] body = EncodeDict(dict, subrs != null ? new Dictionary<int, int[]>() : null);
                if (subrs != null)
                {
                    // The 6 extra bytes are the 5-byte integer and the operator byte. Since Int5
                    // always takes 5 bytes, this length is exact whatever value it holds.
                    int dictLen = body.Length + 6;  // with "29 xx xx xx xx 19"
                    var withSubrs = new List<DictEntry>(dict) { new DictEntry { Op = 19, Operands = Int5(dictLen) } };
                    body = EncodeDict(withSubrs, null);
                    var all = new byte[body.Length + subrs.Length];
                    Buffer.BlockCopy(body, 0, all, 0, body.Length);
                    Buffer.BlockCopy(subrs, 0, all, body.Length, subrs.Length);
                    privates[i] = all;
                    // The size recorded for the Private operator excludes the subroutines, which
                    // follow the DICT directly.
                    privateSizes[i] = body.Length;
                }
                else
                {
                    privates[i] = body;
                    privateSizes[i] = body.Length;
                }
            }

            // The Top DICT is sized with 5-byte offsets first, so its length does not depend on them.
            var offsets = new Dictionary<int, int[]>
            {
                [15] = new[] { 0 },
                [17] = new[] { 0 },
            };
            // A CID-keyed layout points the Top DICT at FDArray and FDSelect; otherwise it points
            // at the single Private DICT.
            bool hasFdArray = _fontDicts != null;
            if (_encodingData != null)
                offsets[16] = new[] { 0 };
            if (hasFdArray)
            {
                offsets[1236] = new[] { 0 };
                if (_fdSelectData != null)
                    offsets[1237] = new[] { 0 };
            }
            else
                offsets[18] = new[] { 0, 0 };
            // Placeholders are used only for operators the Top DICT already holds, since
            // EncodeDict replaces existing entries and never adds new ones.
            int topLen = BuildIndex(new[] { EncodeDict(_topDict, offsets) }).Length;

            // Sections follow in a fixed order: header, Name, Top DICT, String, Global Subrs,
            // charset, encoding, FDSelect, CharStrings, FDArray, Private DICTs. The positions
            // below are running sums in that order and must match the writes at the end.
            int pos = header.Length + nameIndex.Length + topLen + stringIndex.Length + gsubrIndex.Length;
            // 0 marks that no charset bytes are written, so the original predefined charset number
            // is put back later.
            int charsetAt = _charsetData != null ? pos : 0;
            pos += _charsetData?.Length ?? 0;
            int encodingAt = pos;
            pos += _encodingData?.Length ?? 0;
            int fdSelectAt = pos;
            // FDSelect bytes are counted only with an FDArray, matching the write condition below.
            pos += hasFdArray ? _fdSelectData?.Length ?? 0 : 0;
            int charStringsAt = pos;
            pos += charStringsIndex.Length;

            byte[] fdArrayIndex = null;
            int fdArrayAt = pos;
            int[] privateAt = new int[nFd];
            if (hasFdArray)
            {
                // Font DICT sizes do not depend on the Private offsets (5-byte ints).
                var fdDicts = new byte[nFd][];
                // The first pass encodes zero offsets, only to learn the FDArray INDEX size. This
                // fixes where the Private DICTs start.
                for (int i = 0; i < nFd; i++)
                    fdDicts[i] = EncodeDict(_fontDicts[i], new Dictionary<int, int[]> { [18] = new[] { 0, 0 } });
                pos += BuildIndex(fdDicts).Length;
                for (int i = 0; i < nFd; i++)
                {
                    privateAt[i] = pos;
                    pos += privates[i].Length;
                }
                // The second pass gives each Font DICT the size and position of its own Private
                // DICT.
                for (int i = 0; i < nFd; i++)
                    fdDicts[i] = EncodeDict(_fontDicts[i], new Dictionary<int, int[]> { [18] = new[] { privateSizes[i], privateAt[i] } });
                fdArrayIndex = BuildIndex(fdDicts);
            }
            else if (nFd > 0)
            {
                privateAt[0] = pos;
                pos += privates[0].Length;
            }

            // A predefined charset keeps its original number (0 to 2). A copied charset gets its
            // new position.
            offsets[15] = new[] { charsetAt == 0 ? (int)(Find(_topDict, 15)?.Values[0] ?? 0) : charsetAt };
            offsets[17] = new[] { charStringsAt };
            if (_encodingData != null)
                offsets[16] = new[] { encodingAt };
            if (hasFdArray)
            {
                offsets[1236] = new[] { fdArrayAt };
                if (_fdSelectData != null)
                    offsets[1237] = new[] { fdSelectAt };
            }
            else
                offsets[18] = new[] { nFd > 0 ? privateSizes[0] : 0, privateAt.Length > 0 ? privateAt[0] : 0 };
            // The byte lengths match the placeholder pass, so every position computed from topLen
            // stays valid.
            var topIndex = BuildIndex(new[] { EncodeDict(_topDict, offsets) });

            // pos has reached the total size, so it serves as the stream's starting capacity.
            using (var ms = new MemoryStream(pos))
            {
                ms.Write(header, 0, header.Length);
                ms.Write(nameIndex, 0, nameIndex.Length);
                ms.Write(topIndex, 0, topIndex.Length);
                ms.Write(stringIndex, 0, stringIndex.Length);
                ms.Write(gsubrIndex, 0, gsubrIndex.Length);
                if (_charsetData != null)
                    ms.Write(_charsetData, 0, _charsetData.Length);
                if (_encodingData != null)
                    ms.Write(_encodingData, 0, _encodingData.Length);
                if (hasFdArray && _fdSelectData != null)
                    ms.Write(_fdSelectData, 0, _fdSelectData.Length);
                ms.Write(charStringsIndex, 0, charStringsIndex.Length);
                if (fdArrayIndex != null)
                    ms.Write(fdArrayIndex, 0, fdArrayIndex.Length);
                foreach (var pr in privates)
                    ms.Write(pr, 0, pr.Length);
                // The result is one contiguous CFF table. Every offset in it is measured from its
                // first byte.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Always 5 bytes, with 29 followed by the value in big-endian order; for example, 300
        /// becomes 29 00 00 01 2C.
        /// </summary>
        static byte[] Int5(int v) => new byte[] { 29, (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        /// <summary>
        /// Encodes the DICT; the operators in <paramref name="replace"/> get the given operands as
        /// 5-byte integers, the others keep their encoded operands.
        /// </summary>
        static byte[] EncodeDict(List<DictEntry> dict, Dictionary<int, int[]> replace)
        {
            using (var ms = new MemoryStream())
            {
                foreach (var e in dict)
                {
                    // A replaced operator gets one 5-byte integer per value given. Its original
                    // operand bytes are dropped, so the Private operator writes the size first and
                    // then the offset.
                    if (replace != null && replace.TryGetValue(e.Op, out var vals))
                    {
                        foreach (var v in vals)
                            ms.Write(Int5(v), 0, 5);
                    }
                    else
                        ms.Write(e.Operands, 0, e.Operands.Length);
                    // An escaped operator is written back as the two bytes 12 and op - 1200.
                    if (e.Op >= 1200)
                    {
                        ms.WriteByte(12);
                        ms.WriteByte((byte)(e.Op - 1200));
                    }
                    else
                        ms.WriteByte((byte)e.Op);
                }
                return ms.ToArray();
            }
        }

        static byte[] BuildIndex(byte[][] items)
        {
            // An empty INDEX is just a zero count, matching what ReadIndex expects.
            if (items.Length == 0)
                return new byte[] { 0, 0 };
            int total = 1;
            foreach (var it in items)
                total += it.Length;
            // total is the largest offset (the data length plus 1). The offset size is the fewest
            // bytes that can hold it, so 255 data bytes still fit in a size of 1.
            int offSize = total <= 0xFF ? 1 : total <= 0xFFFF ? 2 : total <= 0xFFFFFF ? 3 : 4;
            // The INDEX holds a 3-byte head, count + 1 offsets and the data. Items of 3 and 2
            // bytes give 11 bytes with offsets 1, 4 and 6.
            var r = new byte[3 + (items.Length + 1) * offSize + total - 1];
            r[0] = (byte)(items.Length >> 8);
            r[1] = (byte)items.Length;
            r[2] = (byte)offSize;
            int o = 1;
            int dataAt = 3 + (items.Length + 1) * offSize;
            for (int i = 0; i <= items.Length; i++)
            {
                for (int k = 0; k < offSize; k++)
                    r[3 + i * offSize + k] = (byte)(o >> (8 * (offSize - 1 - k)));
                if (i < items.Length)
                {
                    // Offsets are 1-based, so data for offset o starts at dataAt + o - 1.
                    Buffer.BlockCopy(items[i], 0, r, dataAt + o - 1, items[i].Length);
                    o += items[i].Length;
                }
            }
            return r;
        }
        #endregion

        /// <summary>
        /// Runs a Type 2 charstring and collects its outline as move, line and curve commands.
        /// Hints are skipped; an accented glyph (endchar with seac arguments) keeps its base
        /// outline only.
        /// </summary>
        sealed class Type2Interpreter
        {
            readonly CffTable _cff;
            readonly byte[][] _local;
            readonly List<CharStringCommand> _out = new List<CharStringCommand>();
            /// <summary>
            /// 48 entries, the Type 2 argument stack limit; Push throws past it.
            /// </summary>
            readonly double[] _stack = new double[48];
            int _sp;
            /// <summary>
            /// Counts stem pairs from all stem operators. The hintmask and cntrmask operators need
            /// this count to know how many mask bytes to skip.
            /// </summary>
            int _nHints;
            /// <summary>
            /// Set by the first operator that clears the stack. After that, no width argument is
            /// looked for.
            /// </summary>
            bool _widthDone;
            bool _open;
            /// <summary>
            /// The current point, kept across subroutine calls. Every operator moves relative to
            /// it.
            /// </summary>
            double _x, _y;
            /// <summary>
            /// The current nesting of Exec calls. It is decremented on every way out, so calls
            /// after a subroutine see the right level.
            /// </summary>
            int _depth;

            internal Type2Interpreter(CffTable cff, int fd)
            {
                _cff = cff;
                _local = cff.GetLocalSubrs(fd);
            }

            internal CharStringCommand[] Run(byte[] program)
            {
                Exec(program);
                return _out.ToArray();
            }

            /// <summary>
            /// This is the standard subroutine index bias, added to the signed operand. For
            /// example, with 5 subroutines an operand of -107 selects index 0.
            /// </summary>
            static int Bias(int count) => count < 1240 ? 107 : count < 33900 ? 1131 : 32768;

            void Push(double v)
            {
                // Overflow throws InvalidDataException, which ParseSafe turns into an empty
                // outline.
                if (_sp >= _stack.Length)
                    throw new InvalidDataException("The charstring stack overflows.");
                _stack[_sp++] = v;
            }

            void TakeWidth(bool hasExtra)
            {
                if (!_widthDone && hasExtra)
                {
                    // The width, when present, is the first operand. It is dropped by shifting the
                    // others down; the width value itself is not kept.
                    Array.Copy(_stack, 1, _stack, 0, _sp - 1);
                    _sp--;
                }
                _widthDone = true;
            }

            void MoveTo(double dx, double dy)
            {
                _x += dx;
                _y += dy;
                _out.Add(new MoveCommand((float)_x, (float)_y));
                _open = true;
            }

            void LineTo(double dx, double dy)
            {
                _x += dx;
                _y += dy;
                _out.Add(new LineCommand((float)_x, (float)_y));
            }

            void CurveTo(double dx1, double dy1, double dx2, double dy2, double dx3, double dy3)
            {
                double x1 = _x + dx1, y1 = _y + dy1;
                double x2 = x1 + dx2, y2 = y1 + dy2;
                _x = x2 + dx3;
                _y = y2 + dy3;
                _out.Add(new CubicCurveCommand((float)x1, (float)y1, (float)x2, (float)y2, (float)_x, (float)_y));
            }

            bool Exec(byte[] code)
            {
                // Both the top-level program and every nested subroutine count toward the limit of
                // 10.
                if (++_depth > 10)
                    throw new InvalidDataException("Charstring subroutines nest too deep.");
                int i = 0;
                while (i < code.Length)
                {
                    int b0 = code[i++];
                    // Bytes 32-255 and 28 are operands; all other bytes are operators.
                    if (b0 >= 32 || b0 == 28)
                    {
                        // Byte 28 is a 16-bit integer; the other ranges use the same single- and
                        // two-byte forms as DICT operands. Byte 255 is a 16.16 fixed-point value,
                        // so 00 01 80 00 reads as 1.5.
                        if (b0 == 28) { Push((short)(code[i] << 8 | code[i + 1])); i += 2; }
                        else if (b0 <= 246) Push(b0 - 139);
                        else if (b0 <= 250) { Push((b0 - 247) * 256 + code[i] + 108); i++; }
                        else if (b0 <= 254) { Push(-(b0 - 251) * 256 - code[i] - 108); i++; }
                        else { Push((code[i] << 24 | code[i + 1] << 16 | code[i + 2] << 8 | code[i + 3]) / 65536.0); i += 4; }
                        // Operators below consume or clear the stack, so _sp = 0 after each
                        // operator is what makes their arguments independent.
                        continue;
                    }
                    int a = 0;
                    switch (b0)
                    {
                        // The stem operators take pairs of arguments, so an odd count means a
                        // width comes first.
                        case 1: case 3: case 18: case 23:   // stems
                            TakeWidth((_sp & 1) != 0);
                            _nHints += _sp / 2;
                            _sp = 0;
                            break;
                        case 19: case 20:                    // hintmask, cntrmask
                            TakeWidth((_sp & 1) != 0);
                            _nHints += _sp / 2;
                            _sp = 0;
                            // Stem arguments left on the stack before a mask count as stems too.
                            // The mask then takes one bit per hint, rounded up to whole bytes, so
                            // 9 hints skip 2 bytes.
                            i += (_nHints + 7) / 8;
                            break;
                        // rmoveto takes two arguments; a third means a width came first. TakeWidth
                        // has already shifted it away, so the deltas are at 0 and 1.
                        case 21:
                            TakeWidth(_sp > 2);
                            MoveTo(_stack[0], _stack[1]);
                            _sp = 0;
                            break;
                        // hmoveto and vmoveto (byte 4) take one argument, so any second argument
                        // is the width.
                        case 22:
                            TakeWidth(_sp > 1);
                            MoveTo(_stack[0], 0);
                            _sp = 0;
                            break;
                        case 4:
                            TakeWidth(_sp > 1);
                            MoveTo(0, _stack[0]);
                            _sp = 0;
                            break;
                        case 5:
                            // rlineto uses argument pairs; an odd leftover is ignored.
                            for (; a + 1 < _sp; a += 2)
                                LineTo(_stack[a], _stack[a + 1]);
                            _sp = 0;
                            break;
                        case 6: case 7:
                        {
                            // hlineto starts horizontal and vlineto starts vertical; each argument
                            // then alternates direction. For example, hlineto 10 20 moves x by 10,
                            // then y by 20.
                            bool horiz = b0 == 6;
                            for (; a < _sp; a++, horiz = !horiz)
                                if (horiz) LineTo(_stack[a], 0); else LineTo(0, _stack[a]);
                            _sp = 0;
                            break;
                        }
                        case 8:
                            for (; a + 5 < _sp; a += 6)
                                CurveTo(_stack[a], _stack[a + 1], _stack[a + 2], _stack[a + 3], _stack[a + 4], _stack[a + 5]);
                            _sp = 0;
                            break;
                        case 24:
                            // rcurveline draws curves from all but the last two arguments, then a
                            // line from those two.
                            for (; a + 5 < _sp - 2; a += 6)
                                CurveTo(_stack[a], _stack[a + 1], _stack[a + 2], _stack[a + 3], _stack[a + 4], _stack[a + 5]);
                            // After the loop, a points at the last two arguments, which form the
                            // closing line.
                            LineTo(_stack[a], _stack[a + 1]);
                            _sp = 0;
                            break;
                        case 25:
                            // rlinecurve draws lines from all but the last six arguments, then one
                            // curve from those six.
                            for (; a + 1 < _sp - 6; a += 2)
                                LineTo(_stack[a], _stack[a + 1]);
                            CurveTo(_stack[a], _stack[a + 1], _stack[a + 2], _stack[a + 3], _stack[a + 4], _stack[a + 5]);
                            _sp = 0;
                            break;
                        case 26:                              // vvcurveto
                        {
                            double dx1 = 0;
                            // An odd count adds a leading dx for the first curve only; dx1 is
                            // reset to 0 after each curve.
                            if ((_sp & 1) != 0) dx1 = _stack[a++];
                            for (; a + 3 < _sp; a += 4, dx1 = 0)
                                CurveTo(dx1, _stack[a], _stack[a + 1], _stack[a + 2], 0, _stack[a + 3]);
                            _sp = 0;
                            break;
                        }
                        case 27:                              // hhcurveto
                        {
                            double dy1 = 0;
                            // Mirrors vvcurveto: an odd count supplies a leading dy for the first
                            // curve only.
                            if ((_sp & 1) != 0) dy1 = _stack[a++];
                            for (; a + 3 < _sp; a += 4, dy1 = 0)
                                CurveTo(_stack[a], dy1, _stack[a + 1], _stack[a + 2], _stack[a + 3], 0);
                            _sp = 0;
                            break;
                        }
                        case 30: case 31:                     // vhcurveto, hvcurveto
                        {
                            bool horiz = b0 == 31;
                            while (a + 3 < _sp)
                            {
                                // Curves alternate between starting horizontal and starting
                                // vertical. Only the last curve may take a fifth argument, which
                                // becomes its end's coordinate on the other axis.
                                bool last = a + 4 >= _sp - 1;
                                // extra is nonzero only when exactly five arguments remain for the
                                // final curve.
                                double extra = last && _sp - a == 5 ? _stack[a + 4] : 0;
                                if (horiz)
                                    CurveTo(_stack[a], 0, _stack[a + 1], _stack[a + 2], extra, _stack[a + 3]);
                                else
                                    CurveTo(0, _stack[a], _stack[a + 1], _stack[a + 2], _stack[a + 3], extra);
                                a += 4;
                                horiz = !horiz;
                            }
                            _sp = 0;
                            break;
                        }
                        case 10: case 29:                     // callsubr, callgsubr
                        {
                            var subrs = b0 == 10 ? _local : _cff.GlobalSubrs;
                            if (subrs == null || _sp == 0)
                                throw new InvalidDataException("A charstring calls a missing subroutine.");
                            // The subroutine number is popped from the top of the stack; the other
                            // arguments stay for the subroutine to use.
                            int idx = (int)_stack[--_sp] + Bias(subrs.Length);
                            if (idx < 0 || idx >= subrs.Length)
                                throw new InvalidDataException("A charstring subroutine index is out of range.");
                            // A false result means endchar ran inside the subroutine, so each
                            // caller returns false as well. This unwinds all nesting at once.
                            if (!Exec(subrs[idx]))
                            {
                                _depth--;
                                return false;
                            }
                            break;
                        }
                        // return ends the subroutine; the caller continues with the stack as the
                        // subroutine left it.
                        case 11:                              // return
                            _depth--;
                            return true;
                        case 14:                              // endchar
                            // endchar takes a width with 1 argument, or with 5 when the accent
                            // (seac) arguments follow. The accent arguments are then discarded.
                            TakeWidth(_sp == 1 || _sp == 5);
                            _sp = 0;
                            _depth--;
                            // Returning false stops the whole program, not just this level.
                            return false;
                        case 12:
                        {
                            // Escaped operators read one more byte. Flex arguments are read
                            // straight from the stack without checking how many there are.
                            int b1 = code[i++];
                            var s = _stack;
                            switch (b1)
                            {
                                case 35:                      // flex
                                    // flex draws two curves from 12 deltas. Its thirteenth
                                    // argument, the flex depth, is not used.
                                    CurveTo(s[0], s[1], s[2], s[3], s[4], s[5]);
                                    CurveTo(s[6], s[7], s[8], s[9], s[10], s[11]);
                                    break;
                                case 34:                      // hflex
                                    // hflex keeps both ends on the start's y; the second curve's
                                    // -s[2] undoes the rise of the first.
                                    CurveTo(s[0], 0, s[1], s[2], s[3], 0);
                                    CurveTo(s[4], 0, s[5], -s[2], s[6], 0);
                                    break;
                                case 36:                      // hflex1
                                    // hflex1 ends with the negative sum of the earlier y deltas,
                                    // so the path returns to its starting y.
                                    CurveTo(s[0], s[1], s[2], s[3], s[4], 0);
                                    CurveTo(s[5], 0, s[6], s[7], s[8], -(s[1] + s[3] + s[7]));
                                    break;
                                case 37:                      // flex1
                                {
                                    // dx and dy are the total travel before the last point.
                                    // Whichever axis moved more takes s[10]; the other axis
                                    // returns to the start.
                                    double dx = s[0] + s[2] + s[4] + s[6] + s[8];
                                    double dy = s[1] + s[3] + s[5] + s[7] + s[9];
                                    CurveTo(s[0], s[1], s[2], s[3], s[4], s[5]);
                                    if (Math.Abs(dx) > Math.Abs(dy))
                                        CurveTo(s[6], s[7], s[8], s[9], s[10], -dy);
                                    else
                                        CurveTo(s[6], s[7], s[8], s[9], -dx, s[10]);
                                    break;
                                }
                            }
                            _sp = 0;
                            break;
                        }
                        // All other operators just clear their arguments, including hint operators
                        // already handled and any unsupported operators.
                        default:
                            _sp = 0;
                            break;
                    }
                }
                // Running off the end of the code is treated like return, so parsing continues in
                // the caller.
                _depth--;
                return true;
            }
        }
    }
}
