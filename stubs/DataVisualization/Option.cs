// Stand-in for the outside charting engine's option model (GrapeCity.DataVisualization.Options): the base of the
// option holders and the value types and enumerations the 002 chart option builders name.
using System.Text.Json;

namespace GrapeCity.DataVisualization.Options
{
	/// <summary>
	/// The base of every option holder. An option may also be given as JSON (a plugin's arguments): the element is
	/// kept as given.
	/// </summary>
	public class _Option : IOption
	{
		public _Option()
		{
		}

		public _Option(JsonElement json)
		{
			this.Json = json.Clone();
		}

		/// <summary>The JSON the option was made from; undefined for options built member by member.</summary>
		public JsonElement Json { get; }
	}

	/// <summary>
	/// A key of a data row: a text, a number or a flag, as the data options give it.
	/// </summary>
	public readonly struct DataValueType
	{
		private DataValueType(object value)
		{
			this.Value = value;
		}

		/// <summary>The text, number or flag held; null for none.</summary>
		public object Value { get; }

		public static implicit operator DataValueType(string value) => new DataValueType(value);

		public static implicit operator DataValueType(double value) => new DataValueType(value);

		public static implicit operator DataValueType(bool value) => new DataValueType(value);

		public override string ToString() => this.Value?.ToString();
	}

	/// <summary>How series of a plot are grouped: stacked on each other.</summary>
	public sealed class Group
	{
		public static readonly Group Stack = new Group("Stack");

		private Group(string name)
		{
			this.Name = name;
		}

		public string Name { get; }

		public override string ToString() => this.Name;
	}

	/// <summary>How a line series joins its points.</summary>
	public enum LineAspect { Default, Spline }

	/// <summary>The unit a value option is given in.</summary>
	public enum ValueOptionType { Number, Pixel, Percentage, XPercentage }

	/// <summary>Which kind of colour option a node is.</summary>
	public enum ColorOptionType { Color, LinearGradient, RadialGradient, Pattern }

	public enum AxisType { Category, Value }

	public enum AxisPosition { None, Near, Far, Top, Bottom }

	public enum TickMark { None, Inside, Outside, Cross }

	public enum LegendPosition { top, bottom, left, right, manual, none }

	public enum LegendType { Color, Shape, Templated }

	public enum HAlign { Left, Center, Right }

	public enum VAlign { Top, Middle, Bottom }

	public enum OverlappingLabels { Auto, Show, Hide }

	public enum OverlayDisplay { None, Behind, Front }

	public enum ValueScaleType { Linear, Log, Ordinal }

	public enum DateMode { Day, Month, Year }

	public enum FunnelType { Vertical, Horizontal }

	public enum SelectionMode { Full, XY }

	public enum DetailLevel { Group, Custom }

	public enum ErrorBarOrientation { Vertical, Horizontal }

	public enum ErrorBarDirection { Both, Plus, Minus }

	/// <summary>The order legend items are listed in.</summary>
	public enum SortOrder { Asc, Desc }

	public enum ErrorBarErrorType { Value, Percentage, Deviation, StandardError, Custom }
}
