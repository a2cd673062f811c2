using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.Drawing;

#pragma warning disable CS0657

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Workbook-wide options with their defaults. Clone gives copies independent lists and
	/// dictionaries.
	/// </summary>
	internal class WorkbookOptions2
	{
		public const string DefaultColor = "#217346";

		public bool Option1;

		public int Count = 1;

		public bool Option2 = true;

		public bool Option3 = false;

		public bool Option4 = false;

		public bool Option5 = true;

		public bool Option6 = true;

		public bool Option7 = true;

		public bool Option8 = true;

		public bool Option9 = true;

		public bool Option10 = true;

		public bool Option11 = true;

		public FillMode Fill = FillMode.Auto;

		public bool Option12 = true;

		public bool Option13 = true;

		public bool Option14 = false;

		public bool Option15 = true;

		public string Color = "#217346";

		public ResizeAxis Resize;

		public bool Option16 = true;

		public bool Option17 = true;

		public bool Option18 = false;

		public GridlineAxis Gridlines;

		public ViewType2 ViewType;

		public ViewType2 SecondViewType;

		public bool Option19 = false;

		public bool Option20 = false;

		public bool Option21 = true;

		public bool Option22 = true;

		public CalculationMode2 Calculation = CalculationMode2.Enhanced;

		public CopyScope Scope;

		public bool Option23 = false;

		public bool Option24 = true;

		public bool Option25 = true;

		public bool Option26 = false;

		public HeaderMode Headers = HeaderMode.AllHeaders;

		public bool Option27;

		public bool Option28;

		public double Step = 5d;

		public bool Option29 = true;

		public bool Option30 = false;

		public bool Option31 = false;

		public bool Option32 = false;

		public List<TextToken>? Tokens = null;

		public bool Option33 = false;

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

		/// <summary>
		/// MemberwiseClone shares reference fields, so each collection is copied again below. The
		/// inner lists in Lists are copied too, while the TextToken items and the custom property
		/// values stay shared with the original.
		/// </summary>
		public WorkbookOptions2 Clone()
		{
			var copy = (WorkbookOptions2)MemberwiseClone();
			copy.Lists = this.Lists?.Select(list => list == null ? null : new List<string>(list)).ToList();
			copy.Tokens = this.Tokens == null ? null : new List<TextToken>(this.Tokens);
			copy.Values = this.Values == null ? null : new Dictionary<string, string>(this.Values);
			copy.CustomProperties = this.CustomProperties == null ? null : new Dictionary<string, object>(this.CustomProperties);
			return copy;
		}

		Dictionary<string, object> customProperties = new Dictionary<string, object>();

		public Dictionary<string, object> CustomProperties { get { return customProperties; } set { customProperties = value; } }
	}
}
