/*
 * Width lookup for the zh-CN culture, using the simplified Chinese bitmap resource that
 * BitmapCultureText reads.
 */
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
	internal class ChineseSimplifiedText : BitmapCultureText
	{
		public ChineseSimplifiedText(TextInfo textInfo) : base(textInfo)
		{
		}

		protected override string ResourceName
		{
			get
			{
				return "GrapeCity.Documents.Excel.Resources.CultureData.DbcsData.zhCN.bin";
			}
		}
	}
}
