// Stand-in for the outside charting engine that 002's PDF export hands a chart to (GrapeCity.DataVisualization.Chart):
// only the types and members 002's renderer calls. It draws no series, axes, labels or legends. FlexDV builds a plain
// model from the options it is given (the plot areas with their legends, one pane holding the plots, one point per
// data value) so that the renderer can mark legend items and points; Layout places each plot area inside the chart by
// its plots margin (fractions of the chart's size); Render draws only the chart's background and the plot areas, as
// rectangles with the styles the options give, through the caller's IRender.
using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.DataVisualization.Options;

namespace GrapeCity.DataVisualization.Chart
{
	/// <summary>The slant of a text style.</summary>
	public enum FontStyle { Normal, Italic, Oblique }

	/// <summary>The direction legend items run in: x across, y down.</summary>
	public enum Orientation { x, y }

	/// <summary>A width and a height.</summary>
	public interface ISize
	{
		double width { get; }
		double height { get; }
	}

	/// <summary>Makes the engine's value types.</summary>
	public static class DrawingFactory
	{
		public static ISize buildSize(double width, double height) => new Size(width, height);

		private sealed class Size : ISize
		{
			public Size(double width, double height)
			{
				this.width = width;
				this.height = height;
			}

			public double width { get; }

			public double height { get; }
		}
	}

	/// <summary>
	/// A plugin handed to the engine, known by the name the options' plugin entries give. The stand-in only keeps them
	/// registered; it calls none.
	/// </summary>
	public interface IPlugin
	{
		string name { get; }
	}

	/// <summary>The surface the engine draws a chart on: the caller's renderer.</summary>
	public interface IRender
	{
		/// <summary>Fills and strokes a rectangle (chart coordinates) with a style's fill, stroke and stroke width.</summary>
		void drawRect(double x, double y, double width, double height, IStyleOption style);
	}

	/// <summary>The plugins for one chart, in the order they were registered.</summary>
	public class PluginCollection
	{
		private readonly List<IPlugin> plugins = new List<IPlugin>();

		/// <summary>Adds a plugin; one registered already is not added again. A default plugin goes before the others.</summary>
		public void register(IPlugin plugin, bool isDefault = false)
		{
			if (plugin == null || this.plugins.Contains(plugin))
			{
				return;
			}
			if (isDefault)
			{
				this.plugins.Insert(0, plugin);
			}
			else
			{
				this.plugins.Add(plugin);
			}
		}

		/// <summary>Removes a plugin; one that is not registered is passed over.</summary>
		public void unregister(IPlugin plugin)
		{
			this.plugins.Remove(plugin);
		}
	}

	/// <summary>The legend view plugin (the legend placed beside the chart).</summary>
	public class SjsLegendViewManagerPlugin : IPlugin
	{
		public string name => "SjsLegendViewManagerPlugin";
	}

	/// <summary>The plugin that writes a trendline's expression.</summary>
	public class TrendlineExpressionPlugin : IPlugin
	{
		public string name => "TrendlineExpressionPlugin";
	}

	/// <summary>The plugin that hides axis labels and ticks between intervals (an axis option's plugin arguments).</summary>
	public class ExcelIntervalHiddenAxisPlugin : IPlugin
	{
		public string name => "ExcelIntervalHiddenAxisPlugin";

		public static readonly ExcelIntervalHiddenAxisPlugin defaultPlugin = new ExcelIntervalHiddenAxisPlugin();
	}

	/// <summary>The plugin that draws the connector lines of a waterfall chart.</summary>
	public class ExcelWaterfallOverlayPlugin : IPlugin
	{
		public string name => "ExcelWaterfallOverlayPlugin";

		public static readonly ExcelWaterfallOverlayPlugin defaultPlugin = new ExcelWaterfallOverlayPlugin();
	}

	/// <summary>The plugin that fills a chart's legend from its series when there are several.</summary>
	public class _ExcelLegendInitializerBuilder : IPlugin
	{
		public string name => "_ExcelLegendInitializerBuilder";
	}

	/// <summary>A point of a plot (one data value).</summary>
	public interface IPointModel
	{
	}

	/// <summary>A point of a waterfall plot; "Total" marks a point drawn from the axis as a total.</summary>
	public interface IWaterfallPointModel : IPointModel
	{
		string waterfallType { get; set; }
	}

	/// <summary>A plot: its points.</summary>
	public interface IPlotModel
	{
		List<IPointModel> points { get; }
	}

	/// <summary>A pane of a plot area, holding plots.</summary>
	public interface IPlotsPaneModel
	{
		List<IPlotModel> plots { get; }
	}

	/// <summary>A legend item: whether it shows.</summary>
	public interface ILegendItemModel
	{
		bool visible { get; set; }
	}

	/// <summary>A legend.</summary>
	public interface ILegendModel
	{
	}

	/// <summary>A legend made of items.</summary>
	public interface IItemizedLegendModel : ILegendModel
	{
		List<ILegendItemModel> items { get; }
	}

	/// <summary>A plot area: its legends and its panes.</summary>
	public interface IPlotAreaModel
	{
		List<ILegendModel> legends { get; }
		List<IPlotsPaneModel> plotsPanes { get; }
	}

	/// <summary>The chart model: its plot areas.</summary>
	public interface IChartModel
	{
		List<IPlotAreaModel> plotAreas { get; }
	}

