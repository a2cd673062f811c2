/*
 * Wraps a single Enabled flag in a settable object; the flag starts true.
 */
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.Drawing;

#pragma warning disable CS0657

namespace GrapeCity.Documents.Excel
{
	internal class BoolOption
	{
		bool enabled = true;

		public bool Enabled { get { return enabled; } set { enabled = value; } }
	}
}
