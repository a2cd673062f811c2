using System;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.Drawing;

#pragma warning disable CS0657

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// View flags with their defaults. Index -1 means no index has been set. ExcelGreen holds the
	/// same hex color as WorkbookOptions2.DefaultColor.
	/// </summary>
	internal partial class ViewOptions3
	{
		public bool Option1 = false;

		public ShapeSelection Selection;

		public bool Option2 = true;

		public bool Option3 = false;

		public bool Option4 = false;

		public bool Option5 = true;

		public bool Option6 = false;

		public bool Option7 = true;

		public ResizeMode Resize;

		public string Setting = null;

		public bool Option8 = false;

		public bool Option9 = false;

		public bool Option10 = false;

		public bool Option11 = false;

		public bool Option12 = false;

		public bool Option13 = true;

		public bool Option14 = false;

		public int Index = -1;

		public string Color;

		public const string ExcelGreen = "#217346";
	}
}
