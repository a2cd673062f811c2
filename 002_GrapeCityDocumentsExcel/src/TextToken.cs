/*
 * Holds one piece of text, which starts as an empty string.
 */
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.Drawing;

#pragma warning disable CS0657

namespace GrapeCity.Documents.Excel
{
	internal class TextToken
	{
		public string Text = "";
	}
}
