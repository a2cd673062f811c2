/*
 * Parameter attribute holding one integer index, set by the constructor and exposed through a
 * read-only Index property.
 */
namespace GrapeCity.Documents.Excel.Functions;

[System.AttributeUsage(System.AttributeTargets.Parameter)]
internal class ArgumentIndexAttribute : System.Attribute
{
	private int index;

	public int Index
	{
		get
		{
			return index;
		}
		private set
		{
			index = value;
		}
	}

	public ArgumentIndexAttribute(int index)
	{
		Index = index;
	}
}
