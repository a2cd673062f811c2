using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Number List Box container
	/// Contains a list of 32-bit references
	/// </summary>
	internal class NumberListBox
	{
		/// <summary>
		/// Entry value that carries no reference.
		/// </summary>
		public const uint NullEntry = 0u;

		/// <summary>
		/// The value 0x01000000 puts 1 in the top byte, which marks an entity reference.
		/// </summary>
		private const uint EntityRefFlag = 16777216u;

		/// <summary>
		/// The value 0x02000000 puts 2 in the top byte, which marks a child reference.
		/// </summary>
		private const uint ChildRefFlag = 33554432u;

		/// <summary>
		/// The mask 0x00FFFFFF keeps the low 24 bits that carry the ID.
		/// </summary>
		private const uint ValueMask = 16777215u;

		private readonly List<uint> entries = new List<uint>();

		/// <summary>
		/// Entity references
		/// </summary>
		public List<uint> Entries => entries;

		/// <summary>
		/// Add an empty entry.
		/// </summary>
		public NumberListBox AddNull()
		{
			Entries.Add(0u);
			return this;
		}

		/// <summary>
		/// Add an entity reference.
		/// </summary>
		public NumberListBox AddEntityRef(uint id)
		{
			// IDs wider than 24 bits are truncated rather than rejected, so id 0x01000005 is
			// stored as 0x01000005, an entity reference to 5.
			Entries.Add(16777216u | (id & 0xFFFFFFu));
			return this;
		}

		/// <summary>
		/// Add a child reference.
		/// </summary>
		public NumberListBox AddChildRef(uint id)
		{
			Entries.Add(33554432u | (id & 0xFFFFFFu));
			return this;
		}

		/// <summary>
		/// Check if an entry is an entity reference.
		/// </summary>
		public static bool IsEntityRef(uint entry)
		{
			// The whole top byte is compared, so a null entry (0) is neither kind of reference.
			return (entry & 0xFF000000u) == 16777216;
		}

		/// <summary>
		/// Check if an entry is a child reference.
		/// </summary>
		public static bool IsChildRef(uint entry)
		{
			return (entry & 0xFF000000u) == 33554432;
		}

		/// <summary>
		/// Get the 24-bit ID from a reference.
		/// </summary>
		public static uint ToValue(uint entry)
		{
			return entry & 0xFFFFFF;
		}

		/// <summary>
		/// Create a Number List Box from bytes.
		/// </summary>
		public static NumberListBox Parse(byte[] data)
		{
			NumberListBox nbox = new NumberListBox();
			// Trailing bytes that do not fill a 4-byte entry are ignored.
			for (int i = 0; i + 4 <= data.Length; i += 4)
			{
				nbox.Entries.Add(BoxIO.ReadUInt32(data, i));
			}
			return nbox;
		}

		/// <summary>
		/// Convert the box to bytes.
		/// </summary>
		public byte[] ToBytes()
		{
			List<byte> result = new List<byte>(Entries.Count * 4);
			foreach (uint item in Entries)
			{
				BoxIO.WriteUInt32(result, item);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Number List Box: {0} entrie(s)", Entries.Count);
		}
	}
}
