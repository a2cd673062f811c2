/*
 * Turns DrawingML fill and effect markup, read forward-only from an XmlReader, into model objects.
 * Most methods follow one shape. Each creates an empty model and copies the attributes it
 * recognizes onto fields. It then returns the reader to the element and, unless the element is
 * self-closing, reads forward, handing each recognized child element to the matching Read method.
 * The reader's position is the state they share: a nested reader is entered on a child's start tag
 * and leaves the reader on that child's end tag, or on its start tag if it reads only attributes,
 * and the caller's loop resumes from there. ReadEffectContainer recurses through "cont" children,
 * directly and through ReadAlphaModulateContainer and ReadBlendEffect.
 */
using System;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
	internal partial class ChartXmlReader
	{
		/// <summary>
		/// Reads attributes only, so the reader must be on the element's start tag. "hue" must be
		/// integer text, or ReadContentAsInt throws. For "amt" only field b of
		/// ReadPercentageValue's result is kept. Attributes match on local name alone, so any
		/// prefix is ignored. The reader is not moved into child content, so the caller's loop
		/// continues from this start tag.
		/// </summary>
		public static HueSaturation ReadTintEffect(XmlReader xmlReader)
		{
			HueSaturation tintEffect = new HueSaturation();
			// A bare tag such as <tint/> has nothing to read, so the model keeps its default field
			// values.
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return tintEffect;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				switch (xmlReader.LocalName)
				{
				case "hue":
					tintEffect.c = xmlReader.ReadContentAsInt();
					break;
				case "amt":
					tintEffect.d = ReadPercentageValue(xmlReader).b;
					break;
				}
			}
			// Attribute iteration leaves the reader on an attribute node, one level deeper than
			// its element. MoveToElement puts it back so the caller's next Read and depth checks
			// start from the element itself.
			xmlReader.MoveToElement();
			return tintEffect;
		}

		/// <summary>
		/// Also attribute-only. "sx" and "sy" keep field b of the percentage value. "kx" and "ky"
		/// are read as 32-bit integers, while "tx" and "ty" are read as 64-bit integers, so offsets
		/// beyond the Int32 range are accepted. Text that does not parse as an integer of the right
		/// size throws.
		/// </summary>
		public static Transform2D2 ReadTransform2D2(XmlReader xmlReader)
		{
			Transform2D2 transform = new Transform2D2();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return transform;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				switch (xmlReader.LocalName)
				{
				case "sx":
					transform.b = ReadPercentageValue(xmlReader).b;
					break;
				case "sy":
					transform.c = ReadPercentageValue(xmlReader).b;
					break;
				case "kx":
					transform.d = xmlReader.ReadContentAsInt();
					break;
				case "ky":
					transform.e = xmlReader.ReadContentAsInt();
					break;
				case "tx":
					transform.f = xmlReader.ReadContentAsLong();
					break;
				case "ty":
					transform.g = xmlReader.ReadContentAsLong();
					break;
				}
			}
			xmlReader.MoveToElement();
			return transform;
		}

		/// <summary>
		/// Returns a new object without reading or moving the reader. The caller records the
		/// element's presence by assigning the result, and its own loop then reads past this
		/// element's nodes.
		/// </summary>
		public static AxisLineFormat ReadNoFill(XmlReader xmlReader)
		{
			AxisLineFormat result = new AxisLineFormat();
			return result;
		}

		/// <summary>
		/// Ignores the element's attributes and reads up to six kinds of color child, each into its
		/// own field. If several kinds appear, all are set. A repeated kind overwrites the earlier
		/// value.
		/// </summary>
		public static ColorReference ReadSolidFill(XmlReader xmlReader)
		{
			ColorReference colorReference = new ColorReference();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return colorReference;
			}
			// This check covers a self-closing tag that has attributes, which the first check lets
			// through. A self-closing element has no end tag, so the loop's first Read would land
			// on the next sibling at the same depth and break there. The caller's next Read would
			// then step over that sibling and lose it.
			if (xmlReader.IsEmptyElement)
			{
				return colorReference;
			}
			// The element's own depth marks its boundary. For example, solidFill at depth 3 has
			// srgbClr at depth 4, and reaching </solidFill> at depth 3 ends the loop.
			int depth = xmlReader.Depth;
			bool flag = false;
			// The flag lets a case that has already advanced the reader, through
			// ReadElementContentAs*, skip the next Read so the node it landed on is not passed
			// over. No case here sets it, so every pass calls Read.
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				// Only element nodes are dispatched; text, whitespace and end tags are stepped
				// over. An unrecognized element is not skipped as a subtree. The loop walks into
				// it, so a nested element whose local name matches a case is read as though it
				// were a direct child.
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.LocalName)
					{
					case "scrgbClr":
						colorReference.afp = ReadRgbColor(xmlReader);
						break;
					case "srgbClr":
						colorReference.afq = ReadExtendedColor(xmlReader);
						break;
					case "hslClr":
						colorReference.afr = ReadHslColor(xmlReader);
						break;
					case "sysClr":
						colorReference.afs = ReadSystemColor(xmlReader);
						break;
					case "schemeClr":
						colorReference.aft = ReadPresetColor(xmlReader);
						break;
					case "prstClr":
						colorReference.afu = ReadColorTransform2(xmlReader);
						break;
					}
				}
				// This ends the loop without another Read when a case has left the reader at this
				// element's end tag or above.
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			// The reader is left on this element's end tag, which is where the caller's loop
			// expects to resume.
			xmlReader.MoveToElement();
			return colorReference;
		}

		/// <summary>
		/// Attribute-only. "ang" must be integer text. "scaled" accepts the XML Schema boolean
		/// forms "true", "false", "1" and "0"; other text throws.
		/// </summary>
		public static LinearGradient ReadLinearGradient(XmlReader xmlReader)
		{
			LinearGradient linearGradient = new LinearGradient();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return linearGradient;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				switch (xmlReader.LocalName)
				{
				case "ang":
					linearGradient.e = xmlReader.ReadContentAsInt();
					break;
				case "scaled":
					linearGradient.g = xmlReader.ReadContentAsBoolean();
					break;
				}
			}
			xmlReader.MoveToElement();
			return linearGradient;
		}

		/// <summary>
		/// "path" is converted with Enum.Parse, which matches member names case-sensitively and
		/// throws ArgumentException for text that matches none. The only child read is
		/// "fillToRect", through ReadRectangle.
		/// </summary>
		public static GradientPath ReadGradientPath(XmlReader xmlReader)
		{
			GradientPath gradientPath = new GradientPath();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return gradientPath;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				if (xmlReader.LocalName == "path")
				{
					gradientPath.e = (GradientPathType)Enum.Parse(typeof(GradientPathType), xmlReader.ReadContentAsString());
				}
			}
			xmlReader.MoveToElement();
			if (xmlReader.IsEmptyElement)
			{
				return gradientPath;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "fillToRect")
				{
					gradientPath.d = ReadRectangle(xmlReader);
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return gradientPath;
		}

		/// <summary>
		/// Accepts two forms. With a percent sign, the number is parsed in invariant culture and
		/// scaled so that 100% becomes 100000. For example, "50%" gives 50000, "12.5%" gives 12500,
		/// and "33.3333%" gives 33333.3, truncated toward zero to 33333. Without a percent sign,
		/// the text goes to Convert.ToInt32 unchanged in the current culture, so "25000" stays
		/// 25000. A null value throws at Contains, and non-numeric text throws FormatException.
		/// </summary>
		public static int ParsePercentage(string value)
		{
			if (value.Contains("%"))
			{
				return (int)(Convert.ToDouble(value.Replace("%", ""), System.Globalization.CultureInfo.InvariantCulture) / 100.0 * 100000.0);
			}
			return Convert.ToInt32(value);
		}

		/// <summary>
		/// "pos" is stored as the whole percentage value, not only its field b. A stop takes the
		/// same six color child kinds as ReadSolidFill, stored on the stop itself.
		/// </summary>
		public static GradientStopModel ReadGradientStop(XmlReader xmlReader)
		{
			GradientStopModel gradientStop = new GradientStopModel();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return gradientStop;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				if (xmlReader.LocalName == "pos")
				{
					gradientStop.a = ReadPercentageValue(xmlReader);
				}
			}
			xmlReader.MoveToElement();
			if (xmlReader.IsEmptyElement)
			{
				return gradientStop;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.LocalName)
					{
					case "scrgbClr":
						gradientStop.afp = ReadRgbColor(xmlReader);
						break;
					case "srgbClr":
						gradientStop.afq = ReadExtendedColor(xmlReader);
						break;
					case "hslClr":
						gradientStop.afr = ReadHslColor(xmlReader);
						break;
					case "sysClr":
						gradientStop.afs = ReadSystemColor(xmlReader);
						break;
					case "schemeClr":
						gradientStop.aft = ReadPresetColor(xmlReader);
						break;
					case "prstClr":
						gradientStop.afu = ReadColorTransform2(xmlReader);
						break;
					}
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return gradientStop;
		}

		/// <summary>
		/// "gs" children are appended in document order, so every stop is kept, including
		/// duplicates. All other fields in this file are overwritten instead.
		/// </summary>
		public static GradientStopList ReadGradientStopList(XmlReader xmlReader)
		{
			GradientStopList stopList = new GradientStopList();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return stopList;
			}
			if (xmlReader.IsEmptyElement)
			{
				return stopList;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.LocalName)
					{
					case "gs":
						stopList.c.Add(ReadGradientStop(xmlReader));
						break;
					case "dumy":
						// ReadElementContentAsBoolean consumes the whole child and leaves the
						// reader on the node after it. Setting the flag stops the loop's Read from
						// moving off that node. For example, in <dumy>1</dumy><gs/>, the reader
						// lands on <gs/>, and an extra Read would skip that stop.
						stopList.d = xmlReader.ReadElementContentAsBoolean();
						flag = true;
						break;
					}
				}
				// If the boolean child was the last one, the reader now sits on the list's end
				// tag, and the loop ends here.
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return stopList;
		}

		/// <summary>
		/// "flip" must exactly match a FlipMode member name, and "rotWithShape" must be an XML
		/// boolean. The "lin" reader reads attributes only and leaves the reader on that start tag.
		/// Any content inside "lin" is then walked by this loop.
		/// </summary>
		public static GradientFillProperties ReadGradientFill(XmlReader xmlReader)
		{
			GradientFillProperties gradientFill = new GradientFillProperties();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return gradientFill;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				switch (xmlReader.LocalName)
				{
				case "flip":
					gradientFill.e = (FlipMode)Enum.Parse(typeof(FlipMode), xmlReader.ReadContentAsString());
					break;
				case "rotWithShape":
					gradientFill.g = xmlReader.ReadContentAsBoolean();
					break;
				}
			}
			xmlReader.MoveToElement();
			if (xmlReader.IsEmptyElement)
			{
				return gradientFill;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.LocalName)
					{
					case "gsLst":
						gradientFill.a = ReadGradientStopList(xmlReader);
						break;
					case "lin":
						gradientFill.b = ReadLinearGradient(xmlReader);
						break;
					case "path":
						gradientFill.c = ReadGradientPath(xmlReader);
						break;
					case "tileRect":
						gradientFill.d = ReadRectangle(xmlReader);
						break;
					}
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return gradientFill;
		}

		/// <summary>
		/// Attribute-only. "tx" and "ty" are 64-bit integers. "sx" and "sy" keep the whole
		/// percentage value, unlike ReadTransform2D2, which keeps only field b. "flip" and "algn"
		/// must exactly match member names of their enums, or Enum.Parse throws.
		/// </summary>
		public static TileFill ReadTileFill(XmlReader xmlReader)
		{
			TileFill tileFill = new TileFill();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return tileFill;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				switch (xmlReader.LocalName)
				{
				case "tx":
					tileFill.m = xmlReader.ReadContentAsLong();
					break;
				case "ty":
					tileFill.o = xmlReader.ReadContentAsLong();
					break;
				case "sx":
					tileFill.q = ReadPercentageValue(xmlReader);
					break;
				case "sy":
					tileFill.s = ReadPercentageValue(xmlReader);
					break;
				case "flip":
					tileFill.u = (FlipMode)Enum.Parse(typeof(FlipMode), xmlReader.ReadContentAsString());
					break;
				case "algn":
					tileFill.w = (RectAlignment)Enum.Parse(typeof(RectAlignment), xmlReader.ReadContentAsString());
					break;
				}
			}
			xmlReader.MoveToElement();
			return tileFill;
		}

		/// <summary>
		/// Attributes are ignored, and only a "fillRect" child is read, through ReadRectangle.
		/// </summary>
		public static StretchFill ReadStretchFill(XmlReader xmlReader)
		{
			StretchFill stretchFill = new StretchFill();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return stretchFill;
			}
			if (xmlReader.IsEmptyElement)
			{
				return stretchFill;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "fillRect")
				{
					stretchFill.b = ReadRectangle(xmlReader);
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return stretchFill;
		}

		/// <summary>
		/// "embed" and "link" are stored as raw strings. "cstate" must match a CompressionState
		/// member name. Child names shared with ReadEffectContainer go to the same reader methods,
		/// so a change to one of those readers affects both hubs.
		/// </summary>
		public static BlipProperties ReadBlipProperties(XmlReader xmlReader)
		{
			BlipProperties blipProperties = new BlipProperties();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return blipProperties;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				switch (xmlReader.LocalName)
				{
				case "embed":
					blipProperties.ap = xmlReader.ReadContentAsString();
					break;
				case "link":
					blipProperties.aq = xmlReader.ReadContentAsString();
					break;
				case "cstate":
					blipProperties.ar = (CompressionState)Enum.Parse(typeof(CompressionState), xmlReader.ReadContentAsString());
					break;
				}
			}
			xmlReader.MoveToElement();
			if (xmlReader.IsEmptyElement)
			{
				return blipProperties;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.LocalName)
					{
					case "alphaBiLevel":
						blipProperties.w = ReadBiLevelEffect(xmlReader);
						break;
					case "alphaCeiling":
						blipProperties.x = ReadPlaceholderEffect(xmlReader);
						break;
					case "alphaFloor":
						blipProperties.y = ReadPlaceholderFill(xmlReader);
						break;
					case "alphaInv":
						blipProperties.z = ReadColorChoice3(xmlReader);
						break;
					case "alphaMod":
						blipProperties.aa = ReadAlphaModulateContainer(xmlReader);
						break;
					case "alphaModFix":
						blipProperties.ab = ReadAmount(xmlReader);
						break;
					case "alphaRepl":
						blipProperties.ac = ReadAlphaValue(xmlReader);
						break;
					case "biLevel":
						blipProperties.ad = ReadThresholdEffect(xmlReader);
						break;
					case "blur":
						blipProperties.ae = ReadGrowEffect(xmlReader);
						break;
					case "clrChange":
						blipProperties.af = ReadColorReplace(xmlReader);
						break;
					case "clrRepl":
						blipProperties.ag = ReadColorChoiceDefault(xmlReader);
						break;
					case "duotone":
						blipProperties.ah = ReadColorSequence(xmlReader);
						break;
					case "fillOverlay":
						blipProperties.ai = ReadFillOverlay(xmlReader);
						break;
					case "grayscl":
						blipProperties.aj = ReadPlaceholderColor(xmlReader);
						break;
					case "hsl":
						blipProperties.ak = ReadHslModifier(xmlReader);
						break;
					case "lum":
						blipProperties.al = ReadLuminanceEffect(xmlReader);
						break;
					case "tint":
						blipProperties.am = ReadTintEffect(xmlReader);
						break;
					case "blipBlob":
						blipProperties.an = ReadBlipBlob(xmlReader);
						break;
					case "extLst":
						blipProperties.ao = ReadExtensionList(xmlReader);
						break;
					}
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return blipProperties;
		}

		/// <summary>
		/// "type" must match a BlipBlobType member name. The blob's text is stored as the UTF-8
		/// bytes of its characters, not decoded.
		/// </summary>
		public static BlipBlob ReadBlipBlob(XmlReader xmlReader)
		{
			BlipBlob blipBlob = new BlipBlob();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return blipBlob;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				if (xmlReader.LocalName == "type")
				{
					blipBlob.d = (BlipBlobType)Enum.Parse(typeof(BlipBlobType), xmlReader.ReadContentAsString());
				}
			}
			xmlReader.MoveToElement();
			if (xmlReader.IsEmptyElement)
			{
				return blipBlob;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "blob")
				{
					blipBlob.c = System.Text.Encoding.UTF8.GetBytes(xmlReader.ReadElementContentAsString());
					// ReadElementContentAsString has already moved the reader past </blob>. The
					// flag keeps the next pass from reading past the node it landed on.
					flag = true;
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return blipBlob;
		}

		/// <summary>
		/// "dpi" goes through uint.Parse in the current culture. Negative, non-numeric or
		/// out-of-range text throws. The children cover the image properties, source rectangle, and
		/// tile or stretch mode, each in its own field.
		/// </summary>
		public static BlipFill ReadBlipFill(XmlReader xmlReader)
		{
			BlipFill blipFill = new BlipFill();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return blipFill;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				switch (xmlReader.LocalName)
				{
				case "dpi":
					blipFill.e = uint.Parse(xmlReader.ReadContentAsString());
					break;
				case "rotWithShape":
					blipFill.g = xmlReader.ReadContentAsBoolean();
					break;
				}
			}
			xmlReader.MoveToElement();
			if (xmlReader.IsEmptyElement)
			{
				return blipFill;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.LocalName)
					{
					case "blip":
						blipFill.a = ReadBlipProperties(xmlReader);
						break;
					case "srcRect":
						blipFill.b = ReadRectangle(xmlReader);
						break;
					case "tile":
						blipFill.c = ReadTileFill(xmlReader);
						break;
					case "stretch":
						blipFill.d = ReadStretchFill(xmlReader);
						break;
					}
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return blipFill;
		}

		/// <summary>
		/// The "prst" attribute must match a PresetGeometry member name. "fgClr" and "bgClr" use
		/// the same ReadColorChoice reader but fill separate fields, a and b.
		/// </summary>
		public static GradientFillModel ReadPatternFill(XmlReader xmlReader)
		{
			GradientFillModel patternFill = new GradientFillModel();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return patternFill;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				if (xmlReader.LocalName == "prst")
				{
					patternFill.c = (PresetGeometry)Enum.Parse(typeof(PresetGeometry), xmlReader.ReadContentAsString());
				}
			}
			xmlReader.MoveToElement();
			if (xmlReader.IsEmptyElement)
			{
				return patternFill;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.LocalName)
					{
					case "fgClr":
						patternFill.a = ReadColorChoice(xmlReader);
						break;
					case "bgClr":
						patternFill.b = ReadColorChoice(xmlReader);
						break;
					}
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return patternFill;
		}

		/// <summary>
		/// Like ReadNoFill, this neither reads nor moves the reader. Assigning the result is what
		/// records the element.
		/// </summary>
		public static GroupFill ReadGroupFill(XmlReader xmlReader)
		{
			GroupFill result = new GroupFill();
			return result;
		}

		/// <summary>
		/// Each fill kind has its own field, so a parent holding several kinds gets all of them
		/// set. A repeated kind keeps the last one read.
		/// </summary>
		public static Drawing.FillProperties ReadFillProperties(XmlReader xmlReader)
		{
			Drawing.FillProperties fillProperties = new Drawing.FillProperties();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return fillProperties;
			}
			if (xmlReader.IsEmptyElement)
			{
				return fillProperties;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.LocalName)
					{
					case "noFill":
						fillProperties.g = ReadNoFill(xmlReader);
						break;
					case "solidFill":
						fillProperties.h = ReadSolidFill(xmlReader);
						break;
					case "gradFill":
						fillProperties.i = ReadGradientFill(xmlReader);
						break;
					case "blipFill":
						fillProperties.j = ReadBlipFill(xmlReader);
						break;
					case "pattFill":
						fillProperties.k = ReadPatternFill(xmlReader);
						break;
					case "grpFill":
						fillProperties.l = ReadGroupFill(xmlReader);
						break;
					}
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return fillProperties;
		}

		/// <summary>
		/// Same dispatch and result type as ReadFillProperties. ReadEffectContainer uses it for its
		/// "fill" child, so keep the two switches in step when adding a fill kind.
		/// </summary>
		public static Drawing.FillProperties ReadFillStyle(XmlReader xmlReader)
		{
			Drawing.FillProperties fillStyle = new Drawing.FillProperties();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return fillStyle;
			}
			if (xmlReader.IsEmptyElement)
			{
				return fillStyle;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.LocalName)
					{
					case "noFill":
						fillStyle.g = ReadNoFill(xmlReader);
						break;
					case "solidFill":
						fillStyle.h = ReadSolidFill(xmlReader);
						break;
					case "gradFill":
						fillStyle.i = ReadGradientFill(xmlReader);
						break;
					case "blipFill":
						fillStyle.j = ReadBlipFill(xmlReader);
						break;
					case "pattFill":
						fillStyle.k = ReadPatternFill(xmlReader);
						break;
					case "grpFill":
						fillStyle.l = ReadGroupFill(xmlReader);
						break;
					}
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return fillStyle;
		}

		/// <summary>
		/// "blend" is kept as raw text rather than parsed to an enum. The fill children use fields
		/// h through m. A "blipFill" child leads back through ReadBlipProperties to this method, so
		/// nesting depth follows the markup.
		/// </summary>
		public static FillOverlay ReadFillOverlay(XmlReader xmlReader)
		{
			FillOverlay fillOverlay = new FillOverlay();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return fillOverlay;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				if (xmlReader.LocalName == "blend")
				{
					fillOverlay.b = xmlReader.ReadContentAsString();
				}
			}
			xmlReader.MoveToElement();
			if (xmlReader.IsEmptyElement)
			{
				return fillOverlay;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.LocalName)
					{
					case "noFill":
						fillOverlay.h = ReadNoFill(xmlReader);
						break;
					case "solidFill":
						fillOverlay.i = ReadSolidFill(xmlReader);
						break;
					case "gradFill":
						fillOverlay.j = ReadGradientFill(xmlReader);
						break;
					case "blipFill":
						fillOverlay.k = ReadBlipFill(xmlReader);
						break;
					case "pattFill":
						fillOverlay.l = ReadPatternFill(xmlReader);
						break;
					case "grpFill":
						fillOverlay.m = ReadGroupFill(xmlReader);
						break;
					}
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return fillOverlay;
		}

		/// <summary>
		/// Only the "ref" attribute is kept, as a string. The element's content is not read.
		/// </summary>
		public static EffectReference ReadEffectReference(XmlReader xmlReader)
		{
			EffectReference effectReference = new EffectReference();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return effectReference;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				if (xmlReader.LocalName == "ref")
				{
					effectReference.b = xmlReader.ReadContentAsString();
				}
			}
			xmlReader.MoveToElement();
			return effectReference;
		}

		/// <summary>
		/// "type" must match an EffectContainerType member name, and "name" is stored as given. A
		/// nested "cont" recurses into this method and lands in field ag. Several nested containers
		/// overwrite one another, leaving the last. Each markup level adds one call to the stack.
		/// </summary>
		public static EffectContainer ReadEffectContainer(XmlReader xmlReader)
		{
			EffectContainer container = new EffectContainer();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return container;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				switch (xmlReader.LocalName)
				{
				case "type":
					container.bk = (EffectContainerType)Enum.Parse(typeof(EffectContainerType), xmlReader.ReadContentAsString());
					break;
				case "name":
					container.bl = xmlReader.ReadContentAsString();
					break;
				}
			}
			xmlReader.MoveToElement();
			if (xmlReader.IsEmptyElement)
			{
				return container;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.LocalName)
					{
					case "cont":
						container.ag = ReadEffectContainer(xmlReader);
						break;
					case "effect":
						container.ah = ReadEffectReference(xmlReader);
						break;
					case "alphaBiLevel":
						container.ai = ReadBiLevelEffect(xmlReader);
						break;
					case "alphaCeiling":
						container.aj = ReadPlaceholderEffect(xmlReader);
						break;
					case "alphaFloor":
						container.ak = ReadPlaceholderFill(xmlReader);
						break;
					case "alphaInv":
						container.al = ReadColorChoice3(xmlReader);
						break;
					case "alphaMod":
						container.am = ReadAlphaModulateContainer(xmlReader);
						break;
					case "alphaModFix":
						container.an = ReadAmount(xmlReader);
						break;
					case "alphaOutset":
						container.ao = ReadRadius(xmlReader);
						break;
					case "alphaRepl":
						container.ap = ReadAlphaValue(xmlReader);
						break;
					case "biLevel":
						container.aq = ReadThresholdEffect(xmlReader);
						break;
					case "blend":
						container.ar = ReadBlendEffect(xmlReader);
						break;
					case "blur":
						container.@as = ReadGrowEffect(xmlReader);
						break;
					case "clrChange":
						container.at = ReadColorReplace(xmlReader);
						break;
					case "clrRepl":
						container.au = ReadColorChoiceDefault(xmlReader);
						break;
					case "duotone":
						container.av = ReadColorSequence(xmlReader);
						break;
					case "fill":
						container.aw = ReadFillStyle(xmlReader);
						break;
					case "fillOverlay":
						container.ax = ReadFillOverlay(xmlReader);
						break;
					case "glow":
						container.ay = ReadGlowColor(xmlReader);
						break;
					case "grayscl":
						container.az = ReadPlaceholderColor(xmlReader);
						break;
					case "hsl":
						container.ba = ReadHslModifier(xmlReader);
						break;
					case "innerShdw":
						container.bb = ReadInnerShadow(xmlReader);
						break;
					case "lum":
						container.bc = ReadLuminanceEffect(xmlReader);
						break;
					case "outerShdw":
						container.bd = ReadOuterShadow(xmlReader);
						break;
					case "prstShdw":
						container.be = ReadPresetShadow(xmlReader);
						break;
					case "reflection":
						container.bf = ReadGradientEffect(xmlReader);
						break;
					case "relOff":
						container.bg = ReadTranslation(xmlReader);
						break;
					case "softEdge":
						container.bh = ReadRoundCorner(xmlReader);
						break;
					case "tint":
						container.bi = ReadTintEffect(xmlReader);
						break;
					case "xfrm":
						container.bj = ReadTransform2D2(xmlReader);
						break;
					}
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return container;
		}

		/// <summary>
		/// Attributes are ignored. The only child read is "cont", which makes this an indirect path
		/// back into ReadEffectContainer.
		/// </summary>
		public static AlphaModulateContainer ReadAlphaModulateContainer(XmlReader xmlReader)
		{
			AlphaModulateContainer alphaModulate = new AlphaModulateContainer();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return alphaModulate;
			}
			if (xmlReader.IsEmptyElement)
			{
				return alphaModulate;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "cont")
				{
					alphaModulate.b = ReadEffectContainer(xmlReader);
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return alphaModulate;
		}

		/// <summary>
		/// "blend" is stored as raw text, and a "cont" child is read through ReadEffectContainer,
		/// so this is another recursive path.
		/// </summary>
		public static BlendEffect ReadBlendEffect(XmlReader xmlReader)
		{
			BlendEffect blendEffect = new BlendEffect();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return blendEffect;
			}
			while (xmlReader.MoveToNextAttribute())
			{
				if (xmlReader.LocalName == "blend")
				{
					blendEffect.b = xmlReader.ReadContentAsString();
				}
			}
			xmlReader.MoveToElement();
			if (xmlReader.IsEmptyElement)
			{
				return blendEffect;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "cont")
				{
					blendEffect.c = ReadEffectContainer(xmlReader);
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return blendEffect;
		}

		/// <summary>
		/// Attributes are ignored, and eight effect kinds are read, each into its own field. These
		/// use the same reader methods as the matching names in ReadEffectContainer, so a change to
		/// one of those readers affects both.
		/// </summary>
		public static EffectList ReadEffectList(XmlReader xmlReader)
		{
			EffectList effectList = new EffectList();
			if (xmlReader.IsEmptyElement && !xmlReader.HasAttributes)
			{
				return effectList;
			}
			if (xmlReader.IsEmptyElement)
			{
				return effectList;
			}
			int depth = xmlReader.Depth;
			bool flag = false;
			while (flag || xmlReader.Read())
			{
				flag = false;
				if (xmlReader.Depth <= depth)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.LocalName)
					{
					case "blur":
						effectList.i = ReadGrowEffect(xmlReader);
						break;
					case "fillOverlay":
						effectList.j = ReadFillOverlay(xmlReader);
						break;
					case "glow":
						effectList.k = ReadGlowColor(xmlReader);
						break;
					case "innerShdw":
						effectList.l = ReadInnerShadow(xmlReader);
						break;
					case "outerShdw":
						effectList.m = ReadOuterShadow(xmlReader);
						break;
					case "prstShdw":
						effectList.n = ReadPresetShadow(xmlReader);
						break;
					case "reflection":
						effectList.o = ReadGradientEffect(xmlReader);
						break;
					case "softEdge":
						effectList.p = ReadRoundCorner(xmlReader);
						break;
					}
				}
				if (xmlReader.Depth <= depth)
				{
					break;
				}
			}
			xmlReader.MoveToElement();
			return effectList;
		}
	}
}
