using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// The base of the loaded font tables. A table keeps a copy of its bytes, which it writes out
    /// unchanged when the font is written, unless it has its own writer.
    /// </summary>
    public abstract class TagWriterBase
    {
        internal TableTag TableTag;
        internal byte[] RawData;

        protected TagWriterBase()
        {
        }

        internal unsafe TagWriterBase(TableTag tag, byte* p, int length)
        {
            TableTag = tag;
            RawData = length > 0 ? ByteArrayCopier.CopyFromPointer(p, length) : new byte[0];
        }

        internal TagWriterBase(TableTag tag, byte[] data)
        {
            TableTag = tag;
            RawData = data ?? new byte[0];
        }

        /// <summary>
        /// Writes the table's bytes at the writer's position, records the table, and pads to a
        /// 4-byte boundary.
        /// </summary>
        internal void Write(FontWriter writer, List<TableTagRecord> entries)
        {
            WriteBytes(writer, entries, TableTag, RawData);
        }

        internal static void WriteBytes(FontWriter writer, List<TableTagRecord> entries, TableTag tag, byte[] data)
        {
            var o = new TableTagRecord { Tag = tag, Offset = writer.Position };
            writer.WriteByteArray(data);
            o.Size = writer.Position - o.Offset;
            entries.Add(o);
            writer.PadToWordBoundary();
        }
    }

    /// <summary>
    /// Dates and small tables shared by the font code.
    /// </summary>
    internal static class DateTimeConstants
    {
        /// <summary>The epoch of OpenType LONGDATETIME values: 1904-01-01 00:00 UTC.</summary>
        internal static readonly DateTime LongDateTimeEpoch = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        internal static readonly DateTime baseTime = LongDateTimeEpoch;

        /// <summary>FloorLog2[n] is the largest e with 2^e &lt;= n (0 for n = 0), for n up to 256.</summary>
        internal static readonly int[] FloorLog2 = MakeFloorLog2(257);

        static int[] MakeFloorLog2(int n)
        {
            var r = new int[n];
            for (int i = 2; i < n; i++)
                r[i] = r[i >> 1] + 1;
            return r;
        }
    }

    internal static class ByteArrayCopier
    {
        /// <summary>Copies <paramref name="length"/> bytes from unmanaged memory into a new array.</summary>
        internal static unsafe byte[] CopyFromPointer(byte* p, int length)
        {
            var r = new byte[length];
            if (length > 0)
                System.Runtime.InteropServices.Marshal.Copy(new IntPtr(p), r, 0, length);
            return r;
        }

        /// <summary>Copies <paramref name="length"/> bytes of the source, from <paramref name="srcOffset"/>, to the start of the destination.</summary>
        internal static void memcpy(byte[] src, byte[] dst, int srcOffset, int length)
        {
            Buffer.BlockCopy(src, srcOffset, dst, 0, length);
        }

        /// <summary>Tells whether bit <paramref name="index"/> of the bit array is set (bit 0 is the low bit of byte 0).</summary>
        internal static bool IsBitSet(byte[] bits, int index)
        {
            return (bits[index >> 3] & (1 << (index & 7))) != 0;
        }
    }

    internal static class StreamHelper
    {
        /// <summary>Reads exactly <paramref name="count"/> bytes, or throws at the end of the stream.</summary>
        internal static void ReadExactly(Stream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = stream.Read(buffer, offset, count);
                if (n <= 0)
                    throw new EndOfStreamException("Unexpected end of font data.");
                offset += n;
                count -= n;
            }
        }

        /// <summary>Reads <paramref name="length"/> bytes from the stream's current position.</summary>
        internal static byte[] ReadStream(Stream stream, int length)
        {
            var r = new byte[length];
            ReadExactly(stream, r, 0, length);
            return r;
        }
    }

    /// <summary>
    /// The errors raised on font data that is invalid or cannot be used.
    /// </summary>
    internal static class FontValidator
    {
        static Exception Bad(string message) => new InvalidDataException(message);

        /// <summary>A required table is missing.</summary>
        internal static void ThrowMissingTable(string tableName) => throw Bad($"The font has no '{tableName}' table.");

        /// <summary>A CFF2 font cannot be used as a linked or EUDC font.</summary>
        internal static void ThrowCff2AsLinkedFont() => throw new NotSupportedException("Fonts with a CFF2 table cannot be used as linked or EUDC fonts.");

        /// <summary>A linked font scale factor out of range.</summary>
        internal static void ThrowBadScaleFactor() => throw new ArgumentOutOfRangeException("scaleFactor", "The scale factor must be a finite number greater than 0.000025.");

        /// <summary>A compressed table without a zlib deflate header.</summary>
        internal static void ThrowNotZlibData() => throw Bad("A compressed font table is not zlib data.");

        /// <summary>A table directory that cannot be right.</summary>
        internal static void ThrowBadTableDirectory() => throw Bad("The font's table directory is invalid.");

        internal static void NotExpectedToBeHere() => throw new InvalidOperationException("The font writer reached a state it does not expect.");

        internal static void ThrowNoCharStrings() => throw Bad("The CFF font has no CharStrings.");

        internal static void ThrowNoFontDicts() => throw Bad("The CFF2 font has no font dictionaries.");

        internal static void ThrowDictOperandCount(object op, int expected, int actual) => throw Bad($"The CFF dictionary operator {op} needs {expected} operands, found {actual}.");

        internal static void ThrowCharStringOperandCount(object op, int expected, int actual) => throw Bad($"The charstring operator {op} needs {expected} operands, found {actual}.");

        internal static void ThrowNoVariationRegions() => throw Bad("The CFF2 blend has no variation regions.");

        internal static void ThrowDictOperandType() => throw Bad("A CFF dictionary operand has the wrong type.");

        internal static void ThrowSubroutinesTooDeep(int maxDepth) => throw Bad($"CFF subroutines nest deeper than {maxDepth}.");

        internal static void ThrowNoSubroutines() => throw Bad("A CFF charstring calls a subroutine, but the font has none.");

        internal static void ThrowSubroutineOutOfRange() => throw Bad("A CFF subroutine index is out of range.");

        internal static void ThrowBadFontSize() => throw new ArgumentException("The font size must be greater than zero.");

        internal static void ThrowNoFont() => throw new ArgumentException("The text format has no font, and no font could be found for it.");

        /// <summary>A surrogate (SG) character met where whole code points are expected.</summary>
        internal static void ThrowUnpairedSurrogate() => throw new ArgumentException("The text holds an unpaired surrogate.");
    }

    /// <summary>
    /// OpenType table tags and their <see cref="TableTag"/> values.
    /// </summary>
    internal static class ShapingUtilities
    {
        /// <summary>The count of <see cref="TableTag"/> values (the size of a font's table index).</summary>
        internal static readonly int TableTagCount = 52;

        static readonly Dictionary<uint, TableTag> s_byRaw = MakeMap();

        static Dictionary<uint, TableTag> MakeMap()
        {
            var d = new Dictionary<uint, TableTag>();
            for (var t = TableTag.BASE; t <= TableTag.vmtx; t++)
                d[GetTagValue(t)] = t;
            return d;
        }

        /// <summary>The four tag bytes, big-endian, of a real table (e.g. 'OS/2', 'cvt '); 0 for the derived tags.</summary>
        internal static uint GetTagValue(TableTag tag)
        {
            string s;
            switch (tag)
            {
                case TableTag.OS2: s = "OS/2"; break;
                case TableTag.CFF: s = "CFF "; break;
                case TableTag.cvt: s = "cvt "; break;
                case TableTag.SVG: s = "SVG "; break;
                default:
                    if (tag < TableTag.BASE || tag > TableTag.vmtx)
                        return 0;
                    s = tag.ToString();
                    break;
            }
            return (uint)s[0] << 24 | (uint)s[1] << 16 | (uint)s[2] << 8 | s[3];
        }

        /// <summary>The table tag of four raw tag bytes, or <see cref="TableTag.Unknown"/>.</summary>
        internal static TableTag TagFromRaw(uint rawTag)
        {
            return s_byRaw.TryGetValue(rawTag, out var t) ? t : TableTag.Unknown;
        }
    }

    /// <summary>
    /// A growable list of structs whose items are reached by reference, so they can be changed in place.
    /// </summary>
    internal sealed class StructList<T> where T : struct
    {
        T[] _items;
        int _count;

        internal StructList(int capacity)
        {
            _items = new T[Math.Max(capacity, 1)];
        }

        internal int Count => _count;

        internal ref T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)_count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return ref _items[index];
            }
        }

        internal void Add(T item)
        {
            if (_count == _items.Length)
                Array.Resize(ref _items, _items.Length * 2);
            _items[_count++] = item;
        }
    }
}
