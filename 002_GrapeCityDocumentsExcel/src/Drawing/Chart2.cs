/*
 * Holds one chart attached to a drawing shape: its series collection, axes, legend, title, plot
 * area, 3D floor and walls, chart groups and an optional pivot-table link, and converts all of it
 * to and from a ChartDocument model. LoadFromModel fills these parts from a document, and ToModel
 * writes them back either into that same document or into a clone of it. Child objects report
 * edits through NotifyChange, which sends each change to a handler that rebuilds axes,
 * recalculates value and category ranges or refreshes legend entries. BeginUpdate and EndUpdate
 * suspend that routing. Setting ChartType first validates the type, then reapplies it to the
 * series and rebuilds axes, ranges, rotation and style state in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel.Drawing
{
	internal partial class Chart2 : ChartBase, IModelProvider<ChartDocument>, IDrawingHost, IChartHost
	{
		/// <summary>
		/// Shapes drawn over the chart. AddSeries and RemoveSeries keep this list in step with
		/// SeriesNames, ApplySeriesModels fills it on load, and ToSeriesModels writes it out as
		/// user shapes.
		/// </summary>
		public List<Shape2> Series
		{
			get
			{
				return this.series;
			}
		}

		/// <summary>
		/// Names of the shapes in Series, in the order they were added.
		/// </summary>
		public List<string> SeriesNames
		{
			get
			{
				return this.seriesNames;
			}
		}

		/// <summary>
		/// Pivot table the chart is bound to. While it is set, ChartType only accepts pivot-capable
		/// types, category axis multi-level settings are left alone, and ToModel writes a pivot
		/// source and pivot options.
		/// </summary>
		internal PivotTableModel LinkedTable
		{
			get
			{
				return this.linkedTable;
			}
			set
			{
				this.linkedTable = value;
			}
		}

		/// <summary>
		/// Created on first read, so this never returns null. LoadFromModel and WritePivotOptions
		/// use it for the pivot field-button flags.
		/// </summary>
		public ChartFormatting Formatting
		{
			get
			{
				if (this.formatting == null)
				{
					this.formatting = new ChartFormatting();
				}
				return this.formatting;
			}
		}

		/// <summary>
		/// Reads the legend field directly, so entries are returned even while HasLegend is false.
		/// The result is null only when no legend object exists.
		/// </summary>
		public LegendEntryCollection LegendEntries
		{
			get
			{
				ChartLegend legend = this.legend;
				if (legend == null)
				{
					return null;
				}
				return legend.Entries;
			}
		}

		/// <summary>
		/// Each of these four methods does nothing when the matching axis has not been created, for
		/// example on a type with no axes or when no series uses the secondary group.
		/// </summary>
		public void SetPrimaryValueAxisDeleted(bool deleted)
		{
			if (this.primaryValueAxis != null)
			{
				this.primaryValueAxis.SetDeleted(deleted);
			}
		}

		public void SetPrimaryCategoryAxisDeleted(bool deleted)
		{
			if (this.primaryCategoryAxis != null)
			{
				this.primaryCategoryAxis.SetDeleted(deleted);
			}
		}

		public void SetSecondaryValueAxisDeleted(bool deleted)
		{
			if (this.secondaryValueAxis != null)
			{
				this.secondaryValueAxis.SetDeleted(deleted);
			}
		}

		public void SetSecondaryCategoryAxisDeleted(bool deleted)
		{
			if (this.secondaryCategoryAxis != null)
			{
				this.secondaryCategoryAxis.SetDeleted(deleted);
			}
		}

		/// <summary>
		/// Lists and defaults are set before the type is validated. chartType is stored before
		/// SeriesCollection2 and CreateElements run, because axis creation, legend position and 3D
		/// element creation all read it. InitializeDepthAxis and InitializeRotation write through
		/// plotArea's 3D format, so they must come after CreateElements.
		/// </summary>
		public Chart2(Shape2 container, ChartType chartType)
		{
			this.gapWidth = 150;
			this.updateEnabled = true;
			this.hasLegend = true;
			this.hasTitle = true;
			this.series = new List<Shape2>();
			this.seriesNames = new List<string>();
			this.chartGroups = new Dictionary<ChartGroupType, ChartGroupItemCollection>();
			this.container = container;
			// The default ChartType value stands for no type and is rejected both here and in the
			// ChartType setter.
			if (chartType == default(ChartType))
			{
				throw new NotSupportedException(LocalizedMessages.ExceptionDrawingInvalidChartType);
			}
			// These five kinds start with HasLegend false. CreateElements still builds the legend
			// object, so turning HasLegend on later shows it.
			if (ChartConverter.IsHistogram(chartType) || ChartConverter.IsFunnel(chartType) || ChartConverter.IsWaterfall(chartType) || ChartConverter.IsBoxWhisker(chartType) || ChartConverter.IsRegionMap(chartType))
			{
				this.hasLegend = false;
			}
			// Area types start by plotting blank cells as zero; every other type keeps the field's
			// default.
			if (ChartConverter.IsArea(chartType))
			{
				this.BlankCellDisplay = DisplayBlanksAs.Zero;
			}
			this.chartType = chartType;
			this.seriesCollection = new SeriesCollection2(this);
			// Whether the type is an extended chart type decides the legend position and the
			// default title text inside CreateElements.
			this.CreateElements(ChartConverter.IsChartEx(chartType));
			this.InitializeDepthAxis();
			// GetChartGroup and LoadChartModel enumerate chart groups through this list.
			this.activeChartGroups = new ActiveChartGroupList(this);
			this.InitializeRotation();
		}

		/// <summary>
		/// Defaults to a clustered column chart.
		/// </summary>
		public Chart2(Shape2 container) : this(container, ChartType.ColumnClustered)
		{
		}

		/// <summary>
		/// Adds the shape to both lists, so a shape with a null name adds a null entry to
		/// SeriesNames.
		/// </summary>
		public void AddSeries(Shape2 shape)
		{
			this.series.Add(shape);
			this.seriesNames.Add(shape.Name);
		}

		/// <summary>
		/// Removes from each list by value. When two shapes share a name, the first matching name
		/// is the one removed.
		/// </summary>
		public void RemoveSeries(Shape2 shape)
		{
			this.seriesNames.Remove(shape.Name);
			this.series.Remove(shape);
		}

		/// <summary>
		/// Builds the axis collection and lets UpdateAxes decide which axes exist. No series exist
		/// yet at construction, so only primary axes are made, unless the type has no axes. Radar
		/// types then mark the primary category axis as overridden and give the primary value axis
		/// line a dark theme colour at 0.75 brightness. This relies on UpdateAxes having just
		/// created those primary axes.
		/// </summary>
		private void CreateAxes()
		{
			this.axes = new AxisCollection(this);
			this.UpdateAxes();
			if (ChartConverter.IsRadar(this.chartType) || ChartConverter.IsFilledRadar(this.chartType))
			{
				this.axes.GetAxis(AxisType.Category, AxisGroup.Primary).IsFormatOverridden = true;
				this.axes.GetAxis(AxisType.Value, AxisGroup.Primary).Format.Line.Color.ObjectThemeColor = ThemeColor.Dark1;
				this.axes.GetAxis(AxisType.Value, AxisGroup.Primary).Format.Line.Color.Brightness = 0.75;
			}
		}

		/// <summary>
		/// The plot area is created first because later constructor steps, such as
		/// InitializeDepthAxis and InitializeRotation, read its 3D format. The axes, legend, title
		/// and data labels follow.
		/// </summary>
		private void CreateElements(bool isChartEx)
		{
			this.plotArea = new ChartPlotArea(this);
			this.CreateAxes();
			this.legend = new ChartLegend(this);
			// Types flagged by HasLegendOnTop and extended chart types put the legend at the top;
			// all other types put it at the bottom.
			if (ChartConverter.HasLegendOnTop(this.chartType) || isChartEx)
			{
				this.legend.Position = LegendPosition.Top;
			}
			else
			{
				this.legend.Position = LegendPosition.Bottom;
			}
			this.title = new ChartTitle2(this);
			if (isChartEx)
			{
				// Only extended chart types get a default title text here.
				this.title.TextFrame.TextRange.Text = "Chart Title";
			}
			this.title.TextFrame.HorizontalAnchor = HorizontalAnchor.Center;
			this.dataLabels = new ChartDataLabels(this);
			// Floor and wall objects are created up front only for 3D types. If the type later
			// becomes 3D, the Floor, Walls, SideWall and BackWall getters create them on demand.
			if (ChartConverter.Is3D(this.chartType))
			{
				this.floor = this.CreateDefaultFloor();
				this.walls = new ChartWalls(this);
				this.sideWall = new ChartWall(this);
				this.backWall = new ChartWall(this);
			}
		}

		/// <summary>
		/// Builds the default style sheet, one entry per chart element, that ToModel writes for
		/// extended chart types when no style was loaded. Every entry gets line, fill and effect
		/// references at index 0 and a font reference with a scheme colour; some also get shape,
		/// run or body properties. The result depends on the type in three places: the Treemap axis
		/// title, the data labels for Waterfall, Histogram, Pareto and BoxWhisker, and the
		/// BoxWhisker data points.
		/// </summary>
		private ChartStyle CreateDefaultChartStyle()
		{
			ChartStyle chartStyle = new ChartStyle
			{
				Id = 381U
			};
			// The Treemap axis title differs from the others only by its added fill and line shape
			// properties.
			if (this.chartType == ChartType.Treemap)
			{
				chartStyle.AxisTitle = new ShapeStyle
				{
					LineReference = this.CreateColorReference(null),
					FillReference = this.CreateColorReference(null),
					EffectReference = this.CreateColorReference(null),
					FontReference = this.CreateFontReference("tx1", new int?(65000), new int?(35000)),
					ShapeProperties = this.CreateShapeProperties("bg1", new int?(65000), null, true, new long?(19050L), null, null, null, "bg1", null, null, null, null),
					DefaultRunProperties = this.CreateRunProperties(900)
				};
			}
			else
			{
				chartStyle.AxisTitle = new ShapeStyle
				{
					LineReference = this.CreateColorReference(null),
					FillReference = this.CreateColorReference(null),
					EffectReference = this.CreateColorReference(null),
					FontReference = this.CreateFontReference("tx1", new int?(65000), new int?(35000)),
					DefaultRunProperties = this.CreateRunProperties(900)
				};
			}
			chartStyle.CategoryAxis = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", new int?(65000), new int?(35000)),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(9525L), "flat", "sng", "ctr", "tx1", new int?(15000), new int?(85000), null, null),
				DefaultRunProperties = this.CreateRunProperties(900)
			};
			chartStyle.ChartArea = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties("bg1", null, null, true, new long?(9525L), "flat", "sng", "ctr", "tx1", new int?(15000), new int?(85000), null, null),
				DefaultRunProperties = this.CreateRunProperties(1000)
			};
			// These four types give data labels a text colour with luminance modulation and
			// offset; all other types use the plain lt1 colour and no modifiers.
			if (this.chartType == ChartType.Waterfall || this.chartType == ChartType.Histogram || this.chartType == ChartType.Pareto || this.chartType == ChartType.BoxWhisker)
			{
				chartStyle.DataLabel = new ShapeStyle
				{
					LineReference = this.CreateColorReference(null),
					FillReference = this.CreateColorReference(null),
					EffectReference = this.CreateColorReference(null),
					FontReference = this.CreateFontReference("tx1", new int?(65000), new int?(35000)),
					DefaultRunProperties = this.CreateRunProperties(900)
				};
			}
			else
			{
				chartStyle.DataLabel = new ShapeStyle
				{
					LineReference = this.CreateColorReference(null),
					FillReference = this.CreateColorReference(null),
					EffectReference = this.CreateColorReference(null),
					FontReference = this.CreateFontReference("lt1", null, null),
					DefaultRunProperties = this.CreateRunProperties(900)
				};
			}
			chartStyle.DataLabelCallout = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("dk1", new int?(65000), new int?(35000)),
				ShapeProperties = this.CreateShapeProperties("lt1", null, null, true, null, null, null, null, "dk1", new int?(25000), new int?(75000), null, null),
				DefaultRunProperties = this.CreateRunProperties(900),
				BodyProperties = this.CreateBodyProperties(0, true, "clip", "clip", "horz", "square", 36576, 18288, 36576, 18288, "ctr", true)
			};
			// BoxWhisker data points take automatic line and fill references and an outline with
			// no fixed width. Other types use a fixed-width outline coloured lt1.
			if (this.chartType == ChartType.BoxWhisker)
			{
				chartStyle.DataPoint = new ShapeStyle
				{
					LineReference = this.CreateColorReference("auto"),
					FillReference = this.CreateColorReference("auto"),
					EffectReference = this.CreateColorReference(null),
					FontReference = this.CreateFontReference("tx1", null, null),
					ShapeProperties = this.CreateShapeProperties("phClr", null, null, true, null, null, null, null, "phClr", null, null, null, null)
				};
			}
			else
			{
				chartStyle.DataPoint = new ShapeStyle
				{
					LineReference = this.CreateColorReference(null),
					FillReference = this.CreateColorReference("auto"),
					EffectReference = this.CreateColorReference(null),
					FontReference = this.CreateFontReference("tx1", null, null),
					ShapeProperties = this.CreateShapeProperties("phClr", null, null, true, new long?(19050L), null, null, null, "lt1", null, null, null, null)
				};
			}
			chartStyle.DataPoint3D = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference("auto"),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties("phClr", null, null, false, null, null, null, null, null, null, null, null, null)
			};
			chartStyle.DataPointLine = new ShapeStyle
			{
				LineReference = this.CreateColorReference("auto"),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(28575L), "rnd", null, null, "phClr", null, null, null, null)
			};
			chartStyle.DataPointMarker = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference("auto"),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties("phClr", null, null, true, new long?(9525L), null, null, null, "lt1", null, null, null, null)
			};
			// Markers default to circles of size 5.
			chartStyle.DataPointMarkerLayout = new MarkerLayout
			{
				Symbol = ChartSymbol.circle,
				Size = 5
			};
			chartStyle.DataPointWireframe = new ShapeStyle
			{
				LineReference = this.CreateColorReference("auto"),
				FillReference = this.CreateColorReference("auto"),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(28575L), "rnd", null, null, "phClr", null, null, null, null)
			};
			chartStyle.DataTable = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", new int?(65000), new int?(35000)),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(9525L), null, null, null, "tx1", new int?(15000), new int?(85000), null, null),
				DefaultRunProperties = this.CreateRunProperties(900)
			};
			chartStyle.DownBar = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("dk1", null, null),
				ShapeProperties = this.CreateShapeProperties("dk1", new int?(65000), new int?(35000), true, new long?(9525L), null, null, null, "tx1", new int?(65000), new int?(35000), null, null)
			};
			chartStyle.DropLine = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(9525L), "flat", "sng", "ctr", "tx1", new int?(35000), new int?(65000), null, null)
			};
			chartStyle.ErrorBar = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(9525L), "flat", "sng", "ctr", "tx1", new int?(35000), new int?(65000), null, null)
			};
			chartStyle.Floor = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null)
			};
			chartStyle.GridlineMajor = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(9525L), "flat", "sng", "ctr", "tx1", new int?(15000), new int?(85000), null, null)
			};
			chartStyle.GridlineMinor = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(9525L), "flat", "sng", "ctr", "tx1", new int?(15000), new int?(85000), null, null)
			};
			chartStyle.HiLoLine = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(9525L), "flat", "sng", "ctr", "tx1", new int?(75000), new int?(25000), null, null)
			};
			chartStyle.LeaderLine = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(9525L), "flat", "sng", "ctr", "tx1", new int?(35000), new int?(65000), null, null)
			};
			chartStyle.Legend = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", new int?(65000), new int?(35000)),
				DefaultRunProperties = this.CreateRunProperties(900)
			};
			// The 2D and 3D plot-area entries carry modifier text that allows no-fill and no-line
			// overrides, and they have no shape properties.
			chartStyle.PlotArea = new ShapeStyle
			{
				Modifiers = "allowNoFillOverride allowNoLineOverride",
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null)
			};
			chartStyle.PlotArea3D = new ShapeStyle
			{
				Modifiers = "allowNoFillOverride allowNoLineOverride",
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null)
			};
			chartStyle.SeriesAxis = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", new int?(65000), new int?(35000)),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(9525L), "flat", "sng", "ctr", "tx1", new int?(15000), new int?(85000), null, null),
				DefaultRunProperties = this.CreateRunProperties(900)
			};
			// The series line is the only entry that sets its line colour through the lineRgb
			// parameter instead of a scheme colour.
			chartStyle.SeriesLine = new ShapeStyle
			{
				LineReference = this.CreateColorReference("auto"),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(9525L), "flat", null, null, null, null, null, "D9D9D9", null)
			};
			chartStyle.Title = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", new int?(65000), new int?(35000)),
				DefaultRunProperties = this.CreateRunProperties(1400)
			};
			// Trendlines are the only entry with a dash preset.
			chartStyle.Trendline = new ShapeStyle
			{
				LineReference = this.CreateColorReference("auto"),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null),
				ShapeProperties = this.CreateShapeProperties(null, null, null, true, new long?(19050L), "rnd", null, null, "phClr", null, null, null, "sysDash")
			};
			chartStyle.TrendlineLabel = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", new int?(65000), new int?(35000)),
				DefaultRunProperties = this.CreateRunProperties(900)
			};
			chartStyle.UpBar = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("dk1", null, null),
				ShapeProperties = this.CreateShapeProperties("lt1", null, null, true, new long?(9525L), null, null, null, "tx1", new int?(15000), new int?(85000), null, null)
			};
			chartStyle.ValueAxis = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", new int?(65000), new int?(35000)),
				DefaultRunProperties = this.CreateRunProperties(900)
			};
			chartStyle.Wall = new ShapeStyle
			{
				LineReference = this.CreateColorReference(null),
				FillReference = this.CreateColorReference(null),
				EffectReference = this.CreateColorReference(null),
				FontReference = this.CreateFontReference("tx1", null, null)
			};
			return chartStyle;
		}

		/// <summary>
		/// Turns plain arguments into a ShapePropertiesModel. A fill is added only for a non-empty
		/// fillColor, and a line only when hasLine is true. Inside the line, each optional part is
		/// set only when its argument is non-null. The string arguments go through Enum.Parse, so
		/// they must exactly match member names of the target enums, or ArgumentException is
		/// thrown.
		/// </summary>
		private ShapePropertiesModel CreateShapeProperties(string fillColor, int? fillLumMod, int? fillLumOff, bool hasLine, long? lineWidth, string lineCap, string compound, string alignment, string lineColor, int? lineLumMod, int? lineLumOff, string lineRgb = null, string dash = null)
		{
			ShapePropertiesModel shapeProperties = new ShapePropertiesModel();
			if (!string.IsNullOrEmpty(fillColor))
			{
				shapeProperties.Fill = new OutlineColorChoice
				{
					SchemeColor = this.CreateSchemeColor(fillColor, fillLumMod, fillLumOff)
				};
			}
			if (hasLine)
			{
				LineModel line = new LineModel();
				if (lineWidth != null)
				{
					line.Width = lineWidth.Value;
				}
				if (lineCap != null)
				{
					line.Cap = new LineCapKind?((LineCapKind)Enum.Parse(typeof(LineCapKind), lineCap));
				}
				if (compound != null)
				{
					line.Compound = (CompoundLineKind)Enum.Parse(typeof(CompoundLineKind), compound);
				}
				if (alignment != null)
				{
					line.Alignment = (PenAlignmentKind)Enum.Parse(typeof(PenAlignmentKind), alignment);
				}
				if (lineColor != null)
				{
					line.Fill = new OutlineColorChoice
					{
						SchemeColor = this.CreateSchemeColor(lineColor, lineLumMod, lineLumOff)
					};
				}
				// When both lineColor and lineRgb are given, this later assignment replaces the
				// scheme-colour fill, so the RGB colour is the one kept.
				if (lineRgb != null)
				{
					line.Fill = new OutlineColorChoice
					{
						RgbColor = new OoRgbColor
						{
							Value = this.ParseHexBytes(lineRgb)
						}
					};
				}
				if (dash != null)
				{
					line.Dash = new PresetDashModel
					{
						Value = (PresetDashKind)Enum.Parse(typeof(PresetDashKind), dash)
					};
				}
				shapeProperties.Line = line;
			}
			return shapeProperties;
		}

		/// <summary>
		/// Converts hex text to bytes, two characters per byte: "0AFF" gives {0x0A, 0xFF}. Null or
		/// empty input returns null. The length must be even, because with an odd length the final
		/// Substring call throws.
		/// </summary>
		private byte[] ParseHexBytes(string hex)
		{
			if (string.IsNullOrEmpty(hex))
			{
				return null;
			}
			int length = hex.Length;
			byte[] array = new byte[length / 2];
			for (int i = 0; i < length; i += 2)
			{
				array[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
			}
			return array;
		}

		/// <summary>
		/// Every reference gets index 0. A style colour is attached only when one is named, such as
		/// "auto".
		/// </summary>
		private ColorReference CreateColorReference(string styleColor = null)
		{
			ColorReference colorReference = new ColorReference();
			colorReference.Index = 0U;
			if (styleColor != null)
			{
				colorReference.StyleColor = new ColorValueModel
				{
					bf = styleColor
				};
			}
			return colorReference;
		}

		/// <summary>
		/// Uses the minor font index and a scheme colour built by CreateSchemeColor, so color must
		/// name an OoThemeColorKind member.
		/// </summary>
		private FontReference CreateFontReference(string color, int? lumMod, int? lumOff)
		{
			return new FontReference
			{
				Index = SurfaceSeriesModel.minor,
				Color = this.CreateSchemeColor(color, lumMod, lumOff)
			};
		}

		/// <summary>
		/// Parses the theme colour name with Enum.Parse, which rejects null and unknown names. It
		/// then attaches at most one luminance modulation and one luminance offset, each in its own
		/// one-item list. For example, ("tx1", 65000, 35000) yields tx1 with LuminanceModulations
		/// [65000] and LuminanceOffsets [35000]. A null lumMod or lumOff leaves that list unset.
		/// </summary>
		private SchemeColor CreateSchemeColor(string color, int? lumMod, int? lumOff)
		{
			SchemeColor schemeColor = new SchemeColor();
			schemeColor.Value = (OoThemeColorKind)Enum.Parse(typeof(OoThemeColorKind), color);
			if (lumMod != null)
			{
				System.Collections.Generic.List<ColorModifierModel> modulations = new System.Collections.Generic.List<ColorModifierModel>();
				modulations.Add(new ColorModifierModel
				{
					Value = lumMod.Value
				});
				schemeColor.LuminanceModulations = modulations;
			}
			if (lumOff != null)
			{
				System.Collections.Generic.List<ColorModifierModel> offsets = new System.Collections.Generic.List<ColorModifierModel>();
				offsets.Add(new ColorModifierModel
				{
					Value = lumOff.Value
				});
				schemeColor.LuminanceOffsets = offsets;
			}
			return schemeColor;
		}

		private RunPropertiesModel CreateRunProperties(int fontSize)
		{
			return new RunPropertiesModel
			{
				FontSize = fontSize
			};
		}

		/// <summary>
		/// Copies every argument into a nullable property. The five string arguments go through
		/// Enum.Parse and must be exact member names. Autofit is always a new ShapeAutofit.
		/// </summary>
		private BodyProperties CreateBodyProperties(int rotation, bool useParagraphSpacing, string horizontalOverflow, string verticalOverflow, string vertical, string wrap, int leftInset, int topInset, int rightInset, int bottomInset, string anchor, bool anchorCenter)
		{
			return new BodyProperties
			{
				Rotation = new int?(rotation),
				UseParagraphSpacing = useParagraphSpacing,
				HorizontalOverflow = new HorizontalOverflow?((HorizontalOverflow)Enum.Parse(typeof(HorizontalOverflow), horizontalOverflow)),
				VerticalOverflow = new VerticalOverflow?((VerticalOverflow)Enum.Parse(typeof(VerticalOverflow), verticalOverflow)),
				Vertical = new TextDirection3?((TextDirection3)Enum.Parse(typeof(TextDirection3), vertical)),
				Wrap = new TextWrapMode?((TextWrapMode)Enum.Parse(typeof(TextWrapMode), wrap)),
				LeftInset = new int?(leftInset),
				TopInset = new int?(topInset),
				RightInset = new int?(rightInset),
				BottomInset = new int?(bottomInset),
				Anchor = new ParagraphAlign?((ParagraphAlign)Enum.Parse(typeof(ParagraphAlign), anchor)),
				AnchorCenter = new bool?(anchorCenter),
				Autofit = new ShapeAutofit()
			};
		}

		/// <summary>
		/// Default colour style that ToModel writes when none was loaded. It uses the "cycle"
		/// method over the six accent theme colours and nine luminance variants. The first variant
		/// has no modifiers; each of the others sets a modulation alone or a modulation with an
		/// offset.
		/// </summary>
		private DataLabelBlock CreateDefaultColorStyle()
		{
			return new DataLabelBlock
			{
				Method = "cycle",
				Language = "10",
				ColorSpecs = 
				{
					new SchemeColor
					{
						Value = OoThemeColorKind.accent1
					},
					new SchemeColor
					{
						Value = OoThemeColorKind.accent2
					},
					new SchemeColor
					{
						Value = OoThemeColorKind.accent3
					},
					new SchemeColor
					{
						Value = OoThemeColorKind.accent4
					},
					new SchemeColor
					{
						Value = OoThemeColorKind.accent5
					},
					new SchemeColor
					{
						Value = OoThemeColorKind.accent6
					}
				},
				LabelPairs = 
				{
					new LuminanceModifier(),
					new LuminanceModifier
					{
						LumMod = new ColorModifierModel
						{
							Value = 60000
						}
					},
					new LuminanceModifier
					{
						LumMod = new ColorModifierModel
						{
							Value = 80000
						},
						LumOff = new ColorModifierModel
						{
							Value = 20000
						}
					},
					new LuminanceModifier
					{
						LumMod = new ColorModifierModel
						{
							Value = 80000
						}
					},
					new LuminanceModifier
					{
						LumMod = new ColorModifierModel
						{
							Value = 60000
						},
						LumOff = new ColorModifierModel
						{
							Value = 40000
						}
					},
					new LuminanceModifier
					{
						LumMod = new ColorModifierModel
						{
							Value = 50000
						}
					},
					new LuminanceModifier
					{
						LumMod = new ColorModifierModel
						{
							Value = 70000
						},
						LumOff = new ColorModifierModel
						{
							Value = 30000
						}
					},
					new LuminanceModifier
					{
						LumMod = new ColorModifierModel
						{
							Value = 70000
						}
					},
					new LuminanceModifier
					{
						LumMod = new ColorModifierModel
						{
							Value = 50000
						},
						LumOff = new ColorModifierModel
						{
							Value = 50000
						}
					}
				}
			};
		}

		/// <summary>
		/// Sets the depth-axis flag from the chart type. 3D column and bar types enable it, while
		/// Line3D, pie and surface types disable it; any other type leaves the current value as it
		/// is. The method also resets gapWidth to 150. It writes through plotArea, so
		/// CreateElements must have run first.
		/// </summary>
		private void InitializeDepthAxis()
		{
			this.gapWidth = 150;
			switch (this.chartType)
			{
			case ChartType.Column3D:
			case ChartType.ColumnClustered3D:
			case ChartType.ColumnStacked3D:
			case ChartType.ColumnStacked1003D:
				this.IsDepthAxisEnabled = true;
				return;
			case ChartType.BarClustered3D:
			case ChartType.BarStacked3D:
			case ChartType.BarStacked1003D:
				this.IsDepthAxisEnabled = true;
				return;
			case ChartType.Line3D:
				this.IsDepthAxisEnabled = false;
				return;
			case ChartType.Pie3D:
			case ChartType.Pie:
			case ChartType.PieOfPie:
			case ChartType.PieExploded:
			case ChartType.PieExploded3D:
				this.IsDepthAxisEnabled = false;
				return;
			case ChartType.Surface:
			case ChartType.SurfaceWireframe:
			case ChartType.SurfaceTopView:
			case ChartType.SurfaceTopViewWireframe:
				this.IsDepthAxisEnabled = false;
				return;
			}
		}

		/// <summary>
		/// Joins the container's worksheet name and the shape name with one space: sheet "Sheet1"
		/// and shape "Chart 1" give "Sheet1 Chart 1".
		/// </summary>
		public string FullName
		{
			get
			{
				return this.container.Worksheet.Name + " " + this.container.Name;
			}
		}

		/// <summary>
		/// Set only by LoadFromModel from a pivot source name; null until then, or when that sheet
		/// is not found.
		/// </summary>
		public Worksheet3 Worksheet
		{
			get
			{
				return this.worksheet;
			}
		}

		public Shape2 Container
		{
			get
			{
				return this.container;
			}
		}

		/// <summary>
		/// Returns without doing anything when the value equals the current type. Otherwise it
		/// rejects three cases: the default type, a stock type whose required series count (see
		/// GetStockSeriesCount) differs from the number of series present, and any type without
		/// pivot support while a pivot table is linked. Only after these checks does it store the
		/// type and run OnChartTypeChanged. For example, switching to StockOHLC with three series
		/// throws, because that type needs four.
		/// </summary>
		public ChartType ChartType
		{
			get
			{
				return this.chartType;
			}
			set
			{
				if (value == this.chartType)
				{
					return;
				}
				if (value == default(ChartType))
				{
					throw new NotSupportedException(LocalizedMessages.ExceptionDrawingInvalidChartType);
				}
				if (ChartConverter.IsStock(value) && this.GetStockSeriesCount(value) != this.seriesCollection.Count)
				{
					throw new InvalidOperationException(LocalizedMessages.ExceptionDrawingCanNotSetChartTypeForStockChart);
				}
				if (this.LinkedTable != null && !ChartConverter.SupportsPivot(value))
				{
					throw new NotSupportedException(LocalizedMessages.ExceptionInvalidChartTypePivotChart);
				}
				this.chartType = value;
				this.OnChartTypeChanged();
			}
		}

		/// <summary>
		/// Stores the type without validation and without OnChartTypeChanged, so series, axes and
		/// ranges are not refreshed.
		/// </summary>
		internal ChartType ChartTypeValue
		{
			set
			{
				this.chartType = value;
			}
		}

		public SeriesCollection2 SeriesCollection
		{
			get
			{
				return this.seriesCollection;
			}
		}

		public AxisCollection Axes
		{
			get
			{
				return this.axes;
			}
		}

		public ChartPlotArea PlotArea
		{
			get
			{
				return this.plotArea;
			}
		}

		/// <summary>
		/// Returns null while HasTitle is false, but the title object is kept, so its settings come
		/// back when the title is turned on again.
		/// </summary>
		public ChartTitle2 Title
		{
			get
			{
				if (!this.HasTitle)
				{
					return null;
				}
				return this.title;
			}
		}

		public ChartDataLabels DataLabels
		{
			get
			{
				return this.dataLabels;
			}
		}

		/// <summary>
		/// Returns null while HasLegend is false; the legend object and its settings stay in place.
		/// </summary>
		public ChartLegend Legend
		{
			get
			{
				if (!this.HasLegend)
				{
					return null;
				}
				return this.legend;
			}
		}

		/// <summary>
		/// Throws for types other than column, line, bar and area, and also when HasTrendlines has
		/// not enabled a data table. Otherwise it returns the object that HasTrendlines created.
		/// </summary>
		public ChartDataTable Trendlines
		{
			get
			{
				if (!this.SupportsDataTable())
				{
					throw new InvalidOperationException(LocalizedMessages.ExceptionChartDataTableNotSupportedChartType);
				}
				if (!this.hasTrendlines)
				{
					throw new InvalidOperationException(LocalizedMessages.ExceptionChartDataTableNotSupportedChartType);
				}
				return this.trendlines;
			}
		}

		/// <summary>
		/// Null for non-3D types. For 3D types the default floor is created on first read, so a
		/// chart switched to 3D after construction still gets one.
		/// </summary>
		public ChartFloor Floor
		{
			get
			{
				if (!ChartConverter.Is3D(this.chartType))
				{
					return null;
				}
				if (this.floor == null)
				{
					this.floor = this.CreateDefaultFloor();
				}
				return this.floor;
			}
		}

		/// <summary>
		/// Same pattern as Floor: null for non-3D types, otherwise created on first read and
		/// cached.
		/// </summary>
		public ChartWalls Walls
		{
			get
			{
				if (!ChartConverter.Is3D(this.chartType))
				{
					return null;
				}
				if (this.walls == null)
				{
					this.walls = new ChartWalls(this);
				}
				return this.walls as ChartWalls;
			}
		}

		public ChartWall SideWall
		{
			get
			{
				if (!ChartConverter.Is3D(this.chartType))
				{
					return null;
				}
				if (this.sideWall == null)
				{
					this.sideWall = new ChartWall(this);
				}
				return this.sideWall as ChartWall;
			}
		}

		public ChartWall BackWall
		{
			get
			{
				if (!ChartConverter.Is3D(this.chartType))
				{
					return null;
				}
				if (this.backWall == null)
				{
					this.backWall = new ChartWall(this);
				}
				return this.backWall as ChartWall;
			}
		}

		/// <summary>
		/// This property and the other 3D properties below read and write the plot area's 3D
		/// format. The casts require that format to be a ChartThreeDFormat.
		/// </summary>
		public bool RightAngleAxes
		{
			get
			{
				return ((ChartThreeDFormat)this.plotArea.Format.ThreeD).RightAngleAxes;
			}
			set
			{
				((ChartThreeDFormat)this.plotArea.Format.ThreeD).RightAngleAxes = value;
			}
		}

		/// <summary>
		/// Setting the shape reapplies it to every series at once; SetBarShape changes the field
		/// without that step.
		/// </summary>
		public BarShape ColumnShape
		{
			get
			{
				return this.columnShape;
			}
			set
			{
				this.columnShape = value;
				foreach (SeriesFormulas seriesItem in this.seriesCollection.Items)
				{
					seriesItem.ApplyBarShape();
				}
			}
		}

		/// <summary>
		/// Only an actual change reaches SetUpdateEnabled, which copies the flag onto every series.
		/// ToChartModel saves this flag as the model's PlotVisibleOnly value, and LoadChartModel
		/// reads it back from there.
		/// </summary>
		public bool IsUpdateEnabled
		{
			get
			{
				return this.updateEnabled;
			}
			set
			{
				if (value != this.updateEnabled)
				{
					this.SetUpdateEnabled(value);
				}
			}
		}

		/// <summary>
		/// Saved and loaded through the model's DisplayNaAsBlank value and a matching extension
		/// entry; see ToChartModel and LoadChartModel.
		/// </summary>
		public bool IsFormatted
		{
			get
			{
				return this.isFormatted;
			}
			set
			{
				this.isFormatted = value;
			}
		}

		public int DepthPercent
		{
			get
			{
				return ((ChartThreeDFormat)this.plotArea.Format.ThreeD).DepthPercent;
			}
			set
			{
				((ChartThreeDFormat)this.plotArea.Format.ThreeD).DepthPercent = value;
			}
		}

		/// <summary>
		/// Saved and loaded through the model's DisplayBlanksAs value using ChartConverter's
		/// mapping.
		/// </summary>
		public DisplayBlanksAs BlankCellDisplay
		{
			get
			{
				return this.blankCellDisplay;
			}
			set
			{
				this.blankCellDisplay = value;
			}
		}

		public double RotationY
		{
			get
			{
				return this.plotArea.Format.ThreeD.RotationY;
			}
			set
			{
				this.plotArea.Format.ThreeD.RotationY = value;
			}
		}

		/// <summary>
		/// Values outside 0 to 500 are ignored without error: 600 leaves the old width, while 0 and
		/// 500 are accepted.
		/// </summary>
		public int GapWidth
		{
			get
			{
				return this.gapWidth;
			}
			set
			{
				if (value >= 0 && value <= 500)
				{
					this.gapWidth = value;
				}
			}
		}

		/// <summary>
		/// Turning the legend on refreshes its entries so they match the current series. Turning it
		/// off keeps the legend object and its entries unchanged.
		/// </summary>
		public bool HasLegend
		{
			get
			{
				return this.hasLegend;
			}
			set
			{
				if (value != this.hasLegend)
				{
					this.hasLegend = value;
					if (value)
					{
						this.legend.Entries.Refresh(false);
					}
				}
			}
		}

		/// <summary>
		/// For types without data-table support the flag is forced to false, whatever value is
		/// passed. Otherwise enabling creates a new ChartDataTable and disabling drops it, so
		/// settings made on the earlier table are lost after turning it off and on again.
		/// </summary>
		public bool HasTrendlines
		{
			get
			{
				return this.hasTrendlines;
			}
			set
			{
				if (!this.SupportsDataTable())
				{
					this.hasTrendlines = false;
					return;
				}
				if (value != this.hasTrendlines)
				{
					this.hasTrendlines = value;
					if (value)
					{
						this.trendlines = new ChartDataTable(this);
						return;
					}
					this.trendlines = null;
				}
			}
		}

		public bool HasTitle
		{
			get
			{
				return this.hasTitle;
			}
			set
			{
				this.hasTitle = value;
			}
		}

		public int HeightPercent
		{
			get
			{
				return ((ChartThreeDFormat)this.plotArea.Format.ThreeD).HeightPercent;
			}
			set
			{
				((ChartThreeDFormat)this.plotArea.Format.ThreeD).HeightPercent = value;
			}
		}

		public int Perspective
		{
			get
			{
				return this.plotArea.Format.ThreeD.Perspective;
			}
			set
			{
				this.plotArea.Format.ThreeD.Perspective = value;
			}
		}

		public bool IsDepthAxisEnabled
		{
			get
			{
				return ((ChartThreeDFormat)this.plotArea.Format.ThreeD).IsDepthAxisEnabled;
			}
			set
			{
				((ChartThreeDFormat)this.plotArea.Format.ThreeD).IsDepthAxisEnabled = value;
			}
		}

		public double RotationX
		{
			get
			{
				return this.plotArea.Format.ThreeD.RotationX;
			}
			set
			{
				this.plotArea.Format.ThreeD.RotationX = value;
			}
		}

		/// <summary>
		/// Saved and loaded through the model's ShowLabelsOverMax value; see ToChartModel.
		/// </summary>
		public bool IsPlotVisibleOnly
		{
			get
			{
				return this.plotVisibleOnly;
			}
			set
			{
				this.plotVisibleOnly = value;
			}
		}

		/// <summary>
		/// Each of these single-group getters returns the first entry of its collection, or null
		/// when the collection is empty. The lookup creates and caches an empty collection for that
		/// group type if none exists yet.
		/// </summary>
		public ChartGroupItem Area3DChartGroup
		{
			get
			{
				return this.GetFirstGroup(ChartGroupType.Area3DGroup);
			}
		}

		public ChartGroupItem Bar3DChartGroup
		{
			get
			{
				return this.GetFirstGroup(ChartGroupType.Bar3DGroup);
			}
		}

		public ChartGroupItem Column3DChartGroup
		{
			get
			{
				return this.GetFirstGroup(ChartGroupType.Column3DGroup);
			}
		}

		public ChartGroupItem Line3DChartGroup
		{
			get
			{
				return this.GetFirstGroup(ChartGroupType.Line3DGroup);
			}
		}

		public ChartGroupItem Pie3DChartGroup
		{
			get
			{
				return this.GetFirstGroup(ChartGroupType.Pie3DGroup);
			}
		}

		public ChartGroupItem SurfaceChartGroup
		{
			get
			{
				return this.GetFirstGroup(ChartGroupType.SurfaceGroup);
			}
		}

		/// <summary>
		/// These getters never return null, because a missing collection is created and cached on
		/// first read.
		/// </summary>
		public ChartGroupItemCollection AreaGroup
		{
			get
			{
				return this.GetOrCreateGroup(ChartGroupType.AreaGroup);
			}
		}

		public ChartGroupItemCollection BarGroup
		{
			get
			{
				return this.GetOrCreateGroup(ChartGroupType.BarGroup);
			}
		}

		public ChartGroupItemCollection ColumnGroup
		{
			get
			{
				return this.GetOrCreateGroup(ChartGroupType.ColumnGroup);
			}
		}

		public ChartGroupItemCollection DoughnutGroup
		{
			get
			{
				return this.GetOrCreateGroup(ChartGroupType.DoughnutGroup);
			}
		}

		public ChartGroupItemCollection LineGroup
		{
			get
			{
				return this.GetOrCreateGroup(ChartGroupType.LineGroup);
			}
		}

		public ChartGroupItemCollection PieGroup
		{
			get
			{
				return this.GetOrCreateGroup(ChartGroupType.PieGroup);
			}
		}

		public ChartGroupItemCollection RadarGroup
		{
			get
			{
				return this.GetOrCreateGroup(ChartGroupType.RadarGroup);
			}
		}

		public ChartGroupItemCollection XYGroup
		{
			get
			{
				return this.GetOrCreateGroup(ChartGroupType.XYGroup);
			}
		}

		public ChartGroupItemCollection OtherGroup
		{
			get
			{
				return this.GetOrCreateGroup(ChartGroupType.OtherGroup);
			}
		}

		/// <summary>
		/// Null when no chart group is active, so callers must check the result before enumerating.
		/// GetChartGroup and LoadChartModel use the field directly instead.
		/// </summary>
		public ActiveChartGroupList ActiveChartGroups
		{
			get
			{
				if (this.activeChartGroups.Count <= 0)
				{
					return null;
				}
				return this.activeChartGroups;
			}
		}

		/// <summary>
		/// Forwards to the series collection, which updates the series' value formulas and cached
		/// ranges.
		/// </summary>
		public void UpdateSeriesValues(string formula, List<CellReference> ranges, RowCol rowCol)
		{
			this.seriesCollection.UpdateValues(formula, ranges, rowCol);
		}

		public void UpdateSeriesCategories(string formula, List<CellReference> ranges)
		{
			this.seriesCollection.UpdateCategories(formula, ranges);
		}

		/// <summary>
		/// Uses the same category update as UpdateSeriesCategories.
		/// </summary>
		public void UpdateSeriesXValues(string formula, List<CellReference> ranges)
		{
			this.seriesCollection.UpdateCategories(formula, ranges);
		}

		/// <summary>
		/// Removes the chart from the linked pivot table's layout blocks before deleting the
		/// container shape, so the table no longer holds this chart.
		/// </summary>
		public void Delete()
		{
			if (this.LinkedTable != null)
			{
				this.LinkedTable.LayoutBlocks.Remove(this);
			}
			this.container.Delete(true);
		}

		/// <summary>
		/// Writes the field and pushes the same value onto every series item, without the change
		/// check that the public setter performs.
		/// </summary>
		private void SetUpdateEnabled(bool enabled)
		{
			this.updateEnabled = enabled;
			for (int i = 0; i < this.seriesCollection.Items.Count; i++)
			{
				this.seriesCollection.Items[i].IsUpdateEnabled = enabled;
			}
		}

		/// <summary>
		/// Calls can be nested, and each must be matched by one EndUpdate. While the counter is
		/// above zero, NotifyChange drops every notification.
		/// </summary>
		public void BeginUpdate()
		{
			this.updateCount++;
		}

		/// <summary>
		/// Decrements the counter. One notification for the given target is sent only when the
		/// counter reaches zero and a target is supplied. Changes dropped while suspended are not
		/// replayed. For example, with Begin, Begin, End(Series), End(Series), only the second End
		/// sends a notification.
		/// </summary>
		public void EndUpdate(ChartChangeTarget? target = null, object sender = null, string propertyName = null)
		{
			this.updateCount--;
			if (this.updateCount == 0 && target != null)
			{
				this.NotifyChange(target.Value, sender, propertyName, null, null);
			}
		}

		internal bool IsUpdateSuspended
		{
			get
			{
				return this.updateCount > 0;
			}
		}

		/// <summary>
		/// Sends each change to exactly one handler chosen by target. Targets not listed here are
		/// ignored, and the handlers' return values are discarded.
		/// </summary>
		public void NotifyChange(ChartChangeTarget target, object sender, string propertyName, object newValue = null, object oldValue = null)
		{
			if (this.IsUpdateSuspended)
			{
				return;
			}
			if (target == ChartChangeTarget.SeriesCollection)
			{
				this.OnSeriesCollectionChanged(sender, propertyName, newValue, oldValue);
				return;
			}
			if (target == ChartChangeTarget.Series)
			{
				this.OnSeriesChanged(sender, propertyName, newValue, oldValue);
				return;
			}
			if (target == ChartChangeTarget.CategoryAxis)
			{
				this.OnCategoryAxisChanged(sender, propertyName, newValue, oldValue);
				return;
			}
			if (target == ChartChangeTarget.ChartGroup)
			{
				this.OnChartGroupChanged(sender, propertyName, newValue, oldValue);
				return;
			}
			if (target == ChartChangeTarget.Point)
			{
				this.OnPointChanged(sender, propertyName, newValue, oldValue);
			}
		}

		/// <summary>
		/// Converts the chart type to its group type and returns the first active group with that
		/// group type and axis group, or null when none matches.
		/// </summary>
		public ChartGroupItem GetChartGroup(ChartType chartType, AxisGroup axisGroup)
		{
			ChartGroupType groupType = ChartConverter.GetGroupType(chartType);
			using (IEnumerator<ChartGroupItem> enumerator = this.activeChartGroups.EnumerateGroups())
			{
				while (enumerator.MoveNext())
				{
					ChartGroupItem group = enumerator.Current;
					if (group.GroupType == groupType && group.AxisGroup == axisGroup)
					{
						return group;
					}
				}
			}
			return null;
		}

		internal void SetBarShape(BarShape shape)
		{
			this.columnShape = shape;
		}

		/// <summary>
		/// Handles change names for the whole series collection. Each min/max name recalculates
		/// only the matching axis. Value axes, including those for the stack names, are
		/// recalculated whenever they exist. Category axes are recalculated only when their
		/// effective type is not a plain category scale. "Collection" and "Restore" both re-derive
		/// the chart type from the series, rebuild axes, recalculate ranges and update multi-level
		/// labels. Restore refreshes legend entries every time, while Collection does so only when
		/// HasLegend is true. Returns true only when an axis was recalculated.
		/// </summary>
		private bool OnSeriesCollectionChanged(object sender, string propertyName, object newValue, object oldValue)
		{
			bool result = false;
			if (propertyName != null)
			{
				if (!(propertyName == "PrimaryValuesMinMax"))
				{
					if (!(propertyName == "SecondaryValuesMinMax"))
					{
						if (!(propertyName == "PrimaryXValuesMinMax"))
						{
							if (!(propertyName == "SecondaryXValuesMinMax"))
							{
								if (!(propertyName == "PrimaryStackValuesMinMax"))
								{
									if (!(propertyName == "SecondaryStackValuesMinMax"))
									{
										if (!(propertyName == "Collection"))
										{
											if (propertyName == "Restore")
											{
												this.UpdateChartTypeFromSeries();
												this.UpdateAxes();
												this.RecalcRanges();
												this.legend.Entries.Refresh(false);
												this.UpdateMultiLevelLabels();
											}
										}
										else
										{
											this.UpdateChartTypeFromSeries();
											this.UpdateAxes();
											this.RecalcRanges();
											if (this.HasLegend)
											{
												this.legend.Entries.Refresh(false);
											}
											this.UpdateMultiLevelLabels();
										}
									}
									else if (this.secondaryValueAxis != null)
									{
										this.secondaryValueAxis.RecalcMinMax();
										result = true;
									}
								}
								else if (this.primaryValueAxis != null)
								{
									this.primaryValueAxis.RecalcMinMax();
									result = true;
								}
							}
							else if (this.secondaryCategoryAxis != null && this.secondaryCategoryAxis.EffectiveCategoryType != CategoryType.CategoryScale)
							{
								this.secondaryCategoryAxis.RecalcMinMax();
								result = true;
							}
						}
						else if (this.primaryCategoryAxis != null && this.primaryCategoryAxis.EffectiveCategoryType != CategoryType.CategoryScale)
						{
							this.primaryCategoryAxis.RecalcMinMax();
							result = true;
						}
					}
					else if (this.secondaryValueAxis != null)
					{
						this.secondaryValueAxis.RecalcMinMax();
						result = true;
					}
				}
				else if (this.primaryValueAxis != null)
				{
					this.primaryValueAxis.RecalcMinMax();
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Handles changes to a single series, identified by property name; sender is the changed
		/// series.
		/// </summary>
		private void OnSeriesChanged(object sender, string propertyName, object newValue, object oldValue)
		{
			SeriesFormulas seriesItem = sender as SeriesFormulas;
			if (propertyName != null)
			{
				if (!(propertyName == "ChartType"))
				{
					if (!(propertyName == "AxisGroup"))
					{
						if (!(propertyName == "AreAllXValuesDateTime"))
						{
							if (!(propertyName == "ValuesMinMax"))
							{
								if (!(propertyName == "XValuesMinMax"))
								{
									if (!(propertyName == "XValuesFormula"))
									{
										if (!(propertyName == "IsMultiLevelXValues"))
										{
											if (!(propertyName == "XValues"))
											{
												if (!(propertyName == "Values"))
												{
													if (propertyName == "PlotOrder")
													{
														// Sorts all series by plot order, moves the changed
														// series to the 1-based position given by newValue,
														// then renumbers the series 1 to n. For example,
														// with A, B, C at 1, 2, 3 and C moved to 1: C is
														// removed and inserted at index 0, giving C, A, B,
														// which are numbered 1, 2, 3. A target index below
														// zero skips the move, but the list is still
														// renumbered.
														int previousOrder = (int)oldValue;
														int index = (int)newValue - 1;
														List<SeriesFormulas> list = this.seriesCollection.GetSeriesList(false, null);
														list.Sort((SeriesFormulas other, SeriesFormulas that) => other.PlotOrder - that.PlotOrder);
														if (index >= 0 && index <= list.Count)
														{
															list.Remove(seriesItem);
															list.Insert(index, seriesItem);
														}
														for (int i = 0; i < list.Count; i++)
														{
															list[i].SetPlotOrder(i + 1);
														}
													}
												}
												else
												{
													// Only plain stacked types need the stack range
													// recalculated. For unstacked and percent-stacked
													// types, a values change needs nothing more here.
													if (!ChartConverter.IsStacked(this.chartType) || ChartConverter.IsPercentStacked(this.chartType))
													{
														return;
													}
													this.seriesCollection.RecalcStackRange();
												}
											}
											else
											{
												// New x values are passed to the series collection
												// as the category names for the series' axis group.
												this.seriesCollection.SetCategoryNames(seriesItem.AxisGroup, newValue as object[]);
											}
										}
										else
										{
											// A pivot-linked chart keeps its category axis
											// setting. Otherwise the axis shows multi-level labels
											// exactly when this series has multi-level x values.
											Axis2 axis = this.axes.GetAxis(AxisType.Category, seriesItem.AxisGroup);
											if (axis == null || this.linkedTable != null)
											{
												return;
											}
											axis.NoMultiLevelLabels = !seriesItem.IsMultiLevelXValues;
											return;
										}
									}
									else
									{
										// Stores the new x-values formula, then re-evaluates
										// multi-level labels for both axis groups.
										this.seriesCollection.SetXValuesFormula(seriesItem, newValue as string);
										this.UpdateMultiLevelLabels();
									}
								}
								else
								{
									this.seriesCollection.RecalcXValueRange(seriesItem.AxisGroup);
								}
							}
							else if (!ChartConverter.IsStacked(this.chartType) || ChartConverter.IsPercentStacked(this.chartType))
							{
								this.seriesCollection.RecalcValueRange(seriesItem.AxisGroup);
							}
							else
							{
								this.seriesCollection.RecalcStackRange();
							}
						}
						else if (seriesItem.XValuesState == 0)
						{
							this.UpdateCategoryTypes(new AxisGroup?(seriesItem.AxisGroup));
						}
					}
					else
					{
						// Moving a series between axis groups can add or remove secondary axes, so
						// axes are rebuilt before ranges are recalculated.
						this.UpdateAxes();
						this.RecalcRanges();
					}
				}
				else if (this.UpdateChartTypeFromSeries())
				{
					this.UpdateAxes();
				}
			}
		}

		/// <summary>
		/// A CategoryNames change is passed to the series of the axis's group. A CategoryType
		/// change copies an explicit type to EffectiveCategoryType. The default value means
		/// automatic: the effective type is then derived from the series through
		/// GetEffectiveCategoryType.
		/// </summary>
		private void OnCategoryAxisChanged(object sender, string propertyName, object newValue, object oldValue)
		{
			Axis2 axis = sender as Axis2;
			if (propertyName != null)
			{
				if (!(propertyName == "CategoryNames"))
				{
					if (propertyName == "CategoryType")
					{
						CategoryType categoryType = axis.CategoryType;
						if (categoryType == default(CategoryType))
						{
							axis.EffectiveCategoryType = this.GetEffectiveCategoryType(axis.AxisGroup);
							return;
						}
						axis.EffectiveCategoryType = categoryType;
					}
					return;
				}
				this.seriesCollection.SetCategoryNames(axis.AxisGroup, newValue as object[]);
			}
		}

		/// <summary>
		/// A split type or split value change reapplies the split to each series in that group. An
		/// AxisGroup change rebuilds axes and ranges. The method always returns true.
		/// </summary>
		private bool OnChartGroupChanged(object sender, string propertyName, object newValue, object oldValue)
		{
			ChartGroupItem group = sender as ChartGroupItem;
			if (propertyName != null)
			{
				if (!(propertyName == "SplitType") && !(propertyName == "SplitValue"))
				{
					if (propertyName == "AxisGroup")
					{
						this.UpdateAxes();
						this.RecalcRanges();
					}
				}
				else
				{
					foreach (SeriesFormulas seriesItem in group.GetSeries())
					{
						seriesItem.ApplySplit();
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Moving a point to the secondary plot switches its chart group to a custom split. The
		/// group is found from the point series' chart type and axis group.
		/// </summary>
		private void OnPointChanged(object sender, string propertyName, object newValue, object oldValue)
		{
			LabelContext point = sender as LabelContext;
			if (propertyName == "SecondaryPlot")
			{
				this.GetChartGroup(point.Series.ChartType, point.Series.AxisGroup).SplitType = ChartSplitType.SplitByCustomSplit;
			}
		}

		/// <summary>
		/// Applies the chart type to the series. For non-stock types, each series applies the type
		/// itself. HLC and OHLC stock types draw every series as a line. VHLC and VOHLC draw the
		/// first series as clustered columns on the primary axis and the rest as lines on the
		/// secondary axis, which makes the next UpdateAxes create secondary axes. An empty
		/// collection is skipped.
		/// </summary>
		private void ApplyChartTypeToSeries()
		{
			if (this.seriesCollection.Count == 0)
			{
				return;
			}
			if (!ChartConverter.IsStock(this.chartType))
			{
				using (IEnumerator<SeriesFormulas> enumerator = this.seriesCollection.EnumerateSeries())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.ApplyChartType(null, null);
					}
				}
				return;
			}
			if (this.chartType == ChartType.StockHLC || this.chartType == ChartType.StockOHLC)
			{
				using (IEnumerator<SeriesFormulas> enumerator = this.seriesCollection.EnumerateSeries())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.ApplyChartType(new ChartType?(ChartType.Line), null);
					}
				}
				return;
			}
			if (this.chartType == ChartType.StockVHLC || this.chartType == ChartType.StockVOHLC)
			{
				this.seriesCollection[0].ApplyChartType(new ChartType?(ChartType.ColumnClustered), new AxisGroup?(AxisGroup.Primary));
				for (int i = 1; i < this.seriesCollection.Count; i++)
				{
					this.seriesCollection[i].ApplyChartType(new ChartType?(ChartType.Line), new AxisGroup?(AxisGroup.Secondary));
				}
			}
		}

		/// <summary>
		/// Recomputes cached data ranges. Value ranges for both axis groups are always recomputed.
		/// The x-value range of a group is recomputed when the type's x dimension is above 1 or
		/// that group's category axis is a time scale. The stack range is recomputed only for plain
		/// stacked types.
		/// </summary>
		private void RecalcRanges()
		{
			this.seriesCollection.RecalcValueRange(AxisGroup.Primary);
			this.seriesCollection.RecalcValueRange(AxisGroup.Secondary);
			int num = ChartConverter.GetXValuesDimension(this.chartType);
			// With the default type, the dimension comes from the series instead. Any series whose
			// effective type has an x dimension above 1 sets it, and the last such series wins.
			if (this.chartType == default(ChartType))
			{
				using (IEnumerator<SeriesFormulas> enumerator = this.seriesCollection.EnumerateSeries())
				{
					while (enumerator.MoveNext())
					{
						int num2 = ChartConverter.GetXValuesDimension(enumerator.Current.EffectiveChartType);
						if (num2 > 1)
						{
							num = num2;
						}
					}
				}
			}
			if (num > 1 || (this.primaryCategoryAxis != null && this.primaryCategoryAxis.EffectiveCategoryType == CategoryType.TimeScale))
			{
				this.seriesCollection.RecalcXValueRange(AxisGroup.Primary);
			}
			if (num > 1 || (this.secondaryCategoryAxis != null && this.secondaryCategoryAxis.EffectiveCategoryType == CategoryType.TimeScale))
			{
				this.seriesCollection.RecalcXValueRange(AxisGroup.Secondary);
			}
			if (ChartConverter.IsStacked(this.chartType) && !ChartConverter.IsPercentStacked(this.chartType))
			{
				this.seriesCollection.RecalcStackRange();
			}
		}

		/// <summary>
		/// Axes are added or removed first, then the series axis, then tick label positions and
		/// category types, which need the final set of axes.
		/// </summary>
		private void UpdateAxes()
		{
			this.UpdatePrimarySecondaryAxes();
			this.UpdateSeriesAxis();
			this.UpdateTickLabelPositions(default(AxisGroup?));
		}

		/// <summary>
		/// Decides which axis pairs exist. Primary axes stay unless the type has no axes at all,
		/// because hasPrimary starts true. Secondary axes exist only when some series uses the
		/// secondary group. Funnel gets no primary value axis. Existing axes are kept, so their
		/// formatting survives repeated calls, and removing an axis also nulls its cached field.
		/// </summary>
		private void UpdatePrimarySecondaryAxes()
		{
			bool hasPrimary = true;
			bool hasSecondary = false;
			if (ChartConverter.HasNoAxes(this.chartType))
			{
				hasSecondary = (hasPrimary = false);
			}
			else
			{
				foreach (SeriesFormulas seriesItem in this.seriesCollection.Items)
				{
					if (seriesItem.AxisGroup == AxisGroup.Primary)
					{
						hasPrimary = true;
					}
					if (seriesItem.AxisGroup == AxisGroup.Secondary)
					{
						hasSecondary = true;
					}
				}
			}
			if (hasPrimary)
			{
				if (this.primaryCategoryAxis == null)
				{
					this.primaryCategoryAxis = this.axes.Add(AxisType.Category, AxisGroup.Primary);
				}
				if (this.primaryValueAxis == null && this.chartType != ChartType.Funnel)
				{
					this.primaryValueAxis = this.axes.Add(AxisType.Value, AxisGroup.Primary);
				}
			}
			else
			{
				this.axes.RemoveAxis(AxisType.Value, AxisGroup.Primary);
				this.primaryValueAxis = null;
				this.axes.RemoveAxis(AxisType.Category, AxisGroup.Primary);
				this.primaryCategoryAxis = null;
			}
			if (hasSecondary)
			{
				if (this.secondaryValueAxis == null)
				{
					this.secondaryValueAxis = this.axes.Add(AxisType.Value, AxisGroup.Secondary);
					// A newly created Pareto secondary value axis is fixed to the range 0 to 1
					// with automatic scaling turned off; an existing axis is left as it is.
					if (this.chartType == ChartType.Pareto)
					{
						this.secondaryValueAxis.MaximumScaleIsAuto = false;
						this.secondaryValueAxis.MaximumScale = 1.0;
						this.secondaryValueAxis.MinimumScaleIsAuto = false;
						this.secondaryValueAxis.MinimumScale = 0.0;
					}
				}
				// Pareto and Histogram get no secondary category axis, and an existing one is not
				// replaced.
				if (this.secondaryCategoryAxis != null || this.chartType == ChartType.Pareto || this.chartType == ChartType.Histogram)
				{
					return;
				}
				this.secondaryCategoryAxis = this.axes.Add(AxisType.Category, AxisGroup.Secondary);
				return;
			}
			else
			{
				this.axes.RemoveAxis(AxisType.Value, AxisGroup.Secondary);
				this.secondaryValueAxis = null;
				this.axes.RemoveAxis(AxisType.Category, AxisGroup.Secondary);
				this.secondaryCategoryAxis = null;
			}
		}

		/// <summary>
		/// Adds a primary series axis, if missing, for types that have one; for all other types it
		/// removes the axis and clears the field.
		/// </summary>
		private void UpdateSeriesAxis()
		{
			if (ChartConverter.HasSeriesAxis(this.chartType))
			{
				if (this.seriesAxis == null)
				{
					this.seriesAxis = this.axes.Add(AxisType.SeriesAxis, AxisGroup.Primary);
					return;
				}
			}
			else
			{
				this.axes.RemoveAxis(AxisType.SeriesAxis, AxisGroup.Primary);
				this.seriesAxis = null;
			}
		}

		/// <summary>
		/// For each axis group that has series, the category axis shows multi-level labels when any
		/// of those series has multi-level x values. Groups without series, and pivot-linked
		/// charts, are left unchanged.
		/// </summary>
		private void UpdateMultiLevelLabels()
		{
			List<SeriesFormulas> list = this.seriesCollection.GetSeriesList(true, new AxisGroup?(AxisGroup.Primary));
			if (list.Count > 0)
			{
				Axis2 axis = this.axes.GetAxis(AxisType.Category, AxisGroup.Primary);
				if (axis != null && this.linkedTable == null)
				{
					axis.NoMultiLevelLabels = !list.Any((SeriesFormulas item) => item.IsMultiLevelXValues);
				}
			}
			List<SeriesFormulas> list2 = this.seriesCollection.GetSeriesList(true, new AxisGroup?(AxisGroup.Secondary));
			if (list2.Count > 0)
			{
				Axis2 axis2 = this.axes.GetAxis(AxisType.Category, AxisGroup.Secondary);
				if (axis2 != null && this.linkedTable == null)
				{
					axis2.NoMultiLevelLabels = !list2.Any((SeriesFormulas item) => item.IsMultiLevelXValues);
				}
			}
		}

		/// <summary>
		/// Non-3D types keep their current rotation. Pie3D uses X 0 and Y 30. The two top-view
		/// surface types use X 0, Y 90 and perspective 0. Every other 3D type uses X 20 and Y 15.
		/// </summary>
		private void InitializeRotation()
		{
			if (ChartConverter.Is3D(this.chartType))
			{
				if (ChartConverter.IsPie3D(this.chartType))
				{
					this.plotArea.Format.ThreeD.RotationX = 0.0;
					this.plotArea.Format.ThreeD.RotationY = 30.0;
					return;
				}
				if (this.chartType == ChartType.SurfaceTopView || this.chartType == ChartType.SurfaceTopViewWireframe)
				{
					this.plotArea.Format.ThreeD.RotationX = 0.0;
					this.plotArea.Format.ThreeD.RotationY = 90.0;
					this.plotArea.Format.ThreeD.Perspective = 0;
					return;
				}
				this.plotArea.Format.ThreeD.RotationX = 20.0;
				this.plotArea.Format.ThreeD.RotationY = 15.0;
			}
		}

		/// <summary>
		/// Runs UpdateCategoryTypes for the given group, or for both groups when it is null. It
		/// then sets tick labels: low on the primary category axis for Waterfall, none on the
		/// primary value axis for top-view surface types, and next to the axis on the primary value
		/// axis of every other type.
		/// </summary>
		private void UpdateTickLabelPositions(AxisGroup? axisGroup = null)
		{
			this.UpdateCategoryTypes(axisGroup);
			if (this.primaryCategoryAxis != null && this.chartType == ChartType.Waterfall)
			{
				this.primaryCategoryAxis.TickLabelPosition = TickLabelPosition.Low;
			}
			if (this.primaryValueAxis != null)
			{
				if (this.chartType == ChartType.SurfaceTopView || this.chartType == ChartType.SurfaceTopViewWireframe)
				{
					this.primaryValueAxis.TickLabelPosition = TickLabelPosition.None;
					return;
				}
				this.primaryValueAxis.TickLabelPosition = TickLabelPosition.NextToAxis;
			}
		}

		/// <summary>
		/// Only axes whose CategoryType is the default (automatic) get a derived effective type;
		/// explicitly set types are left alone. A null axisGroup covers both groups.
		/// </summary>
		private void UpdateCategoryTypes(AxisGroup? axisGroup = null)
		{
			if (this.primaryCategoryAxis != null && this.primaryCategoryAxis.CategoryType == default(CategoryType) && (axisGroup == null || axisGroup.Value == AxisGroup.Primary))
			{
				this.primaryCategoryAxis.EffectiveCategoryType = this.GetEffectiveCategoryType(AxisGroup.Primary);
			}
			if (this.secondaryCategoryAxis != null && this.secondaryCategoryAxis.CategoryType == default(CategoryType) && (axisGroup == null || axisGroup.Value == AxisGroup.Secondary))
			{
				this.secondaryCategoryAxis.EffectiveCategoryType = this.GetEffectiveCategoryType(AxisGroup.Secondary);
			}
		}

		/// <summary>
		/// The order matters. The series take the new type first, so UpdateAxes sees their axis
		/// groups. Axis layouts are applied to the rebuilt axes, and ranges are recalculated on the
		/// final set of axes. Rotation, extended-style state and data-table state are then set for
		/// the new type.
		/// </summary>
		private void OnChartTypeChanged()
		{
			this.ApplyChartTypeToSeries();
			this.UpdateAxes();
			this.axes.ApplyAxisLayouts();
			this.RecalcRanges();
			this.InitializeRotation();
			this.ClearChartExStyles();
			this.UpdateDataTableState();
		}

		/// <summary>
		/// Only column, line, bar and area types support the data table exposed as Trendlines.
		/// </summary>
		private bool SupportsDataTable()
		{
			return ChartConverter.IsColumn(this.ChartType) || ChartConverter.IsLine(this.ChartType) || ChartConverter.IsBar(this.ChartType) || ChartConverter.IsArea(this.ChartType);
		}

		/// <summary>
		/// Keeps hasTrendlines matching whether a table object exists. For unsupported types the
		/// flag becomes false, but the table object is kept, so switching back to a supported type
		/// turns the flag on again.
		/// </summary>
		private void UpdateDataTableState()
		{
			if (this.SupportsDataTable())
			{
				this.hasTrendlines = (this.trendlines != null);
				return;
			}
			this.hasTrendlines = false;
		}

		/// <summary>
		/// When the new type is not an extended chart type, the loaded document's chart and colour
		/// styles are dropped; extended types keep them.
		/// </summary>
		private void ClearChartExStyles()
		{
			if (ChartConverter.IsChartEx(this.ChartType))
			{
				return;
			}
			if (this.model != null)
			{
				if (this.model.ChartStyle != null)
				{
					this.model.ChartStyle = null;
				}
				if (this.model.ColorStyle != null)
				{
					this.model.ColorStyle = null;
				}
			}
		}

		/// <summary>
		/// Re-derives the chart-level type from the series. A series that is incompatible with, and
		/// different from, the first series makes the result Combo. When all series are compatible
		/// and the first series' type is incompatible with the current chart type, that type is
		/// adopted. The field is written directly, skipping the setter's checks and
		/// OnChartTypeChanged, and nothing changes while the current type is locked. Returns true
		/// only when the type changed; an empty collection returns false.
		/// </summary>
		private bool UpdateChartTypeFromSeries()
		{
			if (this.seriesCollection.Count == 0)
			{
				return false;
			}
			ChartType firstType = this.seriesCollection[0].ChartType;
			bool allSame = true;
			ChartType newType = this.chartType;
			using (IEnumerator<SeriesFormulas> enumerator = this.seriesCollection.EnumerateSeries())
			{
				while (enumerator.MoveNext())
				{
					SeriesFormulas seriesItem = enumerator.Current;
					if (!this.AreCompatibleTypes(firstType, seriesItem.ChartType) && seriesItem.ChartType != firstType)
					{
						allSame = false;
						newType = ChartType.Combo;
					}
				}
			}
			if (allSame && firstType != this.chartType && !this.AreCompatibleTypes(firstType, this.chartType))
			{
				newType = firstType;
			}
			if (newType != this.chartType && !ChartConverter.IsTypeLocked(this.chartType))
			{
				this.chartType = newType;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Histogram and Pareto are compatible with each other in either order; otherwise both
		/// types must be groupable. A non-groupable type other than those two is not compatible
		/// even with itself, which is why callers also compare the types for equality.
		/// </summary>
		private bool AreCompatibleTypes(ChartType first, ChartType second)
		{
			if ((first == ChartType.Histogram || first == ChartType.Pareto) && (second == ChartType.Pareto || second == ChartType.Histogram))
			{
				return true;
			}
			if (ChartConverter.IsGroupable(first) && ChartConverter.IsGroupable(second))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Derives the category axis type for one axis group from the x dimension that
		/// ChartConverter reports for the chart type.
		/// </summary>
		private CategoryType GetEffectiveCategoryType(AxisGroup axisGroup)
		{
			int num = ChartConverter.GetXValuesDimension(this.chartType);
			IEnumerable<SeriesFormulas> enumerable = this.seriesCollection.GetSeriesByGroup(axisGroup);
			// A dimension of -1 makes the decision from the series. Distinct dimensions of their
			// base types are collected. Exactly one distinct value of 1 gives a time scale when
			// the group's first series has date x values, and a category scale otherwise. Exactly
			// one other value gives a value scale, and none or several give a category scale. For
			// example, two series both at 2 give ValueScale, while series at 1 and 2 give
			// CategoryScale.
			if (num == -1)
			{
				List<int> list = new List<int>();
				foreach (SeriesFormulas seriesItem in enumerable)
				{
					int item = ChartConverter.GetXValuesDimension(seriesItem.BaseChartType);
					if (!list.Contains(item))
					{
						list.Add(item);
					}
				}
				if (list.Count == 1)
				{
					if (list[0] == 1)
					{
						if (!this.HasDateCategories(axisGroup))
						{
							return CategoryType.CategoryScale;
						}
						return CategoryType.TimeScale;
					}
					return CategoryType.ValueScale;
				}
				else
				{
					if (list.Count > 1)
					{
						return CategoryType.CategoryScale;
					}
					return CategoryType.CategoryScale;
				}
			}
			else if (num == 1)
			{
				if (this.seriesCollection.Count == 0)
				{
					return CategoryType.CategoryScale;
				}
				if (!this.HasDateCategories(axisGroup))
				{
					return CategoryType.CategoryScale;
				}
				return CategoryType.TimeScale;
			}
			else
			{
				// Any other dimension above 1 gives a value scale; 0 or below gives a category
				// scale.
				if (num <= 1)
				{
					return CategoryType.CategoryScale;
				}
				return CategoryType.ValueScale;
			}
		}

		/// <summary>
		/// Looks only at the first series in the group. With no such series, or no x values, the
		/// result is false.
		/// </summary>
		private bool HasDateCategories(AxisGroup axisGroup)
		{
			SeriesFormulas seriesItem = this.seriesCollection.GetSeriesAt(0, new AxisGroup?(axisGroup));
			return seriesItem != null && seriesItem.XValues != null && ChartConverter.AreDateValues(this.container.Worksheet, seriesItem.XValues, this.IsUpdateEnabled);
		}

		/// <summary>
		/// 3D area floors get a dark theme outline at 0.85 brightness; all other floors get zero
		/// thickness.
		/// </summary>
		internal ChartFloor CreateDefaultFloor()
		{
			ChartFloor floor = new ChartFloor(this);
			if (ChartConverter.IsArea(this.chartType) && ChartConverter.Is3D(this.chartType))
			{
				floor.Format.Line.Weight = FontMetrics.EmuToPoints(9525L);
				floor.Format.Line.Color.ObjectThemeColor = ThemeColor.Dark1;
				((ShapeColor)floor.Format.Line.Color).Brightness = 0.85;
			}
			else
			{
				floor.Thickness = 0;
			}
			return floor;
		}

		/// <summary>
		/// Number of series each stock type needs: HLC 3, OHLC and VHLC 4, VOHLC 5. Any other type
		/// returns -1, and the ChartType setter only asks about stock types.
		/// </summary>
		private int GetStockSeriesCount(ChartType chartType)
		{
			if (chartType == ChartType.StockHLC)
			{
				return 3;
			}
			if (chartType == ChartType.StockOHLC || chartType == ChartType.StockVHLC)
			{
				return 4;
			}
			if (chartType != ChartType.StockVOHLC)
			{
				return -1;
			}
			return 5;
		}

		/// <summary>
		/// Creates and caches one collection per group type on first request, so later calls return
		/// the same instance.
		/// </summary>
		internal ChartGroupItemCollection GetOrCreateGroup(ChartGroupType groupType)
		{
			ChartGroupItemCollection groups;
			if (!this.chartGroups.TryGetValue(groupType, out groups))
			{
				groups = new ChartGroupItemCollection(this, groupType);
				this.chartGroups[groupType] = groups;
			}
			return groups;
		}

		private ChartGroupItem GetFirstGroup(ChartGroupType groupType)
		{
			ChartGroupItemCollection groups = this.GetOrCreateGroup(groupType);
			if (groups != null && groups.Count > 0)
			{
				return groups[0];
			}
			return null;
		}

		/// <summary>
		/// Loads a ChartDocument into this chart. The document is stored even when null, so a later
		/// ToModel starts from a new document. The plot area and 3D settings load first, then the
		/// saved styles, the pivot link, the chart body, legend format overrides, user shapes and
		/// finally the pivot button flags.
		/// </summary>
		public void LoadFromModel(ChartDocument document, DrawingContext2 context)
		{
			this.model = document;
			if (document == null)
			{
				return;
			}
			// Detected once from the raw document and passed to plot area, chart and legend
			// loading.
			bool isChartEx = this.IsChartExModel(document);
			this.LoadPlotAreaModel(document, context, isChartEx);
			if (document.ColorStyle != null)
			{
				this.colorStyle = document.ColorStyle;
			}
			if (document.ChartStyle != null)
			{
				this.chartStyle = document.ChartStyle;
			}
			// The pivot source name holds an optional bracketed prefix, a sheet name and a table
			// name. For "[b]Sheet1!Pivot1" the last ']' is at index 2 and the last '!' at 9,
			// giving sheet "Sheet1" and table "Pivot1". Without a ']' the sheet name starts at
			// index 0.
			if (document.PivotSource != null && !string.IsNullOrEmpty(document.PivotSource.Name))
			{
				int num = document.PivotSource.Name.LastIndexOf(']');
				int num2 = document.PivotSource.Name.LastIndexOf('!');
				string text = document.PivotSource.Name.Substring(num + 1, num2 - num - 1);
				string name = document.PivotSource.Name.Substring(num2 + 1);
				this.worksheet = this.Container.Worksheet.Workbook.Worksheets[text];
				if (this.worksheet != null)
				{
					// The first table whose name matches becomes the link, and this chart adds
					// itself to that table's layout blocks; Delete later removes it.
					foreach (PivotTableModel table in ((PivotSheet)this.Container.Worksheet.Workbook.Worksheets[text].Conditions).Tables)
					{
						if (string.Equals(table.customListName, name))
						{
							(this.linkedTable = table).LayoutBlocks.Add(this);
							break;
						}
					}
				}
			}
			if (this.model.Chart != null)
			{
				this.LoadChartModel(this.model.Chart, context, isChartEx);
			}
			if (this.model.FormatOverrides != null && this.legend != null)
			{
				this.legend.Entries.LoadFormats(this.model.FormatOverrides, context);
			}
			if (this.model.UserShapes != null)
			{
				this.ApplySeriesModels(this.model.UserShapes);
			}
			if (this.model.ExtensionList != null)
			{
				// All button flags are cleared first, so any flag not set by an extension entry
				// reads as false.
				this.ResetFormatting();
				foreach (ExtensionEntry entry in this.model.ExtensionList.Items)
				{
					if (entry.PivotOptions != null)
					{
						this.Formatting.ShowFilterButtons = entry.PivotOptions.DropZoneFilter.Value;
						this.Formatting.ShowAxisButtons = entry.PivotOptions.DropZoneCategories.Value;
						this.Formatting.ShowValueButtons = entry.PivotOptions.DropZoneData.Value;
						this.Formatting.ShowLegendButtons = entry.PivotOptions.DropZoneSeries.Value;
						this.Formatting.ShowAllButtons = entry.PivotOptions.DropZonesVisible.Value;
					}
					if (entry.PivotOptions16 != null)
					{
						this.Formatting.ShowExpandCollapseButtons = entry.PivotOptions16.ShowExpandCollapseFieldButtons.Value;
					}
				}
			}
		}

		private void ResetFormatting()
		{
			this.Formatting.ShowFilterButtons = false;
			this.Formatting.ShowAxisButtons = false;
			this.Formatting.ShowValueButtons = false;
			this.Formatting.ShowLegendButtons = false;
			this.Formatting.ShowAllButtons = false;
			this.Formatting.ShowExpandCollapseButtons = false;
		}

		/// <summary>
		/// Treats the document as an extended chart when its plot area has a region element list
		/// and the first element's kind is one of those listed. An empty list counts as treemap and
		/// is therefore extended. A document without that structure is not extended.
		/// </summary>
		private bool IsChartExModel(ChartDocument document)
		{
			if (document != null && document.Chart != null && document.Chart.PlotArea != null && document.Chart.PlotArea.Region != null && document.Chart.PlotArea.Region.Elements != null)
			{
				ChartExType chartExType = ChartExType.treemap;
				if (document.Chart.PlotArea.Region.Elements.Count > 0 && document.Chart.PlotArea.Region.Elements[0] != null)
				{
					chartExType = document.Chart.PlotArea.Region.Elements[0].Title;
				}
				return chartExType == ChartExType.sunburst || chartExType == ChartExType.treemap || chartExType == ChartExType.funnel || chartExType == ChartExType.waterfall || chartExType == default(ChartExType) || chartExType == ChartExType.clusteredColumn || chartExType == ChartExType.paretoLine;
			}
			return false;
		}

		/// <summary>
		/// Rounded corners default to false when the document has no value. 3D settings are loaded
		/// only when the document holds a view, a scene or a 3D shape; otherwise the plot area
		/// keeps the 3D defaults set at construction.
		/// </summary>
		private void LoadPlotAreaModel(ChartDocument document, DrawingContext2 context, bool isChartEx)
		{
			this.plotArea.LoadFromModel(new PlotAreaModelInfo
			{
				RoundedCorners = ((document.RoundedCorners == null) ? false : document.RoundedCorners.Value),
				ShapeProperties = document.ShapeProperties,
				TextProperties = document.TextProperties,
				IsChartEx = isChartEx
			}, context);
			if (document.Chart != null || document.ShapeProperties != null)
			{
				ThreeDModelInfo threeDInfo = new ThreeDModelInfo();
				if (document.Chart != null)
				{
					threeDInfo.View = document.Chart.View3D;
				}
				if (document.ShapeProperties != null)
				{
					threeDInfo.Scene = document.ShapeProperties.Scene;
					threeDInfo.Shape3D = document.ShapeProperties.Shape3D;
				}
				if (threeDInfo.View != null || threeDInfo.Shape3D != null || threeDInfo.Scene != null)
				{
					((ChartThreeDFormat)this.plotArea.BaseFormat.ThreeD).LoadFromModel(threeDInfo, context);
				}
			}
		}

		/// <summary>
		/// Writes the chart into a ChartDocument. With reuse, the loaded document is updated in
		/// place. Without it, a clone is filled and the loaded model stays unchanged. With no
		/// loaded model, a new document is made.
		/// </summary>
		public ChartDocument ToModel(DrawingContext2 context, bool reuse = true)
		{
			ChartDocument document = (this.model != null) ? (reuse ? this.model : this.model.Clone()) : new ChartDocument();
			if (document.AlternateContent == null)
			{
				// The alternate-content block is built once, from the loaded chart style's number
				// or from 2 when there is no style; an existing block is kept.
				int num = 2;
				if (document.ChartStyle != null)
				{
					num = document.ChartStyle.StyleNumber;
				}
				document.AlternateContent = this.BuildAlternateContent(num);
			}
			document.Date1904 = false;
			document.Language = (LanguageValue)context.Culture.LanguageTag;
			// Falls back to "en-US" when the culture gives an empty language tag.
			if (string.IsNullOrEmpty(document.Language.Value))
			{
				document.Language = "en-US";
			}
			// Rounded corners are copied only when reusing the model and a plot area exists.
			if (this.plotArea != null & reuse)
			{
				document.RoundedCorners = this.plotArea.RoundedCorners;
			}
			if (this.linkedTable != null)
			{
				if (document.PivotSource == null)
				{
					document.PivotSource = new PivotSource();
				}
				// Written in the same bracket, sheet, '!' and table form that LoadFromModel
				// parses, with a fixed bracketed prefix. An unlinked chart drops its pivot source.
				document.PivotSource.Name = string.Format(System.Globalization.CultureInfo.InvariantCulture, "[Book1.xlsx]{0}!{1}", new object[]
				{
					this.linkedTable.Host.Name,
					this.linkedTable.customListName
				});
			}
			else
			{
				document.PivotSource = null;
			}
			document.Chart = this.ToChartModel(context, reuse);
			if (this.legend != null && this.legend.Entries.Count > 0)
			{
				// Each legend entry's position is used as its index, even when entries are
				// skipped: if only entries 0 and 2 have overrides, the list holds indices 0 and 2.
				// When no entry has an override, nothing is written and any existing overrides
				// remain.
				int num2 = 0;
				System.Collections.Generic.List<AnchorPoint> list = new System.Collections.Generic.List<AnchorPoint>();
				foreach (LegendEntry entry in this.legend.Entries.GetEntries())
				{
					AxisStyle format = entry.ToFormatModel(context, reuse);
					if (format != null)
					{
						list.Add(new AnchorPoint
						{
							Index = (uint)num2,
							Location = format
						});
					}
					num2++;
				}
				if (list.Count > 0)
				{
					document.FormatOverrides = new AnchorPointList
					{
						Points = list
					};
				}
			}
			// Extended types get chart data formulas and a chart style, either the loaded one or
			// CreateDefaultChartStyle. Other types drop the chart style. A colour style is always
			// written.
			if (ChartConverter.IsChartEx(this.chartType))
			{
				document.ChartData = this.CreateSeriesDataFormulas(document.Chart.PlotArea, context, reuse);
				document.ChartStyle = ((this.chartStyle != null) ? this.chartStyle : this.CreateDefaultChartStyle());
			}
			else
			{
				document.ChartStyle = null;
			}
			document.ColorStyle = ((this.colorStyle != null) ? this.colorStyle : this.CreateDefaultColorStyle());
			// Plot area shape and text properties fill only values missing from the document, so
			// values already in a reused document are kept.
			if (this.plotArea != null)
			{
				PlotAreaModelInfo plotAreaInfo = this.plotArea.ToModel(context, reuse);
				if (document.ShapeProperties == null)
				{
					document.ShapeProperties = plotAreaInfo.ShapeProperties;
				}
				if (document.TextProperties == null)
				{
					document.TextProperties = plotAreaInfo.TextProperties;
				}
			}
			document.UserShapes = this.ToSeriesModels(context, reuse);
			this.WritePivotOptions(document);
			return document;
		}

		/// <summary>
		/// Without a pivot link the whole extension list is dropped. With a link, one entry carries
		/// the drop-zone flags that are on and another carries the expand/collapse flag. When no
		/// flag is on, the document's existing list is left as it was.
		/// </summary>
		private void WritePivotOptions(ChartDocument document)
		{
			bool hasButtons = false;
			bool hasExpandCollapse = false;
			if (this.linkedTable == null)
			{
				document.ExtensionList = null;
				return;
			}
			if (this.Formatting.ShowAllButtons || this.Formatting.ShowAxisButtons || this.Formatting.ShowLegendButtons || this.Formatting.ShowFilterButtons || this.Formatting.ShowValueButtons)
			{
				hasButtons = true;
			}
			if (this.Formatting.ShowExpandCollapseButtons)
			{
				hasExpandCollapse = true;
			}
			if (hasButtons || hasExpandCollapse)
			{
				document.ExtensionList = new ExtensionModel();
				if (hasButtons)
				{
					ExtensionEntry item = new ExtensionEntry
					{
						PivotOptions = new PivotOptionsModel()
					};
					if (this.Formatting.ShowAllButtons)
					{
						item.PivotOptions.DropZonesVisible = true;
					}
					if (this.Formatting.ShowAxisButtons)
					{
						item.PivotOptions.DropZoneCategories = true;
					}
					if (this.Formatting.ShowLegendButtons)
					{
						item.PivotOptions.DropZoneSeries = true;
					}
					if (this.Formatting.ShowFilterButtons)
					{
						item.PivotOptions.DropZoneFilter = true;
					}
					if (this.Formatting.ShowValueButtons)
					{
						item.PivotOptions.DropZoneData = true;
					}
					document.ExtensionList.Items.Add(item);
				}
				if (hasExpandCollapse)
				{
					ExtensionEntry item2 = new ExtensionEntry
					{
						PivotOptions16 = new PivotOptions16Model()
					};
					item2.PivotOptions16.ShowExpandCollapseFieldButtons = true;
					document.ExtensionList.Items.Add(item2);
				}
			}
		}

		/// <summary>
		/// Builds chart data for extended types from the plot area's region elements. When an
		/// element's text-source formula matches an existing defined name, it is replaced by that
		/// name's FontName. An element's hyperlink Target becomes a category dimension, and its
		/// Action becomes a numeric dimension (size for bubble types, value otherwise). Each
		/// dimension gets a new defined name, added to the workbook with the reference as its text,
		/// and the element is tagged with its index. Items with no dimensions are not added.
		/// </summary>
		internal ChartDataModel CreateSeriesDataFormulas(PlotArea plotAreaModel, DrawingContext2 context, bool reuse = true)
		{
			ChartDataModel chartData;
			if (this.model != null && this.model.ChartData != null)
			{
				chartData = (reuse ? this.model.ChartData : this.model.ChartData.Clone());
			}
			else
			{
				chartData = new ChartDataModel();
			}
			System.Collections.Generic.List<DrawingElement> elements = plotAreaModel.Region.Elements;
			System.Collections.Generic.List<ChartDataItemModel> list = new System.Collections.Generic.List<ChartDataItemModel>();
			INameCollection names = this.container.Worksheet.Workbook.CellMap.Names;
			for (int i = 0; i < elements.Count; i++)
			{
				DrawingElement element = elements[i];
				string formula = null;
				if (element.Style != null && element.Style.TextSource != null && element.Style.TextSource.Reference != null)
				{
					formula = element.Style.TextSource.Reference.Formula;
				}
				if (formula != null)
				{
					CellFormat5 existingName = null;
					if (names.TryGetName(formula, out existingName))
					{
						element.Style.TextSource.Reference.Formula = existingName.FontName;
					}
				}
				ActionLink link = new ActionLink();
				if (element.Hyperlink != null)
				{
					link = element.Hyperlink;
				}
				if (link.Action != null || link.Target != null)
				{
					element.Axis = new DataId
					{
						Id = (uint)i
					};
				}
				ChartDataItemModel item = new ChartDataItemModel();
				if (link.Target != null)
				{
					item.Id = (uint)i;
					System.Collections.Generic.List<DimensionModel> list2 = new System.Collections.Generic.List<DimensionModel>();
					DimensionModel dimension = new DimensionModel();
					dimension.Type = LevelType.cat;
					string categoryName = this.CreateUniqueName(names, this.ChartType);
					List<GrapeCity.Documents.Excel.CellReference> categoryReferences = ((Worksheet3)this.Container.Worksheet).dl.Tokenize(link.Target);
					bool isCategoryRow = false;
					// The dimension is marked as row-oriented when the first reference in the
					// target covers a single row; otherwise no direction is set.
					if (categoryReferences != null && categoryReferences.Count > 0)
					{
						GrapeCity.Documents.Excel.CellReference reference = categoryReferences[0];
						if (reference.StartRow == reference.EndRow)
						{
							dimension.Formula = new OOModels.FormulaReference
							{
								Text = categoryName,
								Direction = new TextDirection2?(TextDirection2.row)
							};
							isCategoryRow = true;
						}
					}
					if (!isCategoryRow)
					{
						dimension.Formula = new OOModels.FormulaReference
						{
							Text = categoryName
						};
					}
					list2.Add(dimension);
					item.StringDimensions = list2;
					CellFormat5 categoryDefinedName = new CellFormat5();
					categoryDefinedName.IsBold = true;
					categoryDefinedName.FontName = categoryName;
					categoryDefinedName.Text = link.Target;
					// Adding the name raises names.Count, so the next CreateUniqueName call starts
					// from a higher number.
					names.Add(categoryDefinedName);
				}
				if (link.Action != null)
				{
					item.Id = (uint)i;
					System.Collections.Generic.List<NumericDimension> list3 = new System.Collections.Generic.List<NumericDimension>();
					NumericDimension numericDimension = new NumericDimension();
					if (ChartConverter.IsBubble(this.chartType))
					{
						numericDimension.Type = DimensionType.size;
					}
					else
					{
						numericDimension.Type = DimensionType.val;
					}
					// Numeric dimensions follow the same naming, direction and registration steps
					// as the category dimension above.
					string valueName = this.CreateUniqueName(names, this.ChartType);
					bool isValueRow = false;
					List<GrapeCity.Documents.Excel.CellReference> valueReferences = ((Worksheet3)this.Container.Worksheet).dl.Tokenize(link.Action);
					if (valueReferences != null && valueReferences.Count > 0)
					{
						GrapeCity.Documents.Excel.CellReference reference2 = valueReferences[0];
						if (reference2.StartRow == reference2.EndRow)
						{
							numericDimension.Formula = new OOModels.FormulaReference
							{
								Text = valueName,
								Direction = new TextDirection2?(TextDirection2.row)
							};
							isValueRow = true;
						}
					}
					if (!isValueRow)
					{
						numericDimension.Formula = new OOModels.FormulaReference
						{
							Text = valueName
						};
					}
					list3.Add(numericDimension);
					item.NumericDimensions = list3;
					CellFormat5 valueDefinedName = new CellFormat5();
					valueDefinedName.IsBold = true;
					valueDefinedName.FontName = valueName;
					valueDefinedName.Text = link.Action;
					names.Add(valueDefinedName);
				}
				if (item.StringDimensions.Count > 0 || item.NumericDimensions.Count > 0)
				{
					list.Add(item);
				}
			}
			chartData.Items = list;
			return chartData;
		}

		/// <summary>
		/// Appends names.Count + n to a prefix chosen by type, "_xlchart.v2." for Funnel and
		/// "_xlchart.v1." otherwise, and raises n until the name is unused. With 5 existing names
		/// and the first candidate ".6" taken, the result ends in ".7".
		/// </summary>
		private string CreateUniqueName(INameCollection names, ChartType chartType)
		{
			int num = 1;
			string str = (chartType == ChartType.Funnel) ? "_xlchart.v2." : "_xlchart.v1.";
			string text = str + ((names.Count + num)).ToString();
			while (names.Contains(text))
			{
				num++;
				text = str + ((names.Count + num)).ToString();
			}
			return text;
		}

		/// <summary>
		/// Returns null when no user shapes exist. Each shape builds its own anchor; relative and
		/// absolute anchors go into separate lists, and any other anchor kind is not written.
		/// </summary>
		internal UserShapes ToSeriesModels(DrawingContext2 context, bool reuse = true)
		{
			if (Enumerable.Count<Shape2>(this.series) == 0)
			{
				return null;
			}
			UserShapes userShapes = new UserShapes();
			userShapes.Shapes = new UserShapeList();
			userShapes.Shapes.RelativeAnchors.Clear();
			userShapes.Shapes.AbsoluteAnchors.Clear();
			using (System.Collections.Generic.List<Shape2>.Enumerator enumerator = this.series.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					OOModels.DrawingAnchor anchor = enumerator.Current.BuildModel(context, reuse);
					if (anchor is RelativeAnchor)
					{
						userShapes.Shapes.RelativeAnchors.Add(anchor as RelativeAnchor);
					}
					else if (anchor is AbsoluteAnchor)
					{
						userShapes.Shapes.AbsoluteAnchors.Add(anchor as AbsoluteAnchor);
					}
				}
			}
			return userShapes;
		}

		/// <summary>
		/// Relative anchors are processed before absolute ones. Each anchor that yields a shape is
		/// flagged as a picture shape and added through AddSeries, so SeriesNames stays in step.
		/// </summary>
		internal void ApplySeriesModels(UserShapes userShapes)
		{
			if (userShapes == null || userShapes.Shapes == null)
			{
				return;
			}
			List<OOModels.DrawingAnchor> anchors = new List<OOModels.DrawingAnchor>();
			anchors.AddRange(userShapes.Shapes.RelativeAnchors);
			anchors.AddRange(userShapes.Shapes.AbsoluteAnchors);
			foreach (OOModels.DrawingAnchor anchor in anchors)
			{
				Shape2 shape = AnchorFlagsConverter.CreateShape(this.container.Worksheet, anchor, this);
				if (shape != null)
				{
					shape.IsPictureShape = true;
					this.AddSeries(shape);
				}
			}
		}

		/// <summary>
		/// Builds the chart body from the current objects, reusing or cloning the loaded body in
		/// the same way ToModel handles the document.
		/// </summary>
		private ChartModel ToChartModel(DrawingContext2 context, bool reuse = true)
		{
			ChartModel chartModel;
			if (this.model != null && this.model.Chart != null)
			{
				chartModel = (reuse ? this.model.Chart : this.model.Chart.Clone());
			}
			else
			{
				chartModel = new ChartModel();
			}
			// AutoTitleDeleted is always the inverse of HasTitle.
			if (this.HasTitle)
			{
				bool isChartEx = ChartConverter.IsChartEx(this.chartType);
				chartModel.Title = this.title.ToTitleModel(context, isChartEx, reuse);
				chartModel.AutoTitleDeleted = false;
			}
			else
			{
				chartModel.Title = null;
				chartModel.AutoTitleDeleted = true;
			}
			this.WriteThreeDModel(chartModel, context, reuse);
			// An unlinked chart writes no pivot formats.
			if (this.linkedTable == null)
			{
				chartModel.PivotFormats.Clear();
			}
			chartModel.PlotArea = this.dataLabels.ToModel(context, reuse);
			if (this.HasLegend)
			{
				chartModel.Legend = this.legend.ToModel(context, reuse);
			}
			else
			{
				chartModel.Legend = null;
			}
			// IsUpdateEnabled is saved as PlotVisibleOnly and IsPlotVisibleOnly as
			// ShowLabelsOverMax, matching the fields LoadChartModel reads back.
			chartModel.PlotVisibleOnly = this.IsUpdateEnabled;
			chartModel.DisplayBlanksAs = ChartConverter.ToModelBlanks(this.BlankCellDisplay);
			chartModel.ShowLabelsOverMax = this.IsPlotVisibleOnly;
			// A true IsFormatted is written twice: as DisplayNaAsBlank on the chart body and in a
			// new extension entry. A false value writes neither.
			if (this.IsFormatted)
			{
				if (chartModel.ExtensionList == null)
				{
					chartModel.ExtensionList = new ExtensionModel();
				}
				ExtensionEntry item = new ExtensionEntry();
				chartModel.DisplayNaAsBlank = this.IsFormatted;
				DataDisplayOptionsModel displayOptions = new DataDisplayOptionsModel();
				displayOptions.DisplayNaAsBlank = this.IsFormatted;
				item.Data = displayOptions;
				chartModel.ExtensionList.Items.Add(item);
			}
			return chartModel;
		}

		/// <summary>
		/// Loads the chart body. The type comes from the plot area and is stored directly,
		/// bypassing the setter's checks. The title, floor and walls are recreated from the model,
		/// or cleared when the model has none, so objects made at construction do not survive a
		/// load.
		/// </summary>
		private void LoadChartModel(ChartModel chartModel, DrawingContext2 context, bool isChartEx)
		{
			this.chartType = ChartConverter.GetChartType(chartModel.PlotArea);
			if (chartModel.Title != null)
			{
				this.hasTitle = true;
				this.title = new ChartTitle2(this);
				this.title.LoadFromModel(chartModel.Title, context);
			}
			else
			{
				this.hasTitle = false;
			}
			// A missing PlotVisibleOnly value counts as true, and the value is pushed onto every
			// series.
			this.SetUpdateEnabled((chartModel.PlotVisibleOnly == null) ? true : chartModel.PlotVisibleOnly.Value);
			if (chartModel.PlotArea != null)
			{
				// Data labels load first, then each active chart group applies the plot area
				// model.
				this.dataLabels.LoadFromModel(chartModel.PlotArea, context);
				using (System.Collections.Generic.IEnumerator<ChartGroupItem> enumerator = this.activeChartGroups.EnumerateGroups())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.ApplyPlotArea(chartModel.PlotArea, context);
					}
				}
			}
			if (chartModel.Legend != null)
			{
				// Going through the HasLegend setter refreshes the legend entries when the legend
				// is turned on.
				this.HasLegend = true;
				if (isChartEx)
				{
					this.legend.LoadFromChartExModel(chartModel.Legend, context);
				}
				else
				{
					this.legend.LoadFromModel(chartModel.Legend, context);
				}
			}
			else
			{
				this.HasLegend = false;
			}
			if (chartModel.DisplayBlanksAs != null)
			{
				this.BlankCellDisplay = ChartConverter.FromModelBlanks(chartModel.DisplayBlanksAs.Value);
			}
			if (chartModel.ShowLabelsOverMax != null)
			{
				this.IsPlotVisibleOnly = chartModel.ShowLabelsOverMax.Value;
			}
			if (chartModel.Floor != null)
			{
				this.floor = new ChartFloor(this);
				this.floor.LoadFromModel(chartModel.Floor, context);
			}
			else
			{
				this.floor = null;
			}
			if (chartModel.SideWall != null)
			{
				this.sideWall = new ChartWall(this);
				this.sideWall.LoadFromModel(chartModel.SideWall, context);
			}
			else
			{
				this.sideWall = null;
			}
			if (chartModel.BackWall != null)
			{
				this.backWall = new ChartWall(this);
				this.backWall.LoadFromModel(chartModel.BackWall, context);
			}
			else
			{
				this.backWall = null;
			}
			bool found = false;
			if (chartModel.ExtensionList != null && chartModel.ExtensionList.Items.Count > 0)
			{
				// Scanning from the end means the lowest-index display-options entry is assigned
				// last and wins: with entries at 1 and 3, the value from 1 is kept.
				for (int i = chartModel.ExtensionList.Items.Count - 1; i >= 0; i--)
				{
					if (chartModel.ExtensionList.Items[i].Data is DataDisplayOptionsModel)
					{
						found = true;
						this.isFormatted = ((DataDisplayOptionsModel)chartModel.ExtensionList.Items[i].Data).DisplayNaAsBlank.Value;
					}
				}
			}
			// The plain DisplayNaAsBlank value is used only when no extension entry was found and
			// the value is true.
			if (!found && chartModel.DisplayNaAsBlank != null && chartModel.DisplayNaAsBlank.Value)
			{
				this.isFormatted = chartModel.DisplayNaAsBlank.Value;
			}
		}

		/// <summary>
		/// Writes the 3D view, floor and walls for 3D types, and clears all of them for other
		/// types. The specific side and back walls are written first. The shared walls object then
		/// supplies either wall when it is missing, or its shape properties when that wall has
		/// none. The early returns end the method once the back wall is settled.
		/// </summary>
		private void WriteThreeDModel(ChartModel chartModel, DrawingContext2 context, bool reuse = true)
		{
			if (ChartConverter.Is3D(this.chartType))
			{
				ThreeDModelInfo threeDInfo = ((ChartThreeDFormat)this.plotArea.Format.ThreeD).ToModel(context, reuse);
				chartModel.View3D = threeDInfo.View;
				if (this.floor != null)
				{
					chartModel.Floor = this.floor.ToModel(context, reuse);
				}
				else
				{
					chartModel.Floor = null;
				}
				if (this.sideWall != null)
				{
					chartModel.SideWall = this.sideWall.ToModel(context, reuse);
				}
				else
				{
					chartModel.SideWall = null;
				}
				if (this.backWall != null)
				{
					chartModel.BackWall = this.backWall.ToModel(context, reuse);
				}
				else
				{
					chartModel.BackWall = null;
				}
				WallModel wallModel = null;
				if (this.walls != null)
				{
					wallModel = this.walls.ToModel(context, reuse);
				}
				if (wallModel != null)
				{
					if (chartModel.SideWall == null)
					{
						chartModel.SideWall = this.walls.ToModel(context, reuse);
					}
					else if (chartModel.SideWall.ShapeProperties == null)
					{
						chartModel.SideWall.ShapeProperties = ((ChartElement)this.walls).Format.ToModel(context, reuse);
					}
					if (chartModel.BackWall == null)
					{
						chartModel.BackWall = this.walls.ToModel(context, reuse);
						return;
					}
					if (chartModel.BackWall.ShapeProperties == null)
					{
						chartModel.BackWall.ShapeProperties = ((ChartElement)this.walls).Format.ToModel(context, reuse);
						return;
					}
				}
			}
			else
			{
				chartModel.View3D = null;
				chartModel.Floor = null;
				chartModel.SideWall = null;
				chartModel.BackWall = null;
			}
		}

		/// <summary>
		/// Builds the markup-compatibility block with two style values: the preferred choice gets
		/// 100 plus the style and the fallback gets the style itself, so 2 gives 102 and 2.
		/// </summary>
		internal string BuildAlternateContent(int style)
		{
			return "<mc:AlternateContent xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"><mc:Choice Requires=\"c14\" xmlns:c14=\"http://schemas.microsoft.com/office/drawing/2007/8/2/chart\"><c14:style val=\"" + (100 + style).ToString() + "\"/></mc:Choice><mc:Fallback><c:style val=\"" + style.ToString() + "\"/></mc:Fallback></mc:AlternateContent>";
		}

		/// <summary>
		/// RGB colours are returned directly. Theme colours are resolved by the container's
		/// worksheet acting as drawing host, and Empty is returned when there is no host.
		/// </summary>
		public ColorValue GetThemeColor(ThemeColor2 color)
		{
			if (color.Kind == ColorKind.RGB)
			{
				return ColorValue.FromValue(color.Value);
			}
			IDrawingHost host = this.container.Worksheet;
			if (host != null)
			{
				return host.GetThemeColor(color);
			}
			return ColorValue.Empty;
		}

		/// <summary>
		/// These theme lookups defer to the worksheet host and fall back to an empty name or to
		/// null.
		/// </summary>
		public string GetThemeFontName(ThemeFont font)
		{
			IDrawingHost host = this.container.Worksheet;
			if (host != null)
			{
				return host.GetThemeFontName(font);
			}
			return "";
		}

		public ThemeSchemeInfo GetThemeScheme()
		{
			IDrawingHost host = this.container.Worksheet;
			if (host != null)
			{
				return host.GetThemeScheme();
			}
			return null;
		}

		/// <summary>
		/// Unlinks every series and clears the pivot link field.
		/// </summary>
		public void Detach()
		{
			using (IEnumerator<SeriesFormulas> enumerator = this.SeriesCollection.EnumerateSeries())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Unlink();
				}
			}
			this.LinkedTable = null;
		}

		/// <summary>
		/// Clears the series items directly. No change notification is sent, so axes, ranges and
		/// the legend are not recomputed here.
		/// </summary>
		public void ClearSeries()
		{
			this.seriesCollection.Items.Clear();
		}

		public ShapeType ElementKind
		{
			get
			{
				return ShapeType.Chart;
			}
		}

		public bool IsLocked
		{
			get
			{
				return this.container.Locked;
			}
		}

		/// <summary>
		/// Setting this property always throws.
		/// </summary>
		public bool ReadOnlyFlag
		{
			set
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Sheet named by the pivot source, set during LoadFromModel.
		/// </summary>
		private Worksheet3 worksheet;

		private readonly Shape2 container;

		/// <summary>
		/// Written by the ChartType setter, LoadChartModel, UpdateChartTypeFromSeries and
		/// ChartTypeValue; only the setter validates the value and refreshes dependent state.
		/// </summary>
		private ChartType chartType;

		private readonly SeriesCollection2 seriesCollection;

		private AxisCollection axes;

		/// <summary>
		/// These cached axes mirror entries in axes. UpdatePrimarySecondaryAxes and
		/// UpdateSeriesAxis keep the two in step and null a field when its axis is removed.
		/// </summary>
		private Axis2 primaryCategoryAxis;

		private Axis2 primaryValueAxis;

		private Axis2 secondaryCategoryAxis;

		private Axis2 secondaryValueAxis;

		private Axis2 seriesAxis;

		private int gapWidth;

		private ChartDataLabels dataLabels;

		private ChartLegend legend;

		/// <summary>
		/// Data table exposed as Trendlines. It can outlive a switch to an unsupported type; see
		/// UpdateDataTableState.
		/// </summary>
		public ChartDataTable trendlines;

		private ChartTitle2 title;

		private ChartPlotArea plotArea;

		private ChartFloor floor;

		/// <summary>
		/// Shared wall format that WriteThreeDModel uses when the side or back wall is missing.
		/// </summary>
		private WallBase walls;

		private WallBase sideWall;

		private WallBase backWall;

		private bool updateEnabled;

		private bool hasLegend;

		private bool hasTitle;

		private bool isFormatted;

		private bool hasTrendlines;

		private BarShape columnShape;

		/// <summary>
		/// Parallel to seriesNames through AddSeries and RemoveSeries.
		/// </summary>
		private readonly List<Shape2> series;

		private readonly List<string> seriesNames;

		/// <summary>
		/// Style sheet loaded from the document. When it is null, ToModel writes the default style
		/// for extended types.
		/// </summary>
		private ChartStyle chartStyle;

		private PivotTableModel linkedTable;

		private ChartFormatting formatting;

		private DisplayBlanksAs blankCellDisplay;

		private bool plotVisibleOnly;

		/// <summary>
		/// One collection per group type, created on first request; see GetOrCreateGroup.
		/// </summary>
		private readonly Dictionary<ChartGroupType, ChartGroupItemCollection> chartGroups;

		private readonly ActiveChartGroupList activeChartGroups;

		/// <summary>
		/// Nesting depth of BeginUpdate calls. NotifyChange does nothing while it is above zero.
		/// </summary>
		private int updateCount;

		/// <summary>
		/// Document last passed to LoadFromModel; ToModel reuses or clones it.
		/// </summary>
		private ChartDocument model;

		/// <summary>
		/// Colour style loaded from the document. When it is null, ToModel writes
		/// CreateDefaultColorStyle.
		/// </summary>
		internal DataLabelBlock colorStyle;
	}
}
