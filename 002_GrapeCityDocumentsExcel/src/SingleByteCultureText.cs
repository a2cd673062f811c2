/*
 * Width rule for single-byte cultures: every character, including NUL and surrogates, counts as
 * Single.
 */
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
	internal class SingleByteCultureText : CultureTextInfo
	{
		public SingleByteCultureText(TextInfo textInfo)
			: base(textInfo)
		{
		}

		public override CharWidth GetCharWidth(char wch)
		{
			return CharWidth.Single;
		}
	}
}
