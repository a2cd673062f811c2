/*
 * Name/value string pair; the two-argument constructor sets both, the parameterless one leaves
 * both null.
 */
namespace GrapeCity.Documents.Excel
{
	internal class NameValueAttribute
	{
		public NameValueAttribute()
		{
		}

		public NameValueAttribute(string name, string value)
		{
			this.Name = name;
			this.Value = value;
		}

		public string Name;

		public string Value;
	}
}
