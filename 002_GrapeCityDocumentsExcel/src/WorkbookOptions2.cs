/*
 * Collects workbook-level options: user-interaction switches, scrolling, calculation, headers,
 * colours, validation lists, string values, document properties and custom properties, most of
 * them with preset defaults. Clone gives a copy whose collections can change without affecting the
 * original.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.Drawing;

#pragma warning disable CS0657

namespace GrapeCity.Documents.Excel
{
	internal class WorkbookOptions2
	{
		public const string DefaultColor = "#217346";

		public bool EnableAccessibility;

		public int Count = 1;

		public bool FormulaFormatHint = true;

		public bool AllowDynamicArray = false;

		public bool AllowInvalidFormula = false;

		public bool AllowUserDragDrop = true;

		public bool AllowUserDragFill = true;

		public bool AllowUserZoom = true;

		public bool AllowUserResize = true;

		public bool AllowUndo = true;

		public bool AllowContextMenu = true;

		public bool AllowUserDeselect = true;

		public FillMode Fill = FillMode.Auto;

		public bool ShowDragFillSmartTag = true;

		public bool ScrollbarShowMax = true;

		public bool ScrollbarMaxAlign = false;

		public bool CutCopyIndicatorVisible = true;

		/// <summary>
		/// Color starts with the same text as DefaultColor.
		/// </summary>
		public string Color = "#217346";

		public ResizeAxis Resize;

		public bool ShowDragDropTip = true;

		public bool ShowDragFillTip = true;

		public bool ScrollIgnoreHidden = false;

		public GridlineAxis Gridlines;

		public ViewType2 ViewType;

		public ViewType2 SecondViewType;

		public bool UseTouchLayout = false;

		public bool HideSelection = false;

		public bool AllowUserEditFormula = true;

		public bool EnableFormulaTextbox = true;

		public CalculationMode2 Calculation = CalculationMode2.Enhanced;

		public CopyScope Scope;

		public bool CalcOnDemand = false;

		public bool DynamicReferences = true;

		public bool AllowCopyPasteExcelStyle = true;

		public bool AllowExtendPasteRange = false;

		public HeaderMode Headers = HeaderMode.AllHeaders;

		public bool AllowUserDragMerge;

		public bool ScrollByPixel;

		public double Step = 5d;

		public bool AllowAutoCreateHyperlink = true;

		public bool PasteSkipInvisibleRange = false;

		public bool AllowAutoExtendFilterRange = false;

		public bool SaveChangesForSheet = false;

		public List<TextToken>? Tokens = null;

		public bool HighlightInvalidData = false;

		/// <summary>
		/// Lists starts as an empty list while Tokens starts null, and Clone keeps either state.
		/// </summary>
		public List<List<string>>? Lists = new List<List<string>>();


		public Dictionary<string, string> Values = new Dictionary<string, string>();

		public string Text = string.Empty;

		public ThemeColor2 FirstColor = default(ThemeColor2);

		public ThemeColor2 SecondColor = default(ThemeColor2);

		public int Number = 0;

		string creator;
		public string Creator { get { return creator; } set { creator = value; } }

		string company;

		public string Company { get { return company; } set { company = value; } }

		bool isProtected;

		public bool Protected { get { return isProtected; } set { isProtected = value; } }

		int revision = 0;

		public int Revision { get { return revision; } set { revision = value; } }

		public WorkbookOptions2 Clone()
		{
			// MemberwiseClone copies value fields and shares references; the lines after it give
			// the copy its own collections.
			var copy = (WorkbookOptions2)MemberwiseClone();
			// Each inner list is copied too; a null inner list stays null, and a null outer list
			// gives null.
			copy.Lists = this.Lists?.Select(list => list == null ? null : new List<string>(list)).ToList();
			// Only the list is new: the TextToken objects are shared, so changing a token's Text
			// shows in both copies.
			copy.Tokens = this.Tokens == null ? null : new List<TextToken>(this.Tokens);
			copy.Values = this.Values == null ? null : new Dictionary<string, string>(this.Values);
			// Only the dictionary is new; its object values are shared with the original.
			copy.CustomProperties = this.CustomProperties == null ? null : new Dictionary<string, object>(this.CustomProperties);
			return copy;
		}

		Dictionary<string, object> customProperties = new Dictionary<string, object>();

		public Dictionary<string, object> CustomProperties { get { return customProperties; } set { customProperties = value; } }
	}
}
