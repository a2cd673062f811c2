using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Cross-Reference Box container
	/// </summary>
	internal class CrossReferenceBox
	{
		/// <summary>
		/// This stays null when the data held no fragment list, and ToBytes then returns an empty
		/// array.
		/// </summary>
		private FragmentListBox fragmentList;

		/// <summary>
		/// Fragment list
		/// </summary>
		public FragmentListBox FragmentList
		{
			get
			{
				return fragmentList;
			}
			set
			{
				fragmentList = value;
			}
		}

		/// <summary>
		/// Create a cross reference box from bytes.
		/// </summary>
		public static CrossReferenceBox Parse(byte[] data)
		{
			CrossReferenceBox flsr = new CrossReferenceBox();
			foreach (Box box in BoxIO.ReadBoxes(data, 0, data.Length))
			{
				// Only the first fragment list child is read. Every other box in the data is
				// discarded and lost when the box is written again.
				if (box.BoxType == 1718383476)
				{
					flsr.FragmentList = FragmentListBox.Parse(box.Payload);
					break;
				}
			}
			return flsr;
		}

		/// <summary>
		/// Serialize to bytes.
		/// </summary>
		public byte[] ToBytes()
		{
			List<byte> result = new List<byte>();
			if (FragmentList != null)
			{
				BoxIO.WriteBox(result, 1718383476, FragmentList.ToBytes());
			}
			return result.ToArray();
		}

		public override string ToString()
		{
			return string.Format("Cross Reference Box: {0} fragment(s)", FragmentList?.Fragments.Count ?? 0);
		}
	}
}
