/*
 * Builds chart model objects, such as plot areas, series, data points, data labels, legends and
 * data dimensions, from the tokens of one shared JsonTokenReader. Most reader methods save
 * reader.nz on entry and call reader.abq() in a loop. When reader.nw is PropertyName they switch
 * on the string in reader.nx, and they return at an EndObject whose reader.nz is not above the
 * saved value. Array properties step once past the name, save reader.nz again, and pass each
 * StartObject to an item reader that consumes that object. Each reader returns on the closing
 * token of its value, so the calling loop resumes with the next property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal partial class ChartModelReader
    {
        /// <summary>
        /// Reads the plot area value that follows the current property name. The value of reader.nz
        /// saved below is what the EndObject check compares against. An EndObject met while
        /// reader.nz is higher than that value is passed over, so only the plot area's own closing
        /// token ends the loop. Properties the switch does not name, and all of their value tokens,
        /// are stepped over one at a time by the same loop.
        /// </summary>
        public static PlotArea ReadPlotArea(JsonTokenReader reader)
        {
            PlotArea plotArea = new PlotArea();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "layout":
                            plotArea.h = ReadLayout(reader);
                            break;
                        case "chartGroups":
                        {
                            // This is the array pattern used throughout this class. The single
                            // reader.abq() moves off the property name, and reader.nz is saved.
                            // The loop then runs until an EndArray arrives with reader.nz not
                            // above that value. Each StartObject is handed to ReadChartGroup,
                            // which consumes the whole object. Any other token between elements is
                            // ignored.
                            List<ChartGroup> groups = new List<ChartGroup>();
                            reader.abq();
                            int arrayDepth = reader.nz;
                            // A false from reader.abq() also stops the loop, so a stream that ends
                            // inside the array keeps the groups read so far.
                            while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                            {
                                if (reader.nw == JsonTokenType2.StartObject)
                                {
                                    groups.Add(ReadChartGroup(reader));
                                }
                            }
                            plotArea.i = groups;
                            break;
                        }
                        case "axes":
                        {
                            // The axes case assigns a fresh list to plotArea.aa. The catAx, valAx,
                            // dateAx and serAx cases append to whatever list plotArea.aa already
                            // holds. So an axes property that appears after any of them replaces
                            // the list and discards the axes they added.
                            List<Axis2> axes = new List<Axis2>();
                            reader.abq();
                            int arrayDepth = reader.nz;
                            while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                            {
                                if (reader.nw == JsonTokenType2.StartObject)
                                {
                                    Axis2 axis = ReadAxis(reader);
                                    // ReadAxis may return null, and such entries are dropped, so
                                    // this list can be shorter than the JSON array. The typed axis
                                    // arrays below add every item they read without this check.
                                    if (axis != null)
                                    {
                                        axes.Add(axis);
                                    }
                                }
                            }
                            plotArea.aa = axes;
                            break;
                        }
                        case "catAx":
                        {
                            List<CategoryAxis> categoryAxes = new List<CategoryAxis>();
                            reader.abq();
                            int arrayDepth = reader.nz;
                            while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                            {
                                if (reader.nw == JsonTokenType2.StartObject)
                                {
                                    categoryAxes.Add(ReadCategoryAxis(reader));
                                }
                            }
                            // AddRange keeps the axes already present and preserves JSON order.
                            // For example, axes with two items followed by catAx with one gives
                            // three entries, with the category axis last.
                            plotArea.aa.AddRange(categoryAxes);
                            break;
                        }
                        case "valAx":
                        {
                            List<ValueAxis> valueAxes = new List<ValueAxis>();
                            reader.abq();
                            int arrayDepth = reader.nz;
                            while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                            {
                                if (reader.nw == JsonTokenType2.StartObject)
                                {
                                    valueAxes.Add(ReadValueAxis(reader));
                                }
                            }
                            // Value axes are appended after everything already in plotArea.aa, in
                            // the order the properties appear in the JSON.
                            plotArea.aa.AddRange(valueAxes);
                            break;
                        }
                        case "dateAx":
                        {
                            List<DateAxis> dateAxes = new List<DateAxis>();
                            reader.abq();
                            int arrayDepth = reader.nz;
                            while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                            {
                                if (reader.nw == JsonTokenType2.StartObject)
                                {
                                    dateAxes.Add(ReadDateAxis(reader));
                                }
                            }
                            // Date axes follow the same append rule, so their position in
                            // plotArea.aa depends on where dateAx sits among the other axis
                            // properties.
                            plotArea.aa.AddRange(dateAxes);
                            break;
                        }
                        case "serAx":
                        {
                            List<SeriesAxis> seriesAxes = new List<SeriesAxis>();
                            reader.abq();
                            int arrayDepth = reader.nz;
                            while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                            {
                                if (reader.nw == JsonTokenType2.StartObject)
                                {
                                    seriesAxes.Add(ReadSeriesAxis(reader));
                                }
                            }
                            // Series axes are appended last only if serAx is the last axis
                            // property in the JSON. Otherwise later axis properties append after
                            // them, or a later axes property replaces the whole list.
                            plotArea.aa.AddRange(seriesAxes);
                            break;
                        }
                        case "dTable":
                            plotArea.af = ReadDataTable(reader);
                            break;
                        case "plotAreaRegion":
                            plotArea.ai = ReadPlotAreaRegion(reader);
                            break;
                        case "spPr":
                            plotArea.ag = ReadShapeProperties(reader);
                            break;
                        case "extLst":
                            plotArea.ah = ay(reader);
                            break;
                    }
                }
            }
            // Properties missing from the JSON leave the matching plotArea members as the PlotArea
            // constructor set them.
            return plotArea;
        }

        /// <summary>
        /// Reads one pivotFmt object. ReadPivotFormats calls it for each StartObject in its array,
        /// so it starts on that StartObject and returns on the matching EndObject. Text properties
        /// are read with false as the second argument, as in the legend and data label readers.
        /// </summary>
        public static PivotFormat ReadPivotFormat(JsonTokenReader reader)
        {
            PivotFormat pivotFormat = new PivotFormat();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "idx":
                            pivotFormat.g = au(reader);
                            break;
                        case "spPr":
                            pivotFormat.h = ReadShapeProperties(reader);
                            break;
                        case "txPr":
                            pivotFormat.i = ReadTextProperties(reader, false);
                            break;
                        case "marker":
                            pivotFormat.j = ReadMarker(reader);
                            break;
                        case "dLbl":
                            pivotFormat.k = cz(reader);
                            break;
                        case "extLst":
                            pivotFormat.l = ay(reader);
                            break;
                    }
                }
            }
            return pivotFormat;
        }

        /// <summary>
        /// Reads the plotAreaRegion value, and series is its only handled property. Any other
        /// property and its value are stepped over token by token. The inverted test below is the
        /// same exit rule as in ReadPlotArea: keep going unless an EndObject arrives with reader.nz
        /// not above the saved value.
        /// </summary>
        public static DrawingCollection ReadPlotAreaRegion(JsonTokenReader reader)
        {
            DrawingCollection region = new DrawingCollection();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw != JsonTokenType2.EndObject || depth < reader.nz)
                {
                    if (reader.nw == JsonTokenType2.PropertyName && (reader.nx as string) == "series")
                    {
                        List<DrawingElement> seriesList = new List<DrawingElement>();
                        reader.abq();
                        int arrayDepth = reader.nz;
                        while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                        {
                            if (reader.nw == JsonTokenType2.StartObject)
                            {
                                seriesList.Add(ReadSeries(reader));
                            }
                        }
                        // If series appears more than once, the last array wins, because
                        // region.Elements is replaced rather than appended to.
                        region.Elements = seriesList;
                    }
                    // The continue keeps scanning, so the break below is reached only at the
                    // region's own closing EndObject.
                    continue;
                }
                break;
            }
            return region;
        }

        /// <summary>
        /// Reads one element of the series array into a DrawingElement. Go by the switch when
        /// changing either side, not by the member names. dataId fills Axis, uniqueId fills Label
        /// and formatIdx fills Order. layoutId fills Title, tx fills Style and formulaObj fills
        /// Hyperlink. dataPt fills SeriesItems, spPr fills Location and layoutPr fills
        /// ShapeProperties.
        /// </summary>
        public static DrawingElement ReadSeries(JsonTokenReader reader)
        {
            DrawingElement series = new DrawingElement();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw != JsonTokenType2.EndObject || depth < reader.nz)
                {
                    // Tokens that are not property names are skipped here. These include the
                    // values of properties the switch does not handle.
                    if (reader.nw != JsonTokenType2.PropertyName)
                    {
                        continue;
                    }
                    switch (reader.nx as string)
                    {
                        case "dataId":
                            series.Axis = ReadDataId(reader);
                            break;
                        case "uniqueId":
                            // Scalar cases call reader.abq() once to step from the property name
                            // onto its value before reading reader.nx. The loop's next
                            // reader.abq() then moves past that value.
                            reader.abq();
                            // Convert.ToString with the invariant culture gives the same text on
                            // every machine for numeric as well as string values. A null value
                            // becomes an empty string.
                            series.Label = Convert.ToString(reader.nx, CultureInfo.InvariantCulture);
                            break;
                        case "formatIdx":
                            reader.abq();
                            // Convert.ToUInt32 throws OverflowException for a negative index such
                            // as -1. A string value is parsed with the current culture because no
                            // provider is given.
                            series.Order = Convert.ToUInt32(reader.nx);
                            break;
                        case "layoutId":
                            reader.abq();
                            // Only four layout numbers are mapped: 20 to sunburst, 21 to treemap,
                            // 17 to funnel and 22 to waterfall. Any other number, such as 18,
                            // matches no case and leaves series.Title as it was, with no
                            // exception.
                            switch (Convert.ToInt32(reader.nx))
                            {
                                case 20:
                                    series.Title = ChartExType.sunburst;
                                    break;
                                case 21:
                                    series.Title = ChartExType.treemap;
                                    break;
                                case 17:
                                    series.Title = ChartExType.funnel;
                                    break;
                                case 22:
                                    series.Title = ChartExType.waterfall;
                                    break;
                            }
                            break;
                        case "hidden":
                            reader.abq();
                            // Convert.ToBoolean takes a JSON boolean as is, and it treats a
                            // numeric value as true when nonzero, so 0 gives false and 3 gives
                            // true. Unlike ReadBooleanValue, the string "1" throws FormatException
                            // here.
                            series.IsHidden = Convert.ToBoolean(reader.nx);
                            break;
                        case "tx":
                            series.Style = ReadSeriesText(reader);
                            break;
                        case "formulaObj":
                            series.Hyperlink = ReadFormulaObject(reader);
                            break;
                        case "dataPt":
                        {
                            // Data points use the same array pattern as ReadPlotArea, with each
                            // element object read by ReadDataPoint. A repeated dataPt property
                            // replaces the earlier list.
                            List<Drawing.OOModels.DataPoint> points = new List<Drawing.OOModels.DataPoint>();
                            reader.abq();
                            int arrayDepth = reader.nz;
                            while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                            {
                                if (reader.nw == JsonTokenType2.StartObject)
                                {
                                    points.Add(ReadDataPoint(reader));
                                }
                            }
                            series.SeriesItems = points;
                            break;
                        }
                        case "spPr":
                            series.Location = ReadShapeProperties(reader);
                            break;
                        // The assignment goes through a cast to DataLabelsBase to reach its member
                        // g. This case therefore needs the series object to be a DataLabelsBase at
                        // run time.
                        case "dataLabels":
                            ((DataLabelsBase)series).g = ReadDataLabels(reader);
                            break;
                        case "layoutPr":
                            // ReadLayoutProperties fills three nested groups from layoutPr:
                            // visibility, parentLabelLayout and subtotals.
                            series.ShapeProperties = ReadLayoutProperties(reader);
                            break;
                    }
                }
                else
                {
                    break;
                }
            }
            return series;
        }

        /// <summary>
        /// Maps the three nested values of layoutPr onto ShapeProperties members. visibility goes
        /// to LightSettings, parentLabelLayout to FillSettings and subtotals to IndexList. Each
        /// nested reader starts at the property name and returns at its value's closing token, so
        /// this loop resumes with the next property.
        /// </summary>
        public static ShapeProperties ReadLayoutProperties(JsonTokenReader reader)
        {
            ShapeProperties layoutProperties = new ShapeProperties();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "visibility":
                            layoutProperties.LightSettings = ReadStatisticsVisibility(reader);
                            break;
                        case "parentLabelLayout":
                            layoutProperties.FillSettings = ReadParentLabelLayout(reader);
                            break;
                        case "subtotals":
                            layoutProperties.IndexList = ReadSubtotals(reader);
                            break;
                    }
                }
            }
            return layoutProperties;
        }

        /// <summary>
        /// Reads five statistics flags, each through ReadBooleanValue, so JSON booleans, numbers
        /// and the strings "1", "0", "true" and "false" are all accepted. A flag absent from the
        /// JSON leaves its member at the StatisticsVisibility default.
        /// </summary>
        public static StatisticsVisibility ReadStatisticsVisibility(JsonTokenReader reader)
        {
            StatisticsVisibility visibility = new StatisticsVisibility();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "connectorLines":
                            visibility.k = ReadBooleanValue(reader);
                            break;
                        case "meanLine":
                            visibility.m = ReadBooleanValue(reader);
                            break;
                        case "meanMarker":
                            visibility.o = ReadBooleanValue(reader);
                            break;
                        case "nonoutliers":
                            visibility.q = ReadBooleanValue(reader);
                            break;
                        case "outliers":
                            visibility.s = ReadBooleanValue(reader);
                            break;
                    }
                }
            }
            return visibility;
        }

        /// <summary>
        /// Steps onto the value after a property name and turns it into a bool. If reader.abq()
        /// returns false, the result is false. A Boolean token converts directly. Otherwise the
        /// invariant text is compared: "1" or any casing of "true" gives true, and "0" or any
        /// casing of "false" gives false. Anything else falls through to Convert.ToBoolean, so the
        /// number 2 gives true while the string "yes" throws FormatException.
        /// </summary>
        private static bool ReadBooleanValue(JsonTokenReader reader)
        {
            if (!reader.abq())
            {
                return false;
            }
            if (reader.nw == JsonTokenType2.Boolean)
            {
                return Convert.ToBoolean(reader.nx, CultureInfo.InvariantCulture);
            }
            // An Integer token holding 1 becomes the text "1" here, so the integer and string
            // forms of 0 and 1 share one path.
            string text = Convert.ToString(reader.nx, CultureInfo.InvariantCulture);
            if (string.Equals(text, "1", StringComparison.Ordinal) || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(text, "0", StringComparison.Ordinal) || string.Equals(text, "false", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return Convert.ToBoolean(reader.nx, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Collects every Integer token up to the EndArray whose reader.nz equals the value saved
        /// on entry. Unlike the object readers, this test uses equality, not at-or-below. Other
        /// tokens are skipped, so [1, "x", 3] gives indices 1 and 3 in that order. Duplicates are
        /// kept, and an empty array gives an empty list rather than null.
        /// </summary>
        public static IndexList ReadSubtotals(JsonTokenReader reader)
        {
            IndexList subtotals = new IndexList();
            subtotals.Indices = new List<uint>();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && reader.nz == depth)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.Integer)
                {
                    // Convert.ToUInt32 throws OverflowException for a negative entry such as -2 or
                    // for one above uint.MaxValue.
                    subtotals.Indices.Add(Convert.ToUInt32(reader.nx, CultureInfo.InvariantCulture));
                }
            }
            return subtotals;
        }

        /// <summary>
        /// Reads parentLabelLayout and takes only its val property. Enum.Parse matches member names
        /// of LabelAlignment2 case-sensitively, so an unknown name or a different casing throws
        /// ArgumentException. A numeric string is accepted and converted even when no member has
        /// that value.
        /// </summary>
        public static ParentLabelLayout ReadParentLabelLayout(JsonTokenReader reader)
        {
            ParentLabelLayout parentLabelLayout = new ParentLabelLayout();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw != JsonTokenType2.EndObject || depth < reader.nz)
                {
                    if (reader.nw == JsonTokenType2.PropertyName && (reader.nx as string) == "val")
                    {
                        parentLabelLayout.b = (LabelAlignment2)Enum.Parse(typeof(LabelAlignment2), reader.abs());
                    }
                    continue;
                }
                break;
            }
            return parentLabelLayout;
        }

        /// <summary>
        /// Reads a dataLabels object. Position is read straight from the next token, while
        /// visibility, spPr and txPr go to their own readers. extLst goes through
        /// ReadSeriesExtensions, not through ay as the other readers here use.
        /// </summary>
        public static DataLabels ReadDataLabels(JsonTokenReader reader)
        {
            DataLabels dataLabels = new DataLabels();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "extLst":
                            dataLabels.d = ReadSeriesExtensions(reader);
                            break;
                        case "pos":
                            reader.abq();
                            // The integer is cast straight to the enum without range checking. An
                            // unknown number such as 99 is stored as an undefined
                            // DataLabelPosition2 value.
                            dataLabels.r = new DataLabelPositionValue
                            {
                                b = (DataLabelPosition2)Convert.ToInt32(reader.nx)
                            };
                            break;
                        case "visibility":
                            dataLabels.z = ReadDataLabelVisibility(reader);
                            break;
                        case "spPr":
                            dataLabels.p = ReadShapeProperties(reader);
                            break;
                        case "txPr":
                            dataLabels.q = ReadTextProperties(reader, false);
                            break;
                    }
                }
            }
            return dataLabels;
        }

        /// <summary>
        /// Reads the data label visibility object into ShapeFlags: seriesName sets IsLocked,
        /// categoryName sets IsVisible and value sets IsPrintable. Each flag goes straight through
        /// Convert.ToBoolean, so the strings "1" and "0" accepted by ReadBooleanValue throw
        /// FormatException here.
        /// </summary>
        public static ShapeFlags ReadDataLabelVisibility(JsonTokenReader reader)
        {
            ShapeFlags visibility = new ShapeFlags();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "seriesName":
                            reader.abq();
                            visibility.IsLocked = Convert.ToBoolean(reader.nx);
                            break;
                        case "categoryName":
                            reader.abq();
                            visibility.IsVisible = Convert.ToBoolean(reader.nx);
                            break;
                        case "value":
                            reader.abq();
                            visibility.IsPrintable = Convert.ToBoolean(reader.nx);
                            break;
                    }
                }
            }
            return visibility;
        }

        /// <summary>
        /// Reads one dataPt object and keeps only idx and spPr. Other properties are stepped over,
        /// and a missing idx leaves dataPoint.i as the constructor set it.
        /// </summary>
        public static Drawing.OOModels.DataPoint ReadDataPoint(JsonTokenReader reader)
        {
            Drawing.OOModels.DataPoint dataPoint = new Drawing.OOModels.DataPoint();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "idx":
                            // The index text from reader.abs() goes through uint.Parse with the
                            // current culture. So "-1" throws OverflowException and "1.5" throws
                            // FormatException.
                            dataPoint.i = new DataPointIndex
                            {
                                b = uint.Parse(reader.abs())
                            };
                            break;
                        case "spPr":
                            dataPoint.n = ReadShapeProperties(reader);
                            break;
                    }
                }
            }
            return dataPoint;
        }

        /// <summary>
        /// Reads formulaObj into an ActionLink, with numDim going to Action and strDim to Target.
        /// Here both are scalar values read with reader.abq() and Convert.ToString, unlike the
        /// numDim and strDim arrays handled in ReadDimensionData.
        /// </summary>
        public static ActionLink ReadFormulaObject(JsonTokenReader reader)
        {
            ActionLink formulaObject = new ActionLink();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "numDim":
                            reader.abq();
                            formulaObject.Action = Convert.ToString(reader.nx, CultureInfo.InvariantCulture);
                            break;
                        case "strDim":
                            reader.abq();
                            formulaObject.Target = Convert.ToString(reader.nx, CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }
            return formulaObject;
        }

        /// <summary>
        /// Reads a dataId object and keeps only val, which becomes dataId.b through
        /// Convert.ToUInt32. A negative val throws OverflowException, and without a val property
        /// dataId.b keeps its default.
        /// </summary>
        public static DataId ReadDataId(JsonTokenReader reader)
        {
            DataId dataId = new DataId();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw != JsonTokenType2.EndObject || depth < reader.nz)
                {
                    if (reader.nw == JsonTokenType2.PropertyName && (reader.nx as string) == "val")
                    {
                        reader.abq();
                        dataId.b = Convert.ToUInt32(reader.nx);
                    }
                    continue;
                }
                break;
            }
            return dataId;
        }

        /// <summary>
        /// Reads the pivot formats value by looking for a pivotFmt array and reading each element
        /// with ReadPivotFormat. The exit test here waits for an EndArray, not an EndObject, with
        /// reader.nz not above the saved value.
        /// </summary>
        public static ChartPivotFormats ReadPivotFormats(JsonTokenReader reader)
        {
            ChartPivotFormats pivotFormats = new ChartPivotFormats();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw != JsonTokenType2.EndArray || depth < reader.nz)
                {
                    if (reader.nw == JsonTokenType2.PropertyName && (reader.nx as string) == "pivotFmt")
                    {
                        List<PivotFormat> formats = new List<PivotFormat>();
                        reader.abq();
                        int arrayDepth = reader.nz;
                        while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                        {
                            if (reader.nw == JsonTokenType2.StartObject)
                            {
                                formats.Add(ReadPivotFormat(reader));
                            }
                        }
                        // A repeated pivotFmt property replaces the earlier list rather than
                        // adding to it.
                        pivotFormats.b = formats;
                    }
                    continue;
                }
                break;
            }
            return pivotFormats;
        }

        /// <summary>
        /// Maps the stored position number as 1 to t, 2 to r, 3 to l, 4 to b and 5 to tr. Every
        /// other value, including 0, 6 and negatives, falls to l. So 3 and an unknown number give
        /// the same result and cannot be told apart afterwards.
        /// </summary>
        public static AxisPosition2 ToAxisPosition(int value)
        {
            return value switch
            {
                1 => AxisPosition2.t, 
                2 => AxisPosition2.r, 
                3 => AxisPosition2.l, 
                4 => AxisPosition2.b, 
                5 => AxisPosition2.tr, 
                _ => AxisPosition2.l, 
            };
        }

        /// <summary>
        /// Reads the legendPos value as the very next token, with no object loop, so the value must
        /// be a scalar right after the property name. Convert.ToInt32 turns a null value into 0,
        /// which ToAxisPosition maps to l. A numeric string such as "2" is parsed and maps to r.
        /// </summary>
        public static LegendPosition2 ReadLegendPosition(JsonTokenReader reader)
        {
            LegendPosition2 legendPosition = new LegendPosition2();
            reader.abq();
            legendPosition.b = ToAxisPosition(Convert.ToInt32(reader.nx));
            return legendPosition;
        }

        public static LegendEntry ReadLegendEntry(JsonTokenReader reader)
        {
            LegendEntry legendEntry = new LegendEntry();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "idx":
                            legendEntry.e = au(reader);
                            break;
                        case "delete":
                            legendEntry.f = @as(reader);
                            break;
                        case "txPr":
                            legendEntry.g = ReadTextProperties(reader, false);
                            break;
                        case "extLst":
                            legendEntry.h = ay(reader);
                            break;
                    }
                }
            }
            return legendEntry;
        }

        /// <summary>
        /// Reads a legend object. legendPos is a scalar read by ReadLegendPosition, and legendEntry
        /// is an array whose objects go to ReadLegendEntry. layout, spPr and txPr are nested values
        /// with their own readers. Each helper leaves the reader on the last token of its value, so
        /// this loop picks up the next property.
        /// </summary>
        public static Legend ReadLegend(JsonTokenReader reader)
        {
            Legend legend = new Legend();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "legendPos":
                            legend.j = ReadLegendPosition(reader);
                            break;
                        case "legendEntry":
                        {
                            List<LegendEntry> entries = new List<LegendEntry>();
                            reader.abq();
                            int arrayDepth = reader.nz;
                            while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                            {
                                if (reader.nw == JsonTokenType2.StartObject)
                                {
                                    entries.Add(ReadLegendEntry(reader));
                                }
                            }
                            legend.k = entries;
                            break;
                        }
                        case "layout":
                            legend.l = ReadLayout(reader);
                            break;
                        case "overlay":
                            legend.m = @as(reader);
                            break;
                        case "spPr":
                            legend.n = ReadShapeProperties(reader);
                            break;
                        case "txPr":
                            legend.o = ReadTextProperties(reader, false);
                            break;
                        case "extLst":
                            legend.p = ay(reader);
                            break;
                    }
                }
            }
            return legend;
        }

        /// <summary>
        /// Steps over the whole object so the caller's loop resumes after it. The value returned is
        /// BlanksAs.span in every case.
        /// </summary>
        public static BlanksAs ReadBlanksAs(JsonTokenReader reader)
        {
            BlanksAs result = BlanksAs.span;
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the next token as a number and casts it to BlanksAs without a range check, so an
        /// unknown number is stored as it is. A null value becomes 0 through Convert.ToInt32.
        /// </summary>
        public static DisplayBlanksAs2 ReadDisplayBlanksAs(JsonTokenReader reader)
        {
            DisplayBlanksAs2 displayBlanksAs = new DisplayBlanksAs2();
            reader.abq();
            displayBlanksAs.b = (BlanksAs)Convert.ToInt32(reader.nx);
            return displayBlanksAs;
        }

        /// <summary>
        /// Consumes tokens up to the level object's own EndObject without reading any property, so
        /// the lvl array loop in ReadNumericDimension continues at the next element. The returned
        /// Level holds only what its constructor sets.
        /// </summary>
        public static Level ReadLevel(JsonTokenReader reader)
        {
            Level level = new Level();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
            }
            return level;
        }

        /// <summary>
        /// Does the same skipping as ReadLevel for the lvl elements of a string dimension, and
        /// returns a DimensionLevelModel in its constructed state.
        /// </summary>
        public static DimensionLevelModel ReadLevelItem(JsonTokenReader reader)
        {
            DimensionLevelModel level = new DimensionLevelModel();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
            }
            return level;
        }

        /// <summary>
        /// Reads an f or nf object. dir is cast to TextDirection2 without a range check, and
        /// formula is kept as invariant text, with a null formula becoming an empty string.
        /// </summary>
        public static Drawing.OOModels.FormulaReference ReadFormulaReference(JsonTokenReader reader)
        {
            Drawing.OOModels.FormulaReference formulaReference = new Drawing.OOModels.FormulaReference();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "dir":
                            reader.abq();
                            formulaReference.c = (TextDirection2)Convert.ToInt32(reader.nx);
                            break;
                        case "formula":
                            reader.abq();
                            formulaReference.d = Convert.ToString(reader.nx, CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }
            return formulaReference;
        }

        /// <summary>
        /// Reads one numDim element. f and nf are both read as formula references, into e and f
        /// respectively, and each lvl element is read by ReadLevel.
        /// </summary>
        public static NumericDimension ReadNumericDimension(JsonTokenReader reader)
        {
            NumericDimension dimension = new NumericDimension();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "type":
                            reader.abq();
                            // The cast to DimensionType has no range check, and a null type
                            // becomes 0 through Convert.ToInt32.
                            dimension.h = (DimensionType)Convert.ToInt32(reader.nx);
                            break;
                        case "f":
                            dimension.e = ReadFormulaReference(reader);
                            break;
                        case "lvl":
                        {
                            List<Level> levels = new List<Level>();
                            reader.abq();
                            int arrayDepth = reader.nz;
                            while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                            {
                                if (reader.nw == JsonTokenType2.StartObject)
                                {
                                    levels.Add(ReadLevel(reader));
                                }
                            }
                            dimension.g = levels;
                            break;
                        }
                        case "nf":
                            dimension.f = ReadFormulaReference(reader);
                            break;
                    }
                }
            }
            return dimension;
        }

        /// <summary>
        /// Mirrors ReadNumericDimension for strDim elements. Here type is cast to LevelType, and
        /// lvl elements are read by ReadLevelItem into DimensionLevelModel objects.
        /// </summary>
        public static DimensionModel ReadStringDimension(JsonTokenReader reader)
        {
            DimensionModel dimension = new DimensionModel();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "type":
                            reader.abq();
                            dimension.h = (LevelType)Convert.ToInt32(reader.nx);
                            break;
                        case "f":
                            dimension.e = ReadFormulaReference(reader);
                            break;
                        case "lvl":
                        {
                            List<DimensionLevelModel> levels = new List<DimensionLevelModel>();
                            reader.abq();
                            int arrayDepth = reader.nz;
                            while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                            {
                                if (reader.nw == JsonTokenType2.StartObject)
                                {
                                    levels.Add(ReadLevelItem(reader));
                                }
                            }
                            dimension.g = levels;
                            break;
                        }
                        case "nf":
                            dimension.f = ReadFormulaReference(reader);
                            break;
                    }
                }
            }
            return dimension;
        }

        /// <summary>
        /// Reads one element of the data array. numDim and strDim are arrays of dimension objects
        /// stored in e and f, and id becomes h.
        /// </summary>
        public static ChartDataItemModel ReadDimensionData(JsonTokenReader reader)
        {
            ChartDataItemModel dataItem = new ChartDataItemModel();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw != JsonTokenType2.PropertyName)
                {
                    continue;
                }
                switch (reader.nx as string)
                {
                    case "numDim":
                    {
                        List<NumericDimension> numericDimensions = new List<NumericDimension>();
                        reader.abq();
                        int arrayDepth = reader.nz;
                        while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                        {
                            if (reader.nw == JsonTokenType2.StartObject)
                            {
                                numericDimensions.Add(ReadNumericDimension(reader));
                            }
                        }
                        dataItem.e = numericDimensions;
                        break;
                    }
                    case "strDim":
                    {
                        List<DimensionModel> stringDimensions = new List<DimensionModel>();
                        reader.abq();
                        int arrayDepth = reader.nz;
                        while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                        {
                            if (reader.nw == JsonTokenType2.StartObject)
                            {
                                stringDimensions.Add(ReadStringDimension(reader));
                            }
                        }
                        dataItem.f = stringDimensions;
                        break;
                    }
                    case "id":
                        reader.abq();
                        // Convert.ToUInt32 throws OverflowException for a negative id. A repeated
                        // id keeps the last value read.
                        dataItem.h = Convert.ToUInt32(reader.nx);
                        break;
                }
            }
            return dataItem;
        }

        /// <summary>
        /// Reads the data section by finding the data array and reading each element with
        /// ReadDimensionData. The result nests data items, then numeric or string dimensions, then
        /// formula references and levels. A repeated data property replaces the earlier list.
        /// </summary>
        public static ChartDataModel ReadDataDimensions(JsonTokenReader reader)
        {
            ChartDataModel chartData = new ChartDataModel();
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw != JsonTokenType2.EndObject || depth < reader.nz)
                {
                    if (reader.nw == JsonTokenType2.PropertyName && (reader.nx as string) == "data")
                    {
                        List<ChartDataItemModel> items = new List<ChartDataItemModel>();
                        reader.abq();
                        int arrayDepth = reader.nz;
                        while (reader.abq() && (reader.nw != JsonTokenType2.EndArray || arrayDepth < reader.nz))
                        {
                            if (reader.nw == JsonTokenType2.StartObject)
                            {
                                items.Add(ReadDimensionData(reader));
                            }
                        }
                        chartData.e = items;
                    }
                    continue;
                }
                break;
            }
            return chartData;
        }
    }
}
