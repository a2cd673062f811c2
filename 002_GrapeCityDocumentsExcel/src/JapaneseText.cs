/*
 * Width lookup for the ja-JP culture, using the Japanese bitmap resource that BitmapCultureText
 * reads.
 */
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
	internal class JapaneseText : BitmapCultureText
	{
		public JapaneseText(TextInfo textInfo) : base(textInfo)
		{
		}

		protected override string ResourceName
		{
			get
			{
				return "GrapeCity.Documents.Excel.Resources.CultureData.DbcsData.jaJP.bin";
			}
		}
	}
}
