using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Provide methods and properties for handling font scaling by font name.
	/// </summary>
	internal static class FontScaleTable
	{
		/// <summary>
		/// Get the scale value for the specified font.
		/// </summary>
		/// <param name="fontName"></param>
		/// <returns>The scale value for the specified font.</returns>
		public static double GetFontScale(string fontName)
		{
				// Names are looked up ignoring case; any font not listed gets the default factor
				// of 1.15.
				double fontScale = 0;
				if (!FontScales.TryGetValue(fontName, out fontScale))
				{
					fontScale = 1.15f;
				}
				return fontScale;
		}

		/// <summary>
		/// Set of font name and scale values needed scaling.
		/// </summary>
		private static readonly Dictionary<string, double> FontScales = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
		{
			{ "Meiryo", 1.1 },
			{"Meiryo UI", 0.947}
		};
	}
}
