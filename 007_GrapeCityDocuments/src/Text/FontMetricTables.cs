/*
 * Parses the fixed-layout sfnt tables head, hhea, vhea, maxp, OS/2, post and name from a pointer
 * to a table's first byte, reading big-endian fields at their standard offsets into fields. Each
 * type hands its tag, the pointer and a byte count to TagWriterBase, whose RawData later serves as
 * the bytes that post and name decode and that the metrics headers write back. Optional parts of
 * OS/2 are read only when its version and length allow them. Glyph names of post are decoded only
 * on first lookup and then kept. An OS/2 table can also be copied with its metrics rescaled to
 * another em size.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// The 'head' table: global font information.
    /// </summary>
    internal class HeadTable : TagWriterBase
    {
        /// <summary>fontRevision, 16.16 fixed.</summary>
        internal int FontRevision;
        /// <summary>flags.</summary>
        internal ushort Flags;
        /// <summary>unitsPerEm.</summary>
        internal ushort UnitsPerEm;
        /// <summary>xMin of all glyph bounds.</summary>
        internal short XMin;
        /// <summary>yMax of all glyph bounds.</summary>
        internal short YMax;
        /// <summary>xMax of all glyph bounds.</summary>
        internal short XMax;
        /// <summary>yMin of all glyph bounds.</summary>
        internal short YMin;
        /// <summary>indexToLocFormat is 1: 'loca' holds 32-bit offsets.</summary>
        internal bool LongLocaOffsets;
        /// <summary>
        /// Creation and modification times, read from the two 8-byte fields at offsets 20 and 28.
        /// </summary>
        internal DateTime Created;
        internal DateTime Modified;
        /// <summary>
        /// macStyle bits, read from offset 44.
        /// </summary>
        internal ushort MacStyle;

        /// <summary>
        /// 54 is the byte count handed to the base for this table; every field read below lies
        /// inside it, the last at offsets 50 and 51.
        /// </summary>
        internal unsafe HeadTable(byte* p) : base(TableTag.head, p, 54)
        {
            FontRevision = BigEndian.ReadBe32At(p, 4);
            Flags = BigEndian.ReadUShortBeAt(p, 16);
            UnitsPerEm = BigEndian.ReadUShortBeAt(p, 18);
            Created = BigEndian.ReadDateTimeBeAt(p, 20);
            Modified = BigEndian.ReadDateTimeBeAt(p, 28);
            XMin = BigEndian.ReadInt16BeAt(p, 36);
            YMin = BigEndian.ReadInt16BeAt(p, 38);
            XMax = BigEndian.ReadInt16BeAt(p, 40);
            YMax = BigEndian.ReadInt16BeAt(p, 42);
            MacStyle = BigEndian.ReadUShortBeAt(p, 44);
            // indexToLocFormat 0 gives 16-bit 'loca' offsets; any nonzero value is taken as the
            // long form.
            LongLocaOffsets = BigEndian.ReadInt16BeAt(p, 50) != 0;
        }

        internal bool UsesLongLoca => LongLocaOffsets;
    }

    /// <summary>
    /// The 'hhea' and 'vhea' tables share one layout: ascender, descender, line gap and the count
    /// of long metrics.
    /// </summary>
    internal abstract class MetricsHeaderTable : TagWriterBase
    {
        /// <summary>ascender.</summary>
        internal short AscenderValue;
        /// <summary>descender.</summary>
        internal short DescenderValue;
        /// <summary>lineGap.</summary>
        internal short LineGap;
        /// <summary>advance (width or height) maximum.</summary>
        internal ushort AdvanceMax;
        /// <summary>numberOfHMetrics / numOfLongVerMetrics.</summary>
        internal ushort LongMetricCount;

        /// <summary>
        /// Both headers are 36 bytes long: the ascender, descender, line gap and advance maximum
        /// sit at offsets 4 to 11, and the long-metric count is in the last two bytes.
        /// </summary>
        internal unsafe MetricsHeaderTable(TableTag tag, byte* p) : base(tag, p, 36)
        {
            AscenderValue = BigEndian.ReadInt16BeAt(p, 4);
            DescenderValue = BigEndian.ReadInt16BeAt(p, 6);
            LineGap = BigEndian.ReadInt16BeAt(p, 8);
            AdvanceMax = BigEndian.ReadUShortBeAt(p, 10);
            LongMetricCount = BigEndian.ReadUShortBeAt(p, 34);
        }

        /// <summary>
        /// Writes the table; a count of long metrics of 0 or more replaces the font's own.
        /// </summary>
        internal void Write(FontWriter writer, List<TableTagRecord> entries, int longMetricCount)
        {
            var data = RawData;
            // A count of -1 writes the font's bytes unchanged; a count of 300 (0x012C) stores 0x01
            // at byte 34 and 0x2C at byte 35, big-endian, and only the low 16 bits are kept.
            if (longMetricCount >= 0)
            {
                // Patching a clone leaves RawData, and so LongMetricCount, as the font has them,
                // so later writes with another count start from the original bytes.
                data = (byte[])data.Clone();
                data[34] = (byte)(longMetricCount >> 8);
                data[35] = (byte)longMetricCount;
            }
            WriteBytes(writer, entries, TableTag, data);
        }
    }

    /// <summary>The 'hhea' table.</summary>
    internal class HheaTable : MetricsHeaderTable
    {
        internal unsafe HheaTable(byte* p) : base(TableTag.hhea, p)
        {
        }

        /// <summary>ascender (font units above the baseline).</summary>
        internal int Ascender => AscenderValue;

        /// <summary>descender (negative below the baseline).</summary>
        internal int Descender => DescenderValue;
    }

    /// <summary>The 'vhea' table.</summary>
    internal class VheaTable : MetricsHeaderTable
    {
        internal unsafe VheaTable(byte* p) : base(TableTag.vhea, p)
        {
        }

        /// <summary>numOfLongVerMetrics.</summary>
        internal ushort LongVerMetricCount => LongMetricCount;

        /// <summary>vertical line gap.</summary>
        internal short VerticalLineGap => LineGap;
    }

    /// <summary>
    /// The 'maxp' table.
    /// </summary>
    internal class MaxpTable : TagWriterBase
    {
        /// <summary>numGlyphs.</summary>
        internal ushort GlyphCount;
        /// <summary>maxStackElements (0 in a CFF font's version 0.5 table).</summary>
        internal ushort MaxStackElements;
        /// <summary>maxSizeOfInstructions (0 in a CFF font's version 0.5 table).</summary>
        internal ushort MaxSizeOfInstructions;

        /// <summary>
        /// A version 0.5 table, used with CFF outlines, is 6 bytes (version and numGlyphs); any
        /// other version is taken as the 32-byte version 1.0 layout.
        /// </summary>
        internal unsafe MaxpTable(byte* p) : base(TableTag.maxp, p, BigEndian.ReadBe32At(p, 0) == 0x00005000 ? 6 : 32)
        {
            GlyphCount = BigEndian.ReadUShortBeAt(p, 4);
            // Only the 32-byte layout has the instruction limits, so a 6-byte table leaves both at
            // 0.
            if (RawData.Length >= 32)
            {
                MaxStackElements = BigEndian.ReadUShortBeAt(p, 24);
                MaxSizeOfInstructions = BigEndian.ReadUShortBeAt(p, 26);
            }
        }
    }

    /// <summary>
    /// The 'OS/2' table: metrics and classification for Windows and OpenType.
    /// </summary>
    internal class Os2Table : TagWriterBase
    {
        /// <summary>version.</summary>
        internal ushort Version;
        /// <summary>xAvgCharWidth.</summary>
        internal short XAvgCharWidth;
        /// <summary>usWeightClass.</summary>
        internal ushort WeightClass;
        /// <summary>usWidthClass.</summary>
        internal ushort WidthClass;
        /// <summary>fsType (embedding permissions).</summary>
        internal ushort FsType;
        /// <summary>ySubscriptYSize.</summary>
        internal short SubscriptYSize;
        /// <summary>ySubscriptYOffset.</summary>
        internal short SubscriptYOffset;
        /// <summary>ySuperscriptYSize.</summary>
        internal short SuperscriptYSize;
        /// <summary>ySuperscriptYOffset.</summary>
        internal short SuperscriptYOffset;
        /// <summary>yStrikeoutSize.</summary>
        internal short StrikeoutSize;
        /// <summary>yStrikeoutPosition.</summary>
        internal short StrikeoutPosition;
        /// <summary>sFamilyClass.</summary>
        internal FontFamilyClass FamilyClass;
        /// <summary>panose (10 bytes).</summary>
        internal byte[] Panose;
        /// <summary>ulUnicodeRange1..4.</summary>
        internal uint[] UnicodeRanges;
        /// <summary>fsSelection.</summary>
        internal ushort FsSelection;
        /// <summary>usFirstCharIndex.</summary>
        internal ushort FirstCharIndex;
        /// <summary>usLastCharIndex.</summary>
        internal ushort LastCharIndex;
        /// <summary>sTypoAscender.</summary>
        internal short TypoAscender;
        /// <summary>sTypoDescender (negative below the baseline).</summary>
        internal short TypoDescender;
        /// <summary>sTypoLineGap.</summary>
        internal short TypoLineGap;
        /// <summary>usWinAscent.</summary>
        internal ushort WinAscent;
        /// <summary>usWinDescent (positive below the baseline).</summary>
        internal ushort WinDescent;
        /// <summary>ulCodePageRange1.</summary>
        internal uint CodePageRange1;
        /// <summary>ulCodePageRange2.</summary>
        internal uint CodePageRange2;
        /// <summary>sxHeight.</summary>
        internal short XHeight;
        /// <summary>sCapHeight.</summary>
        internal short CapHeight;

        Os2Table()
        {
        }

        /// <summary>
        /// The length is the table's own length from the font's directory; the fields up to offset
        /// 66 are read without a check on it.
        /// </summary>
        internal unsafe Os2Table(byte* p, int length) : base(TableTag.OS2, p, length)
        {
            Version = BigEndian.ReadUShortBeAt(p, 0);
            XAvgCharWidth = BigEndian.ReadInt16BeAt(p, 2);
            WeightClass = BigEndian.ReadUShortBeAt(p, 4);
            WidthClass = BigEndian.ReadUShortBeAt(p, 6);
            FsType = BigEndian.ReadUShortBeAt(p, 8);
            SubscriptYSize = BigEndian.ReadInt16BeAt(p, 12);
            SubscriptYOffset = BigEndian.ReadInt16BeAt(p, 16);
            SuperscriptYSize = BigEndian.ReadInt16BeAt(p, 20);
            SuperscriptYOffset = BigEndian.ReadInt16BeAt(p, 24);
            StrikeoutSize = BigEndian.ReadInt16BeAt(p, 26);
            StrikeoutPosition = BigEndian.ReadInt16BeAt(p, 28);
            // sFamilyClass is read as a signed 16-bit value and cast to the enum as it stands.
            FamilyClass = (FontFamilyClass)BigEndian.ReadInt16BeAt(p, 30);
            // The ten PANOSE bytes at offset 32 are copied into their own array.
            Panose = ByteArrayCopier.CopyFromPointer(p + 32, 10);
            UnicodeRanges = new uint[4];
            for (int i = 0; i < 4; i++)
                UnicodeRanges[i] = BigEndian.ReadBe32UnsignedAt(p, 42 + i * 4);
            FsSelection = BigEndian.ReadUShortBeAt(p, 62);
            FirstCharIndex = BigEndian.ReadUShortBeAt(p, 64);
            LastCharIndex = BigEndian.ReadUShortBeAt(p, 66);
            // The typographic and Windows metrics end at offset 78, so a shorter table leaves them
            // at 0.
            if (length >= 78)
            {
                TypoAscender = BigEndian.ReadInt16BeAt(p, 68);
                TypoDescender = BigEndian.ReadInt16BeAt(p, 70);
                TypoLineGap = BigEndian.ReadInt16BeAt(p, 72);
                WinAscent = BigEndian.ReadUShortBeAt(p, 74);
                WinDescent = BigEndian.ReadUShortBeAt(p, 76);
            }
            // Code page ranges exist from version 1 and need 86 bytes; both conditions must hold,
            // otherwise they stay 0.
            if (Version >= 1 && length >= 86)
            {
                CodePageRange1 = BigEndian.ReadBe32UnsignedAt(p, 78);
                CodePageRange2 = BigEndian.ReadBe32UnsignedAt(p, 82);
            }
            // x-height and cap height exist from version 2 and need 90 bytes; otherwise they stay
            // 0.
            if (Version >= 2 && length >= 90)
            {
                XHeight = BigEndian.ReadInt16BeAt(p, 86);
                CapHeight = BigEndian.ReadInt16BeAt(p, 88);
            }
        }

        /// <summary>
        /// A copy of a default table made for <paramref name="srcUnitsPerEm"/>, with its metrics
        /// scaled to <paramref name="unitsPerEm"/>.
        /// </summary>
        internal static Os2Table ScaledCopy(Os2Table src, int srcUnitsPerEm, int unitsPerEm)
        {
            // MemberwiseClone is shallow, so the copy shares the Panose and UnicodeRanges arrays
            // with the source.
            var r = (Os2Table)src.MemberwiseClone();
            // Equal em sizes need no scaling, and a zero or negative source em size returns the
            // unscaled copy instead of dividing by it.
            if (srcUnitsPerEm == unitsPerEm || srcUnitsPerEm <= 0)
                return r;
            // Scaling from 2048 to 1000 units gives k = 0.48828125: a TypoAscender of 1854 becomes
            // 905.27, rounded to 905, and a WinDescent of 434 becomes 211.91, rounded to 212.
            double k = (double)unitsPerEm / srcUnitsPerEm;
            // Math.Round without a mode rounds halves to the even neighbor, so 10.5 becomes 10 and
            // 11.5 becomes 12.
            short S(short x) => (short)Math.Round(x * k);
            ushort U(ushort x) => (ushort)Math.Round(x * k);
            r.XAvgCharWidth = S(r.XAvgCharWidth);
            r.SubscriptYSize = S(r.SubscriptYSize);
            r.SubscriptYOffset = S(r.SubscriptYOffset);
            r.SuperscriptYSize = S(r.SuperscriptYSize);
            r.SuperscriptYOffset = S(r.SuperscriptYOffset);
            r.StrikeoutSize = S(r.StrikeoutSize);
            r.StrikeoutPosition = S(r.StrikeoutPosition);
            r.TypoAscender = S(r.TypoAscender);
            r.TypoDescender = S(r.TypoDescender);
            r.TypoLineGap = S(r.TypoLineGap);
            r.WinAscent = U(r.WinAscent);
            r.WinDescent = U(r.WinDescent);
            r.XHeight = S(r.XHeight);
            r.CapHeight = S(r.CapHeight);
            return r;
        }

        /// <summary>Tells whether bit <paramref name="bit"/> (0..127) of ulUnicodeRange is set.</summary>
        internal bool OnUnicodeRange(int bit)
        {
            if (bit < 0 || bit > 127)
                return false;
            // Bit 70 selects word 70 >> 5 = 2 and mask 1 << (70 & 31) = 1 << 6.
            return (UnicodeRanges[bit >> 5] & (1u << (bit & 31))) != 0;
        }
    }

    /// <summary>
    /// The 'post' table: italic angle, underline, fixed pitch and glyph names.
    /// </summary>
    internal class PostTable : TagWriterBase
    {
        /// <summary>italicAngle in degrees.</summary>
        internal float ItalicAngle;
        /// <summary>underlinePosition.</summary>
        internal short UnderlinePosition;
        /// <summary>underlineThickness.</summary>
        internal short UnderlineThickness;
        /// <summary>isFixedPitch.</summary>
        internal bool IsFixedPitch;

        /// <summary>
        /// Glyph names by glyph index, decoded on first use.
        /// </summary>
        string[] _names;
        /// <summary>
        /// Name-to-glyph map, built on the first lookup by name.
        /// </summary>
        Dictionary<string, ushort> _byName;

        internal unsafe PostTable(byte* p, int length) : base(TableTag.post, p, length)
        {
            // italicAngle is a 16.16 fixed value at offset 4, so 0xFFF40000 reads as -12.0
            // degrees.
            ItalicAngle = BigEndian.ReadFixed16Dot16At(p, 4);
            UnderlinePosition = BigEndian.ReadInt16BeAt(p, 8);
            UnderlineThickness = BigEndian.ReadInt16BeAt(p, 10);
            // isFixedPitch is a 32-bit field, and any nonzero value means fixed pitch.
            IsFixedPitch = BigEndian.ReadBe32UnsignedAt(p, 12) != 0;
        }

        /// <summary>The glyph's name, or null when the table has none for it.</summary>
        internal string GlyphNameAt(int glyphIndex)
        {
            var names = Names;
            if (names == null || glyphIndex < 0 || glyphIndex >= names.Length)
                return null;
            return names[glyphIndex];
        }

        internal string GetGlyphName(int glyphIndex) => GlyphNameAt(glyphIndex);

        internal bool TryGetGlyphByName(string name, out ushort glyphIndex)
        {
            glyphIndex = 0;
            var names = Names;
            if (names == null || name == null)
                return false;
            // When several glyphs share a name, the map keeps the lowest index, because later
            // duplicates are skipped.
            if (_byName == null)
            {
                var d = new Dictionary<string, ushort>(names.Length);
                for (int i = 0; i < names.Length; i++)
                    if (names[i] != null && !d.ContainsKey(names[i]))
                        d[names[i]] = (ushort)i;
                _byName = d;
            }
            return _byName.TryGetValue(name, out glyphIndex);
        }

        string[] Names
        {
            get
            {
                // Names are decoded only when first asked for.
                if (_names == null)
                    _names = ReadNames();
                return _names;
            }
        }

        string[] ReadNames()
        {
            var d = RawData;
            // Every post version has a 32-byte header; shorter data gives no names.
            if (d.Length < 32)
                return null;
            uint version = (uint)(d[0] << 24 | d[1] << 16 | d[2] << 8 | d[3]);
            if (version == 0x00010000)
                return (string[])MacGlyphNames.Clone();
            // Only versions 1.0 and 2.0 carry names here; any other version gives null, so every
            // lookup finds nothing.
            if (version != 0x00020000 || d.Length < 34)
                return null;
            // In version 2.0, numGlyphs at offset 32 is followed by one 16-bit name index per
            // glyph.
            int n = d[32] << 8 | d[33];
            int pos = 34;
            if (d.Length < pos + n * 2)
                return null;
            var indices = new int[n];
            for (int i = 0; i < n; i++, pos += 2)
                indices[i] = d[pos] << 8 | d[pos + 1];
            var extra = new List<string>();
            // After the indices come length-prefixed ASCII strings, each one a length byte and
            // then that many bytes; a string that would run past the end stops the reading.
            while (pos < d.Length)
            {
                int len = d[pos++];
                if (pos + len > d.Length)
                    break;
                extra.Add(System.Text.Encoding.ASCII.GetString(d, pos, len));
                pos += len;
            }
            var names = new string[n];
            for (int i = 0; i < n; i++)
            {
                int k = indices[i];
                // An index below 258 picks a standard name; 260 picks extra[2]; an index past the
                // strings read leaves that glyph's name null.
                if (k < 258)
                    names[i] = MacGlyphNames[k];
                else if (k - 258 < extra.Count)
                    names[i] = extra[k - 258];
            }
            return names;
        }

        /// <summary>The 258 standard Macintosh glyph names, in their order.</summary>
        internal static readonly string[] MacGlyphNames = (
            ".notdef .null nonmarkingreturn space exclam quotedbl numbersign dollar percent ampersand quotesingle " +
            "parenleft parenright asterisk plus comma hyphen period slash zero one two three four five six seven eight nine " +
            "colon semicolon less equal greater question at A B C D E F G H I J K L M N O P Q R S T U V W X Y Z " +
            "bracketleft backslash bracketright asciicircum underscore grave a b c d e f g h i j k l m n o p q r s t u v w x y z " +
            "braceleft bar braceright asciitilde Adieresis Aring Ccedilla Eacute Ntilde Odieresis Udieresis aacute agrave " +
            "acircumflex adieresis atilde aring ccedilla eacute egrave ecircumflex edieresis iacute igrave icircumflex " +
            "idieresis ntilde oacute ograve ocircumflex odieresis otilde uacute ugrave ucircumflex udieresis dagger degree " +
            "cent sterling section bullet paragraph germandbls registered copyright trademark acute dieresis notequal AE " +
            "Oslash infinity plusminus lessequal greaterequal yen mu partialdiff summation product pi integral ordfeminine " +
            "ordmasculine Omega ae oslash questiondown exclamdown logicalnot radical florin approxequal Delta guillemotleft " +
            "guillemotright ellipsis nonbreakingspace Agrave Atilde Otilde OE oe endash emdash quotedblleft quotedblright " +
            "quoteleft quoteright divide lozenge ydieresis Ydieresis fraction currency guilsinglleft guilsinglright fi fl " +
            "daggerdbl periodcentered quotesinglbase quotedblbase perthousand Acircumflex Ecircumflex Aacute Edieresis " +
            "Egrave Iacute Icircumflex Idieresis Igrave Oacute Ocircumflex apple Ograve Uacute Ucircumflex Ugrave dotlessi " +
            "circumflex tilde macron breve dotaccent ring cedilla hungarumlaut ogonek caron Lslash lslash Scaron scaron " +
            "Zcaron zcaron brokenbar Eth eth Yacute yacute Thorn thorn minus multiply onesuperior twosuperior threesuperior " +
            "onehalf onequarter threequarters franc Gbreve gbreve Idotaccent Scedilla scedilla Cacute cacute Ccaron ccaron dcroat"
            ).Split(' ');
    }

    /// <summary>
    /// The 'name' table: the font's names in the platforms and languages it has them.
    /// </summary>
    internal class FontNameTable : TagWriterBase
    {
        /// <summary>One name record, decoded.</summary>
        internal struct NameRecord
        {
            /// <summary>platformID.</summary>
            internal int PlatformId;
            /// <summary>encodingID.</summary>
            internal int EncodingId;
            /// <summary>The record is a Macintosh one.</summary>
            internal bool IsMacintosh;
            /// <summary>languageID.</summary>
            internal int LanguageId;
            /// <summary>nameID.</summary>
            internal int NameId;
            /// <summary>The decoded string.</summary>
            internal string Text;
        }

        /// <summary>The name records.</summary>
        internal NameRecord[] Records;

        /// <summary>
        /// Parses the name table from a pointer and its length.
        /// </summary>
        internal unsafe FontNameTable(byte* p, int length) : base(TableTag.name, p, length)
        {
            Records = Parse(RawData);
        }

        /// <summary>
        /// Parses the name table from bytes already in memory; both constructors decode RawData the
        /// same way.
        /// </summary>
        internal FontNameTable(byte[] data) : base(TableTag.name, data)
        {
            Records = Parse(RawData);
        }

        static NameRecord[] Parse(byte[] d)
        {
            // A table shorter than its 6-byte header gives no records.
            if (d.Length < 6)
                return new NameRecord[0];
            int count = d[2] << 8 | d[3];
            int strOffset = d[4] << 8 | d[5];
            var list = new List<NameRecord>(count);
            // Records are 12 bytes each from offset 6; the loop ends after count records, or
            // earlier when the next record would run past the data.
            for (int n = 0, pos = 6; n < count && pos + 12 <= d.Length; n++, pos += 12)
            {
                int platform = d[pos] << 8 | d[pos + 1];
                int encoding = d[pos + 2] << 8 | d[pos + 3];
                int language = d[pos + 4] << 8 | d[pos + 5];
                int nameId = d[pos + 6] << 8 | d[pos + 7];
                int len = d[pos + 8] << 8 | d[pos + 9];
                // String offsets in records are relative to the storage area whose start is in the
                // header; a string lying outside the data drops the record.
                int off = strOffset + (d[pos + 10] << 8 | d[pos + 11]);
                if (off < 0 || off + len > d.Length)
                    continue;
                string s;
                // Platforms 0 and 3, and platform 2 with encoding 1, hold UTF-16BE text; platform
                // 1 with encoding 0 holds Mac Roman; records of any other platform or encoding are
                // dropped.
                if (platform == 0 || platform == 3 || (platform == 2 && encoding == 1))
                    s = System.Text.Encoding.BigEndianUnicode.GetString(d, off, len & ~1);
                else if (platform == 1 && encoding == 0)
                    s = DecodeMacRoman(d, off, len);
                else
                    continue;
                list.Add(new NameRecord { PlatformId = platform, EncodingId = encoding, IsMacintosh = platform == 1, LanguageId = language, NameId = nameId, Text = s });
            }
            return list.ToArray();
        }

        /// <summary>
        /// 128 characters for the bytes 0x80 to 0xFF, looked up by byte value minus 0x80.
        /// </summary>
        const string MacRomanHigh =
            "\u00C4\u00C5\u00C7\u00C9\u00D1\u00D6\u00DC\u00E1\u00E0\u00E2\u00E4\u00E3\u00E5\u00E7\u00E9\u00E8" +
            "\u00EA\u00EB\u00ED\u00EC\u00EE\u00EF\u00F1\u00F3\u00F2\u00F4\u00F6\u00F5\u00FA\u00F9\u00FB\u00FC" +
            "\u2020\u00B0\u00A2\u00A3\u00A7\u2022\u00B6\u00DF\u00AE\u00A9\u2122\u00B4\u00A8\u2260\u00C6\u00D8" +
            "\u221E\u00B1\u2264\u2265\u00A5\u00B5\u2202\u2211\u220F\u03C0\u222B\u00AA\u00BA\u03A9\u00E6\u00F8" +
            "\u00BF\u00A1\u00AC\u221A\u0192\u2248\u2206\u00AB\u00BB\u2026\u00A0\u00C0\u00C3\u00D5\u0152\u0153" +
            "\u2013\u2014\u201C\u201D\u2018\u2019\u00F7\u25CA\u00FF\u0178\u2044\u20AC\u2039\u203A\uFB01\uFB02" +
            "\u2021\u00B7\u201A\u201E\u2030\u00C2\u00CA\u00C1\u00CB\u00C8\u00CD\u00CE\u00CF\u00CC\u00D3\u00D4" +
            "\uF8FF\u00D2\u00DA\u00DB\u00D9\u0131\u02C6\u02DC\u00AF\u02D8\u02D9\u02DA\u00B8\u02DD\u02DB\u02C7";

        /// <summary>
        /// Bytes are read without a bounds check, so callers must keep off + len inside the array,
        /// as Parse does before calling.
        /// </summary>
        internal static string DecodeMacRoman(byte[] d, int off, int len)
        {
            var chars = new char[len];
            for (int i = 0; i < len; i++)
            {
                byte b = d[off + i];
                // Bytes below 0x80 map to the same code point, so 0x41 gives 'A'; byte 0x80 takes
                // the table's first character.
                chars[i] = b < 0x80 ? (char)b : MacRomanHigh[b - 0x80];
            }
            return new string(chars);
        }
    }
}
