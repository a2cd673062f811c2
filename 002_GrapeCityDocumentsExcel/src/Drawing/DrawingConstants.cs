/*
 * Holds string constants shared by the drawing code, plus ReadStreamToBytes, which reads a stream
 * to its end into an array exactly as long as the data read.
 */
using System.IO;
namespace GrapeCity.Documents.Excel.Drawing;

internal class DrawingConstants
{
	public const string SlicerCacheExtUri = "{31F19639-BCED-4A60-ADC4-E9642A236FB7}";

	public const string SlicerStyleExtUri = "{E45631CC-5BF2-4C18-A39C-3461C7D3F71A}";

	public const string TableSlicerExtUri = "{909E8E84-426E-40DD-AFC4-6F175D3DCCD1}";

	public const string SlicerListExtUri = "{91240B29-F687-4F45-9708-019B960494DF}";

	public const string ChartNamespaceUri = "http://schemas.openxmlformats.org/drawingml/2006/chart";

	public static byte[] ReadStreamToBytes(Stream s)
	{
		byte[] array = new byte[1048576];
		int num = 0;
		while (true)
		{
			// The buffer doubles before any 1024-byte read that would not fit; an empty stream
			// yields a zero-length array.
			if (num + 1024 > array.Length)
			{
				byte[] array2 = new byte[array.Length * 2];
				System.Array.Copy(array, array2, array.Length);
				array = array2;
			}
			int num2 = s.Read(array, num, 1024);
			if (num2 <= 0)
			{
				break;
			}
			num += num2;
		}
		byte[] array3 = new byte[num];
		System.Array.Copy(array, array3, num);
		return array3;
	}
}
