/*
 * Builds one SelectionItem per "selection" object and appends it to the view's ae list. Reset
 * creates the item, ReadAttribute fills it and Apply adds it. Reset must therefore run before any
 * attribute is read, or the values land on the previous item or on a null one.
 */
using System;
using System.Collections.Generic;
#pragma warning disable 0067
#pragma warning disable 0169
#pragma warning disable 0414
#pragma warning disable 0108
#pragma warning disable 0219
namespace GrapeCity.Documents.Excel
{
	internal class SelectionReader : SheetPartBase
	{
		private readonly DrawingObject view;
		private SelectionItem selection;
		public SelectionReader(DrawingObject view)
		{
			this.view = view;
			this.b = "selection";
			this.c = 6;
		}

		public override void Reset()
		{
			this.selection = new SelectionItem();
		}

		public override void Apply()
		{
			this.view.ae.Add(this.selection);
		}

		public override void ReadAttribute(JsonReader reader)
		{
			string key = reader.aao() as string;
			switch (key)
			{
				case "pane":
					this.selection.oac = (PaneCorner)Enum.Parse(typeof(PaneCorner), reader.aam(), true);
					break;
				case "activeCell":
					string cell = reader.aam();
					this.selection.b = new CellAddress3
					{
						a = CellReferenceHelper.a(cell),
						b = CellReferenceHelper.c(cell)
					};
					break;
				case "activeCellId":
					this.selection.c = reader.aak();
					break;
				case "sqref":
					string sqref = reader.aam();
					List<CellRange> ranges = new List<CellRange>();
					// sqref holds space-separated ranges. For example, "A1 B2:C3" splits into two
					// parts, and CellRange.i parses each into its own entry.
					string[] parts = sqref.Split(' ');
					foreach (string part in parts)
					{
						ranges.Add(CellRange.i(part));
					}

					// The parsed list replaces any earlier d rather than being merged with it.
					this.selection.d = ranges;
					break;
			}
		}
	}
}
