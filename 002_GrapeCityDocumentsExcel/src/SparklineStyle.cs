/*
 * Keeps the look of a sparkline group (series, negative, axis and marker colors, line weight,
 * marker toggles, blank and hidden cell handling, axis scaling with manual bounds, direction and
 * axis labels), each setting starting at a default. IsDefault reports whether every setting still
 * equals its default, and ToJsonObject writes only the settings that differ, so an untouched style
 * serializes to an empty object. GetAxisTypeValue maps axis scales to numbers, and a manual bound
 * is written only alongside a non-single scale for that axis.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection.Metadata;

namespace GrapeCity.Documents.Excel{
	/// <summary>
	/// The attribute matters only for JsonSerializer; ToJsonObject builds its own object and
	/// decides each key by comparing against the defaults.
	/// </summary>
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	class SparklineStyle
	{
		
		/// <summary>
		/// The color, line-weight and blank-cell defaults serve both as field initializers and as
		/// the values IsDefault and ToJsonObject compare against; the scale default is used by
		/// ToJsonObject, while IsDefault compares against SparkScaleSingle directly.
		/// </summary>
		public static readonly string DefaultSeriesColor = "#244062";
		private string seriesColor = DefaultSeriesColor;
		
		public static readonly string DefaultNegativeColor = "#A52A2A";
		private string negativeColor = DefaultNegativeColor;
		
		public static readonly string DefaultAxisColor = "#000000";
		private string axisColor = DefaultAxisColor;
		
		public static readonly string DefaultMarkersColor = "#244062";
		private string markersColor = DefaultMarkersColor;
		
		public static readonly string DefaultFirstMarkerColor = "#95B3D7";
		private string firstMarkerColor = DefaultFirstMarkerColor;
		
		public static readonly string DefaultLastMarkerColor = "#95B3D7";
		private string lastMarkerColor = DefaultLastMarkerColor;
		
		public static readonly string DefaultHighMarkerColor = "#0000FF";
		private string highMarkerColor = DefaultHighMarkerColor;
		
		public static readonly string DefaultLowMarkerColor = "#0000FF";
		private string lowMarkerColor = DefaultLowMarkerColor;
		
		public static readonly double DefaultLineWeight = 1D;
		private double lineWeight = DefaultLineWeight;
		private bool showMarkers = false;
		private bool showHigh = false;
		private bool showLow = false;
		private bool showFirst = false;
		private bool showLast = false;
		private bool showNegative = false;
		public static readonly DisplayBlanksAs DefaultDisplayBlanksAs = DisplayBlanksAs.NotPlotted;
		private DisplayBlanksAs displayEmptyCellsAs = DefaultDisplayBlanksAs;
		private bool displayHidden = false;
		/// <summary>
		/// Zero is the neutral bound: IsDefault requires both bounds to be 0, but ToJsonObject
		/// ignores them unless the matching axis type differs from SparkScaleSingle.
		/// </summary>
		private double manualMax = 0.0;
		private double manualMin = 0.0;
		
		public static readonly SparkScale DefaultSparkScale = SparkScale.SparkScaleSingle;
		/// <summary>
		/// The max and min scales are independent, and each one decides on its own whether its
		/// manual bound is written.
		/// </summary>
		private SparkScale maxAxisType = DefaultSparkScale;
		private SparkScale minAxisType = DefaultSparkScale;
		private bool rightToLeft = false;
		private bool hideAxisLabels = false;
		
		
		
		public string SeriesColor
		{
			get
			{
				return this.seriesColor;
			}
			set
			{
				this.seriesColor = value;
			}
		}
		public string NegativeColor
		{
			get
			{
				return this.negativeColor;
			}
			set
			{
				this.negativeColor = value;
			}
		}
		public string AxisColor
		{
			get
			{
				return this.axisColor;
			}
			set
			{
				this.axisColor = value;
			}
		}
		public string MarkersColor
		{
			get
			{
				return this.markersColor;
			}
			set
			{
				this.markersColor = value;
			}
		}
		public string FirstMarkerColor
		{
			get
			{
				return this.firstMarkerColor;
			}
			set
			{
				this.firstMarkerColor = value;
			}
		}
		public string LastMarkerColor
		{
			get
			{
				return this.lastMarkerColor;
			}
			set
			{
				this.lastMarkerColor = value;
			}
		}
		public string HighMarkerColor
		{
			get
			{
				return this.highMarkerColor;
			}
			set
			{
				this.highMarkerColor = value;
			}
		}
		public string LowMarkerColor
		{
			get
			{
				return this.lowMarkerColor;
			}
			set
			{
				this.lowMarkerColor = value;
			}
		}
		public double LineWeight
		{
			get
			{
				return this.lineWeight;
			}
			set
			{
				this.lineWeight = value;
			}
		}
		public bool ShowMarkers
		{
			get
			{
				return this.showMarkers;
			}
			set
			{
				this.showMarkers = value;
			}
		}
		public bool ShowHigh
		{
			get
			{
				return this.showHigh;
			}
			set
			{
				this.showHigh = value;
			}
		}
		public bool ShowLow
		{
			get
			{
				return this.showLow;
			}
			set
			{
				this.showLow = value;
			}
		}
		public bool ShowFirst
		{
			get
			{
				return this.showFirst;
			}
			set
			{
				this.showFirst = value;
			}
		}
		public bool ShowLast
		{
			get
			{
				return this.showLast;
			}
			set
			{
				this.showLast = value;
			}
		}
		public bool ShowNegative
		{
			get
			{
				return this.showNegative;
			}
			set
			{
				this.showNegative = value;
			}
		}
		public DisplayBlanksAs DisplayEmptyCellsAs
		{
			get
			{
				return this.displayEmptyCellsAs;
			}
			set
			{
				this.displayEmptyCellsAs = value;
			}
		}
		public bool DisplayHidden
		{
			get
			{
				return this.displayHidden;
			}
			set
			{
				this.displayHidden = value;
			}
		}
		public double ManualMax
		{
			get
			{
				return this.manualMax;
			}
			set
			{
				this.manualMax = value;
			}
		}
		public double ManualMin
		{
			get
			{
				return this.manualMin;
			}
			set
			{
				this.manualMin = value;
			}
		}
		public SparkScale MaxAxisType
		{
			get
			{
				return this.maxAxisType;
			}
			set
			{
				this.maxAxisType = value;
			}
		}
		public SparkScale MinAxisType
		{
			get
			{
				return this.minAxisType;
			}
			set
			{
				this.minAxisType = value;
			}
		}
		public bool RightToLeft
		{
			get
			{
				return this.rightToLeft;
			}
			set
			{
				this.rightToLeft = value;
			}
		}
		public bool HideAxisLabels
		{
			get
			{
				return this.hideAxisLabels;
			}
			set
			{
				this.hideAxisLabels = value;
			}
		}
		/// <summary>
		/// Returns true only when every setting equals its default. The nested ifs act as one long
		/// AND, and the innermost returns !HideAxisLabels, so true also needs HideAxisLabels to be
		/// false. Colors are compared with the default string on the left, so a null color counts
		/// as non-default instead of throwing. For example, LineWeight 1.5 alone, or ShowHigh true
		/// alone, makes it return false.
		/// </summary>
		public bool IsDefault()
		{
			if (DefaultSeriesColor.Equals(this.SeriesColor) && DefaultNegativeColor.Equals(this.NegativeColor) && DefaultAxisColor.Equals(this.AxisColor) && DefaultMarkersColor.Equals(this.MarkersColor) && DefaultFirstMarkerColor.Equals(this.FirstMarkerColor) && DefaultLastMarkerColor.Equals(this.LastMarkerColor) && DefaultHighMarkerColor.Equals(this.HighMarkerColor) && DefaultLowMarkerColor.Equals(this.LowMarkerColor) && DefaultLineWeight == this.LineWeight && !this.ShowMarkers && !this.ShowHigh && !this.ShowLow && !this.ShowFirst && !this.ShowLast && !this.ShowNegative)
			{
				// Manual bounds count here even when both axis types are single, although
				// ToJsonObject does not write them in that case; a style with ManualMax 3 and
				// single scales is not default, yet it serializes to an empty object.
				if (DefaultDisplayBlanksAs.Equals(this.DisplayEmptyCellsAs) && !this.DisplayHidden && this.ManualMax == 0 && this.ManualMin == 0)
				{
					if (SparkScale.SparkScaleSingle.Equals(this.MaxAxisType))
					{
						if (SparkScale.SparkScaleSingle.Equals(this.MinAxisType) && !this.RightToLeft)
						{
							return !this.HideAxisLabels;
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Colors use C# string equality, so a color whose text matches the default is omitted, and
		/// a null color differs from the default and is therefore written. Booleans appear only
		/// when true, so an absent key means false.
		/// </summary>
		public JObject ToJsonObject()
		{
			JObject jObject = new JObject();
			bool flag = this.SeriesColor != DefaultSeriesColor;
			if (flag)
			{
				jObject["seriesColor"] = this.SeriesColor;
			}
			bool flag2 = this.NegativeColor != DefaultNegativeColor;
			if (flag2)
			{
				jObject["negativeColor"] = this.NegativeColor;
			}
			bool flag3 = this.AxisColor != DefaultAxisColor;
			if (flag3)
			{
				jObject["axisColor"] = this.AxisColor;
			}
			bool flag4 = this.MarkersColor != DefaultMarkersColor;
			if (flag4)
			{
				jObject["markersColor"] = this.MarkersColor;
			}
			bool flag5 = this.FirstMarkerColor != DefaultFirstMarkerColor;
			if (flag5)
			{
				jObject["firstMarkerColor"] = this.FirstMarkerColor;
			}
			bool flag6 = this.LastMarkerColor != DefaultLastMarkerColor;
			if (flag6)
			{
				jObject["lastMarkerColor"] = this.LastMarkerColor;
			}
			bool flag7 = this.HighMarkerColor != DefaultHighMarkerColor;
			if (flag7)
			{
				jObject["highMarkerColor"] = this.HighMarkerColor;
			}
			bool flag8 = this.LowMarkerColor != DefaultLowMarkerColor;
			if (flag8)
			{
				jObject["lowMarkerColor"] = this.LowMarkerColor;
			}
			bool flag9 = this.LineWeight != DefaultLineWeight;
			if (flag9)
			{
				jObject["lineWeight"] = this.LineWeight;
			}
			bool flag10 = this.ShowMarkers;
			if (flag10)
			{
				jObject["showMarkers"] = this.ShowMarkers;
			}
			bool flag11 = this.ShowHigh;
			if (flag11)
			{
				jObject["showHigh"] = this.ShowHigh;
			}
			bool flag12 = this.ShowLow;
			if (flag12)
			{
				jObject["showLow"] = this.ShowLow;
			}
			bool flag13 = this.ShowFirst;
			if (flag13)
			{
				jObject["showFirst"] = this.ShowFirst;
			}
			bool flag14 = this.ShowLast;
			if (flag14)
			{
				jObject["showLast"] = this.ShowLast;
			}
			bool flag15 = this.ShowNegative;
			if (flag15)
			{
				jObject["showNegative"] = this.ShowNegative;
			}
			bool flag16 = this.DisplayEmptyCellsAs != DefaultDisplayBlanksAs;
			if (flag16)
			{
				// Written as the enum's integer value, not its name.
				jObject["displayEmptyCellsAs"] = (int)this.DisplayEmptyCellsAs;
			}
			bool flag17 = this.DisplayHidden;
			if (flag17)
			{
				jObject["displayHidden"] = this.DisplayHidden;
			}
			bool flag18 = this.MaxAxisType != DefaultSparkScale;
			if (flag18)
			{
				// A non-single scale brings its bound along: for example MaxAxisType
				// SparkScaleCustom with ManualMax 5 writes maxAxisType 2 and manualMax 5.
				jObject["maxAxisType"] = GetAxisTypeValue(this.MaxAxisType);
				jObject["manualMax"] = this.ManualMax;
			}
			bool flag19 = this.MinAxisType != DefaultSparkScale;
			if (flag19)
			{
				jObject["minAxisType"] = GetAxisTypeValue(this.MinAxisType);
				jObject["manualMin"] = this.ManualMin;
			}
			bool flag20 = this.RightToLeft;
			if (flag20)
			{
				jObject["rightToLeft"] = this.RightToLeft;
			}
			bool flag21 = this.HideAxisLabels;
			if (flag21)
			{
				// Written under the key "displayXAxis" with the value of HideAxisLabels, so the
				// key holds true when labels are hidden.
				jObject["displayXAxis"] = this.HideAxisLabels;
			}
			return jObject;
		}
		/// <summary>
		/// Maps SparkScaleCustom to 2 and every other scale to 0. ToJsonObject calls it only for
		/// scales that differ from SparkScaleSingle, so any such scale other than custom is written
		/// as 0.
		/// </summary>
		private static int GetAxisTypeValue(SparkScale scale)
		{
			bool flag = SparkScale.SparkScaleCustom.Equals(scale);
			if (flag)
			{
				return 2;
			}
			return 0;
		}
	}
}
