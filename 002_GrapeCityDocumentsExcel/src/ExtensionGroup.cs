/*
 * Mutable record of an id, a count and a list of key/value items; the constructors set only id and
 * count, and Items always starts empty.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class ExtensionGroup
	{
		public int Id;

		public int Count;

		public ExtensionGroup()
		{
		}

		public ExtensionGroup(int id)
		{
			this.Id = id;
		}

		public ExtensionGroup(int id, int count)
		{
			this.Id = id;
			this.Count = count;
		}

		public List<NamedValue> Items = new List<NamedValue>();
	}
}
