/*
 * Fills the PaneModel held in the view's ad field from the attributes of a "pane" object. Reset
 * installs a fresh PaneModel so values from an earlier pane do not carry over. ReadAttribute
 * fetches ad on every call, so it writes into whichever model Reset installed last.
 */
using System;
#pragma warning disable 0067
#pragma warning disable 0169
#pragma warning disable 0414
#pragma warning disable 0108
#pragma warning disable 0219
namespace GrapeCity.Documents.Excel
{
	internal class PaneReader : SheetPartBase
	{
		private readonly DrawingObject view;
		public PaneReader(DrawingObject view)
		{
			this.view = view;
			this.b = "pane";
			this.c = 6;
		}

		public override void ReadAttribute(JsonReader reader)
		{
			PaneModel pane = this.view.ad;
			string key = reader.aao() as string;
			switch (key)
			{
				case "xSplit":
					pane.oab = reader.aak();
					break;
				case "ySplit":
					pane.b = reader.aak();
					break;
				case "topLeftCell":
					string cell = reader.aam();
					pane.c = new CellAddress3
					{
						a = CellReferenceHelper.a(cell),
						b = CellReferenceHelper.c(cell)
					};
					break;
				case "activePane":
					// Enum.Parse with ignoreCase true accepts any casing of a PaneCorner name and
					// throws for text that matches no member.
					pane.d = (PaneCorner)Enum.Parse(typeof(PaneCorner), reader.aam(), true);
					break;
				case "state":
					pane.e = (PaneMode)Enum.Parse(typeof(PaneMode), reader.aam(), true);
					break;
			}
		}

		public override void Reset()
		{
			this.view.ad = new PaneModel();
		}
	}
}
