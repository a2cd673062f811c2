/*
 * Serializes workbook view settings as XML. WriteBookViews wraps the collection in one element and
 * hands each non-null WorkbookViewModel to WriteWorkbookView. That method writes one workbookView
 * element, adding most attributes only when they differ from the values the code leaves implicit,
 * then an optional extension list.
 */
using System.Xml;

namespace GrapeCity.Documents.Excel
{
	internal class BookViewWriter
	{
		public static void WriteBookViews(XmlWriter writer, string prefix, string localName, string ns, BookViewCollection views)
		{
			TableStylesWriter.OpenElement(writer, prefix, localName, ns);
			for (int i = 0; i < views.Items.Count; i++)
			{
				// Null slots in Items are skipped, so the number of workbookView elements can be
				// smaller than Items.Count.
				if (views.Items[i] != null)
				{
					BookViewWriter.WriteWorkbookView(writer, "", "workbookView", "", views.Items[i]);
				}
			}
			writer.WriteEndElement();
		}

		public static void WriteWorkbookView(XmlWriter writer, string prefix, string localName, string ns, WorkbookViewModel view)
		{
			TableStylesWriter.OpenElement(writer, prefix, localName, ns);
			// Visible writes no attribute; any other value writes its enum name passed through
			// VisibilityConverter.LowerFirst.
			if (view.Visibility != Visibility.Visible)
			{
				string val = view.Visibility.ToString();
				val = VisibilityConverter.LowerFirst(val);
				writer.WriteAttributeString("visibility", val);
			}

			if (view.Minimized)
			{
				// This branch runs only when Minimized is true, so the value written is always 1;
				// likewise the showSheetTabs and autoFilterDateGrouping branches below can only
				// write 0.
				writer.WriteAttributeString("minimized", view.Minimized ? "1" : "0");
			}

			if (view.ShowHorizontalScroll == VisibilityMode.Hide)
			{
				writer.WriteAttributeString("showHorizontalScroll", "0");
			}

			if (view.ShowVerticalScroll == VisibilityMode.Hide)
			{
				writer.WriteAttributeString("showVerticalScroll", "0");
			}

			if (!view.ShowSheetTabs)
			{
				writer.WriteAttributeString("showSheetTabs", view.ShowSheetTabs ? "1" : "0");
			}

			// Window position and size are always written, formatted with FormatContext.e,
			// whatever their values.
			writer.WriteAttributeString("xWindow", view.XWindow.ToString(FormatContext.e));
			writer.WriteAttributeString("yWindow", view.YWindow.ToString(FormatContext.e));
			writer.WriteAttributeString("windowWidth", view.WindowWidth.ToString(FormatContext.e));
			writer.WriteAttributeString("windowHeight", view.WindowHeight.ToString(FormatContext.e));

			// A TabRatio of 600 writes nothing; for example, 750 writes tabRatio="750". The ai and
			// aj values below are likewise omitted when zero.
			if (view.TabRatio != 600)
			{
				writer.WriteAttributeString("tabRatio", view.TabRatio.ToString(FormatContext.e));
			}

			if (view.ai != 0)
			{
				writer.WriteAttributeString("firstSheet", view.ai.ToString(FormatContext.e));
			}

			if (view.aj != 0)
			{
				writer.WriteAttributeString("activeTab", view.aj.ToString(FormatContext.e));
			}

			if (!view.AutoFilterDateGrouping)
			{
				writer.WriteAttributeString("autoFilterDateGrouping", view.AutoFilterDateGrouping ? "1" : "0");
			}

			if (view.ExtLst != null)
			{
				TableStylesWriter.WriteExtensionList(writer, "", "extLst", "", view.ExtLst);
			}

			writer.WriteEndElement();
		}
	}
}
