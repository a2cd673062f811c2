/*
 * Holds two optional pivot flags. Each nullable property stays null until it is assigned, so
 * callers can tell an unset flag from false.
 */
namespace GrapeCity.Documents.Excel
{
	internal class CalcSettings
	{
		private bool? enableFieldList;
		private bool? allowMultipleFilters;
		public bool? EnableFieldList
		{
			get
			{
				return this.enableFieldList;
			}
			set
			{
				this.enableFieldList = value;
			}
		}
		public bool? AllowMultipleFilters
		{
			get
			{
				return this.allowMultipleFilters;
			}
			set
			{
				this.allowMultipleFilters = value;
			}
		}
		public CalcSettings()
		{
		}
	}
}
