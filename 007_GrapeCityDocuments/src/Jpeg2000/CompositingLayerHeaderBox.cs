using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Compositing Layer Header Box container
	/// </summary>
	internal class CompositingLayerHeaderBox
	{
		private readonly List<Box> boxes = new List<Box>();

		/// <summary>
		/// Contained boxes
		/// </summary>
		public List<Box> Boxes => boxes;

		/// <summary>
		/// Create a compositing layer header box from box data bytes.
		/// </summary>
		public static CompositingLayerHeaderBox Parse(byte[] data)
		{
			CompositingLayerHeaderBox lhdr = new CompositingLayerHeaderBox();
			// Parsing stops at the first box it cannot frame, so children after a malformed header
			// are lost when the box is written again.
			lhdr.Boxes.AddRange(BoxIO.ReadBoxes(data, 0, data.Length));
			return lhdr;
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
			return string.Format("Compositing Layer Header Box: {0} child box(es)", Boxes.Count);
		}
	}
}
