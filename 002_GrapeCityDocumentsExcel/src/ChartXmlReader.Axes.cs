using System;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// XmlReaderからチャートの要素を読む関数たち。
	/// </summary>	
	internal partial class ChartXmlReader
	{
		public static fkx ReadCrossBetween(System.Xml.XmlReader reader)
		{
			fkx a = new fkx();

			// Returns defaults for a bare empty element. An empty element that carries attributes
			// still falls through, because its data is in the "val" attribute.
			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;


			while(reader.MoveToNextAttribute())
			{
				// Only "val" is read and other attributes are skipped. Enum.Parse is
				// case-sensitive here and throws ArgumentException for a name the enum does not
				// define, so an unknown value stops the whole parse.
				if(reader.LocalName=="val")
					a.b= (CrossBetween)Enum.Parse(typeof(CrossBetween),reader.ReadContentAsString());
			}
			// Returns the reader from the last attribute to the owner element, so the caller's
			// depth and node-type checks see the element again.
			reader.MoveToElement();
			return a;
		}

		public static fkz ReadTickMark(System.Xml.XmlReader reader)
		{
			fkz a = new fkz();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;


			while(reader.MoveToNextAttribute())
			{
				if(reader.LocalName=="val")
					a.b= (TickMark2)Enum.Parse(typeof(TickMark2),reader.ReadContentAsString());
			}
			reader.MoveToElement();
			return a;
		}

		public static flb ReadTickLabelPosition(System.Xml.XmlReader reader)
		{
			flb a = new flb();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;


			while(reader.MoveToNextAttribute())
			{
				if(reader.LocalName=="val")
					a.b= (TickLabelPosition2)Enum.Parse(typeof(TickLabelPosition2),reader.ReadContentAsString());
			}
			reader.MoveToElement();
			return a;
		}

		public static TickSkip ReadTickSkip(System.Xml.XmlReader reader)
		{
			TickSkip a = new TickSkip();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;


			while(reader.MoveToNextAttribute())
			{
				// ushort.Parse throws OverflowException for values outside 0 to 65535, including
				// negatives, and FormatException for non-numeric text.
				if(reader.LocalName=="val")
					a.b= ushort.Parse(reader.ReadContentAsString());
			}
			reader.MoveToElement();
			return a;
		}

		public static fle ReadTimeUnit(System.Xml.XmlReader reader)
		{
			fle a = new fle();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;


			while(reader.MoveToNextAttribute())
			{
				if(reader.LocalName=="val")
					a.b= (TimeUnit2)Enum.Parse(typeof(TimeUnit2),reader.ReadContentAsString());
			}
			reader.MoveToElement();
			return a;
		}

		public static UnitValue ReadUnitValue(System.Xml.XmlReader reader)
		{
			UnitValue a = new UnitValue();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;


			while(reader.MoveToNextAttribute())
			{
				// ReadContentAsDouble uses XML number format rather than the current culture, so
				// "1.5" parses the same everywhere. Malformed text throws.
				if(reader.LocalName=="val")
					a.b= reader.ReadContentAsDouble();
			}
			reader.MoveToElement();
			return a;
		}

		public static flh ReadBuiltInUnit(System.Xml.XmlReader reader)
		{
			flh a = new flh();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;


			while(reader.MoveToNextAttribute())
			{
				if(reader.LocalName=="val")
					a.c= (BuiltInUnit)Enum.Parse(typeof(BuiltInUnit),reader.ReadContentAsString());
			}
			reader.MoveToElement();
			return a;
		}

		public static PictureFormat ReadPictureFormat(System.Xml.XmlReader reader)
		{
			PictureFormat a = new PictureFormat();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;


			while(reader.MoveToNextAttribute())
			{
				if(reader.LocalName=="val")
					a.b= (PictureFormatType)Enum.Parse(typeof(PictureFormatType),reader.ReadContentAsString());
			}
			reader.MoveToElement();
			return a;
		}

		public static PictureStackUnit ReadPictureStackUnit(System.Xml.XmlReader reader)
		{
			PictureStackUnit a = new PictureStackUnit();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;


			while(reader.MoveToNextAttribute())
			{
				if(reader.LocalName=="val")
					a.b= reader.ReadContentAsDouble();
			}
			reader.MoveToElement();
			return a;
		}

		public static PictureOptions ReadPictureOptions(System.Xml.XmlReader reader)
		{
			PictureOptions a = new PictureOptions();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;

			// An empty element with attributes also returns defaults, because this reader takes
			// all its data from child elements and ignores attributes.
			if(reader.IsEmptyElement)
				return a;
			
			// Depth is taken before any Read, so it is the depth of this element's own start tag.
			int depth = reader.Depth;
			bool isrunning=false;
			while(isrunning || reader.Read())
			{
				isrunning=false;
				// The loop ends on the first node at or above the starting depth, which is this
				// element's end tag. The caller then sees the reader on that end tag.
				if(reader.Depth<=depth)
					break;
			
				if (reader.NodeType == XmlNodeType.Element)
				{
				
					switch(reader.LocalName)
					{
					case "applyToFront":
						a.f=ReadBooleanValue(reader);
						break;
					case "applyToSides":
						a.g=ReadBooleanValue(reader);
						break;
					case "applyToEnd":
						a.h=ReadBooleanValue(reader);
						break;
					case "pictureFormat":
						a.i=ReadPictureFormat(reader);
						break;
					case "pictureStackUnit":
						a.j=ReadPictureStackUnit(reader);
						break;
						
					default:
						break;
					}
				}
				// A child reader may leave the reader on this element's end tag or past it.
				// Stopping here keeps the next Read from consuming a sibling of this element.
				if(reader.Depth<=depth)
					break;
			}
			reader.MoveToElement();
			return a;
		}

		public static DispUnitsLabel ReadDispUnitsLabel(System.Xml.XmlReader reader)
		{
			DispUnitsLabel a = new DispUnitsLabel();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;

			if(reader.IsEmptyElement)
				return a;
			
			int depth = reader.Depth;
			bool isrunning=false;
			while(isrunning || reader.Read())
			{
				isrunning=false;
				if(reader.Depth<=depth)
					break;
			
				if (reader.NodeType == XmlNodeType.Element)
				{
				
					switch(reader.LocalName)
					{
					case "layout":
						a.e=ReadChartLayout(reader);
						break;
					case "tx":
						a.f=ReadSeriesText(reader);
						break;
					case "spPr":
						a.g=ReadShapeProperties(reader);
						break;
					case "txPr":
						a.h=ReadTextBody(reader);
						break;
						
					default:
						break;
					}
				}
				if(reader.Depth<=depth)
					break;
			}
			reader.MoveToElement();
			return a;
		}

		public static DisplayUnits ReadDisplayUnits(System.Xml.XmlReader reader)
		{
			DisplayUnits a = new DisplayUnits();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;

			if(reader.IsEmptyElement)
				return a;
			
			int depth = reader.Depth;
			bool isrunning=false;
			while(isrunning || reader.Read())
			{
				isrunning=false;
				if(reader.Depth<=depth)
					break;
			
				if (reader.NodeType == XmlNodeType.Element)
				{
				
					switch(reader.LocalName)
					{
					// custUnit and builtInUnit go to separate fields, and both are kept if both
					// appear. This reader does not make them exclusive.
					case "custUnit":
						a.e=ReadDoubleValue(reader);
						break;
					case "builtInUnit":
						a.f=ReadBuiltInUnit(reader);
						break;
					case "dispUnitsLbl":
						a.g=ReadDispUnitsLabel(reader);
						break;
					case "extLst":
						a.h=ReadExtensionListWithFlag(reader);
						break;
						
					default:
						break;
					}
				}
				if(reader.Depth<=depth)
					break;
			}
			reader.MoveToElement();
			return a;
		}

		public static flp ReadOrientation(System.Xml.XmlReader reader)
		{
			flp a = new flp();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;


			while(reader.MoveToNextAttribute())
			{
				if(reader.LocalName=="val")
					a.b= (AxisOrientation)Enum.Parse(typeof(AxisOrientation),reader.ReadContentAsString());
			}
			reader.MoveToElement();
			return a;
		}

		public static LogBase ReadLogBase(System.Xml.XmlReader reader)
		{
			LogBase a = new LogBase();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;


			while(reader.MoveToNextAttribute())
			{
				// Parsed as a double. This reader does not check its range, so zero, one or a
				// negative base is stored as written.
				if(reader.LocalName=="val")
					a.b= reader.ReadContentAsDouble();
			}
			reader.MoveToElement();
			return a;
		}

		public static Scaling ReadScaling(System.Xml.XmlReader reader)
		{
			Scaling a = new Scaling();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;

			if(reader.IsEmptyElement)
				return a;
			
			int depth = reader.Depth;
			bool isrunning=false;
			while(isrunning || reader.Read())
			{
				isrunning=false;
				if(reader.Depth<=depth)
					break;
			
				if (reader.NodeType == XmlNodeType.Element)
				{
				
					switch(reader.LocalName)
					{
					// Scaling children may come in any order. Absent ones stay at their defaults,
					// so a missing max or min leaves that bound unset.
					case "logBase":
						a.f=ReadLogBase(reader);
						break;
					case "orientation":
						a.g=ReadOrientation(reader);
						break;
					case "max":
						a.h=ReadDoubleValue(reader);
						break;
					case "min":
						a.i=ReadDoubleValue(reader);
						break;
					case "extLst":
						a.j=ReadExtensionListWithFlag(reader);
						break;
						
					default:
						break;
					}
				}
				if(reader.Depth<=depth)
					break;
			}
			reader.MoveToElement();
			return a;
		}

		public static LabelOffset ReadLabelOffset(System.Xml.XmlReader reader)
		{
			LabelOffset a = new LabelOffset();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;


			while(reader.MoveToNextAttribute())
			{
				// Same range rule as tick skip: outside 0 to 65535, or non-numeric, throws rather
				// than clamping.
				if(reader.LocalName=="val")
					a.b= ushort.Parse(reader.ReadContentAsString());
			}
			reader.MoveToElement();
			return a;
		}

		/// <summary>
		/// aがnullなら、既定の線の書式を持つ新しいスタイルを作る。
		/// </summary>
		private static AxisStyle EnsureAxisStyle(AxisStyle a, string pk)
		{
			// An existing style is returned untouched, so defaults only fill in a missing style
			// and never override file settings.
			if (a != null)
				return a;
			a = new AxisStyle();

			AxisStyleSettings sp1 = new AxisStyleSettings();
			// Width, cap, compound type and alignment are the same for every key. Only the colour
			// and the axis line format vary.
			sp1.ad = FormulaDecoder.PointsToEmu(0.5);
			sp1.ae = LineCapType.flat;
			sp1.af = CompoundLineType.sng;
			sp1.ag = PenAlignment.ctr;

			sp1.r = new ColorReference();
			sp1.r.afq = new ExtendedColor();
			// The key match is case-sensitive. A key other than the three listed leaves the colour
			// bytes unset while the other line settings are still applied.
			if (pk == "majorGridlines")
				sp1.r.afq.bj = new byte[] { 137, 137, 137 };
			else if (pk == "minorGridlines")
				sp1.r.afq.bj = new byte[] { 188, 188, 188 };
			else if (pk == "axis")
			{
				// Axes use the same colour bytes as major gridlines. Only the "axis" key also gets
				// an AxisLineFormat, so gridline styles leave that field null.
				sp1.r.afq.bj = new byte[] { 137, 137, 137 };
				a.t = new AxisLineFormat();
			}
			a.y=sp1;
			return a;
		}

		public static CategoryAxis ReadCategoryAxis(System.Xml.XmlReader reader)
		{
			CategoryAxis a = new CategoryAxis();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;

			if(reader.IsEmptyElement)
				return a;
			
			int depth = reader.Depth;
			bool isrunning=false;
			while(isrunning || reader.Read())
			{
				isrunning=false;
				if(reader.Depth<=depth)
					break;
			
				if (reader.NodeType == XmlNodeType.Element)
				{
				
					switch(reader.LocalName)
					{
					case "axId":
						a.v=ReadIntValue(reader);
						break;
					case "scaling":
						a.x=ReadScaling(reader);
						break;
					case "delete":
						a.y=ReadBooleanValue(reader);
						break;
					case "axPos":
						a.z=ReadShape(reader);
						break;
					case "majorGridlines":
						a.aa=ReadSeriesFormat(reader);
						break;
					case "minorGridlines":
						a.ab=ReadSeriesFormat(reader);
						break;
					case "title":
						a.ac=ReadLegend(reader);
						break;
					case "numFmt":
						a.ad=ReadNumberFormat(reader);
						break;
					case "majorTickMark":
						a.ae=ReadTickMark(reader);
						break;
					case "minorTickMark":
						a.af=ReadTickMark(reader);
						break;
					case "tickLblPos":
						a.ag=ReadTickLabelPosition(reader);
						break;
					case "spPr":
						a.ah=ReadShapeProperties(reader);
						break;
					case "txPr":
						a.ai=ReadTextBody(reader);
						break;
					case "crossAx":
						a.w=ReadIntValue(reader);
						break;
					case "crosses":
						a.aj=ReadDisplayBlanksAs(reader);
						break;
					case "crossesAt":
						a.ak=ReadDoubleValue(reader);
						break;
					case "auto":
						a.a=ReadBooleanValue(reader);
						break;
					case "lblAlgn":
						a.b=ReadTextAlignment(reader);
						break;
					case "lblOffset":
						a.c=ReadLabelOffset(reader);
						break;
					// Label skip and mark skip share one reader and differ only in the target
					// field. Swapping the cases would silently exchange the two settings.
					case "tickLblSkip":
						a.d=ReadTickSkip(reader);
						break;
					case "tickMarkSkip":
						a.e=ReadTickSkip(reader);
						break;
					case "noMultiLvlLbl":
						a.f=ReadBooleanValue(reader);
						break;
					case "extLst":
						a.al=ReadExtensionListWithFlag(reader);
						break;
						
					default:
						break;
					}
				}
				if(reader.Depth<=depth)
					break;
			}
			reader.MoveToElement();
			return a;
		}

		public static DateAxis ReadDateAxis(System.Xml.XmlReader reader)
		{
			DateAxis a = new DateAxis();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;

			if(reader.IsEmptyElement)
				return a;
			
			int depth = reader.Depth;
			bool isrunning=false;
			while(isrunning || reader.Read())
			{
				isrunning=false;
				if(reader.Depth<=depth)
					break;
			
				if (reader.NodeType == XmlNodeType.Element)
				{
				
					switch(reader.LocalName)
					{
					case "axId":
						a.v=ReadIntValue(reader);
						break;
					case "scaling":
						a.x=ReadScaling(reader);
						break;
					case "delete":
						a.y=ReadBooleanValue(reader);
						break;
					case "axPos":
						a.z=ReadShape(reader);
						break;
					case "majorGridlines":
						a.aa=ReadSeriesFormat(reader);
						break;
					case "minorGridlines":
						a.ab=ReadSeriesFormat(reader);
						break;
					case "title":
						a.ac=ReadLegend(reader);
						break;
					case "numFmt":
						a.ad=ReadNumberFormat(reader);
						break;
					case "majorTickMark":
						a.ae=ReadTickMark(reader);
						break;
					case "minorTickMark":
						a.af=ReadTickMark(reader);
						break;
					case "tickLblPos":
						a.ag=ReadTickLabelPosition(reader);
						break;
					case "spPr":
						a.ah=ReadShapeProperties(reader);
						break;
					case "txPr":
						a.ai=ReadTextBody(reader);
						break;
					case "crossAx":
						a.w=ReadIntValue(reader);
						break;
					case "crosses":
						a.aj=ReadDisplayBlanksAs(reader);
						break;
					case "crossesAt":
						a.ak=ReadDoubleValue(reader);
						break;
					case "auto":
						a.a=ReadBooleanValue(reader);
						break;
					case "lblOffset":
						a.b=ReadLabelOffset(reader);
						break;
					// The base, major and minor time units share one reader but go to separate
					// fields, so each must be looked up by its own element name.
					case "baseTimeUnit":
						a.c=ReadTimeUnit(reader);
						break;
					case "majorUnit":
						a.d=ReadUnitValue(reader);
						break;
					case "majorTimeUnit":
						a.e=ReadTimeUnit(reader);
						break;
					case "minorUnit":
						a.f=ReadUnitValue(reader);
						break;
					case "minorTimeUnit":
						a.g=ReadTimeUnit(reader);
						break;
					case "extLst":
						a.al=ReadExtensionListWithFlag(reader);
						break;
						
					default:
						break;
					}
				}
				if(reader.Depth<=depth)
					break;
			}
			reader.MoveToElement();
			return a;
		}

		public static SeriesAxis ReadSeriesAxis(System.Xml.XmlReader reader)
		{
			SeriesAxis a = new SeriesAxis();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;

			if(reader.IsEmptyElement)
				return a;
			
			int depth = reader.Depth;
			bool isrunning=false;
			while(isrunning || reader.Read())
			{
				isrunning=false;
				if(reader.Depth<=depth)
					break;
			
				if (reader.NodeType == XmlNodeType.Element)
				{
				
					switch(reader.LocalName)
					{
					case "axId":
						a.v=ReadIntValue(reader);
						break;
					case "scaling":
						a.x=ReadScaling(reader);
						break;
					case "delete":
						a.y=ReadBooleanValue(reader);
						break;
					case "axPos":
						a.z=ReadShape(reader);
						break;
					case "majorGridlines":
						a.aa=ReadSeriesFormat(reader);
						break;
					case "minorGridlines":
						a.ab=ReadSeriesFormat(reader);
						break;
					case "title":
						a.ac=ReadLegend(reader);
						break;
					case "numFmt":
						a.ad=ReadNumberFormat(reader);
						break;
					case "majorTickMark":
						a.ae=ReadTickMark(reader);
						break;
					case "minorTickMark":
						a.af=ReadTickMark(reader);
						break;
					case "tickLblPos":
						a.ag=ReadTickLabelPosition(reader);
						break;
					case "spPr":
						a.ah=ReadShapeProperties(reader);
						break;
					case "txPr":
						a.ai=ReadTextBody(reader);
						break;
					case "crossAx":
						a.w=ReadIntValue(reader);
						break;
					case "crosses":
						a.aj=ReadDisplayBlanksAs(reader);
						break;
					case "crossesAt":
						a.ak=ReadDoubleValue(reader);
						break;
					// The series axis reads the same skip pair as the category axis, but into
					// fields a and b rather than d and e.
					case "tickLblSkip":
						a.a=ReadTickSkip(reader);
						break;
					case "tickMarkSkip":
						a.b=ReadTickSkip(reader);
						break;
					case "extLst":
						a.al=ReadExtensionListWithFlag(reader);
						break;
						
					default:
						break;
					}
				}
				if(reader.Depth<=depth)
					break;
			}
			reader.MoveToElement();
			return a;
		}

		public static ValueAxis ReadValueAxis(System.Xml.XmlReader reader)
		{
			ValueAxis a = new ValueAxis();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;

			if(reader.IsEmptyElement)
				return a;
			
			int depth = reader.Depth;
			bool isrunning=false;
			while(isrunning || reader.Read())
			{
				isrunning=false;
				if(reader.Depth<=depth)
					break;
			
				if (reader.NodeType == XmlNodeType.Element)
				{
				
					switch(reader.LocalName)
					{
					case "axId":
						a.v=ReadIntValue(reader);
						break;
					case "scaling":
						a.x=ReadScaling(reader);
						break;
					case "delete":
						a.y=ReadBooleanValue(reader);
						break;
					case "axPos":
						a.z=ReadShape(reader);
						break;
					case "majorGridlines":
						a.aa=ReadSeriesFormat(reader);
						break;
					case "minorGridlines":
						a.ab=ReadSeriesFormat(reader);
						break;
					case "title":
						a.ac=ReadLegend(reader);
						break;
					case "numFmt":
						a.ad=ReadNumberFormat(reader);
						break;
					case "majorTickMark":
						a.ae=ReadTickMark(reader);
						break;
					case "minorTickMark":
						a.af=ReadTickMark(reader);
						break;
					case "tickLblPos":
						a.ag=ReadTickLabelPosition(reader);
						break;
					case "spPr":
						a.ah=ReadShapeProperties(reader);
						break;
					case "txPr":
						a.ai=ReadTextBody(reader);
						break;
					case "crossAx":
						a.w=ReadIntValue(reader);
						break;
					case "crosses":
						a.aj=ReadDisplayBlanksAs(reader);
						break;
					case "crossesAt":
						a.ak=ReadDoubleValue(reader);
						break;
					// The value-axis-only children are crossBetween, majorUnit, minorUnit and
					// dispUnits. The shared axis children above fill the same fields as on the
					// other axis types.
					case "crossBetween":
						a.a=ReadCrossBetween(reader);
						break;
					case "majorUnit":
						a.b=ReadUnitValue(reader);
						break;
					case "minorUnit":
						a.c=ReadUnitValue(reader);
						break;
					case "dispUnits":
						a.d=ReadDisplayUnits(reader);
						break;
					case "extLst":
						a.al=ReadExtensionListWithFlag(reader);
						break;
						
					default:
						break;
					}
				}
				if(reader.Depth<=depth)
					break;
			}
			reader.MoveToElement();
			return a;
		}

		public static PlotArea ReadPlotArea(System.Xml.XmlReader reader)
		{
			PlotArea a = new PlotArea();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;

			if(reader.IsEmptyElement)
				return a;
			
			int depth = reader.Depth;
			bool isrunning=false;
			while(isrunning || reader.Read())
			{
				isrunning=false;
				if(reader.Depth<=depth)
					break;
			
				if (reader.NodeType == XmlNodeType.Element)
				{
				
					switch(reader.LocalName)
					{
					case "layout":
						a.h=ReadChartLayout(reader);
						break;
					case "areaChart":
						// Every chart-group element is appended, so a plot area with several
						// groups (for example bar plus line) keeps them all in document order. A
						// repeated single-valued child such as layout or spPr overwrites the
						// earlier one instead.
						a.i.Add((ChartGroup)ReadAreaChart(reader));
						break;
					case "area3DChart":
						a.i.Add((ChartGroup)ReadArea3DChart(reader));
						break;
					case "barChart":
						a.i.Add((ChartGroup)ReadBarChart(reader));
						break;
					case "bar3DChart":
						a.i.Add((ChartGroup)ReadBar3DChart(reader));
						break;
					case "lineChart":
						a.i.Add((ChartGroup)ReadLineChart(reader));
						break;
					case "line3DChart":
						a.i.Add((ChartGroup)ReadLine3DChart(reader));
						break;
					case "stockChart":
						a.i.Add((ChartGroup)ReadStockChart(reader));
						break;
					case "radarChart":
						a.i.Add((ChartGroup)ReadRadarChart(reader));
						break;
					case "scatterChart":
						a.i.Add((ChartGroup)ReadScatterChart(reader));
						break;
					case "pieChart":
						a.i.Add((ChartGroup)ReadPieChart(reader));
						break;
					case "pie3DChart":
						a.i.Add((ChartGroup)ReadPie3DChart(reader));
						break;
					case "doughnutChart":
						a.i.Add((ChartGroup)ReadDoughnutChart(reader));
						break;
					case "ofPieChart":
						a.i.Add((ChartGroup)ReadOfPieChart(reader));
						break;
					case "surfaceChart":
						a.i.Add((ChartGroup)ReadSurfaceChart(reader));
						break;
					case "surface3DChart":
						a.i.Add((ChartGroup)ReadSurface3DChart(reader));
						break;
					case "bubbleChart":
						a.i.Add((ChartGroup)ReadBubbleChart(reader));
						break;
					case "catAx":
						a.aa.Add(ReadCategoryAxis(reader));
						break;
					case "valAx":
						a.aa.Add(ReadValueAxis(reader));
						break;
					case "dateAx":
						a.aa.Add(ReadDateAxis(reader));
						break;
					case "serAx":
						a.aa.Add(ReadSeriesAxis(reader));
						break;
					case "dTable":
						a.af=ReadDataTableSettings(reader);
						break;
					case "spPr":
						a.ag=ReadShapeProperties(reader);
						break;
					case "extLst":
						a.ah=ReadExtensionListWithFlag(reader);
						break;
					case "plotAreaRegion":
						// Names are matched on LocalName only and at any depth below this element.
						// A matching descendant of an unrecognized child is read here as if it
						// were a direct child, and the namespace prefix is never checked.
						a.ai=ChartDataHelper.ReadPlotAreaRegion(reader);
						break;
					case "axis":
						// Elements named "axis" go into the same list as catAx, valAx, dateAx and
						// serAx, so the axis list keeps document order across all five kinds.
						a.aa.Add(ChartDataHelper.ReadAxis(reader));
						break;
						
					default:
						break;
					}
				}
				if(reader.Depth<=depth)
					break;
			}
			reader.MoveToElement();
			return a;
		}

		public static PivotFormat ReadPivotFormat(System.Xml.XmlReader reader)
		{
			PivotFormat a = new PivotFormat();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;

			if(reader.IsEmptyElement)
				return a;
			
			int depth = reader.Depth;
			bool isrunning=false;
			while(isrunning || reader.Read())
			{
				isrunning=false;
				if(reader.Depth<=depth)
					break;
			
				if (reader.NodeType == XmlNodeType.Element)
				{
				
					switch(reader.LocalName)
					{
					// A repeated idx, or any other repeated child, overwrites the earlier value.
					// The last occurrence in the document wins.
					case "idx":
						a.g=ReadUnsignedIntValue(reader);
						break;
					case "spPr":
						a.h=ReadShapeProperties(reader);
						break;
					case "txPr":
						a.i=ReadTextBody(reader);
						break;
					case "marker":
						a.j=ReadMarker(reader);
						break;
					case "dLbl":
						a.k=ReadDataLabel(reader);
						break;
					case "extLst":
						a.l=ReadExtensionListWithFlag(reader);
						break;
						
					default:
						break;
					}
				}
				if(reader.Depth<=depth)
					break;
			}
			reader.MoveToElement();
			return a;
		}

		public static PivotFormats ReadPivotFormats(System.Xml.XmlReader reader)
		{
			PivotFormats a = new PivotFormats();

			if(reader.IsEmptyElement && !reader.HasAttributes)
				return a;

			if(reader.IsEmptyElement)
				return a;
			
			int depth = reader.Depth;
			bool isrunning=false;
			while(isrunning || reader.Read())
			{
				isrunning=false;
				if(reader.Depth<=depth)
					break;
			
				if (reader.NodeType == XmlNodeType.Element)
				{
				
					switch(reader.LocalName)
					{
					case "pivotFmt":
						// Each pivotFmt child is appended in document order. Other children are
						// ignored, and an empty pivotFmts element gives an empty list.
						a.b.Add(ReadPivotFormat(reader));
						break;
						
					default:
						break;
					}
				}
				if(reader.Depth<=depth)
					break;
			}
			reader.MoveToElement();
			return a;
		}


	}
}
