/*
 * Holds view and file settings as public fields, each starting at a preset default.
 */
using System;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.Drawing;

#pragma warning disable CS0657

namespace GrapeCity.Documents.Excel
{
	internal partial class ViewOptions3
	{
		public bool Date1904 = false;

		public ShapeSelection Selection;

		public bool ShowBorderUnselectedTables = true;

		public bool FilterPrivacy = false;

		public bool PromptedSolutions = false;

		public bool ShowInkAnnotation = true;

		public bool BackupFile = false;

		public bool SaveExternalLinkValues = true;

		public ResizeMode Resize;

		/// <summary>
		/// Setting starts as null, not as an empty string.
		/// </summary>
		public string Setting = null;

		public bool HidePivotFieldList = false;

		public bool ShowPivotChartFilter = false;

		public bool AllowRefreshQuery = false;

		public bool PublishItems = false;

		public bool CheckCompatibility = false;

		public bool AutoCompressPictures = true;

		public bool RefreshAllConnections = false;

		/// <summary>
		/// Index starts at -1.
		/// </summary>
		public int Index = -1;

		/// <summary>
		/// Color starts null; the ExcelGreen constant is not assigned to it in this class.
		/// </summary>
		public string Color;

		public const string ExcelGreen = "#217346";
	}
}
