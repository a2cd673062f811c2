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
		public static fkx ReadCrossBetween(System.Xml.XmlReader r)
		{
			fkx a = new fkx();

			// Returns defaults for a bare empty element. An empty element that carries attributes
			// still falls through, because its data is in the "val" attribute.
			if(r.IsEmptyElement && !r.HasAttributes)
				return a;


			while(r.MoveToNextAttribute())
			{
				// Only "val" is read and other attributes are skipped. Enum.Parse is
				// case-sensitive here and throws ArgumentException for a name the enum does not
				// define, so an unknown value stops the whole parse.
				if(r.LocalName=="val")
					a.b= (CrossBetween)Enum.Parse(typeof(CrossBetween),r.ReadContentAsString());
			}
			// Returns the reader from the last attribute to the owner element, so the caller's
			// depth and node-type checks see the element again.
			r.MoveToElement();
			return a;
		}

		public static fkz ReadTickMark(System.Xml.XmlReader r)
		{
			fkz a = new fkz();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;


			while(r.MoveToNextAttribute())
			{
				if(r.LocalName=="val")
					a.b= (TickMark2)Enum.Parse(typeof(TickMark2),r.ReadContentAsString());
			}
			r.MoveToElement();
			return a;
		}

		public static flb ReadTickLabelPosition(System.Xml.XmlReader r)
		{
			flb a = new flb();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;


			while(r.MoveToNextAttribute())
			{
				if(r.LocalName=="val")
					a.b= (TickLabelPosition2)Enum.Parse(typeof(TickLabelPosition2),r.ReadContentAsString());
			}
			r.MoveToElement();
			return a;
		}

		public static TickSkip ReadTickSkip(System.Xml.XmlReader r)
		{
			TickSkip a = new TickSkip();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;


			while(r.MoveToNextAttribute())
			{
				// ushort.Parse throws OverflowException for values outside 0 to 65535, including
				// negatives, and FormatException for non-numeric text.
				if(r.LocalName=="val")
					a.b= ushort.Parse(r.ReadContentAsString());
			}
			r.MoveToElement();
			return a;
		}

		public static fle ReadTimeUnit(System.Xml.XmlReader r)
		{
			fle a = new fle();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;


			while(r.MoveToNextAttribute())
			{
				if(r.LocalName=="val")
					a.b= (TimeUnit2)Enum.Parse(typeof(TimeUnit2),r.ReadContentAsString());
			}
			r.MoveToElement();
			return a;
		}

		public static UnitValue ReadUnitValue(System.Xml.XmlReader r)
		{
			UnitValue a = new UnitValue();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;


			while(r.MoveToNextAttribute())
			{
				// ReadContentAsDouble uses XML number format rather than the current culture, so
				// "1.5" parses the same everywhere. Malformed text throws.
				if(r.LocalName=="val")
					a.b= r.ReadContentAsDouble();
			}
			r.MoveToElement();
			return a;
		}

		public static flh ReadBuiltInUnit(System.Xml.XmlReader r)
		{
			flh a = new flh();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;


			while(r.MoveToNextAttribute())
			{
				if(r.LocalName=="val")
					a.c= (BuiltInUnit)Enum.Parse(typeof(BuiltInUnit),r.ReadContentAsString());
			}
			r.MoveToElement();
			return a;
		}

		public static PictureFormat ReadPictureFormat(System.Xml.XmlReader r)
		{
			PictureFormat a = new PictureFormat();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;


			while(r.MoveToNextAttribute())
			{
				if(r.LocalName=="val")
					a.b= (PictureFormatType)Enum.Parse(typeof(PictureFormatType),r.ReadContentAsString());
			}
			r.MoveToElement();
			return a;
		}

		public static PictureStackUnit ReadPictureStackUnit(System.Xml.XmlReader r)
		{
			PictureStackUnit a = new PictureStackUnit();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;


			while(r.MoveToNextAttribute())
			{
				if(r.LocalName=="val")
					a.b= r.ReadContentAsDouble();
			}
			r.MoveToElement();
			return a;
		}

		public static PictureOptions ReadPictureOptions(System.Xml.XmlReader r)
		{
			PictureOptions a = new PictureOptions();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;

			// An empty element with attributes also returns defaults, because this reader takes
			// all its data from child elements and ignores attributes.
			if(r.IsEmptyElement)
				return a;
			
			// Depth is taken before any Read, so it is the depth of this element's own start tag.
			int depth = r.Depth;
			bool isrunning=false;
			while(isrunning || r.Read())
			{
				isrunning=false;
				// The loop ends on the first node at or above the starting depth, which is this
				// element's end tag. The caller then sees the reader on that end tag.
				if(r.Depth<=depth)
					break;
			
				if (r.NodeType == XmlNodeType.Element)
				{
				
					switch(r.LocalName)
					{
					case "applyToFront":
						a.f=ReadBooleanValue(r);
						break;
					case "applyToSides":
						a.g=ReadBooleanValue(r);
						break;
					case "applyToEnd":
						a.h=ReadBooleanValue(r);
						break;
					case "pictureFormat":
						a.i=ReadPictureFormat(r);
						break;
					case "pictureStackUnit":
						a.j=ReadPictureStackUnit(r);
						break;
						
					default:
						break;
					}
				}
				// A child reader may leave the reader on this element's end tag or past it.
				// Stopping here keeps the next Read from consuming a sibling of this element.
				if(r.Depth<=depth)
					break;
			}
			r.MoveToElement();
			return a;
		}

		public static DispUnitsLabel ReadDispUnitsLabel(System.Xml.XmlReader r)
		{
			DispUnitsLabel a = new DispUnitsLabel();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;

			if(r.IsEmptyElement)
				return a;
			
			int depth = r.Depth;
			bool isrunning=false;
			while(isrunning || r.Read())
			{
				isrunning=false;
				if(r.Depth<=depth)
					break;
			
				if (r.NodeType == XmlNodeType.Element)
				{
				
					switch(r.LocalName)
					{
					case "layout":
						a.e=ReadChartLayout(r);
						break;
					case "tx":
						a.f=ReadSeriesText(r);
						break;
					case "spPr":
						a.g=ReadShapeProperties(r);
						break;
					case "txPr":
						a.h=ReadTextBody(r);
						break;
						
					default:
						break;
					}
				}
				if(r.Depth<=depth)
					break;
			}
			r.MoveToElement();
			return a;
		}

		public static DisplayUnits ReadDisplayUnits(System.Xml.XmlReader r)
		{
			DisplayUnits a = new DisplayUnits();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;

			if(r.IsEmptyElement)
				return a;
			
			int depth = r.Depth;
			bool isrunning=false;
			while(isrunning || r.Read())
			{
				isrunning=false;
				if(r.Depth<=depth)
					break;
			
				if (r.NodeType == XmlNodeType.Element)
				{
				
					switch(r.LocalName)
					{
					// custUnit and builtInUnit go to separate fields, and both are kept if both
					// appear. This reader does not make them exclusive.
					case "custUnit":
						a.e=ReadDoubleValue(r);
						break;
					case "builtInUnit":
						a.f=ReadBuiltInUnit(r);
						break;
					case "dispUnitsLbl":
						a.g=ReadDispUnitsLabel(r);
						break;
					case "extLst":
						a.h=ReadExtensionListWithFlag(r);
						break;
						
					default:
						break;
					}
				}
				if(r.Depth<=depth)
					break;
			}
			r.MoveToElement();
			return a;
		}

		public static flp ReadOrientation(System.Xml.XmlReader r)
		{
			flp a = new flp();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;


			while(r.MoveToNextAttribute())
			{
				if(r.LocalName=="val")
					a.b= (AxisOrientation)Enum.Parse(typeof(AxisOrientation),r.ReadContentAsString());
			}
			r.MoveToElement();
			return a;
		}

		public static LogBase ReadLogBase(System.Xml.XmlReader r)
		{
			LogBase a = new LogBase();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;


			while(r.MoveToNextAttribute())
			{
				// Parsed as a double. This reader does not check its range, so zero, one or a
				// negative base is stored as written.
				if(r.LocalName=="val")
					a.b= r.ReadContentAsDouble();
			}
			r.MoveToElement();
			return a;
		}

		public static Scaling ReadScaling(System.Xml.XmlReader r)
		{
			Scaling a = new Scaling();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;

			if(r.IsEmptyElement)
				return a;
			
			int depth = r.Depth;
			bool isrunning=false;
			while(isrunning || r.Read())
			{
				isrunning=false;
				if(r.Depth<=depth)
					break;
			
				if (r.NodeType == XmlNodeType.Element)
				{
				
					switch(r.LocalName)
					{
					// Scaling children may come in any order. Absent ones stay at their defaults,
					// so a missing max or min leaves that bound unset.
					case "logBase":
						a.f=ReadLogBase(r);
						break;
					case "orientation":
						a.g=ReadOrientation(r);
						break;
					case "max":
						a.h=ReadDoubleValue(r);
						break;
					case "min":
						a.i=ReadDoubleValue(r);
						break;
					case "extLst":
						a.j=ReadExtensionListWithFlag(r);
						break;
						
					default:
						break;
					}
				}
				if(r.Depth<=depth)
					break;
			}
			r.MoveToElement();
			return a;
		}

		public static LabelOffset ReadLabelOffset(System.Xml.XmlReader r)
		{
			LabelOffset a = new LabelOffset();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;


			while(r.MoveToNextAttribute())
			{
				// Same range rule as tick skip: outside 0 to 65535, or non-numeric, throws rather
				// than clamping.
				if(r.LocalName=="val")
					a.b= ushort.Parse(r.ReadContentAsString());
			}
			r.MoveToElement();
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

		public static CategoryAxis ReadCategoryAxis(System.Xml.XmlReader r)
		{
			CategoryAxis a = new CategoryAxis();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;

			if(r.IsEmptyElement)
				return a;
			
			int depth = r.Depth;
			bool isrunning=false;
			while(isrunning || r.Read())
			{
				isrunning=false;
				if(r.Depth<=depth)
					break;
			
				if (r.NodeType == XmlNodeType.Element)
				{
				
					switch(r.LocalName)
					{
					case "axId":
						a.v=ReadIntValue(r);
						break;
					case "scaling":
						a.x=ReadScaling(r);
						break;
					case "delete":
						a.y=ReadBooleanValue(r);
						break;
					case "axPos":
						a.z=ReadShape(r);
						break;
					case "majorGridlines":
						a.aa=ReadSeriesFormat(r);
						break;
					case "minorGridlines":
						a.ab=ReadSeriesFormat(r);
						break;
					case "title":
						a.ac=ReadLegend(r);
						break;
					case "numFmt":
						a.ad=ReadNumberFormat(r);
						break;
					case "majorTickMark":
						a.ae=ReadTickMark(r);
						break;
					case "minorTickMark":
						a.af=ReadTickMark(r);
						break;
					case "tickLblPos":
						a.ag=ReadTickLabelPosition(r);
						break;
					case "spPr":
						a.ah=ReadShapeProperties(r);
						break;
					case "txPr":
						a.ai=ReadTextBody(r);
						break;
					case "crossAx":
						a.w=ReadIntValue(r);
						break;
					case "crosses":
						a.aj=ReadDisplayBlanksAs(r);
						break;
					case "crossesAt":
						a.ak=ReadDoubleValue(r);
						break;
					case "auto":
						a.a=ReadBooleanValue(r);
						break;
					case "lblAlgn":
						a.b=ReadTextAlignment(r);
						break;
					case "lblOffset":
						a.c=ReadLabelOffset(r);
						break;
					// Label skip and mark skip share one reader and differ only in the target
					// field. Swapping the cases would silently exchange the two settings.
					case "tickLblSkip":
						a.d=ReadTickSkip(r);
						break;
					case "tickMarkSkip":
						a.e=ReadTickSkip(r);
						break;
					case "noMultiLvlLbl":
						a.f=ReadBooleanValue(r);
						break;
					case "extLst":
						a.al=ReadExtensionListWithFlag(r);
						break;
						
					default:
						break;
					}
				}
				if(r.Depth<=depth)
					break;
			}
			r.MoveToElement();
			return a;
		}

		public static DateAxis ReadDateAxis(System.Xml.XmlReader r)
		{
			DateAxis a = new DateAxis();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;

			if(r.IsEmptyElement)
				return a;
			
			int depth = r.Depth;
			bool isrunning=false;
			while(isrunning || r.Read())
			{
				isrunning=false;
				if(r.Depth<=depth)
					break;
			
				if (r.NodeType == XmlNodeType.Element)
				{
				
					switch(r.LocalName)
					{
					case "axId":
						a.v=ReadIntValue(r);
						break;
					case "scaling":
						a.x=ReadScaling(r);
						break;
					case "delete":
						a.y=ReadBooleanValue(r);
						break;
					case "axPos":
						a.z=ReadShape(r);
						break;
					case "majorGridlines":
						a.aa=ReadSeriesFormat(r);
						break;
					case "minorGridlines":
						a.ab=ReadSeriesFormat(r);
						break;
					case "title":
						a.ac=ReadLegend(r);
						break;
					case "numFmt":
						a.ad=ReadNumberFormat(r);
						break;
					case "majorTickMark":
						a.ae=ReadTickMark(r);
						break;
					case "minorTickMark":
						a.af=ReadTickMark(r);
						break;
					case "tickLblPos":
						a.ag=ReadTickLabelPosition(r);
						break;
					case "spPr":
						a.ah=ReadShapeProperties(r);
						break;
					case "txPr":
						a.ai=ReadTextBody(r);
						break;
					case "crossAx":
						a.w=ReadIntValue(r);
						break;
					case "crosses":
						a.aj=ReadDisplayBlanksAs(r);
						break;
					case "crossesAt":
						a.ak=ReadDoubleValue(r);
						break;
					case "auto":
						a.a=ReadBooleanValue(r);
						break;
					case "lblOffset":
						a.b=ReadLabelOffset(r);
						break;
					// The base, major and minor time units share one reader but go to separate
					// fields, so each must be looked up by its own element name.
					case "baseTimeUnit":
						a.c=ReadTimeUnit(r);
						break;
					case "majorUnit":
						a.d=ReadUnitValue(r);
						break;
					case "majorTimeUnit":
						a.e=ReadTimeUnit(r);
						break;
					case "minorUnit":
						a.f=ReadUnitValue(r);
						break;
					case "minorTimeUnit":
						a.g=ReadTimeUnit(r);
						break;
					case "extLst":
						a.al=ReadExtensionListWithFlag(r);
						break;
						
					default:
						break;
					}
				}
				if(r.Depth<=depth)
					break;
			}
			r.MoveToElement();
			return a;
		}

		public static SeriesAxis ReadSeriesAxis(System.Xml.XmlReader r)
		{
			SeriesAxis a = new SeriesAxis();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;

			if(r.IsEmptyElement)
				return a;
			
			int depth = r.Depth;
			bool isrunning=false;
			while(isrunning || r.Read())
			{
				isrunning=false;
				if(r.Depth<=depth)
					break;
			
				if (r.NodeType == XmlNodeType.Element)
				{
				
					switch(r.LocalName)
					{
					case "axId":
						a.v=ReadIntValue(r);
						break;
					case "scaling":
						a.x=ReadScaling(r);
						break;
					case "delete":
						a.y=ReadBooleanValue(r);
						break;
					case "axPos":
						a.z=ReadShape(r);
						break;
					case "majorGridlines":
						a.aa=ReadSeriesFormat(r);
						break;
					case "minorGridlines":
						a.ab=ReadSeriesFormat(r);
						break;
					case "title":
						a.ac=ReadLegend(r);
						break;
					case "numFmt":
						a.ad=ReadNumberFormat(r);
						break;
					case "majorTickMark":
						a.ae=ReadTickMark(r);
						break;
					case "minorTickMark":
						a.af=ReadTickMark(r);
						break;
					case "tickLblPos":
						a.ag=ReadTickLabelPosition(r);
						break;
					case "spPr":
						a.ah=ReadShapeProperties(r);
						break;
					case "txPr":
						a.ai=ReadTextBody(r);
						break;
					case "crossAx":
						a.w=ReadIntValue(r);
						break;
					case "crosses":
						a.aj=ReadDisplayBlanksAs(r);
						break;
					case "crossesAt":
						a.ak=ReadDoubleValue(r);
						break;
					// The series axis reads the same skip pair as the category axis, but into
					// fields a and b rather than d and e.
					case "tickLblSkip":
						a.a=ReadTickSkip(r);
						break;
					case "tickMarkSkip":
						a.b=ReadTickSkip(r);
						break;
					case "extLst":
						a.al=ReadExtensionListWithFlag(r);
						break;
						
					default:
						break;
					}
				}
				if(r.Depth<=depth)
					break;
			}
			r.MoveToElement();
			return a;
		}

		public static ValueAxis ReadValueAxis(System.Xml.XmlReader r)
		{
			ValueAxis a = new ValueAxis();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;

			if(r.IsEmptyElement)
				return a;
			
			int depth = r.Depth;
			bool isrunning=false;
			while(isrunning || r.Read())
			{
				isrunning=false;
				if(r.Depth<=depth)
					break;
			
				if (r.NodeType == XmlNodeType.Element)
				{
				
					switch(r.LocalName)
					{
					case "axId":
						a.v=ReadIntValue(r);
						break;
					case "scaling":
						a.x=ReadScaling(r);
						break;
					case "delete":
						a.y=ReadBooleanValue(r);
						break;
					case "axPos":
						a.z=ReadShape(r);
						break;
					case "majorGridlines":
						a.aa=ReadSeriesFormat(r);
						break;
					case "minorGridlines":
						a.ab=ReadSeriesFormat(r);
						break;
					case "title":
						a.ac=ReadLegend(r);
						break;
					case "numFmt":
						a.ad=ReadNumberFormat(r);
						break;
					case "majorTickMark":
						a.ae=ReadTickMark(r);
						break;
					case "minorTickMark":
						a.af=ReadTickMark(r);
						break;
					case "tickLblPos":
						a.ag=ReadTickLabelPosition(r);
						break;
					case "spPr":
						a.ah=ReadShapeProperties(r);
						break;
					case "txPr":
						a.ai=ReadTextBody(r);
						break;
					case "crossAx":
						a.w=ReadIntValue(r);
						break;
					case "crosses":
						a.aj=ReadDisplayBlanksAs(r);
						break;
					case "crossesAt":
						a.ak=ReadDoubleValue(r);
						break;
					// The value-axis-only children are crossBetween, majorUnit, minorUnit and
					// dispUnits. The shared axis children above fill the same fields as on the
					// other axis types.
					case "crossBetween":
						a.a=ReadCrossBetween(r);
						break;
					case "majorUnit":
						a.b=ReadUnitValue(r);
						break;
					case "minorUnit":
						a.c=ReadUnitValue(r);
						break;
					case "dispUnits":
						a.d=ReadDisplayUnits(r);
						break;
					case "extLst":
						a.al=ReadExtensionListWithFlag(r);
						break;
						
					default:
						break;
					}
				}
				if(r.Depth<=depth)
					break;
			}
			r.MoveToElement();
			return a;
		}

		public static PlotArea ReadPlotArea(System.Xml.XmlReader r)
		{
			PlotArea a = new PlotArea();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;

			if(r.IsEmptyElement)
				return a;
			
			int depth = r.Depth;
			bool isrunning=false;
			while(isrunning || r.Read())
			{
				isrunning=false;
				if(r.Depth<=depth)
					break;
			
				if (r.NodeType == XmlNodeType.Element)
				{
				
					switch(r.LocalName)
					{
					case "layout":
						a.h=ReadChartLayout(r);
						break;
					case "areaChart":
						// Every chart-group element is appended, so a plot area with several
						// groups (for example bar plus line) keeps them all in document order. A
						// repeated single-valued child such as layout or spPr overwrites the
						// earlier one instead.
						a.i.Add((ChartGroup)ReadAreaChart(r));
						break;
					case "area3DChart":
						a.i.Add((ChartGroup)ReadArea3DChart(r));
						break;
					case "barChart":
						a.i.Add((ChartGroup)ReadBarChart(r));
						break;
					case "bar3DChart":
						a.i.Add((ChartGroup)ReadBar3DChart(r));
						break;
					case "lineChart":
						a.i.Add((ChartGroup)ReadLineChart(r));
						break;
					case "line3DChart":
						a.i.Add((ChartGroup)ReadLine3DChart(r));
						break;
					case "stockChart":
						a.i.Add((ChartGroup)ReadStockChart(r));
						break;
					case "radarChart":
						a.i.Add((ChartGroup)ReadRadarChart(r));
						break;
					case "scatterChart":
						a.i.Add((ChartGroup)ReadScatterChart(r));
						break;
					case "pieChart":
						a.i.Add((ChartGroup)ReadPieChart(r));
						break;
					case "pie3DChart":
						a.i.Add((ChartGroup)ReadPie3DChart(r));
						break;
					case "doughnutChart":
						a.i.Add((ChartGroup)ReadDoughnutChart(r));
						break;
					case "ofPieChart":
						a.i.Add((ChartGroup)ReadOfPieChart(r));
						break;
					case "surfaceChart":
						a.i.Add((ChartGroup)ReadSurfaceChart(r));
						break;
					case "surface3DChart":
						a.i.Add((ChartGroup)ReadSurface3DChart(r));
						break;
					case "bubbleChart":
						a.i.Add((ChartGroup)ReadBubbleChart(r));
						break;
					case "catAx":
						a.aa.Add(ReadCategoryAxis(r));
						break;
					case "valAx":
						a.aa.Add(ReadValueAxis(r));
						break;
					case "dateAx":
						a.aa.Add(ReadDateAxis(r));
						break;
					case "serAx":
						a.aa.Add(ReadSeriesAxis(r));
						break;
					case "dTable":
						a.af=ReadDataTableSettings(r);
						break;
					case "spPr":
						a.ag=ReadShapeProperties(r);
						break;
					case "extLst":
						a.ah=ReadExtensionListWithFlag(r);
						break;
					case "plotAreaRegion":
						// Names are matched on LocalName only and at any depth below this element.
						// A matching descendant of an unrecognized child is read here as if it
						// were a direct child, and the namespace prefix is never checked.
						a.ai=ChartDataHelper.ReadPlotAreaRegion(r);
						break;
					case "axis":
						// Elements named "axis" go into the same list as catAx, valAx, dateAx and
						// serAx, so the axis list keeps document order across all five kinds.
						a.aa.Add(ChartDataHelper.ReadAxis(r));
						break;
						
					default:
						break;
					}
				}
				if(r.Depth<=depth)
					break;
			}
			r.MoveToElement();
			return a;
		}

		public static PivotFormat ReadPivotFormat(System.Xml.XmlReader r)
		{
			PivotFormat a = new PivotFormat();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;

			if(r.IsEmptyElement)
				return a;
			
			int depth = r.Depth;
			bool isrunning=false;
			while(isrunning || r.Read())
			{
				isrunning=false;
				if(r.Depth<=depth)
					break;
			
				if (r.NodeType == XmlNodeType.Element)
				{
				
					switch(r.LocalName)
					{
					// A repeated idx, or any other repeated child, overwrites the earlier value.
					// The last occurrence in the document wins.
					case "idx":
						a.g=ReadUnsignedIntValue(r);
						break;
					case "spPr":
						a.h=ReadShapeProperties(r);
						break;
					case "txPr":
						a.i=ReadTextBody(r);
						break;
					case "marker":
						a.j=ReadMarker(r);
						break;
					case "dLbl":
						a.k=ReadDataLabel(r);
						break;
					case "extLst":
						a.l=ReadExtensionListWithFlag(r);
						break;
						
					default:
						break;
					}
				}
				if(r.Depth<=depth)
					break;
			}
			r.MoveToElement();
			return a;
		}

		public static PivotFormats ReadPivotFormats(System.Xml.XmlReader r)
		{
			PivotFormats a = new PivotFormats();

			if(r.IsEmptyElement && !r.HasAttributes)
				return a;

			if(r.IsEmptyElement)
				return a;
			
			int depth = r.Depth;
			bool isrunning=false;
			while(isrunning || r.Read())
			{
				isrunning=false;
				if(r.Depth<=depth)
					break;
			
				if (r.NodeType == XmlNodeType.Element)
				{
				
					switch(r.LocalName)
					{
					case "pivotFmt":
						// Each pivotFmt child is appended in document order. Other children are
						// ignored, and an empty pivotFmts element gives an empty list.
						a.b.Add(ReadPivotFormat(r));
						break;
						
					default:
						break;
					}
				}
				if(r.Depth<=depth)
					break;
			}
			r.MoveToElement();
			return a;
		}


	}
}
