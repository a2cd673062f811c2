/*
 * Reads and writes little-endian integers and floating-point values of 2 to 8 bytes at unmanaged
 * pointers. The 16- and 24-bit accessors always assemble or split values byte by byte. The 32- and
 * 64-bit accessors test the pointer's low address bits: when the address is aligned to the value's
 * size, they use one native load or store, and otherwise they fall back to byte-wise work. The
 * aligned path uses the machine's native order, so the two paths agree on the bytes only on
 * little-endian hardware. No bounds are checked.
 */
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Buffers
{
  internal static class LittleEndian
  {
    internal static unsafe short ReadInt16(byte* data)
    {
      return (short) ((uint) *data | (uint) data[1] << 8);
    }

    internal static unsafe int ReadInt16Widened(byte* data)
    {
      // The short cast sign-extends into the int result: bytes FE FF give -2, whereas
      // ReadUInt16Widened gives 65534.
      return (short) ((uint) *data | (uint) data[1] << 8);
    }

    internal static unsafe ushort ReadUInt16(byte* data)
    {
      return (ushort) ((uint) *data | (uint) data[1] << 8);
    }

    internal static unsafe int ReadUInt16Widened(byte* data)
    {
      return (int) *data | (int) data[1] << 8;
    }

    internal static unsafe int ReadInt24(byte* data)
    {
      uint value = (uint) *data | (uint) data[1] << 8 | (uint) data[2] << 16;
      // Bit 23 is the sign of a 24-bit value. When it is set, OR-ing 0xFF000000 fills the top
      // byte, so bytes FF FF FF give -1 and 00 00 80 give -8388608.
      if (value >= 8388608U)
        value |= 4278190080U;
      return (int) value;
    }

    internal static unsafe int ReadUInt24(byte* data)
    {
      // Unlike ReadInt24, the top byte stays zero, so the result is 0 to 16777215.
      return (int) *data | (int) data[1] << 8 | (int) data[2] << 16;
    }

    internal static unsafe int ReadInt32(byte* data)
    {
      int value;
      // An address whose two low bits are zero is 4-byte aligned, which allows one direct int
      // load. Otherwise the bytes are combined lowest first.
      if (((long) data & 3L) == 0L)
      {
        value = *(int*) data;
      }
      else
      {
        value = (int) *data | (int) data[1] << 8 | (int) data[2] << 16 | (int) data[3] << 24;
      }
      return value;
    }

    internal static unsafe uint ReadUInt32(byte* data)
    {
      uint value;
      if (((long) data & 3L) == 0L)
      {
        value = *(uint*) data;
      }
      else
      {
        value = (uint) *data | (uint) data[1] << 8 | (uint) data[2] << 16 | (uint) data[3] << 24;
      }
      return value;
    }

    internal static unsafe long ReadInt64(byte* data)
    {
      long value;
      // Here the test is on the three low bits, because 8-byte values take the direct load only at
      // 8-byte alignment.
      if (((long) data & 7L) == 0L)
      {
        value = *(long*) data;
      }
      else
      {
        int low = (int) *data | (int) data[1] << 8 | (int) data[2] << 16 | (int) data[3] << 24;
        uint high = (uint) (data[4] | (uint) data[5] << 8 | (uint) data[6] << 16 | (uint) data[7] << 24);
        // low is cast to uint before widening so that a negative low half does not sign-extend
        // into the high 32 bits.
        value = (uint) low | (long) high << 32;
      }
      return value;
    }

    internal static unsafe float ReadSingle(byte* data)
    {
      float value;
      if (((long) data & 3L) == 0L)
      {
        value = *(float*) data;
      }
      else
      {
        uint bits = (uint) *data | (uint) data[1] << 8 | (uint) data[2] << 16 | (uint) data[3] << 24;
        // The assembled bits are reinterpreted as a float without numeric conversion, so bytes 00
        // 00 80 3F yield 1.0f.
        value = *(float*) &bits;
      }
      return value;
    }

    internal static unsafe double ReadDouble(byte* data)
    {
      double value;
      if (((long) data & 7L) == 0L)
      {
        value = *(double*) data;
      }
      else
      {
        int low = (int) *data | (int) data[1] << 8 | (int) data[2] << 16 | (int) data[3] << 24;
        uint high = (uint) (data[4] | (uint) data[5] << 8 | (uint) data[6] << 16 | (uint) data[7] << 24);
        // As in ReadInt64, the uint cast keeps low's sign bit out of the high half before the 64
        // bits are reinterpreted as a double.
        ulong bits = (uint) low | (ulong) high << 32;
        value = *(double*) &bits;
      }
      return value;
    }

    internal static unsafe void WriteInt16(byte* data, int value)
    {
      *data = (byte) value;
      // Only the low 16 bits of value are stored and higher bits are dropped, so 0x12345 writes 45
      // 23.
      data[1] = (byte) (value >> 8 & byte.MaxValue);
    }

    internal static unsafe void WriteShort(byte* data, short value)
    {
      *data = (byte) value;
      data[1] = (byte) (value >> 8);
    }

    /// <summary>
    /// Stores exactly the same two bytes as WriteInt16.
    /// </summary>
    internal static unsafe void WriteInt16Truncated(byte* data, int value)
    {
      *data = (byte) value;
      data[1] = (byte) (value >> 8 & byte.MaxValue);
    }

    internal static unsafe void WriteUInt16(byte* data, ushort value)
    {
      *data = (byte) value;
      data[1] = (byte) ((uint) value >> 8);
    }

    internal static unsafe void WriteInt24(byte* data, int value)
    {
      *data = (byte) value;
      data[1] = (byte) (value >> 8 & byte.MaxValue);
      // Bits 24 and above are discarded. A negative value such as -1 writes FF FF FF, which
      // ReadInt24 turns back into -1.
      data[2] = (byte) (value >> 16 & byte.MaxValue);
    }

    /// <summary>
    /// Writes the same three bytes as WriteInt24. The values differ only in how ReadInt24 and
    /// ReadUInt24 interpret them.
    /// </summary>
    internal static unsafe void WriteUInt24(byte* data, int value)
    {
      *data = (byte) value;
      data[1] = (byte) (value >> 8 & byte.MaxValue);
      data[2] = (byte) (value >> 16 & byte.MaxValue);
    }

    internal static unsafe void WriteInt32(byte* data, int value)
    {
      // Same 4-byte alignment test as ReadInt32. The unaligned branch writes the lowest byte
      // first.
      if (((long) data & 3L) == 0L)
      {
        *(int*) data = value;
      }
      else
      {
        *data = (byte) value;
        data[1] = (byte) (value >> 8 & byte.MaxValue);
        data[2] = (byte) (value >> 16 & byte.MaxValue);
        data[3] = (byte) (value >> 24 & byte.MaxValue);
      }
    }

    internal static unsafe void WriteUInt32(byte* data, uint value)
    {
      // The aligned store reinterprets value as int, which leaves its bit pattern unchanged.
      if (((long) data & 3L) == 0L)
      {
        *(int*) data = (int) value;
      }
      else
      {
        *data = (byte) value;
        data[1] = (byte) (value >> 8 & byte.MaxValue);
        data[2] = (byte) (value >> 16 & byte.MaxValue);
        data[3] = (byte) (value >> 24 & byte.MaxValue);
      }
    }

    internal static unsafe void WriteInt64(byte* data, long value)
    {
      // The single long store happens only at 8-byte alignment. Otherwise all eight bytes are
      // written, lowest first.
      if (((long) data & 7L) == 0L)
      {
        *(long*) data = value;
      }
      else
      {
        *data = (byte) value;
        data[1] = (byte) (value >> 8 & byte.MaxValue);
        data[2] = (byte) (value >> 16 & byte.MaxValue);
        data[3] = (byte) (value >> 24 & byte.MaxValue);
        data[4] = (byte) (value >> 32 & byte.MaxValue);
        data[5] = (byte) (value >> 40 & byte.MaxValue);
        data[6] = (byte) (value >> 48 & byte.MaxValue);
        data[7] = (byte) (value >> 56 & byte.MaxValue);
      }
    }

    internal static unsafe void WriteSingle(byte* data, float value)
    {
      if (((long) data & 3L) == 0L)
      {
        *(float*) data = value;
      }
      else
      {
        // The float's bit pattern is copied into an integer so its bytes can be shifted out. No
        // rounding or conversion occurs.
        uint val = *(uint*) &value;
        *data = (byte) val;
        data[1] = (byte) (val >> 8 & 255U);
        data[2] = (byte) (val >> 16 & 255U);
        data[3] = (byte) (val >> 24 & 255U);
      }
    }

    internal static unsafe void WriteDouble(byte* data, double value)
    {
      if (((long) data & 7L) == 0L)
      {
        *(double*) data = value;
      }
      else
      {
        // The double's 64 bits are taken as-is through a long reinterpretation and then split into
        // eight bytes, lowest first.
        ulong val = (ulong) *(long*) &value;
        *data = (byte) val;
        data[1] = (byte) (val >> 8 & 255UL);
        data[2] = (byte) (val >> 16 & 255UL);
        data[3] = (byte) (val >> 24 & 255UL);
        data[4] = (byte) (val >> 32 & 255UL);
        data[5] = (byte) (val >> 40 & 255UL);
        data[6] = (byte) (val >> 48 & 255UL);
        data[7] = (byte) (val >> 56 & 255UL);
      }
    }
  }
}
