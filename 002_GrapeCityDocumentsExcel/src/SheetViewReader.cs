/*
 * Reads one "sheetView" object into a new DrawingObject and adds it to sheet.ColumnLayoutInfo.b.
 * Reset creates the view and registers a PaneReader and a SelectionReader bound to that view.
 * ReadAttribute copies the view's attributes onto it. Apply, when styles are included, ensures a
 * TopLeft selection exists and then stores the view.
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
	internal class SheetViewReader : SheetPartBase
	{
		private readonly Worksheet sheet;
		private DrawingObject view;
		public SheetViewReader(Worksheet sheet)
		{
			this.sheet = sheet;
			this.b = "sheetView";
			this.c = 4;
		}

		public override void Reset()
		{
			// The child readers are created here rather than in the constructor because each must
			// hold the view just created. Reset therefore has to run before they read anything.
			this.view = new DrawingObject(this.sheet);
			f.Add(new PaneReader(this.view));
			f.Add(new SelectionReader(this.view));
		}

		public override void Apply()
		{
			// When styles are excluded, the view is never added to the sheet.
			if (!this.a.bs.IncludeStyles)
			{
				return;
			}

			bool hasTopLeft = false;
			foreach (SelectionItem selection in this.view.ae)
			{
				if (selection.oac == PaneCorner.TopLeft)
				{
					hasTopLeft = true;
					break;
				}
			}

			// A one-cell selection at (0,0) on the TopLeft corner is added only when none was read
			// and ad is not null. For example, a view whose only selection is on another pane
			// corner gains one extra TopLeft entry.
			if (!hasTopLeft && this.view.ad != null)
			{
				SelectionItem selection = new SelectionItem();
				selection.oac = PaneCorner.TopLeft;
				selection.b = new CellAddress3
				{
					a = 0,
					b = 0
				};
				selection.d = new List<CellRange>
				{
					new CellRange(selection.b.a, selection.b.b, 1, 1)
				};
				this.view.ae.Add(selection);
			}

			this.sheet.ColumnLayoutInfo.b.Add(this.view);
		}

		public override void ReadAttribute(JsonReader reader)
		{
			string key = reader.aao() as string;
			switch (key)
			{
				case "windowProtection":
					this.view.e = reader.aaj();
					break;
				case "showFormulas":
					this.view.f = reader.aaj();
					break;
				case "showGridLines":
					this.view.g = reader.aaj();
					// showGridLines also seeds both ah and ai with the same value.
					this.view.ah = new bool?(this.view.g);
					this.view.ai = new bool?(this.view.g);
					break;
				case "showRowColHeaders":
					this.view.aj = reader.aaj();
					break;
				case "showZeros":
					this.view.j = reader.aaj();
					break;
				case "rightToLeft":
					this.view.k = reader.aaj();
					break;
				case "tabSelected":
					this.view.l = reader.aaj();
					break;
				case "showRuler":
					this.view.m = reader.aaj();
					break;
				case "showOutlineSymbols":
					this.view.n = reader.aaj();
					break;
				case "defaultGridColor":
					this.view.o = reader.aaj();
					break;
				case "showWhiteSpace":
					this.view.p = reader.aaj();
					break;
				case "view":
					this.view.d((SheetViewKind)Enum.Parse(typeof(SheetViewKind), reader.aam(), true));
					break;
				case "topLeftCell":
					string cell = reader.aam();
					this.view.ak = new CellAddress3
					{
						a = CellReferenceHelper.a(cell),
						b = CellReferenceHelper.c(cell)
					};
					break;
				case "colorId":
					this.view.x = reader.aak();
					break;
				case "zoomScale":
					// If view.c throws ArgumentException for this value, the attribute is ignored
					// and reading continues.
					try
					{
						this.view.c(reader.aak());
					}
					catch (ArgumentException)
					{
					}

					break;
				case "zoomScaleNormal":
					this.view.y = reader.aak();
					// zoomScaleNormal also clears ac.
					this.view.ac = false;
					break;
				case "zoomScaleSheetLayoutView":
					this.view.z = reader.aak();
					break;
				case "zoomScalePageLayoutView":
					this.view.aa = reader.aak();
					break;
				case "workbookViewId":
					this.view.ab = reader.aak();
					break;
			}
		}
	}
}
