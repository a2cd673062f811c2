/*
 * Pairs a calculation mode with a build number field that starts at a fixed value.
 */
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.Drawing;

#pragma warning disable CS0657

namespace GrapeCity.Documents.Excel
{
	internal class CalculationSettings2
	{
		public int BuildVersion = 152511;

		public CalculationMode Mode;
	}
}
