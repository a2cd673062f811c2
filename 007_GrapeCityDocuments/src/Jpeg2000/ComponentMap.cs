/*
 * Holds the ordered component indices that BuildComponents walks. It serializes them as a length
 * word, a count byte and one byte per index; Read starts after the marker.
 */
using System;
using System.IO;

namespace GrapeCity.Documents.Jpeg2000
{
	internal class ComponentMap
	{
		private int[] indices = Array.Empty<int>();

		public int[] Indices
		{
			get
			{
				return indices;
			}
			set
			{
				indices = value;
			}
		}

		public static ComponentMap Read(BinaryReader reader)
		{
			// The length is skipped because the count byte alone sizes the array.
			reader.ReadUInt16();
			byte b = reader.ReadByte();
			int[] array = new int[b];
			for (int i = 0; i < b; i++)
			{
				array[i] = reader.ReadByte();
			}
			return new ComponentMap
			{
				Indices = array
			};
		}

		public void Write(BinaryWriter writer)
		{
			int num = 3 + Indices.Length;
			writer.Write((short)(-137));
			writer.Write((ushort)num);
			// Both the count and each index are cast to a byte, so they must stay at 255 or below.
			writer.Write((byte)Indices.Length);
			int[] array = Indices;
			foreach (int value in array)
			{
				writer.Write((byte)value);
			}
		}
	}
}
