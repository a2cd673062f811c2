/*
 * First and last index pair with public fields and no check on their order.
 */
namespace GrapeCity.Documents.Excel
{
	internal class RangeBounds
	{
		public int FirstIndex;

		public int LastIndex;
	}
}
