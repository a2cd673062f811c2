/*
 * Builds the chart object model by walking a forward-only XmlReader, with one static parser per
 * chart element that returns a new model object. Each parser starts with the reader on its
 * element. Parsers that read attributes only scan the attributes and move back to the element.
 * Container parsers loop over the element's descendants until the depth drops back to the
 * element's own, and hand each child by local name to a parser here or to shared readers such as
 * ReadBooleanValue and ReadShapeProperties. ParseChartSpace is the outermost entry and calls into
 * ParseChart, ParsePrintSettings, ParseUserShapes and the others; after reading everything it
 * binds the plot area elements to the chart data items. Each parser leaves the reader on its own
 * element or on its end tag, so the caller's next Read continues from there.
 */
using System;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;

#nullable disable

namespace GrapeCity.Documents.Excel
{
	internal partial class ChartXmlReader
	{
		/// <summary>
		/// Reads only the val attribute into b as an AxisPosition2. Enum.Parse matches names
		/// case-sensitively and throws ArgumentException on text that is not a member name. The
		/// reader is returned to the element and not advanced, so the caller's loop moves on with
		/// its own Read.
		/// </summary>
		public static LegendPosition2 ParseLegendPosition(XmlReader reader)
		{
			LegendPosition2 result = new LegendPosition2();
			// Attribute scanning is skipped only for an empty element that has no attributes,
			// because there is nothing to read.
			if (!reader.IsEmptyElement || reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					if (reader.LocalName == "val")
						result.b = (AxisPosition2)Enum.Parse(typeof(AxisPosition2), reader.ReadContentAsString());
				}
				// MoveToNextAttribute leaves the reader on an attribute node, and the caller's
				// depth checks and Read expect an element node, so the reader is moved back here.
				reader.MoveToElement();
			}
			return result;
		}

