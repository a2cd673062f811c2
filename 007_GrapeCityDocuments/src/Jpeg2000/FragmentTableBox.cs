using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Fragment Table Box (ftbl) container
	/// </summary>
	internal class FragmentTableBox
	{
		/// <summary>
		/// This stays null when parsing found no fragment list, and ToBytes then returns an empty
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
		/// Create a fragment table box from bytes.
		/// </summary>
		public static FragmentTableBox Parse(byte[] data)
		{
			FragmentTableBox ftbl = new FragmentTableBox();
			foreach (Box box in BoxIO.ReadBoxes(data, 0, data.Length))
			{
				// Only the first fragment list is kept. Other child boxes are dropped and are not
				// written back by ToBytes.
				if (box.BoxType == 1718383476)
				{
					ftbl.FragmentList = FragmentListBox.Parse(box.Payload);
					break;
				}
			}
			return ftbl;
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

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Fragment Table Box: {0} fragment(s)", FragmentList?.Fragments.Count ?? 0);
		}
	}
}
