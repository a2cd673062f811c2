/*
 * Named list of name/value attributes; the list starts empty and constructors set only the name.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class NamedSection
	{
		public NamedSection()
		{
		}

		public NamedSection(string name)
		{
			this.Name = name;
		}

		public string Name;

		public List<NameValueAttribute> Attributes = new List<NameValueAttribute>();
	}
}
