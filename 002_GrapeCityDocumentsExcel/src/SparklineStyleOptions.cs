/*
 * Holds the style settings of a sparkline, each initialised from a matching static default, and
 * reports or serialises how they differ from those defaults. IsDefault answers whether every
 * setting still matches its default. ToJson writes a JObject holding only the settings that
 * differ, so an untouched instance yields an empty object. Colors are compared as strings, the
 * line weight as a double, the flags against false, the manual bounds against 0, and the two axis
 * scale types against one shared default.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// 迷你图的样式选项
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    internal class SparklineStyleOptions
    {
        /// <summary>
        /// The constructor does nothing; every field gets its starting value from its initializer.
        /// </summary>
        public SparklineStyleOptions() { }

        #region 格式定義

        /// <summary>
        /// SeriesColor
        /// </summary>
        public static readonly string DefaultSeriesColor = "#244062";

        /// <summary>
        /// NegativeColor
        /// </summary>
        public static readonly string DefaultNegativeColor = "#A52A2A";

        /// <summary>
        /// AxisColor
        /// </summary>
        public static readonly string DefaultAxisColor = "#000000";

        /// <summary>
        /// MarkerColor
        /// </summary>
        public static readonly string DefaultMarkersColor = "#244062";

        /// <summary>
        /// FirstMarkerColor
        /// </summary>
        public static readonly string DefaultFirstMarkerColor = "#95B3D7";

        /// <summary>
        /// LastMarkerColor
        /// </summary>
        public static readonly string DefaultLastMarkerColor = "#95B3D7";

        /// <summary>
        /// HighMarkerColor
        /// </summary>
        public static readonly string DefaultHighMarkerColor = "#0000FF";

        /// <summary>
        /// LowMarkerColor
        /// </summary>
        public static readonly string DefaultLowMarkerColor = "#0000FF";

        /// <summary>
        /// LineWeight
        /// </summary>
        public static readonly double DefaultLineWeight = 1;

        /// <summary>
        /// DisplayEmptyCellsAs
        /// </summary>
        public static readonly DisplayBlanksAs DefaultDisplayBlanksAs = DisplayBlanksAs.NotPlotted;

        /// <summary>
        /// VerticalAxisMinMaxScale
        /// </summary>
        public static readonly SparkScale DefaultSparkScale = SparkScale.SparkScaleSingle;
        #endregion
        /// <summary>
        /// SeriesColor
        /// </summary>
        public string SeriesColor
        {
            get { return seriesColor; }
            set { seriesColor = value; }
        }

        /// <summary>
        /// Each backing field starts from its static default, which is what keeps IsDefault true
        /// and ToJson empty until a property is changed. The defaults are static readonly fields,
        /// and the string comparisons against them compare contents.
        /// </summary>
        private string seriesColor = DefaultSeriesColor;

        /// <summary>
        /// NegativeColor
        /// </summary>
        public string NegativeColor
        {
            get { return negativeColor; }
            set { negativeColor = value; }
        }

        private string negativeColor = DefaultNegativeColor;

        /// <summary>
        /// AxisColor
        /// </summary>
        public string AxisColor
        {
            get { return axisColor; }
            set { axisColor = value; }
        }

        private string axisColor = DefaultAxisColor;


        /// <summary>
        /// MarkerColor;
        /// </summary>
        public string MarkersColor
        {
            get { return markersColor; }
            set { markersColor = value; }
        }

        /// <summary>
        /// Markers and series share the same default string, as do first and last, and high and
        /// low. Each property is still compared only with its own default field, so changing one
        /// never changes the outcome for another.
        /// </summary>
        private string markersColor = DefaultMarkersColor;


        /// <summary>
        /// FirstMarkerColor
        /// </summary>
        public string FirstMarkerColor
        {
            get { return firstMarkerColor; }
            set { firstMarkerColor = value; }
        }

        private string firstMarkerColor = DefaultFirstMarkerColor;


        /// <summary>
        /// LastMarkerColor;
        /// </summary>
        public string LastMarkerColor
        {
            get { return lastMarkerColor; }
            set { lastMarkerColor = value; }
        }

        private string lastMarkerColor = DefaultLastMarkerColor;


        /// <summary>
        /// HighMarkerColor;
        /// </summary>
        public string HighMarkerColor
        {
            get { return highMarkerColor; }
            set { highMarkerColor = value; }
        }

        private string highMarkerColor = DefaultHighMarkerColor;


        /// <summary>
        /// LowMarkerColor;
        /// </summary>
        public string LowMarkerColor
        {
            get { return lowMarkerColor; }
            set { lowMarkerColor = value; }
        }

        private string lowMarkerColor = DefaultLowMarkerColor;


        /// <summary>
        /// LineWeight;
        /// </summary>
        public double LineWeight
        {
            get { return lineWeight; }
            set { lineWeight = value; }
        }

        /// <summary>
        /// LineWeight starts at 1, and IsDefault and ToJson compare it with ==, so only an exact 1
        /// counts as default; 0.75, for example, is written as lineWeight 0.75.
        /// </summary>
        private double lineWeight = DefaultLineWeight;

        /// <summary>
        /// ShowMarkers
        /// </summary>
        public bool ShowMarkers
        {
            get { return showMarkers; }
            set { showMarkers = value; }
        }

        /// <summary>
        /// The show and display flags have no initializer and start false, which is the value
        /// IsDefault expects and ToJson omits.
        /// </summary>
        private bool showMarkers;

        /// <summary>
        /// ShowHigh
        /// </summary>
        public bool ShowHigh
        {
            get { return showHigh; }
            set { showHigh = value; }
        }

        private bool showHigh;

        /// <summary>
        /// ShowLow
        /// </summary>
        public bool ShowLow
        {
            get { return showLow; }
            set { showLow = value; }
        }

        private bool showLow;

        /// <summary>
        /// ShowFirst
        /// </summary>
        public bool ShowFirst
        {
            get { return showFirst; }
            set { showFirst = value; }
        }

        private bool showFirst;

        /// <summary>
        /// ShowLast;
        /// </summary>
        public bool ShowLast
        {
            get { return showLast; }
            set { showLast = value; }
        }

        private bool showLast;

        /// <summary>
        /// ShowNegative;
        /// </summary>
        public bool ShowNegative
        {
            get { return showNegative; }
            set { showNegative = value; }
        }

        private bool showNegative;

        /// <summary>
        /// DisplayEmptyCellsAsBlank；
        /// </summary>
        public DisplayBlanksAs DisplayBlanksAs
        {
            get { return displayBlanksAs; }
            set { displayBlanksAs = value; }
        }

        private DisplayBlanksAs displayBlanksAs = DefaultDisplayBlanksAs;

        /// <summary>
        /// DisplayHidden
        /// </summary>
        public bool DisplayHidden
        {
            get { return displayHidden; }
            set { displayHidden = value; }
        }

        private bool displayHidden;

        /// <summary>
        /// VerticalAxisMax;
        /// </summary>
        public double ManualMax
        {
            get { return manualMax; }
            set { manualMax = value; }
        }

        /// <summary>
        /// ManualMax and ManualMin start at 0, and IsDefault requires both to be 0. ToJson sends
        /// each one only together with a non-default axis type, so a bound set while its type is
        /// still the default appears under no key.
        /// </summary>
        private double manualMax = 0;

        /// <summary>
        /// VerticalAxisMin;
        /// </summary>
        public double ManualMin
        {
            get { return manualMin; }
            set { manualMin = value; }
        }

        private double manualMin = 0;


        public SparkScale MaxAxisType
        {
            get { return maxAxisType; }
            set { maxAxisType = value; }
        }

        /// <summary>
        /// Both axis types start at DefaultSparkScale; any other value makes ToJson add the type
        /// through ToAxisType together with the matching manual bound.
        /// </summary>
        private SparkScale maxAxisType = DefaultSparkScale;

        public SparkScale MinAxisType
        {
            get { return minAxisType; }
            set { minAxisType = value; }
        }

        private SparkScale minAxisType = DefaultSparkScale;

        /// <summary>
        /// RightToLeft;
        /// </summary>
        public bool RightToLeft
        {
            get { return rightToLeft; }
            set { rightToLeft = value; }
        }

        private bool rightToLeft;

        /// <summary>
        /// Hidden;
        /// </summary>
        public bool ShowHiddenCells
        {
            get { return showHiddenCells; }
            set { showHiddenCells = value; }
        }

        private bool showHiddenCells;

        /// <summary>
        ///判断默认相等
        /// </summary>
        public bool IsDefault()
        {
            // Every default sits on the left of Equals, so a property set to null makes the check
            // false instead of throwing; a single changed setting is enough to return false.
            if (DefaultSeriesColor.Equals(SeriesColor)
                && DefaultNegativeColor.Equals(NegativeColor)
                && DefaultAxisColor.Equals(AxisColor)
                && DefaultMarkersColor.Equals(MarkersColor)
                && DefaultFirstMarkerColor.Equals(FirstMarkerColor)
                && DefaultLastMarkerColor.Equals(LastMarkerColor)
                && DefaultHighMarkerColor.Equals(HighMarkerColor)
                && DefaultLowMarkerColor.Equals(LowMarkerColor)
                && DefaultLineWeight == LineWeight
                && !ShowMarkers
                && !ShowHigh
                && !ShowLow
                && !ShowFirst
                && !ShowLast
                && !ShowNegative
                && DefaultDisplayBlanksAs.Equals(DisplayBlanksAs)
                && !DisplayHidden
                && ManualMax == 0
                && ManualMin == 0
                && DefaultSparkScale.Equals(MaxAxisType)
                && DefaultSparkScale.Equals(MinAxisType)
                && !RightToLeft
                && !ShowHiddenCells)
            {
                return true;
            }
            // Reached when at least one setting differs; ShowHigh set to true on its own is
            // enough.
            return false;
        }

        /// <summary>
        /// GetJson
        /// </summary>
        /// <returns></returns>
        public JObject ToJson()
        {
            // Most keys are written only when their value differs from the default; the manual
            // bounds follow their axis types instead.
            JObject jObject = new JObject();
            // String != compares contents, so a separate string with the same characters as the
            // default still counts as default; a null color differs from the default and is
            // written.
            if (SeriesColor != DefaultSeriesColor)
            {
                jObject["seriesColor"] = SeriesColor;
            }
            if (NegativeColor != DefaultNegativeColor)
            {
                jObject["negativeColor"] = NegativeColor;
            }
            if (AxisColor != DefaultAxisColor)
            {
                jObject["axisColor"] = AxisColor;
            }
            if (MarkersColor != DefaultMarkersColor)
            {
                jObject["markersColor"] = MarkersColor;
            }
            if (FirstMarkerColor != DefaultFirstMarkerColor)
            {
                jObject["firstMarkerColor"] = FirstMarkerColor;
            }
            if (LastMarkerColor != DefaultLastMarkerColor)
            {
                jObject["lastMarkerColor"] = LastMarkerColor;
            }
            if (HighMarkerColor != DefaultHighMarkerColor)
            {
                jObject["highMarkerColor"] = HighMarkerColor;
            }
            if (LowMarkerColor != DefaultLowMarkerColor)
            {
                jObject["lowMarkerColor"] = LowMarkerColor;
            }
            if (LineWeight != DefaultLineWeight)
            {
                jObject["lineWeight"] = LineWeight;
            }
            // The flags are written only when true, so the JSON never carries false for them.
            if (ShowMarkers)
            {
                jObject["showMarkers"] = ShowMarkers;
            }
            if (ShowHigh)
            {
                jObject["showHigh"] = ShowHigh;
            }
            if (ShowLow)
            {
                jObject["showLow"] = ShowLow;
            }
            if (ShowFirst)
            {
                jObject["showFirst"] = ShowFirst;
            }
            if (ShowLast)
            {
                jObject["showLast"] = ShowLast;
            }
            if (ShowNegative)
            {
                jObject["showNegative"] = ShowNegative;
            }
            // The enum goes out as its integer under displayEmptyCellsAs, a key that differs from
            // the property name.
            if (DisplayBlanksAs != DefaultDisplayBlanksAs)
            {
                jObject["displayEmptyCellsAs"] = (int)DisplayBlanksAs;
            }
            if (DisplayHidden)
            {
                jObject["displayHidden"] = DisplayHidden;
            }
            // Example: MaxAxisType = SparkScaleCustom with ManualMax = 5 adds maxAxisType 2 and
            // manualMax 5. While MaxAxisType stays at the default, neither key appears, whatever
            // ManualMax holds.
            if (MaxAxisType != DefaultSparkScale)
            {
                jObject["maxAxisType"] = ToAxisType(MaxAxisType);
                jObject["manualMax"] = ManualMax;
            }
            if (MinAxisType != DefaultSparkScale)
            {
                jObject["minAxisType"] = ToAxisType(MinAxisType);
                jObject["manualMin"] = ManualMin;
            }
            if (RightToLeft)
            {
                jObject["rightToLeft"] = RightToLeft;
            }
            return jObject;
        }

        /// <summary>
        /// Maps SparkScaleCustom to 2 and every other value to 0; since ToJson calls it only for
        /// non-default types, any non-default scale other than custom is written as 0.
        /// </summary>
        private static int ToAxisType(SparkScale scale)
        {
            if (SparkScale.SparkScaleCustom.Equals(scale))
            {
                return 2;
            }
            else
            {
                return 0;
            }
        }
    }
}
