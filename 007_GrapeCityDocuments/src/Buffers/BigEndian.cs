/*
 * Decodes big-endian integers, fixed-point numbers and 64-bit second counts from unmanaged byte
 * pointers, and reverses the byte order of runs of 16-bit units. Each reader builds its value byte
 * by byte with shifts, so the result depends neither on the machine's byte order nor on pointer
 * alignment. Each At variant works like its pointer-only twin, except that offset is added to
 * every index. No method checks bounds, so callers must ensure enough readable bytes at the
 * address.
 */
using System;


namespace GrapeCity.Documents.Buffers
{
  internal static class BigEndian
  {
    internal static unsafe int ReadByteAt(byte* data, int offset)
    {
      return (int) data[offset];
    }

    internal static unsafe int ReadSByteAt(byte* data, int offset)
    {
      // The sbyte cast sign-extends, so a byte of 0xFF returns -1 where ReadByteAt returns 255.
      return (int) (sbyte) data[offset];
    }

    internal static unsafe uint ReadUInt16Be(byte* data)
    {
      // Adding works like OR here because the shifted high byte and the low byte share no bits, so
      // the result is 0 to 65535.
      return ((uint) *data << 8) + data[1];
    }

    internal static unsafe uint ReadUInt16BeAt(byte* data, int offset)
    {
      return ((uint) data[offset] << 8) + data[offset + 1];
    }

    internal static unsafe ushort ReadUShortBe(byte* data)
    {
      return (ushort) ((uint) *data << 8 | (uint) data[1]);
    }

    internal static unsafe ushort ReadUShortBeAt(byte* data, int offset)
    {
      return (ushort) ((uint) data[offset] << 8 | (uint) data[offset + 1]);
    }

    internal static unsafe int ReadBe16AsInt32(byte* data)
    {
      return (int) *data << 8 | (int) data[1];
    }

    internal static unsafe int ReadBe16AsInt32At(byte* data, int offset)
    {
      return (int) data[offset] << 8 | (int) data[offset + 1];
    }

    internal static unsafe int ReadBe16SignedAsInt32(byte* data)
    {
      // Narrowing to short before widening sign-extends: bytes FF FE give -2, while
      // ReadBe16AsInt32 gives 65534.
      return (int) (short) (ushort) ((uint) *data << 8 | (uint) data[1]);
    }

    internal static unsafe int ReadBe16SignedAsInt32At(byte* data, int offset)
    {
      return (int) (short) (ushort) ((uint) data[offset] << 8 | (uint) data[offset + 1]);
    }

    internal static unsafe short ReadInt16Be(byte* data)
    {
      return (short) ((uint) *data << 8 | (uint) data[1]);
    }

    internal static unsafe short ReadInt16BeAt(byte* data, int offset)
    {
      return (short) ((uint) data[offset] << 8 | (uint) data[offset + 1]);
    }

    internal static unsafe void SwapByteOrder16(byte* source, byte* destination, int count)
    {
      // count is a number of 16-bit units, not bytes. This loop swaps four units (8 bytes) per
      // pass, and the loop below finishes the remaining zero to three. For example, count 6 runs
      // one pass here and two below.
      for (; count >= 4; count -= 4)
      {
        *destination = source[1];
        destination[1] = *source;
        destination[2] = source[3];
        destination[3] = source[2];
        destination[4] = source[5];
        destination[5] = source[4];
        destination[6] = source[7];
        destination[7] = source[6];
        source += 8;
        destination += 8;
      }
      for (; count != 0; --count)
      {
        *destination = source[1];
        destination[1] = *source;
        source += 2;
        destination = destination + 2;
      }
    }

    internal static unsafe int ReadBe24(byte* data)
    {
      // The top byte is not sign-extended, so the result ranges from 0 to 16777215.
      return ((int) *data << 8 | (int) data[1]) << 8 | (int) data[2];
    }

    internal static unsafe int ReadBe24At(byte* data, int offset)
    {
      return ((int) data[offset] << 8 | (int) data[offset + 1]) << 8 | (int) data[offset + 2];
    }

