/*
 * Builds in-memory models for chart style entries and for the non-visual properties of drawing
 * objects, such as locks, ids, names, hyperlinks and graphic-frame references, from an XmlReader
 * positioned on an element's start tag. Most readers follow one protocol: read the attributes,
 * call MoveToElement, then step through child elements until the reader returns to the starting
 * depth. Each recognised child is handed to another reader in this class, and that reader is
 * expected to leave the cursor inside the child, so the caller's loop can carry on with the next
 * sibling. Unknown attributes and elements are skipped, and a repeated single-valued child
 * overwrites the earlier one, while color transforms are appended to per-kind lists. Malformed
 * numbers, booleans or enum names are not caught, so the parser's exception reaches the caller.
 */
using System;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
	internal partial class ChartXmlReader
	{
		/// <summary>
		/// Reads a chart style element: the id attribute becomes an unsigned integer, and each
		/// known child goes into its own ShapeStyle slot. dataPointMarkerLayout is the one child
		/// read by ReadBulletStyle into a MarkerLayout. uint.Parse throws on text such as "-1" or
		/// "4294967296", which is above uint.MaxValue. A repeated child replaces the earlier value.
		/// </summary>
		public static ChartStyle ReadChartElement(XmlReader reader)
		{
			ChartStyle element = new ChartStyle();
			// A self-closing tag with no attributes has nothing to read, so the defaults are
			// returned without moving the reader.
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return element;
			}
			// Once MoveToNextAttribute returns false, the reader is left on the last attribute.
			// Attributes other than id are ignored.
			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "id")
				{
					element.Id = uint.Parse(reader.ReadContentAsString());
				}
			}
			// Returns to the element node. Without this, IsEmptyElement and Depth below would
			// describe the attribute, whose depth is one greater than the element's.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return element;
			}
			// Depth of this element's start tag. Any node at this depth or shallower lies outside
			// the element's content, normally its own end tag.
			int depth = reader.Depth;
			while (reader.Read())
			{
				// Stops on this element's end tag, so the caller's next Read moves past it rather
				// than into a sibling's content.
				if (reader.Depth <= depth)
				{
					break;
				}
				// Only element nodes are dispatched. Text, whitespace, comments and child end tags
				// fall through to the depth check and the next Read.
				if (reader.NodeType == XmlNodeType.Element)
				{
					// The loop relies on each child reader leaving the cursor within the child,
					// normally on its end tag or on a self-closing child, so the next Read reaches
					// the following sibling.
					switch (reader.LocalName)
					{
						case "axisTitle":
							element.AxisTitle = ReadShapeStyle(reader);
							break;
						case "categoryAxis":
							element.CategoryAxis = ReadShapeStyle(reader);
							break;
						case "chartArea":
							element.ChartArea = ReadShapeStyle(reader);
							break;
						case "dataLabel":
							element.DataLabel = ReadShapeStyle(reader);
							break;
						case "dataLabelCallout":
							element.DataLabelCallout = ReadShapeStyle(reader);
							break;
						case "dataPoint":
							element.DataPoint = ReadShapeStyle(reader);
							break;
						case "dataPoint3D":
							element.DataPoint3D = ReadShapeStyle(reader);
							break;
						case "dataPointLine":
							element.DataPointLine = ReadShapeStyle(reader);
							break;
						case "dataPointMarker":
							element.DataPointMarker = ReadShapeStyle(reader);
							break;
						case "dataPointMarkerLayout":
							element.DataPointMarkerLayout = ReadBulletStyle(reader);
							break;
						case "dataPointWireframe":
							element.DataPointWireframe = ReadShapeStyle(reader);
							break;
						case "dataTable":
							element.DataTable = ReadShapeStyle(reader);
							break;
						case "downBar":
							element.DownBar = ReadShapeStyle(reader);
							break;
						case "dropLine":
							element.DropLine = ReadShapeStyle(reader);
							break;
						case "errorBar":
							element.ErrorBar = ReadShapeStyle(reader);
							break;
						case "floor":
							element.Floor = ReadShapeStyle(reader);
							break;
						case "gridlineMajor":
							element.GridlineMajor = ReadShapeStyle(reader);
							break;
						case "gridlineMinor":
							element.GridlineMinor = ReadShapeStyle(reader);
							break;
						case "hiLoLine":
							element.HiLoLine = ReadShapeStyle(reader);
							break;
						case "leaderLine":
							element.LeaderLine = ReadShapeStyle(reader);
							break;
						case "legend":
							element.Legend = ReadShapeStyle(reader);
							break;
						case "plotArea":
							element.PlotArea = ReadShapeStyle(reader);
							break;
						case "plotArea3D":
							element.PlotArea3D = ReadShapeStyle(reader);
							break;
						case "seriesAxis":
							element.SeriesAxis = ReadShapeStyle(reader);
							break;
						case "seriesLine":
							element.SeriesLine = ReadShapeStyle(reader);
							break;
						case "title":
							element.Title = ReadShapeStyle(reader);
							break;
						case "trendline":
							element.Trendline = ReadShapeStyle(reader);
							break;
						case "trendlineLabel":
							element.TrendlineLabel = ReadShapeStyle(reader);
							break;
						case "upBar":
							element.UpBar = ReadShapeStyle(reader);
							break;
						case "valueAxis":
							element.ValueAxis = ReadShapeStyle(reader);
							break;
						case "wall":
							element.Wall = ReadShapeStyle(reader);
							break;
						case "extLst":
							element.ExtensionList = ReadExtensionList(reader);
							break;
					}
				}
				// This second check catches a child reader that moved beyond its own element onto
				// this element's end tag. Reading further would leave the element and consume
				// nodes that belong to the caller.
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return element;
		}

		/// <summary>
		/// Reads a color element: the val attribute is assigned to bf as unparsed text, and each
		/// transform child is appended to the list for its kind, so repeats of one kind keep their
		/// document order. Order between different kinds is not kept:
		/// &lt;lumMod/&gt;&lt;lumOff/&gt;&lt;lumMod/&gt; gives two entries in LumModSequence and
		/// one in LumOffSequence, with no record that lumOff came between them.
		/// </summary>
		public static Drawing.ColorValueModel ReadColorTransform(XmlReader reader)
		{
			Drawing.ColorValueModel color = new Drawing.ColorValueModel();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return color;
			}
			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "val")
				{
					color.bf = reader.ReadContentAsString();
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return color;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					// Every case appends rather than assigns, so no transform is lost when a kind
					// repeats. Several kinds share one reader, for example all sat, lum and
					// red/green/blue variants use ReadPercentageTransform, and no values are
					// combined here.
					switch (reader.LocalName)
					{
						case "tint":
							color.TintSequence.Add(ReadFactorTransform(reader));
							break;
						case "shade":
							color.ShadeSequence.Add(ReadFactorTransform(reader));
							break;
						case "comp":
							color.CompSequence.Add(ReadComposeTransform(reader));
							break;
						case "inv":
							color.InvSequence.Add(ReadInverseTransform(reader));
							break;
						case "gray":
							color.GraySequence.Add(ReadGrayscaleTransform(reader));
							break;
						case "alpha":
							color.AlphaSequence.Add(ReadFactorTransform(reader));
							break;
						case "alphaMod":
							color.AlphaModSequence.Add(ReadModulateTransform(reader));
							break;
						case "alphaOff":
							color.AlphaOffSequence.Add(ReadOffsetTransform(reader));
							break;
						case "hue":
							color.HueSequence.Add(ReadHueValue(reader));
							break;
						case "hueMod":
							color.HueModSequence.Add(ReadModulateTransform(reader));
							break;
						case "hueOff":
							color.HueOffSequence.Add(ReadHueOffsetValue(reader));
							break;
						case "sat":
							color.SatSequence.Add(ReadPercentageTransform(reader));
							break;
						case "satMod":
							color.SatModSequence.Add(ReadPercentageTransform(reader));
							break;
						case "satOff":
							color.SatOffSequence.Add(ReadPercentageTransform(reader));
							break;
						case "lum":
							color.LumSequence.Add(ReadPercentageTransform(reader));
							break;
						case "lumMod":
							color.LumModSequence.Add(ReadPercentageTransform(reader));
							break;
						case "lumOff":
							color.LumOffSequence.Add(ReadPercentageTransform(reader));
							break;
						case "red":
							color.RedSequence.Add(ReadPercentageTransform(reader));
							break;
						case "redMod":
							color.RedModSequence.Add(ReadPercentageTransform(reader));
							break;
						case "redOff":
							color.RedOffSequence.Add(ReadPercentageTransform(reader));
							break;
						case "green":
							color.GreenSequence.Add(ReadPercentageTransform(reader));
							break;
						case "greenMod":
							color.GreenModSequence.Add(ReadPercentageTransform(reader));
							break;
						case "greenOff":
							color.GreenOffSequence.Add(ReadPercentageTransform(reader));
							break;
						case "blue":
							color.BlueSequence.Add(ReadPercentageTransform(reader));
							break;
						case "blueMod":
							color.BlueModSequence.Add(ReadPercentageTransform(reader));
							break;
						case "blueOff":
							color.BlueOffSequence.Add(ReadPercentageTransform(reader));
							break;
						case "gamma":
							color.GammaSequence.Add(ReadGammaTransform(reader));
							break;
						case "invGamma":
							color.InvGammaSequence.Add(ReadCustomColorTransform(reader));
							break;
					}
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return color;
		}

		/// <summary>
		/// Reads a style reference: idx is parsed with uint.Parse, which throws on negative or
		/// non-numeric text. Each recognised color child goes into its own field, so several kinds
		/// can be set at once and a repeated kind keeps only the last. styleClr recurses into
		/// ReadColorTransform, which reads that child's transform list.
		/// </summary>
		public static ColorChoice2 ReadColorChoice2(XmlReader reader)
		{
			ColorChoice2 choice = new ColorChoice2();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return choice;
			}
			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "idx")
				{
					choice.Index = uint.Parse(reader.ReadContentAsString());
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return choice;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case "scrgbClr":
							choice.afp = ReadRgbColor(reader);
							break;
						case "srgbClr":
							choice.afq = ReadExtendedColor(reader);
							break;
						case "hslClr":
							choice.afr = ReadHslColor(reader);
							break;
						case "sysClr":
							choice.afs = ReadSystemColor(reader);
							break;
						case "schemeClr":
							choice.aft = ReadPresetColor(reader);
							break;
						case "prstClr":
							choice.afu = ReadColorTransform2(reader);
							break;
						case "styleClr":
							choice.StyleColor = ReadColorTransform(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return choice;
		}

		/// <summary>
		/// Reads only the symbol and size attributes. With no child loop, a non-empty element
		/// leaves the reader on its start tag, and the caller's next Read enters its content.
		/// symbol must match a ChartSymbol name exactly, because this Enum.Parse overload is
		/// case-sensitive and throws ArgumentException otherwise. size must fit a byte: "255"
		/// parses, but "256" throws OverflowException.
		/// </summary>
		public static MarkerLayout ReadBulletStyle(XmlReader reader)
		{
			MarkerLayout style = new MarkerLayout();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return style;
			}
			while (reader.MoveToNextAttribute())
			{
				switch (reader.LocalName)
				{
					case "symbol":
						style.Symbol = (ChartSymbol)Enum.Parse(typeof(ChartSymbol), reader.ReadContentAsString());
						break;
					case "size":
						style.Size = byte.Parse(reader.ReadContentAsString());
						break;
				}
			}
			reader.MoveToElement();
			return style;
		}

		/// <summary>
		/// Reads a shape style. mods is kept as a raw string, and lnRef, fillRef and effectRef go
		/// through ReadColorChoice2. fontRef, spPr, defRPr, bodyPr and extLst have their own
		/// readers. lineWidthScale becomes a nullable double that stays null when the child is
		/// absent.
		/// </summary>
		public static ShapeStyle ReadShapeStyle(XmlReader reader)
		{
			ShapeStyle style = new ShapeStyle();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return style;
			}
			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "mods")
				{
					style.Modifiers = reader.ReadContentAsString();
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return style;
			}
			int depth = reader.Depth;
			// ReadElementContentAsDouble consumes the whole lineWidthScale element and leaves the
			// reader on the node after its end tag. advanced marks that node as already current so
			// Read is skipped; otherwise a sibling right after lineWidthScale would be passed over
			// undispatched.
			bool advanced = false;
			while (advanced || reader.Read())
			{
				advanced = false;
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case "lnRef":
							style.LineReference = ReadColorChoice2(reader);
							break;
						case "lineWidthScale":
							// Throws FormatException when the text is not a valid XML Schema
							// double, for example "1,5".
							style.LineWidthScale = new double?(reader.ReadElementContentAsDouble());
							advanced = true;
							break;
						case "fillRef":
							style.FillReference = ReadColorChoice2(reader);
							break;
						case "effectRef":
							style.EffectReference = ReadColorChoice2(reader);
							break;
						case "fontRef":
							style.FontReference = ReadFontReference(reader);
							break;
						case "spPr":
							style.p = ReadShapeProperties(reader);
							break;
						case "defRPr":
							style.DefaultRunProperties = ReadRunProperties2(reader);
							break;
						case "bodyPr":
							style.BodyProperties = ReadTextBodyProperties(reader);
							break;
						case "extLst":
							style.ExtensionList = ReadExtensionList(reader);
							break;
					}
				}
				// This check matters most after lineWidthScale: if that child is last, the current
				// node is already this element's end tag, and another Read would leave the
				// element.
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return style;
		}

		/// <summary>
		/// Reads a graphicData element. The uri attribute is kept as a raw string. chart, slicer
		/// and timeslicer children are assigned to f, i and j, with a repeat overwriting the
		/// earlier one. The children are read whatever uri holds.
		/// </summary>
		public static GraphicData ReadGraphicDataContent(XmlReader reader)
		{
			GraphicData frame = new GraphicData();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return frame;
			}
			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "uri")
				{
					frame.Uri = reader.ReadContentAsString();
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return frame;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case "chart":
							// ReadChartReference skips any content of chart up to its end tag.
							// Slicer and timeslicer children are read attribute-only and leave the
							// cursor on their start tag.
							frame.f = ReadChartReference(reader);
							break;
						case "slicer":
							frame.i = ReadSlicerReference(reader);
							break;
						case "timeslicer":
							frame.j = ReadTimeSlicerReference(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return frame;
		}

		/// <summary>
		/// Only the name attribute is read, its _xHHHH_ escapes decoded. Content is not
		/// consumed, so a non-empty element leaves the reader on its start tag.
		/// </summary>
		private static SlicerProperties ReadSlicerReference(XmlReader reader)
		{
			SlicerProperties slicer = new SlicerProperties();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return slicer;
			}
			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "name")
				{
					slicer.b = XmlEscaping.UnescapeOoxml(reader.ReadContentAsString());
				}
			}
			reader.MoveToElement();
			return slicer;
		}

		/// <summary>
		/// Mirrors ReadSlicerReference for TimelineProperties: only name is read, it is unescaped
		/// the same way, and the content is left unread.
		/// </summary>
		private static TimelineProperties ReadTimeSlicerReference(XmlReader reader)
		{
			TimelineProperties slicer = new TimelineProperties();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return slicer;
			}
			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "name")
				{
					slicer.b = XmlEscaping.UnescapeOoxml(reader.ReadContentAsString());
				}
			}
			reader.MoveToElement();
			return slicer;
		}

		/// <summary>
		/// Reads connector locks into a ShapeLocks: ten boolean attributes, without the noTextEdit
		/// that ReadShapeLocks adds, plus an optional extLst child. ReadContentAsBoolean accepts
		/// true, false, 1 and 0 and throws FormatException on other text such as "yes". Absent
		/// attributes leave the ShapeLocks defaults untouched.
		/// </summary>
		public static ShapeLocks ReadConnectorShapeLocks(XmlReader reader)
		{
			ShapeLocks locks = new ShapeLocks();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return locks;
			}
			while (reader.MoveToNextAttribute())
			{
				switch (reader.LocalName)
				{
					case "noGrp":
						locks.NoGroup = reader.ReadContentAsBoolean();
						break;
					case "noSelect":
						locks.NoSelect = reader.ReadContentAsBoolean();
						break;
					case "noRot":
						locks.NoRotate = reader.ReadContentAsBoolean();
						break;
					case "noChangeAspect":
						locks.NoChangeAspect = reader.ReadContentAsBoolean();
						break;
					case "noMove":
						locks.NoMove = reader.ReadContentAsBoolean();
						break;
					case "noResize":
						locks.NoResize = reader.ReadContentAsBoolean();
						break;
					case "noEditPoints":
						locks.NoEditPoints = reader.ReadContentAsBoolean();
						break;
					case "noAdjustHandles":
						locks.NoAdjustHandles = reader.ReadContentAsBoolean();
						break;
					case "noChangeArrowheads":
						locks.NoChangeArrowheads = reader.ReadContentAsBoolean();
						break;
					case "noChangeShapeType":
						locks.NoChangeShapeType = reader.ReadContentAsBoolean();
						break;
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return locks;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				// extLst is the only child recognised. Any other child is stepped through node by
				// node and ignored.
				if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "extLst")
				{
					locks.ExtensionList = ReadExtensionList(reader);
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return locks;
		}

		/// <summary>
		/// Takes the same ten attributes as ReadConnectorShapeLocks plus noTextEdit, eleven in all,
		/// into the same ShapeLocks type.
		/// </summary>
		public static ShapeLocks ReadShapeLocks(XmlReader reader)
		{
			ShapeLocks locks = new ShapeLocks();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return locks;
			}
			while (reader.MoveToNextAttribute())
			{
				switch (reader.LocalName)
				{
					case "noGrp":
						locks.NoGroup = reader.ReadContentAsBoolean();
						break;
					case "noSelect":
						locks.NoSelect = reader.ReadContentAsBoolean();
						break;
					case "noRot":
						locks.NoRotate = reader.ReadContentAsBoolean();
						break;
					case "noChangeAspect":
						locks.NoChangeAspect = reader.ReadContentAsBoolean();
						break;
					case "noMove":
						locks.NoMove = reader.ReadContentAsBoolean();
						break;
					case "noResize":
						locks.NoResize = reader.ReadContentAsBoolean();
						break;
					case "noEditPoints":
						locks.NoEditPoints = reader.ReadContentAsBoolean();
						break;
					case "noAdjustHandles":
						locks.NoAdjustHandles = reader.ReadContentAsBoolean();
						break;
					case "noChangeArrowheads":
						locks.NoChangeArrowheads = reader.ReadContentAsBoolean();
						break;
					case "noChangeShapeType":
						locks.NoChangeShapeType = reader.ReadContentAsBoolean();
						break;
					case "noTextEdit":
						locks.NoTextEdit = reader.ReadContentAsBoolean();
						break;
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return locks;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "extLst")
				{
					locks.ExtensionList = ReadExtensionList(reader);
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return locks;
		}

		/// <summary>
		/// Reads picture locks: the ten attributes shared with ReadConnectorShapeLocks plus noCrop,
		/// and an optional extLst child.
		/// </summary>
		public static PictureLocks ReadPictureLocks(XmlReader reader)
		{
			PictureLocks locks = new PictureLocks();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return locks;
			}
			while (reader.MoveToNextAttribute())
			{
				switch (reader.LocalName)
				{
					case "noGrp":
						locks.NoGroup = reader.ReadContentAsBoolean();
						break;
					case "noSelect":
						locks.NoSelect = reader.ReadContentAsBoolean();
						break;
					case "noRot":
						locks.NoRotate = reader.ReadContentAsBoolean();
						break;
					case "noChangeAspect":
						locks.NoChangeAspect = reader.ReadContentAsBoolean();
						break;
					case "noMove":
						locks.NoMove = reader.ReadContentAsBoolean();
						break;
					case "noResize":
						locks.NoResize = reader.ReadContentAsBoolean();
						break;
					case "noEditPoints":
						locks.NoEditPoints = reader.ReadContentAsBoolean();
						break;
					case "noAdjustHandles":
						locks.NoAdjustHandles = reader.ReadContentAsBoolean();
						break;
					case "noChangeArrowheads":
						locks.NoChangeArrowheads = reader.ReadContentAsBoolean();
						break;
					case "noChangeShapeType":
						locks.NoChangeShapeType = reader.ReadContentAsBoolean();
						break;
					case "noCrop":
						locks.NoCrop = reader.ReadContentAsBoolean();
						break;
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return locks;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "extLst")
				{
					locks.ExtensionList = ReadExtensionList(reader);
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return locks;
		}

		/// <summary>
		/// Reads group locks from seven attributes. noUngrp is handled only here, and the
		/// edit-point, adjust-handle, arrowhead and shape-type flags are not read.
		/// </summary>
		public static GroupLocks ReadGroupShapeLocks(XmlReader reader)
		{
			GroupLocks locks = new GroupLocks();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return locks;
			}
			while (reader.MoveToNextAttribute())
			{
				switch (reader.LocalName)
				{
					case "noGrp":
						locks.NoGroup = reader.ReadContentAsBoolean();
						break;
					case "noUngrp":
						locks.NoUngroup = reader.ReadContentAsBoolean();
						break;
					case "noSelect":
						locks.NoSelect = reader.ReadContentAsBoolean();
						break;
					case "noRot":
						locks.NoRotate = reader.ReadContentAsBoolean();
						break;
					case "noChangeAspect":
						locks.NoChangeAspect = reader.ReadContentAsBoolean();
						break;
					case "noMove":
						locks.NoMove = reader.ReadContentAsBoolean();
						break;
					case "noResize":
						locks.NoResize = reader.ReadContentAsBoolean();
						break;
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return locks;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "extLst")
				{
					locks.ExtensionList = ReadExtensionList(reader);
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return locks;
		}

		/// <summary>
		/// Reads graphic-frame locks. noGrp, noDrilldown, noSelect and noChangeAspect are assigned
		/// to i, j, k and l; noMove and noResize go to named properties. noRot is not handled, so
		/// it is ignored like any unknown attribute.
		/// </summary>
		public static GraphicFrameLocks ReadGraphicFrameLocks(XmlReader reader)
		{
			GraphicFrameLocks locks = new GraphicFrameLocks();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return locks;
			}
			while (reader.MoveToNextAttribute())
			{
				switch (reader.LocalName)
				{
					case "noGrp":
						locks.i = reader.ReadContentAsBoolean();
						break;
					case "noDrilldown":
						locks.j = reader.ReadContentAsBoolean();
						break;
					case "noSelect":
						locks.k = reader.ReadContentAsBoolean();
						break;
					case "noChangeAspect":
						locks.l = reader.ReadContentAsBoolean();
						break;
					case "noMove":
						locks.NoMove = reader.ReadContentAsBoolean();
						break;
					case "noResize":
						locks.NoResize = reader.ReadContentAsBoolean();
						break;
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return locks;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "extLst")
				{
					locks.ExtensionList = ReadExtensionList(reader);
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return locks;
		}

		/// <summary>
		/// Reads common non-visual drawing properties. id goes through int.Parse, so "-5" is
		/// accepted, while "5.0" or a value above int.MaxValue throws. name, title and descr are
		/// stored raw, without the _xHHHH_ unescaping applied to slicer names. hlinkClick is
		/// assigned to j and hlinkHover to HyperlinkHover, both through ReadHyperlink.
		/// </summary>
		public static BodyModel ReadDrawingProperties(XmlReader reader)
		{
			BodyModel properties = new BodyModel();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return properties;
			}
			while (reader.MoveToNextAttribute())
			{
				switch (reader.LocalName)
				{
					case "id":
						properties.Id = int.Parse(reader.ReadContentAsString());
						break;
					case "name":
						properties.Name = reader.ReadContentAsString();
						break;
					case "title":
						properties.Title = reader.ReadContentAsString();
						break;
					case "descr":
						properties.Description = reader.ReadContentAsString();
						break;
					case "hidden":
						properties.Hidden = reader.ReadContentAsBoolean();
						break;
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return properties;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case "hlinkClick":
							properties.j = ReadHyperlink(reader);
							break;
						case "hlinkHover":
							properties.HyperlinkHover = ReadHyperlink(reader);
							break;
						case "extLst":
							properties.ExtensionList = ReadExtensionList(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return properties;
		}

		/// <summary>
		/// Reads connector properties without looking at attributes, so the early return tests
		/// IsEmptyElement alone. No MoveToElement is needed before taking the depth, because the
		/// reader never left the element node. stCxn and endCxn both go through ReadShapeIdRef into
		/// separate fields.
		/// </summary>
		public static ConnectorProperties ReadConnectorProperties(XmlReader reader)
		{
			ConnectorProperties properties = new ConnectorProperties();
			if (reader.IsEmptyElement)
			{
				return properties;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case "cxnSpLocks":
							properties.ConnectorShapeLocks = ReadConnectorShapeLocks(reader);
							break;
						case "stCxn":
							properties.StartConnection = ReadShapeIdRef(reader);
							break;
						case "endCxn":
							properties.EndConnection = ReadShapeIdRef(reader);
							break;
						case "extLst":
							properties.ExtensionList = ReadExtensionList(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return properties;
		}

		/// <summary>
		/// Reads txBox as a boolean and an optional spLocks child through ReadShapeLocks, so
		/// noTextEdit is read here, unlike for connector locks.
		/// </summary>
		public static NonVisualShapeProperties ReadNonVisualShapeProperties(XmlReader reader)
		{
			NonVisualShapeProperties properties = new NonVisualShapeProperties();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return properties;
			}
			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "txBox")
				{
					properties.IsTextBox = reader.ReadContentAsBoolean();
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return properties;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case "spLocks":
							properties.ShapeLocks = ReadShapeLocks(reader);
							break;
						case "extLst":
							properties.ExtensionList = ReadExtensionList(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return properties;
		}

		/// <summary>
		/// Reads no attributes, like ReadConnectorProperties. grpSpLocks goes through
		/// ReadGroupShapeLocks and is assigned to c.
		/// </summary>
		public static GroupShapeProperties ReadGroupShapeProperties(XmlReader reader)
		{
			GroupShapeProperties properties = new GroupShapeProperties();
			if (reader.IsEmptyElement)
			{
				return properties;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case "grpSpLocks":
							properties.c = ReadGroupShapeLocks(reader);
							break;
						case "extLst":
							properties.ExtensionList = ReadExtensionList(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return properties;
		}

		/// <summary>
		/// Reads no attributes. graphicFrameLocks is assigned to c, and extLst is assigned to d
		/// rather than to an ExtensionList property as in the other readers here.
		/// </summary>
		public static GraphicFrameProperties ReadGraphicFrameProperties(XmlReader reader)
		{
			GraphicFrameProperties properties = new GraphicFrameProperties();
			if (reader.IsEmptyElement)
			{
				return properties;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case "graphicFrameLocks":
							properties.c = ReadGraphicFrameLocks(reader);
							break;
						case "extLst":
							properties.d = ReadExtensionList(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return properties;
		}

		/// <summary>
		/// Reads a chart reference: only the id attribute, assigned to f as a string, and every
		/// child node is skipped. No second depth check is needed because the reader is never
		/// handed to a child reader. The loop ends on the element's own end tag.
		/// </summary>
		public static fst ReadChartReference(XmlReader reader)
		{
			fst chart = new fst();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return chart;
			}
			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "id")
				{
					chart.f = reader.ReadContentAsString();
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return chart;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return chart;
		}

		/// <summary>
		/// Reads the preferRelativeResize boolean and an optional picLocks child through
		/// ReadPictureLocks, which supplies noCrop.
		/// </summary>
		public static PictureProperties ReadPictureProperties(XmlReader reader)
		{
			PictureProperties properties = new PictureProperties();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return properties;
			}
			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "preferRelativeResize")
				{
					properties.PreferRelativeResize = reader.ReadContentAsBoolean();
				}
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return properties;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case "picLocks":
							properties.PictureLocks = ReadPictureLocks(reader);
							break;
						case "extLst":
							properties.ExtensionList = ReadExtensionList(reader);
							break;
					}
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return properties;
		}

		/// <summary>
		/// Builds a ShapeTextBody from an element with no attributes read. The only recognised
		/// child is graphicData, which ReadGraphicDataContent turns into the value assigned to b,
		/// and a repeated graphicData replaces the earlier one.
		/// </summary>
		public static ShapeTextBody ReadGraphicData(XmlReader reader)
		{
			ShapeTextBody graphic = new ShapeTextBody();
			if (reader.IsEmptyElement)
			{
				return graphic;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				// Other children are passed over node by node, and the depth check below stops at
				// this element's end tag.
				if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "graphicData")
				{
					graphic.b = ReadGraphicDataContent(reader);
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return graphic;
		}
	}
}