	/// <summary>
	/// The chart engine for one chart. The stand-in builds the model from the options (see the file header), places the
	/// plot areas on Layout and draws the background and plot areas on Render. A theme (the last argument; null for
	/// none) is not used: the stand-in draws only the colours the options give.
	/// </summary>
	public class FlexDV : IDisposable
	{
		private readonly ISize size;
		private readonly IRender render;
		private readonly IDvOption options;
		private PluginCollection plugins;

		public FlexDV(IDvOption options, ISize size, IRender render, PluginCollection plugins, IOption theme)
		{
			this.size = size;
			this.render = render;
			this.plugins = plugins;
			this.options = options;
			this.Model = ChartModel.Build(options);
		}

		public IChartModel Model { get; }

		/// <summary>
		/// Places each plot area inside the chart: its plots margin gives the part of the chart's width and height kept
		/// free on each side (0.1 = a tenth); with no margin the plot area takes the whole chart.
		/// </summary>
		public void Layout()
		{
			double width = this.size?.width ?? 0;
			double height = this.size?.height ?? 0;
			foreach (PlotAreaModel area in this.Model.plotAreas)
			{
				IMarginOption margin = area.Option?.plotsMargin;
				if (margin == null)
				{
					area.Place(0, 0, width, height);
				}
				else
				{
					area.Place(margin.left * width, margin.top * height,
						Math.Max(0, 1 - margin.left - margin.right) * width, Math.Max(0, 1 - margin.top - margin.bottom) * height);
				}
			}
		}

		/// <summary>
		/// Draws the chart's background (the config's style) over the whole size, then each plot area's inner style on
		/// the plot area laid out; nothing else.
		/// </summary>
		public void Render()
		{
			if (this.render == null)
			{
				return;
			}
			IStyleOption background = this.options?.config?.dvStyle;
			if (background != null)
			{
				this.render.drawRect(0, 0, this.size?.width ?? 0, this.size?.height ?? 0, background);
			}
			foreach (PlotAreaModel area in this.Model.plotAreas)
			{
				IStyleOption style = area.Option?.innerPlotAreaStyle;
				if (style != null)
				{
					this.render.drawRect(area.left, area.top, area.width, area.height, style);
				}
			}
		}

		/// <summary>Lets go of the plugins; the model stays readable.</summary>
		public void Dispose()
		{
			this.plugins = null;
		}

		private sealed class ChartModel : IChartModel
		{
			public List<IPlotAreaModel> plotAreas { get; } = new List<IPlotAreaModel>();

			public static ChartModel Build(IDvOption options)
			{
				ChartModel model = new ChartModel();
				List<IPlotModel> plots = new List<IPlotModel>();
				if (options?.plots != null)
				{
					foreach (IPlotOption plot in options.plots)
					{
						plots.Add(new PlotModel(FindData(options, plot)));
					}
				}
				List<IPlotAreaOption> areas = options?.config?.plotAreas;
				if (areas == null || areas.Count == 0)
				{
					areas = new List<IPlotAreaOption> { null };
				}
				foreach (IPlotAreaOption area in areas)
				{
					PlotAreaModel areaModel = new PlotAreaModel(area);
					if (area?.legends != null)
					{
						foreach (ILegendOption legend in area.legends)
						{
							areaModel.legends.Add(new LegendModel(legend));
						}
					}
					// The plots go into the first plot area's one pane.
					PlotsPaneModel pane = new PlotsPaneModel();
					if (model.plotAreas.Count == 0)
					{
						pane.plots.AddRange(plots);
					}
					areaModel.plotsPanes.Add(pane);
					model.plotAreas.Add(areaModel);
				}
				return model;
			}

			private static IDataOption FindData(IDvOption options, IPlotOption plot)
			{
				if (options.data == null)
				{
					return null;
				}
				foreach (IDataOption data in options.data)
				{
					if (data != null && (plot.data == null || data.name == plot.data))
					{
						return data;
					}
				}
				return null;
			}
		}

		private sealed class PlotAreaModel : IPlotAreaModel
		{
			public PlotAreaModel(IPlotAreaOption option)
			{
				this.Option = option;
			}

			public IPlotAreaOption Option { get; }

			public double left { get; private set; }
			public double top { get; private set; }
			public double width { get; private set; }
			public double height { get; private set; }
			public List<ILegendModel> legends { get; } = new List<ILegendModel>();
			public List<IPlotsPaneModel> plotsPanes { get; } = new List<IPlotsPaneModel>();

			public void Place(double left, double top, double width, double height)
			{
				this.left = left;
				this.top = top;
				this.width = width;
				this.height = height;
			}
		}

		private sealed class PlotsPaneModel : IPlotsPaneModel
		{
			public List<IPlotModel> plots { get; } = new List<IPlotModel>();
		}

		private sealed class PlotModel : IPlotModel
		{
			public PlotModel(IDataOption data)
			{
				if (data?.values is IEnumerable values && !(data.values is string))
				{
					IEnumerator value = values.GetEnumerator();
					while (value.MoveNext())
					{
						this.points.Add(new PointModel());
					}
				}
			}

			public List<IPointModel> points { get; } = new List<IPointModel>();
		}

		private sealed class PointModel : IWaterfallPointModel
		{
			public string waterfallType { get; set; }
		}

		private sealed class LegendModel : IItemizedLegendModel
		{
			public LegendModel(ILegendOption legend)
			{
				if (legend?.items != null)
				{
					foreach (ILegendItemOption item in legend.items)
					{
						this.items.Add(new LegendItemModel());
					}
				}
			}

			public List<ILegendItemModel> items { get; } = new List<ILegendItemModel>();
		}

		private sealed class LegendItemModel : ILegendItemModel
		{
			public bool visible { get; set; } = true;
		}
	}
}