    internal static unsafe uint ReadBe32Unsigned(byte* data)
    {
      // Additions act as OR because each byte lands in its own 8 bits, and the full 0 to
      // 4294967295 range is kept in the uint.
      return ((((uint) *data << 8) + data[1] << 8) + (uint) data[2] << 8) + data[3];
    }

    internal static unsafe uint ReadBe32UnsignedAt(byte* data, int offset)
    {
      return ((((uint) data[offset] << 8) + data[offset + 1] << 8) + (uint) data[offset + 2] << 8) + data[offset + 3];
    }

    internal static unsafe int ReadBe32(byte* data)
    {
      // The first byte lands in bits 24 to 31, so a first byte of 0x80 or more gives a negative
      // int. ReadBe32Unsigned keeps the unsigned range.
      return (((int) *data << 8 | (int) data[1]) << 8 | (int) data[2]) << 8 | (int) data[3];
    }

    internal static unsafe int ReadBe32At(byte* data, int offset)
    {
      return (((int) data[offset] << 8 | (int) data[offset + 1]) << 8 | (int) data[offset + 2]) << 8 | (int) data[offset + 3];
    }

    internal static unsafe float ReadFixed16Dot16(byte* data)
    {
      // The 32-bit value is read as signed and divided by 2^16. Bytes 00 01 80 00 give 98304 /
      // 65536 = 1.5, and FF FF 00 00 give -1.
      return (float) ((((int) *data << 8 | (int) data[1]) << 8 | (int) data[2]) << 8 | (int) data[3]) / 65536f;
    }

    internal static unsafe float ReadFixed16Dot16At(byte* data, int offset)
    {
      return (float) ((((int) data[offset] << 8 | (int) data[offset + 1]) << 8 | (int) data[offset + 2]) << 8 | (int) data[offset + 3]) / 65536f;
    }

    internal static unsafe float ReadFixed2Dot30(byte* data)
    {
      // Only two bytes are read. They are placed in the top 16 bits and divided by 2^30, which
      // equals the signed 16-bit value over 16384. Bytes 40 00 give 1.0, and C0 00 give -1.0.
      return (float) ((int) *data << 24 | (int) data[1] << 16) / 1.07374182E+09f;
    }

    internal static unsafe float ReadFixed2Dot30At(byte* data, int offset)
    {
      return (float) ((int) data[offset] << 24 | (int) data[offset + 1] << 16) / 1.07374182E+09f;
    }

    internal static unsafe DateTime ReadDateTimeBe(byte* data)
    {
      // Counts seconds added to DateTimeConstants.LongDateTimeEpoch.
      ulong seconds = (((((((ulong) *data << 8 | (ulong) data[1]) << 8 | (ulong) data[2]) << 8 | (ulong) data[3]) << 8 | (ulong) data[4]) << 8 | (ulong) data[5]) << 8 | (ulong) data[6]) << 8 | (ulong) data[7];
      // 8589934591 is 2^33 - 1. Up to that count, seconds times 10,000,000 ticks stays well within
      // long. Any larger count returns the epoch itself rather than a converted date.
      if (seconds <= 8589934591UL)
        return DateTimeConstants.LongDateTimeEpoch.AddTicks((long) (seconds * 10000000UL));
      return DateTimeConstants.LongDateTimeEpoch;
    }

    internal static unsafe DateTime ReadDateTimeBeAt(byte* data, int offset)
    {
      // Same decoding and cap as ReadDateTimeBe, with every byte index shifted by offset.
      ulong seconds = (((((((ulong) data[offset] << 8 | (ulong) data[offset + 1]) << 8 | (ulong) data[offset + 2]) << 8 | (ulong) data[offset + 3]) << 8 | (ulong) data[offset + 4]) << 8 | (ulong) data[offset + 5]) << 8 | (ulong) data[offset + 6]) << 8 | (ulong) data[offset + 7];
      if (seconds <= 8589934591UL)
        return DateTimeConstants.LongDateTimeEpoch.AddTicks((long) (seconds * 10000000UL));
      return DateTimeConstants.LongDateTimeEpoch;
    }
  }
}
