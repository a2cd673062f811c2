/*
 * Key/value string pair; the parameterless constructor leaves both null.
 */
namespace GrapeCity.Documents.Excel
{
	internal class NamedValue
	{
		public NamedValue()
		{
		}

		public NamedValue(string key, string value)
		{
			this.Key = key;
			this.Value = value;
		}

		public string Key;

		public string Value;
	}
}
