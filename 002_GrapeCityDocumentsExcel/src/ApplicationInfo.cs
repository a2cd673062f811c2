/*
 * Plain field holder for an application name, two integers, a title and a subject; only AppName
 * has a preset value.
 */
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.Drawing;

#pragma warning disable CS0657

namespace GrapeCity.Documents.Excel
{
	internal class ApplicationInfo
	{
		public string AppName = "SpreadCore 1.0";

		public int Value1;

		public int Value2;

		public string Title;

		public string Subject;
	}
}
