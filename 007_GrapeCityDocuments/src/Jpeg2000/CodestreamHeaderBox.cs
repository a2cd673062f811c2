using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Codestream Header Box container
	/// </summary>
	internal class CodestreamHeaderBox
	{
		private readonly List<Box> boxes = new List<Box>();

		/// <summary>
		/// Contained boxes
		/// </summary>
		public List<Box> Boxes => boxes;

		/// <summary>
		/// Create a codestream header box from box data bytes.
		/// </summary>
		public static CodestreamHeaderBox Parse(byte[] data)
		{
			CodestreamHeaderBox jpch = new CodestreamHeaderBox();
			// Children are kept undecoded and in file order. On write their headers are
			// recomputed, so a child that had size 0 is written with its explicit length.
			jpch.Boxes.AddRange(BoxIO.ReadBoxes(data, 0, data.Length));
			return jpch;
		}

		/// <summary>
		/// Serialize to bytes.
		/// </summary>
		public byte[] ToBytes()
		{
			return BoxIO.WriteBoxes(Boxes);
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Codestream Header Box: {0} child box(es)", Boxes.Count);
		}
	}
}
