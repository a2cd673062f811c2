using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Fragment List Box
	/// </summary>
	internal class FragmentListBox
	{
		private readonly List<FragmentEntry> fragments = new List<FragmentEntry>();

		/// <summary>
		/// Fragment entries
		/// </summary>
		public List<FragmentEntry> Fragments => fragments;

		/// <summary>
		/// Add a fragment entry.
		/// </summary>
		/// <param name="offset">Fragment offset in bytes</param>
		/// <param name="length">Fragment length in bytes</param>
		/// <param name="dataReferenceIndex">Data reference index (1-based, 0 = not used)</param>
		public FragmentListBox AddFragment(ulong offset, uint length, ushort dataReferenceIndex = 0)
		{
			Fragments.Add(new FragmentEntry
			{
				Offset = offset,
				Length = length,
				DataReferenceIndex = dataReferenceIndex
			});
			return this;
		}

		/// <summary>
		/// Create a Fragment List Box from bytes.
		/// </summary>
		public static FragmentListBox Parse(byte[] data)
		{
			FragmentListBox flst = new FragmentListBox();
			// Data shorter than the 2-byte count yields an empty list.
			if (data.Length < 2)
			{
				return flst;
			}
			ushort count = BoxIO.ReadUInt16(data, 0);
			int offset = 2;
			// At most count entries are read, and reading stops early when a full 14-byte entry no
			// longer fits, so a truncated table yields fewer fragments.
			for (int i = 0; i < count && offset + 14 <= data.Length; i++, offset += 14)
			{
				// Each entry holds an 8-byte offset, then a 4-byte length, then a 2-byte data
				// reference index.
				ulong fragOfs = BoxIO.ReadUInt64(data, offset);
				uint fragLen = BoxIO.ReadUInt32(data, offset + 8);
				ushort drIdx = BoxIO.ReadUInt16(data, offset + 12);
				flst.Fragments.Add(new FragmentEntry
				{
					Offset = fragOfs,
					Length = fragLen,
					DataReferenceIndex = drIdx
				});
			}
			return flst;
		}

		/// <summary>
		/// Serialize to bytes.
		/// </summary>
		public byte[] ToBytes()
		{
			// The output size is 2 + 14 bytes per entry, so three fragments give 44 bytes.
			List<byte> result = new List<byte>(2 + Fragments.Count * 14);
			BoxIO.WriteUInt16(result, (ushort)Fragments.Count);
			foreach (FragmentEntry entry in Fragments)
			{
				BoxIO.WriteUInt64(result, entry.Offset);
				BoxIO.WriteUInt32(result, entry.Length);
				BoxIO.WriteUInt16(result, entry.DataReferenceIndex);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Fragment List Box: {0} fragment(s)", Fragments.Count);
		}
	}
}
