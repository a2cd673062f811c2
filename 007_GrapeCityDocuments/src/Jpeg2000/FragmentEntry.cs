using System.Collections.Generic;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Fragment List Box entry
	/// </summary>
	internal class FragmentEntry
	{
		/// <summary>
		/// Each entry is serialized as 8 + 4 + 2 = 14 bytes, in the order Offset, Length,
		/// DataReferenceIndex.
		/// </summary>
		private ulong offset;

		private uint length;

		private ushort dataReferenceIndex;

		/// <summary>
		/// Fragment offset in bytes
		/// </summary>
		public ulong Offset
		{
			get
			{
				return offset;
			}
			set
			{
				offset = value;
			}
		}

		/// <summary>
		/// Fragment length in bytes
		/// </summary>
		public uint Length
		{
			get
			{
				return length;
			}
			set
			{
				length = value;
			}
		}

		/// <summary>
		/// Data reference index (1-based, 0 if not used)
		/// </summary>
		public ushort DataReferenceIndex
		{
			get
			{
				return dataReferenceIndex;
			}
			set
			{
				dataReferenceIndex = value;
			}
		}

		/// <summary>
		/// For example, this prints "Fragment[off=0, len=512, dr=0]".
		/// </summary>
		public override string ToString()
		{
			return $"Fragment[off={Offset}, len={Length}, dr={DataReferenceIndex}]";
		}
	}
}
