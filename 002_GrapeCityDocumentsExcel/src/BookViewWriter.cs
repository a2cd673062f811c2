using System.Xml;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Writes the bookViews container and its workbookView children.
	/// </summary>
	internal class BookViewWriter
	{
		public static void WriteBookViews(XmlWriter writer, string prefix, string localName, string ns, BookViewCollection views)
		{
			// The WriteEndElement at the end of this method closes the element that this call
			// opens.
			TableStylesWriter.b(writer, prefix, localName, ns);
			for (int i = 0; i < views.c.Count; i++)
			{
				// Null entries in the collection are skipped, so there may be fewer views written
				// than slots in the collection.
				if (views.c[i] != null)
				{
					BookViewWriter.WriteWorkbookView(writer, "", "workbookView", "", views.c[i]);
				}
			}
			writer.WriteEndElement();
		}

		public static void WriteWorkbookView(XmlWriter writer, string prefix, string localName, string ns, WorkbookViewModel view)
		{
			TableStylesWriter.b(writer, prefix, localName, ns);
			if (view.u != Visibility.Visible)
			{
				string val = view.u.ToString();
				val = VisibilityConverter.d(val);
				writer.WriteAttributeString("visibility", val);
			}

			// This is written only when true, so the value is always "1".
			if (view.v)
			{
				writer.WriteAttributeString("minimized", view.v ? "1" : "0");
			}

			if (view.w == VisibilityMode.Hide)
			{
				writer.WriteAttributeString("showHorizontalScroll", "0");
			}

			if (view.x == VisibilityMode.Hide)
			{
				writer.WriteAttributeString("showVerticalScroll", "0");
			}

			// This is written only when tabs are hidden, so the value is always "0".
			if (!view.y)
			{
				writer.WriteAttributeString("showSheetTabs", view.y ? "1" : "0");
			}

			writer.WriteAttributeString("xWindow", view.z.ToString(FormatContext.e));
			writer.WriteAttributeString("yWindow", view.ab.ToString(FormatContext.e));
			writer.WriteAttributeString("windowWidth", view.ad.ToString(FormatContext.e));
			writer.WriteAttributeString("windowHeight", view.af.ToString(FormatContext.e));

			// 600 is treated as the default tab ratio and omitted.
			if (view.ah != 600)
			{
				writer.WriteAttributeString("tabRatio", view.ah.ToString(FormatContext.e));
			}

			if (view.ai != 0)
			{
				writer.WriteAttributeString("firstSheet", view.ai.ToString(FormatContext.e));
			}

			if (view.aj != 0)
			{
				writer.WriteAttributeString("activeTab", view.aj.ToString(FormatContext.e));
			}

			// This is written only when off, so the value is always "0".
			if (!view.ak)
			{
				writer.WriteAttributeString("autoFilterDateGrouping", view.ak ? "1" : "0");
			}

			if (view.t != null)
			{
				TableStylesWriter.p(writer, "", "extLst", "", view.t);
			}

			writer.WriteEndElement();
		}
	}
}
