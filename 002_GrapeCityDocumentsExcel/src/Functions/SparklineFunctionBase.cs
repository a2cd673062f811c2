/*
 * Provides shared evaluation for the column, line and win/loss sparklines, where each subclass
 * supplies only its SparklineKind and function name. The data, its orientation, the optional
 * date-axis range with its orientation and the optional setting text are read into a
 * SparklineRequest, which is returned as the CalcValue object value. Ranges become jagged object
 * rows in which numbers stay doubles and every other cell is null, and each range's top-left cell
 * is shifted by the evaluating position when relative. The setting text is split into key/value
 * pairs by a regular expression and mapped onto a SparklineStyle. Any exception while building the
 * request makes the whole result #VALUE!.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel.Functions
{
    // COLUMNSPARKLINE / LINESPARKLINE / WINLOSSSPARKLINE(data, dataOrientation, dateAxisData, dateAxisOrientation, setting)
    internal abstract class SparklineFunctionBase : ElementFunction
    {
        /// <summary>
        /// A single static logger is shared by every sparkline function and records setting values
        /// that fail to parse.
        /// </summary>
        private static readonly ILogger _logger = AppLogger.CreateLogger<SparklineFunctionBase>();

        /// <summary>
        /// The kind is fixed by the subclass constructor and copied into every request built by
        /// EvaluateValue.
        /// </summary>
        private readonly SparklineKind _kind;

        public SparklineFunctionBase(SparklineKind kind, params string[] names) : base(names)
        {
            _kind=kind;
            // The date-axis orientation defaults to -1, which ToOrientation maps to Vertical. The
            // setting defaults to null, which leaves the request without a style.
            RequiredArguments=new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Value), // data
                new ParameterDescriptor(ExpectedValueTypes.Number), // dataOrientation
                new ParameterDescriptor(ExpectedValueTypes.Value,null,false,false), // dateAxisData
                new ParameterDescriptor(ExpectedValueTypes.Number,-1,false,false), // dateAxisOrientation
                new ParameterDescriptor(ExpectedValueTypes.Text,null,false,false) // setting
            );
        }

        protected override CalcValue EvaluateValue(ICalcState a, IEvaluationContext b)
        {
            CalcValue result=default;
            RangeReference data=b.GetValue(a, 0);
            // Casting to int truncates, so a dataOrientation of 1.9 becomes 1 and selects
            // Horizontal.
            int dataOrientation=(int)b.GetNumber(a, 1);
            RangeReference dateAxisData=b.GetValue(a, 2);
            int dateAxisOrientation=(int)b.GetNumber(a, 3);
            string setting=b.GetText(a, 4);
            SparklineRequest request=new SparklineRequest(_kind);
            CalcError error=CalcError.None;
            // A single try block covers the orientations, both ranges and the style, so an
            // exception at any of these steps becomes #VALUE!.
            try
            {
                request.Orientation=ToOrientation(dataOrientation);
                // For operand kinds other than a single cell or a reference, Values and Range stay
                // unset, but the request is still returned.
                if(data.IsSingleCell||data.Kind==OperandKind.Reference)
                {
                    request.Values=ToValueRows(data);
                    // Sheet receives the Name of the range's Workbook, or an empty string when
                    // Workbook is null.
                    request.Sheet=data.Workbook?.Name??"";
                    int row=0;
                    int column=0;
                    int rowCount=request.Values.Length;
                    // A grid with zero rows makes Values[0] throw here, and the catch below turns
                    // that into #VALUE!.
                    int columnCount=request.Values[0].Length;
                    // For a relative reference, the calc state's Row is added to the start row and
                    // its Depth to the start column. For example, a relative StartRow of 2 at Row
                    // 10 gives row 12. Non-reference single cells stay at 0,0.
                    if(data.Kind==OperandKind.Reference)
                    {
                        CellReference cell=data.Cells.First();
                        row=cell.StartRow+(cell.IsRowRelative?a.Row:0);
                        column=cell.StartColumn+(cell.IsColumnRelative?a.Depth:0);
                    }
                    // The size of the range comes from the copied rows, not from the reference
                    // itself.
                    request.Range=new CellRange5(row,column,rowCount,columnCount);
                }

                if(dateAxisData!=null)
                {
                    request.DateOrientation=ToOrientation(dateAxisOrientation);
                    if(dateAxisData.IsSingleCell||dateAxisData.Kind==OperandKind.Reference)
                    {
                        request.DateValues=ToValueRows(dateAxisData);
                        request.DateSheet=dateAxisData.Workbook?.Name??"";
                        int row=0;
                        int column=0;
                        int rowCount=request.DateValues.Length;
                        int columnCount=request.DateValues[0].Length;
                        if(dateAxisData.Kind==OperandKind.Reference)
                        {
                            CellReference cell=dateAxisData.Cells.First();
                            row=cell.StartRow+(cell.IsRowRelative?a.Row:0);
                            column=cell.StartColumn+(cell.IsColumnRelative?a.Depth:0);
                        }
                        request.DateRange=new CellRange5(row,column,rowCount,columnCount);
                        // HasDateAxis is set only when the date range is a single cell or a
                        // reference, even though DateOrientation is already set for any non-null
                        // date argument.
                        request.HasDateAxis=true;
                    }
                }

                if(setting!=null)
                {
                    request.Style=ParseStyle(setting);
                }
            }
            catch
            {
                // This catch is reached for any exception, including a duplicate setting key
                // raised by ParseSettings.
                error=CalcError.Value;
            }

            // On error, only Error is set, and ObjectValue stays at its default value.
            if(error!=CalcError.None)
            {
                result.Error=CalcError.Value;
            }
            else
            {
                result.ObjectValue=request;
            }

            return result;
        }

        /// <summary>
        /// Copies a range into rows of boxed values. Numbers are kept as doubles, while text,
        /// booleans, errors and empty cells become null, so a row holding 3, "x" and TRUE becomes
        /// 3.0, null, null.
        /// </summary>
        private static object[][] ToValueRows(RangeReference range)
        {
            CellGrid3 grid=range.GetArea(0,PoolMode.None);
            object[][] rows=new object[range.RowCount][];
            int rowCount=grid.GetLength(0);
            int columnCount=grid.GetLength(1);
            for(int r=0;r<rowCount;r++)
            {
                rows[r]=new object[columnCount];
                for(int c=0;c<columnCount;c++)
                {
                    CalcValue value=grid[r,c];
                    if(value.Kind==CellValueType2.Number)
                    {
                        rows[r][c]=value.Number;
                    }
                    else
                    {
                        rows[r][c]=null;
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Each key is applied inside its own try block, so a bad value such as lw:abc is logged
        /// and skipped while the other keys still apply. Unknown keys are ignored without a
        /// warning, and keys are matched case-sensitively, so "LW" has no effect.
        /// </summary>
        private static SparklineStyle ParseStyle(string setting)
        {
            Dictionary<string,object> settings=ParseSettings(setting);
            SparklineStyle style=new SparklineStyle();
            foreach(KeyValuePair<string,object> pair in settings)
            {
                try
                {
                    switch(pair.Key)
                    {
                        case "seriesColor":
                        case "sc":
                            style.SeriesColor=pair.Value.ToString();
                            break;
                        case "nc":
                        case "negativeColor":
                            style.NegativeColor=pair.Value.ToString();
                            break;
                        case "ac":
                        case "axisColor":
                            style.AxisColor=pair.Value.ToString();
                            break;
                        case "mc":
                        case "markersColor":
                            style.MarkersColor=pair.Value.ToString();
                            break;
                        case "firstMarkerColor":
                        case "fmc":
                            style.FirstMarkerColor=pair.Value.ToString();
                            break;
                        case "lastMarkerColor":
                        case "lastmc":
                            style.LastMarkerColor=pair.Value.ToString();
                            break;
                        case "hmc":
                        case "highMarkerColor":
                            style.HighMarkerColor=pair.Value.ToString();
                            break;
                        case "lowMarkerColor":
                        case "lowmc":
                            style.LowMarkerColor=pair.Value.ToString();
                            break;
                        case "lw":
                        case "lineWeight":
                            // double.Parse uses the current culture, so whether lw:1.5 reads as
                            // one and a half depends on that culture's decimal separator.
                            style.LineWeight=double.Parse(pair.Value.ToString());
                            break;
                        case "showMarkers":
                        case "sm":
                            // bool.Parse accepts true or false in any letter case, ignoring
                            // surrounding white space. Numeric text such as "1" throws, and the
                            // key is then skipped.
                            style.ShowMarkers=bool.Parse(pair.Value.ToString());
                            break;
                        case "sh":
                        case "showHigh":
                            style.ShowHigh=bool.Parse(pair.Value.ToString());
                            break;
                        case "showLow":
                        case "slow":
                            style.ShowLow=bool.Parse(pair.Value.ToString());
                            break;
                        case "sf":
                        case "showFirst":
                            style.ShowFirst=bool.Parse(pair.Value.ToString());
                            break;
                        case "slast":
                        case "showLast":
                            style.ShowLast=bool.Parse(pair.Value.ToString());
                            break;
                        case "sn":
                        case "showNegative":
                            style.ShowNegative=bool.Parse(pair.Value.ToString());
                            break;
                        case "deca":
                        case "displayEmptyCellsAs":
                            // The value is parsed as a double and then truncated, so deca:1
                            // selects Zero and deca:2.7 selects Interpolated.
                            style.DisplayEmptyCellsAs=ToDisplayBlanksAs((int)double.Parse(pair.Value.ToString()));
                            break;
                        case "dh":
                        case "displayHidden":
                            style.DisplayHidden=bool.Parse(pair.Value.ToString());
                            break;
                        case "manualMax":
                        case "mmax":
                            style.ManualMax=double.Parse(pair.Value.ToString());
                            break;
                        case "manualMin":
                        case "mmin":
                            style.ManualMin=double.Parse(pair.Value.ToString());
                            break;
                        case "maxAxisType":
                        case "maxat":
                            style.MaxAxisType=ToScale((int)double.Parse(pair.Value.ToString()));
                            break;
                        case "minAxisType":
                        case "minat":
                            style.MinAxisType=ToScale((int)double.Parse(pair.Value.ToString()));
                            break;
                        case "rightToLeft":
                        case "rtl":
                            style.RightToLeft=bool.Parse(pair.Value.ToString());
                            break;
                        case "displayXAxis":
                        case "dxa":
                            style.HideAxisLabels=bool.Parse(pair.Value.ToString());
                            break;
                    }
                }
                catch(Exception ex)
                {
                    _logger.LogWarning(ex,"Invalid key or value in sparkline formula setting: {SettingKey} : {SettingValue}",pair.Key,pair.Value);
                }
            }

            return style;
        }

        /// <summary>
        /// Only 2 maps to SparkScaleCustom, and every other value, including 0 and 1, maps to
        /// SparkScaleSingle.
        /// </summary>
        private static SparkScale ToScale(int value)
        {
            if(value==2)
            {
                return SparkScale.SparkScaleCustom;
            }

            return SparkScale.SparkScaleSingle;
        }

        /// <summary>
        /// Values 0, 1 and 2 select NotPlotted, Zero and Interpolated, and any other number falls
        /// back to NotPlotted.
        /// </summary>
        private static DisplayBlanksAs ToDisplayBlanksAs(int value)
        {
            switch(value)
            {
                case 0:
                    return DisplayBlanksAs.NotPlotted;
                case 1:
                    return DisplayBlanksAs.Zero;
                case 2:
                    return DisplayBlanksAs.Interpolated;
                default:
                    return DisplayBlanksAs.NotPlotted;
            }
        }

        /// <summary>
        /// A key is 2 to 30 word characters followed by a colon. The value is tried in order as an
        /// rgb(...) triple, then # with six hex digits, then up to 50 characters that are neither a
        /// comma nor a closing brace. Because of that order, the commas inside an rgb color do not
        /// cut the value short. For example, "{sc:#FF0000,lw:2}" yields sc=#FF0000 and lw=2.
        /// </summary>
        private static Dictionary<string,object> ParseSettings(string setting)
        {
            Dictionary<string,object> settings=new Dictionary<string,object>();
            string pattern="(?<key>\\w{2,30}):(?<value>(?i)rgb\\(\\s*\\d{1,3},\\s*\\d{1,3},\\s*\\d{1,3}\\)|#[0-9a-fA-F]{6}|[^,}]{0,50})";
            // Matches do not overlap, and text between matches is ignored. A repeated key makes
            // Add throw, and that exception leaves ParseStyle uncaught.
            foreach(Match match in Regex.Matches(setting,pattern))
            {
                string key=match.Groups["key"].Value;
                string value=match.Groups["value"].Value;
                settings.Add(key,value);
            }

            return settings;
        }

        /// <summary>
        /// Only exactly 1 maps to Horizontal, and every other value, including 0 and the -1
        /// default, maps to Vertical.
        /// </summary>
        private static SparklineOrientation ToOrientation(double value)
        {
            SparklineOrientation orientation=SparklineOrientation.Vertical;
            if(value==1d)
            {
                orientation=SparklineOrientation.Horizontal;
            }

            return orientation;
        }
    }
}
