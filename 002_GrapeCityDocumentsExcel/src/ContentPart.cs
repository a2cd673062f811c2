/*
 * Base holder pairing a part name with a string value; subclasses fix the name.
 */
namespace GrapeCity.Documents.Excel
{
	internal class ContentPart
	{
		public string PartName;

		public string PartValue;
	}
}