		/// <summary>
		/// Builds a legend entry from its idx, delete, txPr and extLst children. An empty element
		/// yields an entry with default fields, and a repeated child overwrites the earlier value.
		/// </summary>
		public static Drawing.OOModels.LegendEntry ParseLegendEntry(XmlReader reader)
		{
			Drawing.OOModels.LegendEntry result = new Drawing.OOModels.LegendEntry();
			// Together the two guards return on any empty element. An empty element has no end tag
			// and no children, so looping on would consume the following sibling.
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return result;
			if (reader.IsEmptyElement)
				return result;
			// The start depth marks where the loop stops: children sit at depth + 1, and the first
			// node back at this depth is this element's end tag. For a legendEntry at depth 3, idx
			// is at depth 4, and the loop ends on the closing tag at depth 3.
			int depth = reader.Depth;
			// noRead is set when reading a child has already advanced the reader past that child.
			// The next pass must then examine the current node instead of calling Read and
			// skipping it.
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				// Leaving at this depth keeps the reader on this element's end tag, still inside
				// the caller's element, so the caller's loop carries on from there.
				if (reader.Depth <= depth)
					break;
				// Only element nodes are dispatched. Whitespace, text and child end tags fall
				// through to the depth check.
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.LocalName)
					{
						case "idx":
							result.e = ReadUnsignedIntValue(reader);
							break;
						case "delete":
							result.f = ReadBooleanValue(reader);
							break;
						case "txPr":
							result.g = ReadTextBody(reader);
							break;
						case "extLst":
							result.h = ReadExtensionListWithFlag(reader);
							break;
					}
				}
				// Checked again after the child reader runs. If a child reader leaves the reader
				// at or above the start depth, the next Read would otherwise pass over this
				// element's end.
				if (reader.Depth <= depth)
					break;
			}
			// At this point the reader is on an element or end tag rather than an attribute, so
			// this call does not move it.
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Reads a legend whose position, alignment and overlay can come as attributes and also as
		/// child elements. Attributes are read first, so a legendPos or overlay child read later
		/// replaces the attribute's value. legendEntry children accumulate in k in document order,
		/// while other repeated children overwrite.
		/// </summary>
		public static Legend ParseLegend(XmlReader reader)
		{
			Legend result = new Legend();
			if (!reader.IsEmptyElement || reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					switch (reader.LocalName)
					{
						case "pos":
							// The pos attribute is wrapped in a new LegendPosition2 so that it
							// lands in the same field j that the legendPos child fills.
							result.j = new LegendPosition2() { b = (AxisPosition2)Enum.Parse(typeof(AxisPosition2), reader.ReadContentAsString()) };
							break;
						case "align":
							result.Align = (AlignValue)Enum.Parse(typeof(AlignValue), reader.ReadContentAsString());
							break;
						case "overlay":
							// ReadContentAsBoolean accepts the XML Schema forms true, false, 1 and
							// 0, and throws on any other text.
							result.m = (BooleanValue)reader.ReadContentAsBoolean();
							break;
					}
				}
				reader.MoveToElement();
			}
			// This is checked after the attributes because an empty legend can still carry them.
			// With no children there is nothing more to read.
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case "legendPos":
							result.j = ParseLegendPosition(reader);
							break;
						case "legendEntry":
							// Each legendEntry becomes a new item in k. ParseLegendEntry returns
							// with the reader on the entry's end tag, which is deeper than this
							// legend, so the loop continues.
							result.k.Add(ParseLegendEntry(reader));
							break;
						case "layout":
							result.l = ReadChartLayout(reader);
							break;
						case "overlay":
							result.m = ReadBooleanValue(reader);
							break;
						case "spPr":
							result.n = ReadShapeProperties(reader);
							break;
						case "txPr":
							result.o = ReadTextBody(reader);
							break;
						case "extLst":
							result.p = ReadExtensionListWithFlag(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Reads the val attribute of dispBlanksAs. Text that is not a BlanksAs member name
		/// makes Enum.Parse throw.
		/// </summary>
		public static DisplayBlanksAsHolder ParseDisplayBlanksAs(XmlReader reader)
		{
			DisplayBlanksAsHolder result = new DisplayBlanksAsHolder();
			if (!reader.IsEmptyElement || reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					// If val is absent, Value keeps the holder's default.
					if (reader.LocalName == "val")
						result.Value = (BlanksAs)Enum.Parse(typeof(BlanksAs), reader.ReadContentAsString());
				}
				reader.MoveToElement();
			}
			return result;
		}

		/// <summary>
		/// Fills the chart model from its children: title, surfaces, plot area, legend and the
		/// display flags. floor, sideWall and backWall go through the same surface reader and
		/// differ only in the property they set.
		/// </summary>
		public static ChartModel ParseChart(XmlReader reader)
		{
			ChartModel result = new ChartModel();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return result;
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.LocalName)
					{
						case "title":
							result.Title = ReadLegend(reader);
							break;
						case "autoTitleDeleted":
							result.p = ReadBooleanValue(reader);
							break;
						case "pivotFmt":
							// Each pivotFmt is appended, so PivotFormats keeps document order.
							result.PivotFormats.Add(ReadPivotFormat(reader));
							break;
						case "view3D":
							result.View3D = ReadView3D(reader);
							break;
						case "floor":
							result.Floor = ReadSurface(reader);
							break;
						case "sideWall":
							result.SideWall = ReadSurface(reader);
							break;
						case "backWall":
							result.BackWall = ReadSurface(reader);
							break;
						case "plotArea":
							result.PlotArea = ReadPlotArea(reader);
							break;
						case "legend":
							result.Legend = ParseLegend(reader);
							break;
						case "plotVisOnly":
							result.x = ReadBooleanValue(reader);
							break;
						case "dispBlanksAs":
							// Only the parsed enum is kept; the holder is dropped once its Value
							// has been taken.
							result.DisplayBlanksAs = ParseDisplayBlanksAs(reader).Value;
							break;
						case "showDLblsOverMax":
							result.z = ReadBooleanValue(reader);
							break;
						case "extLst":
							result.ExtensionList = ReadExtensionListWithFlag(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Reads the style number from val with byte.Parse, so the value must lie between 0 and
		/// 255. "48" gives 48, "300" throws OverflowException and non-numeric text throws
		/// FormatException.
		/// </summary>
		public static ChartElement2 ParseChartStyle(XmlReader reader)
		{
			ChartElement2 result = new ChartElement2();
			if (!reader.IsEmptyElement || reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					if (reader.LocalName == "val")
						result.Style = byte.Parse(reader.ReadContentAsString());
				}
				reader.MoveToElement();
			}
			return result;
		}

		/// <summary>
		/// Reads the pivot source name, format id and extension lists. Each extLst child is
		/// appended to f rather than replacing an earlier one.
		/// </summary>
		public static PivotSource ParsePivotSource(XmlReader reader)
		{
			PivotSource result = new PivotSource();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return result;
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.LocalName)
					{
						case "name":
							// ReadElementContentAsString consumes the whole name element, end tag
							// included, and leaves the reader on the next node, which may be the
							// next sibling or this element's end tag. noRead makes the loop test
							// that node instead of reading past it.
							result.Name = reader.ReadElementContentAsString();
							noRead = true;
							break;
						case "fmtId":
							result.e = ReadUnsignedIntValue(reader);
							break;
						case "extLst":
							result.f.Add(ReadExtensionListWithFlag(reader));
							break;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Maps each of the five protection flag children to its own field. A child that is absent
		/// leaves its field at its default.
		/// </summary>
		public static ChartProtection ParseProtection(XmlReader reader)
		{
			ChartProtection result = new ChartProtection();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return result;
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.LocalName)
					{
						case "chartObject":
							result.f = ReadBooleanValue(reader);
							break;
						case "data":
							result.g = ReadBooleanValue(reader);
							break;
						case "formatting":
							result.h = ReadBooleanValue(reader);
							break;
						case "selection":
							result.i = ReadBooleanValue(reader);
							break;
						case "userInterface":
							result.j = ReadBooleanValue(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Reads the three layout flags from attributes and the six header and footer strings from
		/// child text. Each text child is consumed by ReadElementContentAsString, which is why
		/// noRead follows each one. That call throws if the child holds elements instead of text.
		/// </summary>
		public static HeaderFooter ParseHeaderFooter(XmlReader reader)
		{
			HeaderFooter result = new HeaderFooter();
			if (!reader.IsEmptyElement || reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					switch (reader.LocalName)
					{
						case "alignWithMargins":
							result.p = reader.ReadContentAsBoolean();
							break;
						case "differentOddEven":
							result.q = reader.ReadContentAsBoolean();
							break;
						case "differentFirst":
							result.r = reader.ReadContentAsBoolean();
							break;
					}
				}
				reader.MoveToElement();
			}
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.LocalName)
					{
						case "oddHeader":
							result.j = reader.ReadElementContentAsString();
							noRead = true;
							break;
						case "oddFooter":
							result.k = reader.ReadElementContentAsString();
							noRead = true;
							break;
						case "evenHeader":
							result.l = reader.ReadElementContentAsString();
							noRead = true;
							break;
						case "evenFooter":
							result.m = reader.ReadElementContentAsString();
							noRead = true;
							break;
						case "firstHeader":
							result.n = reader.ReadElementContentAsString();
							noRead = true;
							break;
						case "firstFooter":
							result.o = reader.ReadElementContentAsString();
							noRead = true;
							break;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Reads the six margins from attributes. ReadContentAsDouble uses the XML number format
		/// whatever the culture, so "0.75" gives 0.75 and "0,75" throws. The element's children are
		/// not read.
		/// </summary>
		public static PageMargins ParsePageMargins(XmlReader reader)
		{
			PageMargins result = new PageMargins();
			if (!reader.IsEmptyElement || reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					switch (reader.LocalName)
					{
						case "l":
							result.Left = reader.ReadContentAsDouble();
							break;
						case "r":
							result.Right = reader.ReadContentAsDouble();
							break;
						case "t":
							result.Top = reader.ReadContentAsDouble();
							break;
						case "b":
							result.Bottom = reader.ReadContentAsDouble();
							break;
						case "header":
							result.Header = reader.ReadContentAsDouble();
							break;
						case "footer":
							result.Footer = reader.ReadContentAsDouble();
							break;
					}
				}
				reader.MoveToElement();
			}
			return result;
		}

		/// <summary>
		/// Reads the id attribute as a string and the autoUpdate child as a flag; any other
		/// children are passed over.
		/// </summary>
		public static ExternalData ParseExternalData(XmlReader reader)
		{
			ExternalData result = new ExternalData();
			if (!reader.IsEmptyElement || reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					if (reader.LocalName == "id")
						result.d = reader.ReadContentAsString();
				}
				reader.MoveToElement();
			}
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == "autoUpdate")
						result.c = ReadBooleanValue(reader);
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Reads page setup attributes. paperSize, firstPageNumber and copies go through
		/// uint.Parse, so "-1" throws OverflowException. The two DPI values use ReadContentAsInt
		/// and may be negative. orientation must match a ChartPageOrientation member name exactly,
		/// including case.
		/// </summary>
		public static ChartPageSetup ParsePageSetup(XmlReader reader)
		{
			ChartPageSetup result = new ChartPageSetup();
			if (!reader.IsEmptyElement || reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					switch (reader.LocalName)
					{
						case "paperSize":
							result.j = uint.Parse(reader.ReadContentAsString());
							break;
						case "firstPageNumber":
							result.k = uint.Parse(reader.ReadContentAsString());
							break;
						case "orientation":
							result.l = (ChartPageOrientation)Enum.Parse(typeof(ChartPageOrientation), reader.ReadContentAsString());
							break;
						case "blackAndWhite":
							result.m = reader.ReadContentAsBoolean();
							break;
						case "draft":
							result.n = reader.ReadContentAsBoolean();
							break;
						case "useFirstPageNumber":
							result.o = reader.ReadContentAsBoolean();
							break;
						case "horizontalDpi":
							result.p = reader.ReadContentAsInt();
							break;
						case "verticalDpi":
							result.q = reader.ReadContentAsInt();
							break;
						case "copies":
							result.r = uint.Parse(reader.ReadContentAsString());
							break;
					}
				}
				reader.MoveToElement();
			}
			return result;
		}

		/// <summary>
		/// Combines the header/footer, margins and page setup, each read by the parsers above, with
		/// the legacyDrawingHF id.
		/// </summary>
		public static ChartPrintSettings ParsePrintSettings(XmlReader reader)
		{
			ChartPrintSettings result = new ChartPrintSettings();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return result;
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.LocalName)
					{
						case "headerFooter":
							result.e = ParseHeaderFooter(reader);
							break;
						case "pageMargins":
							result.f = ParsePageMargins(reader);
							break;
						case "pageSetup":
							result.g = ParsePageSetup(reader);
							break;
						case "legacyDrawingHF":
							// Only the b field of the value returned by ReadIdValue is kept.
							result.h = ReadIdValue(reader).b;
							break;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Top-level reader for a chart part. It reads each child of the root into a ChartDocument,
		/// then links the plot area elements to the chart data. An empty root returns a document
		/// with default content and skips the binding.
		/// </summary>
		public static ChartDocument ParseChartSpace(XmlReader reader)
		{
			ChartDocument result = new ChartDocument();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return result;
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.LocalName)
					{
						case "date1904":
							result.v = ReadBooleanValue(reader);
							break;
						case "lang":
							result.w = ReadStringValueElement(reader);
							break;
						case "roundedCorners":
							result.x = ReadBooleanValue(reader);
							break;
						case "style":
							result.y = ParseChartStyle(reader);
							break;
						case "AlternateContent":
							// AlternateContent is kept as raw markup. ReadOuterXml returns the
							// element and its content as a string and moves the reader past its
							// end tag, so noRead stops the loop from skipping the node that
							// follows.
							result.AlternateContent = reader.ReadOuterXml();
							noRead = true;
							break;
						case "clrMapOvr":
							result.ac = ParseColorMapOverride(reader);
							break;
						case "pivotSource":
							result.PivotSource = ParsePivotSource(reader);
							break;
						case "protection":
							result.ae = ParseProtection(reader);
							break;
						case "chart":
							result.Chart = ParseChart(reader);
							break;
						case "spPr":
							result.ShapeProperties = ReadShapeProperties(reader);
							break;
						case "txPr":
							result.ah = ReadTextBody(reader);
							break;
						case "externalData":
							result.ai = ParseExternalData(reader);
							break;
						case "printSettings":
							result.aj = ParsePrintSettings(reader);
							break;
						case "userShapes":
							result.UserShapes = ParseUserShapes(reader);
							break;
						case "extLst":
							result.ExtensionList = ReadExtensionListWithFlag(reader);
							break;
						case "chartData":
							// chartData and fmtOvrs are read by ChartDataHelper rather than by
							// readers in this class.
							result.ChartData = ChartDataHelper.ReadChartData(reader);
							break;
						case "fmtOvrs":
							result.FormatOverrides = ChartDataHelper.ReadFormatOverrides(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
					break;
			}

			// Binding waits until the loop has finished so that plotArea and chartData have both
			// been read, whichever comes first in the document. It runs only when
			// AnchorHelper.IsValid accepts the plot area.
			if (AnchorHelper.IsValid(result.Chart.PlotArea))
				ChartDataHelper.BindChartData(result.Chart.PlotArea.Region.Elements, result.ChartData.Items);
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Collects each ext child, in order, through ParseChartExtension. A dumy child is read as
		/// boolean text.
		/// </summary>
		public static ChartExtensionList ParseChartExtensionList(XmlReader reader)
		{
			ChartExtensionList result = new ChartExtensionList();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return result;
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.LocalName)
					{
						case "ext":
							result.c.Add(ParseChartExtension(reader));
							break;
						case "dumy":
							// ReadElementContentAsBoolean consumes the element and accepts only
							// true, false, 1 or 0. noRead is set just as for text children.
							result.d = reader.ReadElementContentAsBoolean();
							noRead = true;
							break;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Reads one chart extension: its uri attribute, then the layout, data label field table
		/// and show-range flag from its children. The uri is only stored; it does not decide which
		/// children are read.
		/// </summary>
		public static ChartExtensionModel ParseChartExtension(XmlReader reader)
		{
			ChartExtensionModel result = new ChartExtensionModel();
			if (!reader.IsEmptyElement || reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					if (reader.LocalName == "uri")
						result.h = reader.ReadContentAsString();
				}
				reader.MoveToElement();
			}
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.LocalName)
					{
						case "layout":
							result.e = ReadChartLayout(reader);
							break;
						case "dlblFieldTable":
							result.f = ReadDataLabelFieldTable(reader);
							break;
						case "showDataLabelsRange":
							result.g = ReadBooleanValue(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Walks the list the same way as ParseChartExtensionList, but each ext is parsed as a data
		/// labels extension.
		/// </summary>
		public static DataLabelExtensionListModel ParseSeriesExtensionList(XmlReader reader)
		{
			DataLabelExtensionListModel result = new DataLabelExtensionListModel();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return result;
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.LocalName)
					{
						case "ext":
							result.c.Add(ParseDataLabelsExtension(reader));
							break;
						case "dumy":
							result.d = reader.ReadElementContentAsBoolean();
							noRead = true;
							break;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Reads a data labels extension: the uri attribute, then layout, leader line visibility
		/// and format, the data label range flag and shape properties. Note that showLeaderLines
		/// fills i and showDataLabelsRange fills h.
		/// </summary>
		public static DataLabelExtensionModel ParseDataLabelsExtension(XmlReader reader)
		{
			DataLabelExtensionModel result = new DataLabelExtensionModel();
			if (!reader.IsEmptyElement || reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					if (reader.LocalName == "uri")
						result.l = reader.ReadContentAsString();
				}
				reader.MoveToElement();
			}
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.LocalName)
					{
						case "layout":
							result.g = ReadChartLayout(reader);
							break;
						case "showLeaderLines":
							result.i = ReadBooleanValue(reader);
							break;
						case "showDataLabelsRange":
							result.h = ReadBooleanValue(reader);
							break;
						case "spPr":
							result.k = ReadShapeProperties(reader);
							break;
						case "leaderLines":
							// The leaderLines content is read with ReadSeriesFormat and stored in
							// j.
							result.j = ReadSeriesFormat(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Reads the id attribute and, from a child element also named userShapes, the drawing
		/// anchors. The outer and inner elements share a local name, but the loop only sees nodes
		/// below the outer element, so the case matches the inner one.
		/// </summary>
		public static UserShapes ParseUserShapes(XmlReader reader)
		{
			UserShapes result = new UserShapes();
			if (!reader.IsEmptyElement || reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					if (reader.LocalName == "id")
						result.d = reader.ReadContentAsString();
				}
				reader.MoveToElement();
			}
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == "userShapes")
						result.c = ReadDrawingAnchors(reader);
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Wraps a single spPr child; a repeated spPr replaces the earlier one.
		/// </summary>
		public static ShapePropertiesHolder ParseShapePropertiesHolder(XmlReader reader)
		{
			ShapePropertiesHolder result = new ShapePropertiesHolder();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return result;
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == "spPr")
						result.b = ReadShapeProperties(reader);
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Reads twelve attributes, each naming a ColorSchemeValue for one slot: bg1, tx1, bg2,
		/// tx2, accent1 to accent6, hlink and folHlink. An optional extLst child follows.
		/// Enum.Parse is case-sensitive, so a value whose casing differs from the member name
		/// throws.
		/// </summary>
		public static ColorMapOverride ParseColorMapOverride(XmlReader reader)
		{
			ColorMapOverride result = new ColorMapOverride();
			if (!reader.IsEmptyElement || reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					switch (reader.LocalName)
					{
						case "bg1":
							result.Background1 = (ColorSchemeValue)Enum.Parse(typeof(ColorSchemeValue), reader.ReadContentAsString());
							break;
						case "tx1":
							result.Text1 = (ColorSchemeValue)Enum.Parse(typeof(ColorSchemeValue), reader.ReadContentAsString());
							break;
						case "bg2":
							result.Background2 = (ColorSchemeValue)Enum.Parse(typeof(ColorSchemeValue), reader.ReadContentAsString());
							break;
						case "tx2":
							result.Text2 = (ColorSchemeValue)Enum.Parse(typeof(ColorSchemeValue), reader.ReadContentAsString());
							break;
						case "accent1":
							result.Accent1 = (ColorSchemeValue)Enum.Parse(typeof(ColorSchemeValue), reader.ReadContentAsString());
							break;
						case "accent2":
							result.Accent2 = (ColorSchemeValue)Enum.Parse(typeof(ColorSchemeValue), reader.ReadContentAsString());
							break;
						case "accent3":
							result.Accent3 = (ColorSchemeValue)Enum.Parse(typeof(ColorSchemeValue), reader.ReadContentAsString());
							break;
						case "accent4":
							result.Accent4 = (ColorSchemeValue)Enum.Parse(typeof(ColorSchemeValue), reader.ReadContentAsString());
							break;
						case "accent5":
							result.Accent5 = (ColorSchemeValue)Enum.Parse(typeof(ColorSchemeValue), reader.ReadContentAsString());
							break;
						case "accent6":
							result.Accent6 = (ColorSchemeValue)Enum.Parse(typeof(ColorSchemeValue), reader.ReadContentAsString());
							break;
						case "hlink":
							result.Hyperlink = (ColorSchemeValue)Enum.Parse(typeof(ColorSchemeValue), reader.ReadContentAsString());
							break;
						case "folHlink":
							result.FollowedHyperlink = (ColorSchemeValue)Enum.Parse(typeof(ColorSchemeValue), reader.ReadContentAsString());
							break;
					}
				}
				reader.MoveToElement();
			}
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					// This extLst goes through ReadExtensionList, not the
					// ReadExtensionListWithFlag used elsewhere in this class.
					if (reader.LocalName == "extLst")
						result.ExtensionList = ReadExtensionList(reader);
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Reads the text of an sqref child into Sqref. With several sqref children the last one
		/// wins; with none, Sqref keeps its default.
		/// </summary>
		public static ConditionalFormatRange ParseConditionalFormatRange(XmlReader reader)
		{
			ConditionalFormatRange result = new ConditionalFormatRange();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return result;
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == "sqref")
					{
						result.Sqref = reader.ReadElementContentAsString();
						noRead = true;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Same walk as ParseConditionalFormatRange, but builds a DataValidationRange.
		/// </summary>
		public static DataValidationRange ParseDataValidationRange(XmlReader reader)
		{
			DataValidationRange result = new DataValidationRange();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return result;
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == "sqref")
					{
						result.Sqref = reader.ReadElementContentAsString();
						noRead = true;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}

		/// <summary>
		/// Same walk again, for an IgnoredErrorRange; the three range parsers differ only in the
		/// type they build.
		/// </summary>
		public static IgnoredErrorRange ParseIgnoredErrorRange(XmlReader reader)
		{
			IgnoredErrorRange result = new IgnoredErrorRange();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return result;
			if (reader.IsEmptyElement)
				return result;
			int depth = reader.Depth;
			bool noRead = false;
			while (noRead || reader.Read())
			{
				noRead = false;
				if (reader.Depth <= depth)
					break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == "sqref")
					{
						result.Sqref = reader.ReadElementContentAsString();
						noRead = true;
					}
				}
				if (reader.Depth <= depth)
					break;
			}
			reader.MoveToElement();
			return result;
		}
	}
}
