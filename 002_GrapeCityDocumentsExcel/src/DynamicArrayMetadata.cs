/*
 * Content part whose constructor fixes its name as XLDAPR, holding a list of boolean flag pairs.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class DynamicArrayMetadata : ContentPart
	{
		public List<FlagPair2> Entries = new List<FlagPair2>();

		public DynamicArrayMetadata()
		{
			this.PartName = "XLDAPR";
		}
	}
}
