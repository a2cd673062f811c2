using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Association Box (0x61736F63)
	/// Groups related boxes together and indicates their relationship
	/// </summary>
	internal class AssociationBox
	{
		/// <summary>
		/// This stays null when the parsed data held no number list box, and ToBytes then writes
		/// none.
		/// </summary>
		private NumberListBox entityRefs;

		private readonly List<Box> children = new List<Box>();

		/// <summary>
		/// Number List containing references to included data
		/// </summary>
		public NumberListBox EntityRefs
		{
			get
			{
				return entityRefs;
			}
			set
			{
				entityRefs = value;
			}
		}

		/// <summary>
		/// Contained boxes
		/// </summary>
		public List<Box> Children => children;

		/// <summary>
		/// Create an association box from data.
		/// </summary>
		public static AssociationBox Parse(byte[] data)
		{
			AssociationBox asoc = new AssociationBox();
			List<Box> boxes = BoxIO.ReadBoxes(data, 0, data.Length);
			foreach (Box box in boxes)
			{
				// Only the first number list box becomes EntityRefs, and any later ones are kept
				// as ordinary children.
				if (asoc.EntityRefs == null && box.BoxType == 1852601204)
				{
					asoc.EntityRefs = NumberListBox.Parse(box.Payload);
				}
				else
				{
					asoc.Children.Add(box);
				}
			}
			return asoc;
		}

		/// <summary>
		/// Serialize to bytes.
		/// </summary>
		public byte[] ToBytes()
		{
			List<byte> result = new List<byte>();
			// The number list is always written first, so a parse and write round trip moves it
			// ahead of any children that came before it.
			if (EntityRefs != null)
			{
				BoxIO.WriteBox(result, 1852601204, EntityRefs.ToBytes());
			}
			foreach (Box item in Children)
			{
				// Children are rewritten in list order with freshly computed headers.
				BoxIO.WriteBox(result, item.BoxType, item.Payload ?? Array.Empty<byte>());
			}
			return result.ToArray();
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		public override string ToString()
		{
			string listInfo = ((EntityRefs != null) ? (EntityRefs.Entries.Count + " entity ref(s), ") : "");
			return string.Format("Association Box: {0}{1} child box(es)", listInfo, Children.Count);
		}
	}
}
