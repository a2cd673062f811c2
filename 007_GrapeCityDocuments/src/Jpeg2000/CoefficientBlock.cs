/*
 * Holds one numbered block of coefficients and reads or writes it as a marker segment: marker
 * word, length, a zero word, a packed descriptor word, then the values at the chosen precision.
 * Read starts after the marker, so the caller must already have consumed it.
 */
using System;
using System.IO;

namespace GrapeCity.Documents.Jpeg2000
{
	internal class CoefficientBlock
	{
		private int index;

		private BlockKind kind = BlockKind.b;

		private Alignment precision = Alignment.Align3;

		private double[] values = Array.Empty<double>();

		public int Index
		{
			get
			{
				return index;
			}
			set
			{
				index = value;
			}
		}

		public BlockKind Kind
		{
			get
			{
				return kind;
			}
			set
			{
				kind = value;
			}
		}

		public Alignment Precision
		{
			get
			{
				return precision;
			}
			set
			{
				precision = value;
			}
		}

		public double[] Values
		{
			get
			{
				return values;
			}
			set
			{
				values = value;
			}
		}

		public static CoefficientBlock Read(BinaryReader reader)
		{
			ushort num = reader.ReadUInt16();
			// The reserved word is discarded; Write emits 0 here.
			reader.ReadUInt16();
			ushort num2 = reader.ReadUInt16();
			// Descriptor bits: 0–7 hold the index, 8–9 the kind, 10–11 the precision. For example,
			// 0x0905 gives index 5, kind 1 and precision 2.
			CoefficientBlock block = new CoefficientBlock
			{
				Index = num2 & 0xFF,
				Kind = (BlockKind)((num2 >> 8) & 3),
				Precision = (Alignment)((num2 >> 10) & 3)
			};
			// The length counts itself and the two descriptor words, hence the 6. A length of 30
			// at 8 bytes per value gives 3 values, and any remainder is dropped.
			int num3 = num - 6;
			int num4 = GetValueSize(block.Precision);
			int num5 = ((num4 > 0) ? (num3 / num4) : 0);
			double[] array = new double[num5];
			for (int i = 0; i < num5; i++)
			{
				array[i] = ReadValue(reader, block.Precision);
			}
			block.Values = array;
			return block;
		}

		public void Write(BinaryWriter writer)
		{
			int num = GetValueSize(Precision);
			// Values.Length times the value size plus 6 must fit in a ushort to be written
			// correctly.
			int num2 = 6 + Values.Length * num;
			int num3 = (((int)Precision & 3) << 10) | (((int)Kind & 3) << 8) | (Index & 0xFF);
			writer.Write((short)-140);
			writer.Write((ushort)num2);
			writer.Write((ushort)0);
			writer.Write((ushort)num3);
			double[] array = Values;
			foreach (double value in array)
			{
				WriteValue(writer, Precision, value);
			}
		}

		/// <summary>
		/// Align0 uses 16-bit integers, Align1 32-bit integers, Align2 singles and anything else
		/// doubles.
		/// </summary>
		private static int GetValueSize(Alignment alignment)
		{
			return alignment switch
			{
				Alignment.Align0 => 2,
				Alignment.Align1 => 4,
				Alignment.Align2 => 4,
				Alignment.Align3 => 8,
				_ => 8,
			};
		}

		private static double ReadValue(BinaryReader reader, Alignment alignment)
		{
			return alignment switch
			{
				Alignment.Align0 => reader.ReadInt16(),
				Alignment.Align1 => reader.ReadInt32(),
				Alignment.Align2 => reader.ReadSingle(),
				Alignment.Align3 => reader.ReadDouble(),
				_ => reader.ReadDouble(),
			};
		}

		private static void WriteValue(BinaryWriter writer, Alignment alignment, double value)
		{
			switch (alignment)
			{
			case Alignment.Align0:
				// Integer precisions round to the nearest value before casting, so fractional
				// coefficients are lost.
				writer.Write((short)Math.Round(value));
				break;
			case Alignment.Align1:
				writer.Write((int)Math.Round(value));
				break;
			case Alignment.Align2:
				writer.Write((float)value);
				break;
			default:
				writer.Write(value);
				break;
			}
		}
	}
}
