/*
 * Holds one key and one value string. Both can be set separately, and either can be null.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
	internal class StringPair
	{
		private string key;
		private string value;
		public string Key
		{
			get
			{
				return this.key;
			}
			set
			{
				this.key = value;
			}
		}
		public string Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}
	}
}
