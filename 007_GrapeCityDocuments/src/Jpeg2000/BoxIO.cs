using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Helper methods for parsing JP2 boxes.
	/// </summary>
	internal static class BoxIO
	{
		/// <summary>
		/// Read a big-endian unsigned 16-bit integer.
		/// </summary>
		public static ushort ReadUInt16(byte[] data, int offset)
		{
			// There is no bounds check, so offset + 1 must lie inside the array.
			return (ushort)((data[offset] << 8) | data[offset + 1]);
		}

		/// <summary>
		/// Read a big-endian unsigned 32-bit integer.
		/// </summary>
		public static uint ReadUInt32(byte[] data, int offset)
		{
			// Each byte is cast to uint before shifting, which keeps the whole value in unsigned
			// arithmetic.
			return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | (uint)data[offset + 3];
		}

		/// <summary>
		/// Read a big-endian unsigned 64-bit integer.
		/// </summary>
		public static ulong ReadUInt64(byte[] data, int offset)
		{
			// The high word comes first, so bytes 00 00 00 01 00 00 00 02 give 0x0000000100000002.
			ulong high = BoxIO.ReadUInt32(data, offset);
			ulong low = BoxIO.ReadUInt32(data, offset + 4);
			return (high << 32) | low;
		}

		/// <summary>
		/// Write a big-endian unsigned 16-bit integer.
		/// </summary>
		public static void WriteUInt16(List<byte> output, ushort value)
		{
			output.Add((byte)(value >> 8));
			output.Add((byte)value);
		}

		/// <summary>
		/// Write a big-endian unsigned 32-bit integer.
		/// </summary>
		public static void WriteUInt32(List<byte> output, uint value)
		{
			output.Add((byte)(value >> 24));
			output.Add((byte)(value >> 16));
			output.Add((byte)(value >> 8));
			output.Add((byte)value);
		}

		/// <summary>
		/// Write a big-endian unsigned 64-bit integer.
		/// </summary>
		public static void WriteUInt64(List<byte> output, ulong value)
		{
			BoxIO.WriteUInt32(output, (uint)(value >> 32));
			BoxIO.WriteUInt32(output, (uint)value);
		}

		/// <summary>
		/// Append a JP2 box to a byte list.
		/// </summary>
		public static void WriteBox(List<byte> output, int boxType, byte[] payload)
		{
			// The length field counts the 8-byte header, so a 4-byte payload writes a length of
			// 12.
			BoxIO.WriteUInt32(output, (uint)(payload.Length + 8));
			BoxIO.WriteUInt32(output, (uint)boxType);
			output.AddRange(payload);
		}

		/// <summary>
		/// Parse JP2 boxes from a data region into a list.
		/// </summary>
		public static List<Box> ReadBoxes(byte[] data, int start, int end)
		{
			List<Box> list = new List<Box>();
			int position = start;
			// The loop stops when fewer than 8 bytes remain for a header, and those trailing bytes
			// are dropped.
			while (position + 8 <= end)
			{
				ulong size = BoxIO.ReadUInt32(data, position);
				int boxType = (int)BoxIO.ReadUInt32(data, position + 4);
				int payloadStart = position + 8;
				int boxEnd;
				// A size of 0 means the box runs to the end of the region.
				if (size == 0uL)
				{
					boxEnd = end;
				}
				else
				{
					if (size == 1uL)
					{
						// A size of 1 means a 64-bit length follows the type field.
						if (position + 16 > end)
						{
							break;
						}
						size = BoxIO.ReadUInt64(data, position + 8);
						payloadStart = position + 16;
						if (size > (ulong)(end - position))
						{
							break;
						}
					}
					boxEnd = position + (int)size;
				}
				// A size below 8, a size that overflows int, or a box running past end stops
				// parsing instead of throwing.
				if (boxEnd < payloadStart || boxEnd > end)
				{
					break;
				}
				// The payload is copied, so returned boxes never share memory with data.
				byte[] payload = new byte[boxEnd - payloadStart];
				Array.Copy(data, payloadStart, payload, 0, payload.Length);
				list.Add(new Box
				{
					BoxType = boxType,
					Payload = payload
				});
				if (size == 0uL)
				{
					// A box that runs to the end is always the last one in the list.
					break;
				}
				position = boxEnd;
			}
			return list;
		}

		/// <summary>
		/// Serialize JP2 boxes to bytes.
		/// </summary>
		public static byte[] WriteBoxes(IEnumerable<Box> boxes)
		{
			List<byte> list = new List<byte>();
			foreach (Box item in boxes)
			{
				// A null payload is written as an empty box, which is 8 bytes of header only.
				BoxIO.WriteBox(list, item.BoxType, item.Payload ?? Array.Empty<byte>());
			}
			return list.ToArray();
		}
	}
}
