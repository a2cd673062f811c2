/*
 * Content part named XLRICHVALUE holding a list of single-integer index entries.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class RichValueMetadata2 : ContentPart
	{
		public List<IndexEntry> Entries = new List<IndexEntry>();

		public RichValueMetadata2()
		{
			base.PartName = "XLRICHVALUE";
		}
	}
}
