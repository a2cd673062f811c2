/*
 * Holds an integer array and serializes it as a compact segment: a fixed 16-bit marker, a 16-bit
 * length, a width-type byte, a 16-bit count, then each value. Write picks the narrowest width of
 * 1, 2 or 4 bytes that fits every value, using GetEncodingType and GetByteSize. Read reverses this
 * and sign-extends each value.
 */
using System;
using System.IO;
using System.Text;

namespace GrapeCity.Documents.Jpeg2000
{
	internal class PackedIntArray
	{
		public int[] Values
		{
			get
			{
				return this.values;
			}
			set
			{
				this.values = value;
			}
		}

		public int Count
		{
			get
			{
				return this.Values.Length;
			}
		}

		public static PackedIntArray Read(BinaryReader A_0)
		{
			PackedIntArray packedIntArray = new PackedIntArray();
			// Discards a 16-bit field before the type byte; the stored length is never checked.
			A_0.ReadUInt16();
			// Only the low two bits select the width; type 3 falls to ReadValue's 4-byte default.
			int num = (int)(A_0.ReadByte() & 3);
			ushort num2 = A_0.ReadUInt16();
			int[] array = new int[(int)num2];
			for (int i = 0; i < (int)num2; i++)
			{
				array[i] = PackedIntArray.ReadValue(A_0, num);
			}
			packedIntArray.Values = array;
			return packedIntArray;
		}

		public void Write(BinaryWriter A_0)
		{
			int num = this.GetEncodingType();
			int num2 = PackedIntArray.GetByteSize(num);
			int num3 = this.Values.Length;
			// The length counts its own 2 bytes, the type byte and the 2-byte count: three 1-byte
			// values give 5 + 3 = 8.
			int value = 5 + num3 * num2;
			A_0.Write((short)(-144));
			A_0.Write((ushort)value);
			A_0.Write((byte)num);
			A_0.Write((ushort)num3);
			foreach (int num4 in this.Values)
			{
				PackedIntArray.WriteValue(A_0, num4, num2);
			}
		}

		private int GetEncodingType()
		{
			if (this.Values == null || this.Values.Length == 0)
			{
				return 0;
			}
			long num = long.MaxValue;
			long num2 = long.MinValue;
			foreach (int num3 in this.Values)
			{
				if ((long)num3 < num)
				{
					num = (long)num3;
				}
				if ((long)num3 > num2)
				{
					num2 = (long)num3;
				}
			}
			// For {-5, 300}, 300 exceeds 127 but fits 16 bits, so type 1 (2 bytes); an empty array
			// returns 0 earlier.
			if (num >= -128L && num2 <= 127L)
			{
				return 0;
			}
			if (num >= -32768L && num2 <= 32767L)
			{
				return 1;
			}
			return 2;
		}

		private static int GetByteSize(int A_0)
		{
			switch (A_0)
			{
			case 0:
				return 1;
			case 1:
				return 2;
			}
			return 4;
		}

		private static int ReadValue(BinaryReader A_0, int A_1)
		{
			switch (A_1)
			{
			case 0:
				return (int)((sbyte)A_0.ReadByte());
			case 1:
				return (int)A_0.ReadInt16();
			default:
				return A_0.ReadInt32();
			}
		}

		private static void WriteValue(BinaryWriter A_0, int A_1, int A_2)
		{
			// Switches on byte size, not type; the range check in GetEncodingType keeps these
			// narrowing casts lossless.
			switch (A_2)
			{
			case 1:
				A_0.Write((byte)A_1);
				return;
			case 2:
				A_0.Write((short)A_1);
				return;
			}
			A_0.Write(A_1);
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder("DCO[");
			for (int i = 0; i < this.Values.Length; i++)
			{
				if (i > 0)
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append(string.Format("c{0}={1}", i, this.Values[i]));
			}
			stringBuilder.Append(']');
			return stringBuilder.ToString();
		}

		private int[] values = Array.Empty<int>();
	}
}
