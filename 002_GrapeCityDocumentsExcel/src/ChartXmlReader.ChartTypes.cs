/*
 * Turns the chart-group elements of a chart XML part into model objects, with one static reader
 * per chart kind and small readers for child elements whose value sits in a val attribute. Each
 * group reader starts with the XmlReader on the group's start tag and records that depth. It then
 * reads forward and hands each element it meets, by local name, to another reader of this partial
 * class, stopping once the depth falls back to the start depth at the group's end tag. The
 * attribute readers only scan the current element's attributes and then return to that element, so
 * the calling loop's next Read moves on. The only state these methods share is the position of the
 * forward-only reader, so each reader must leave it where the calling loop's depth checks expect
 * it.
 */
using System;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;
namespace GrapeCity.Documents.Excel;
internal partial class ChartXmlReader
{
    /// <summary>
    /// Builds a LineChartModel from the group element the reader is on. List-valued children
    /// (series, axis ids) are appended in document order. Single-valued children overwrite any
    /// earlier value, so if one is repeated the last occurrence wins.
    /// </summary>
    public static LineChartModel ReadLineChart(XmlReader reader)
    {
        LineChartModel lineChart = new LineChartModel();
        // An empty group element yields a model with default values, and its attributes are not
        // read.
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return lineChart;
        }
        // An empty element that has attributes also has no content, so the default model is
        // returned. The reader stays on the element, and the caller's next Read moves past it.
        if (reader.IsEmptyElement)
        {
            return lineChart;
        }
        // The start tag's depth is the stop marker: the matching end tag is at the same depth and
        // every descendant is deeper. For a group at depth 2, its children are read at depth 3 and
        // the loop ends on the end tag back at depth 2.
        int depth = reader.Depth;
        // This is set only after a child read has already advanced the reader (see
        // ReadBandFormats), so that Read is skipped once and the node it landed on is not passed
        // over. No case in this method sets it, so here it stays false.
        bool flag = false;
        // Read walks every node under the group in document order, including text, whitespace and
        // end tags, which the NodeType check below ignores. Read returning false at the end of
        // input also ends the loop.
        while (flag || reader.Read())
        {
            flag = false;
            // Stops on the group's own end tag before anything is dispatched.
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                // Only the local name is matched, so the namespace prefix is not checked. Unlisted
                // names fall through and later Read calls walk their subtree, so any deeper
                // element there with a listed name is dispatched too.
                switch (reader.LocalName)
                {
                case "grouping":
                    lineChart.Grouping = ReadEnumValueElement2(reader);
                    break;
                case "varyColors":
                    lineChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    // Each ser element adds one series through ReadLineSeries, the same reader the
                    // 3-D line and stock groups use.
                    lineChart.Series.Add(ReadLineSeries(reader));
                    break;
                case "dLbls":
                    lineChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "dropLines":
                    lineChart.DropLines = ReadSeriesFormat(reader);
                    break;
                case "hiLowLines":
                    lineChart.HiLowLines = ReadSeriesFormat(reader);
                    break;
                case "upDownBars":
                    lineChart.UpDownBars = ReadBarChartGroup(reader);
                    break;
                case "marker":
                    lineChart.Marker = ReadBooleanValue(reader);
                    break;
                case "smooth":
                    lineChart.Smooth = ReadBooleanValue(reader);
                    break;
                case "axId":
                    // Axis ids accumulate: two axId elements holding 10 and 20 give AxisIds [10,
                    // 20].
                    lineChart.AxisIds.Add(ReadIntValue(reader));
                    break;
                case "extLst":
                    lineChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            // Checked again after the child reader. If that reader has moved onto the group's end
            // tag or beyond it, looping once more would read past this group.
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        // This returns the reader to an element only if it is on an attribute. After the loop it
        // is on the node that ended the loop, usually the group's end tag, and the caller
        // continues from there.
        reader.MoveToElement();
        return lineChart;
    }

    /// <summary>
    /// Reads a 3-D line group with the same loop as ReadLineChart, adding gapDepth. It has no
    /// hiLowLines, upDownBars, marker or smooth cases, so those elements are skipped here.
    /// </summary>
    public static Line3DChartModel ReadLine3DChart(XmlReader reader)
    {
        Line3DChartModel line3DChart = new Line3DChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return line3DChart;
        }
        if (reader.IsEmptyElement)
        {
            return line3DChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "grouping":
                    line3DChart.Grouping = ReadEnumValueElement2(reader);
                    break;
                case "varyColors":
                    line3DChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    line3DChart.Series.Add(ReadLineSeries(reader));
                    break;
                case "dLbls":
                    line3DChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "dropLines":
                    line3DChart.DropLines = ReadSeriesFormat(reader);
                    break;
                case "gapDepth":
                    // gapDepth goes through ReadBubbleScale, the reader also used for gapWidth in
                    // the bar and of-pie groups.
                    line3DChart.GapDepth = ReadBubbleScale(reader);
                    break;
                case "axId":
                    line3DChart.AxisIds.Add(ReadIntValue(reader));
                    break;
                case "extLst":
                    line3DChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return line3DChart;
    }

    /// <summary>
    /// Reads a stock group. It has no grouping or varyColors case, so such elements are skipped,
    /// while its series use ReadLineSeries as in the line groups.
    /// </summary>
    public static StockChartModel ReadStockChart(XmlReader reader)
    {
        StockChartModel stockChart = new StockChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return stockChart;
        }
        if (reader.IsEmptyElement)
        {
            return stockChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "ser":
                    stockChart.Series.Add(ReadLineSeries(reader));
                    break;
                case "dLbls":
                    stockChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "dropLines":
                    stockChart.DropLines = ReadSeriesFormat(reader);
                    break;
                case "hiLowLines":
                    stockChart.HiLowLines = ReadSeriesFormat(reader);
                    break;
                case "upDownBars":
                    // upDownBars is read by ReadBarChartGroup, here and in ReadLineChart.
                    stockChart.UpDownBars = ReadBarChartGroup(reader);
                    break;
                case "axId":
                    stockChart.AxisIds.Add(ReadIntValue(reader));
                    break;
                case "extLst":
                    stockChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return stockChart;
    }

    /// <summary>
    /// Reads the scatter style from the val attribute of the current element and stores the parsed
    /// ScatterStyle in b. It never reads past the element: it walks the attributes and then returns
    /// to the element, so a caller's loop continues with that element's next node.
    /// </summary>
    public static ScatterStyleElement ReadScatterStyle(XmlReader reader)
    {
        ScatterStyleElement scatterStyle = new ScatterStyleElement();
        // With no attributes there is nothing to parse, and the new element keeps its default b.
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return scatterStyle;
        }
        // Attributes are visited in order, and any not named val are ignored. Only the local name
        // is compared, so a namespaced val also matches.
        while (reader.MoveToNextAttribute())
        {
            if (reader.LocalName == "val")
            {
                // Enum.Parse is called without ignoreCase, so the text must match a ScatterStyle
                // name exactly. A name not in the enum throws ArgumentException, which propagates
                // out of this reader.
                scatterStyle.b = (ScatterStyle)Enum.Parse(typeof(ScatterStyle), reader.ReadContentAsString());
            }
        }
        // Moves back from the last attribute to the element, so the caller's checks after the
        // switch see the element's depth and node type, not an attribute's.
        reader.MoveToElement();
        return scatterStyle;
    }

    /// <summary>
    /// Reads a scatter group: scatterStyle through ReadScatterStyle and series through
    /// ReadScatterSeries. It has no grouping case.
    /// </summary>
    public static ScatterChartModel ReadScatterChart(XmlReader reader)
    {
        ScatterChartModel scatterChart = new ScatterChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return scatterChart;
        }
        if (reader.IsEmptyElement)
        {
            return scatterChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "scatterStyle":
                    scatterChart.ScatterStyle = ReadScatterStyle(reader);
                    break;
                case "varyColors":
                    scatterChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    scatterChart.Series.Add(ReadScatterSeries(reader));
                    break;
                case "dLbls":
                    scatterChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "axId":
                    scatterChart.AxisIds.Add(ReadIntValue(reader));
                    break;
                case "extLst":
                    scatterChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return scatterChart;
    }

    /// <summary>
    /// Uses the same attribute scan as ReadScatterStyle, parsing val as a RadarStyle name into b.
    /// </summary>
    public static RadarStyleElement ReadRadarStyle(XmlReader reader)
    {
        RadarStyleElement radarStyle = new RadarStyleElement();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return radarStyle;
        }
        while (reader.MoveToNextAttribute())
        {
            if (reader.LocalName == "val")
            {
                // An unknown name throws from Enum.Parse. A numeric string is accepted by
                // Enum.Parse even if it matches no defined member.
                radarStyle.b = (RadarStyle)Enum.Parse(typeof(RadarStyle), reader.ReadContentAsString());
            }
        }
        reader.MoveToElement();
        return radarStyle;
    }

    /// <summary>
    /// Reads a radar group. Its series come from ReadCategorySeries, which no other group in this
    /// file uses.
    /// </summary>
    public static RadarChartModel ReadRadarChart(XmlReader reader)
    {
        RadarChartModel radarChart = new RadarChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return radarChart;
        }
        if (reader.IsEmptyElement)
        {
            return radarChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "radarStyle":
                    radarChart.RadarStyle = ReadRadarStyle(reader);
                    break;
                case "varyColors":
                    radarChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    radarChart.Series.Add(ReadCategorySeries(reader));
                    break;
                case "dLbls":
                    radarChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "axId":
                    radarChart.AxisIds.Add(ReadIntValue(reader));
                    break;
                case "extLst":
                    radarChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return radarChart;
    }

    /// <summary>
    /// Parses the val attribute into a BarGrouping stored in c. Only the two bar groups call this;
    /// the line and area groups read grouping with ReadEnumValueElement2 instead.
    /// </summary>
    public static BarGroupingElement ReadGrouping(XmlReader reader)
    {
        BarGroupingElement grouping = new BarGroupingElement();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return grouping;
        }
        while (reader.MoveToNextAttribute())
        {
            if (reader.LocalName == "val")
            {
                grouping.c = (BarGrouping)Enum.Parse(typeof(BarGrouping), reader.ReadContentAsString());
            }
        }
        reader.MoveToElement();
        return grouping;
    }

    /// <summary>
    /// Parses the val attribute into a BarDirection stored in c, for the barDir element of both bar
    /// groups.
    /// </summary>
    public static BarDirectionElement ReadBarDirection(XmlReader reader)
    {
        BarDirectionElement barDirection = new BarDirectionElement();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return barDirection;
        }
        while (reader.MoveToNextAttribute())
        {
            if (reader.LocalName == "val")
            {
                barDirection.c = (BarDirection)Enum.Parse(typeof(BarDirection), reader.ReadContentAsString());
            }
        }
        reader.MoveToElement();
        return barDirection;
    }

    /// <summary>
    /// Reads a 2-D bar group. barDir and grouping use the attribute readers above, which leave the
    /// reader on the child element so the next Read moves past it.
    /// </summary>
    public static BarChartModel ReadBarChart(XmlReader reader)
    {
        BarChartModel barChart = new BarChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return barChart;
        }
        if (reader.IsEmptyElement)
        {
            return barChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "barDir":
                    barChart.BarDirection = ReadBarDirection(reader);
                    break;
                case "grouping":
                    barChart.Grouping = ReadGrouping(reader);
                    break;
                case "varyColors":
                    barChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    barChart.Series.Add(ReadBarSeries(reader));
                    break;
                case "dLbls":
                    barChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "gapWidth":
                    barChart.GapWidth = ReadBubbleScale(reader);
                    break;
                case "overlap":
                    // overlap is read as a signed byte by ReadSignedByteValue, while gapWidth uses
                    // ReadBubbleScale.
                    barChart.Overlap = ReadSignedByteValue(reader);
                    break;
                case "serLines":
                    // serLines may repeat, and each occurrence is appended to SeriesLines rather
                    // than replacing the previous one.
                    barChart.SeriesLines.Add(ReadSeriesFormat(reader));
                    break;
                case "axId":
                    barChart.AxisIds.Add(ReadIntValue(reader));
                    break;
                case "extLst":
                    barChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return barChart;
    }

    /// <summary>
    /// Reads a 3-D bar group with the bar cases plus gapDepth and shape. It has no overlap or
    /// serLines cases, so those elements are skipped.
    /// </summary>
    public static Bar3DChartModel ReadBar3DChart(XmlReader reader)
    {
        Bar3DChartModel bar3DChart = new Bar3DChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return bar3DChart;
        }
        if (reader.IsEmptyElement)
        {
            return bar3DChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "barDir":
                    bar3DChart.BarDirection = ReadBarDirection(reader);
                    break;
                case "grouping":
                    bar3DChart.Grouping = ReadGrouping(reader);
                    break;
                case "varyColors":
                    bar3DChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    bar3DChart.Series.Add(ReadBarSeries(reader));
                    break;
                case "dLbls":
                    bar3DChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "gapWidth":
                    bar3DChart.GapWidth = ReadBubbleScale(reader);
                    break;
                case "gapDepth":
                    bar3DChart.GapDepth = ReadBubbleScale(reader);
                    break;
                case "shape":
                    // shape is read by ReadFlowEnumValue, not by the ReadShape method later in
                    // this file.
                    bar3DChart.Shape = ReadFlowEnumValue(reader);
                    break;
                case "axId":
                    bar3DChart.AxisIds.Add(ReadIntValue(reader));
                    break;
                case "extLst":
                    bar3DChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return bar3DChart;
    }

    /// <summary>
    /// Reads an area group. Its series are read with ReadPictureSeries, as in ReadArea3DChart.
    /// </summary>
    public static AreaChartModel ReadAreaChart(XmlReader reader)
    {
        AreaChartModel areaChart = new AreaChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return areaChart;
        }
        if (reader.IsEmptyElement)
        {
            return areaChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "grouping":
                    areaChart.Grouping = ReadEnumValueElement2(reader);
                    break;
                case "varyColors":
                    areaChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    areaChart.Series.Add(ReadPictureSeries(reader));
                    break;
                case "dLbls":
                    areaChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "dropLines":
                    areaChart.DropLines = ReadSeriesFormat(reader);
                    break;
                case "axId":
                    areaChart.AxisIds.Add(ReadIntValue(reader));
                    break;
                case "extLst":
                    areaChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return areaChart;
    }

    /// <summary>
    /// Same cases as ReadAreaChart plus gapDepth, read by ReadBubbleScale.
    /// </summary>
    public static Area3DChartModel ReadArea3DChart(XmlReader reader)
    {
        Area3DChartModel area3DChart = new Area3DChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return area3DChart;
        }
        if (reader.IsEmptyElement)
        {
            return area3DChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "grouping":
                    area3DChart.Grouping = ReadEnumValueElement2(reader);
                    break;
                case "varyColors":
                    area3DChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    area3DChart.Series.Add(ReadPictureSeries(reader));
                    break;
                case "dLbls":
                    area3DChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "dropLines":
                    area3DChart.DropLines = ReadSeriesFormat(reader);
                    break;
                case "gapDepth":
                    area3DChart.GapDepth = ReadBubbleScale(reader);
                    break;
                case "axId":
                    area3DChart.AxisIds.Add(ReadIntValue(reader));
                    break;
                case "extLst":
                    area3DChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return area3DChart;
    }

    /// <summary>
    /// Reads a pie group. It has no axId case, so any axis id under it is skipped, and
    /// firstSliceAng goes through ReadFirstSliceAngle.
    /// </summary>
    public static PieChartModel ReadPieChart(XmlReader reader)
    {
        PieChartModel pieChart = new PieChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return pieChart;
        }
        if (reader.IsEmptyElement)
        {
            return pieChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "varyColors":
                    pieChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    pieChart.Series.Add(ReadPieSeries(reader));
                    break;
                case "dLbls":
                    pieChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "firstSliceAng":
                    pieChart.FirstSliceAngle = ReadFirstSliceAngle(reader);
                    break;
                case "extLst":
                    pieChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return pieChart;
    }

    /// <summary>
    /// Reads a 3-D pie group, which handles only varyColors, ser, dLbls and extLst. A firstSliceAng
    /// element is skipped here, although ReadPieChart reads it.
    /// </summary>
    public static Pie3DChartModel ReadPie3DChart(XmlReader reader)
    {
        Pie3DChartModel pie3DChart = new Pie3DChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return pie3DChart;
        }
        if (reader.IsEmptyElement)
        {
            return pie3DChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "varyColors":
                    pie3DChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    pie3DChart.Series.Add(ReadPieSeries(reader));
                    break;
                case "dLbls":
                    pie3DChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "extLst":
                    pie3DChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return pie3DChart;
    }

    /// <summary>
    /// Reads a doughnut group with the pie cases plus holeSize, which ReadByteValue reads as a
    /// byte.
    /// </summary>
    public static DoughnutChartModel ReadDoughnutChart(XmlReader reader)
    {
        DoughnutChartModel doughnutChart = new DoughnutChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return doughnutChart;
        }
        if (reader.IsEmptyElement)
        {
            return doughnutChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "varyColors":
                    doughnutChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    doughnutChart.Series.Add(ReadPieSeries(reader));
                    break;
                case "dLbls":
                    doughnutChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "firstSliceAng":
                    doughnutChart.FirstSliceAngle = ReadFirstSliceAngle(reader);
                    break;
                case "holeSize":
                    doughnutChart.HoleSize = ReadByteValue(reader);
                    break;
                case "extLst":
                    doughnutChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return doughnutChart;
    }

    /// <summary>
    /// Parses val into an OfPieKind stored in c. As with the other attribute readers, a name not in
    /// the enum makes Enum.Parse throw, and the exception leaves this reader.
    /// </summary>
    public static OfPieTypeElement ReadOfPieType(XmlReader reader)
    {
        OfPieTypeElement ofPieType = new OfPieTypeElement();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return ofPieType;
        }
        while (reader.MoveToNextAttribute())
        {
            if (reader.LocalName == "val")
            {
                ofPieType.c = (OfPieKind)Enum.Parse(typeof(OfPieKind), reader.ReadContentAsString());
            }
        }
        reader.MoveToElement();
        return ofPieType;
    }

    /// <summary>
    /// Reads an of-pie group, which has more cases than any other group reader in this file. Its
    /// split settings each have their own reader, and serLines accumulate in SeriesLines as in
    /// ReadBarChart.
    /// </summary>
    public static OfPieChartModel ReadOfPieChart(XmlReader reader)
    {
        OfPieChartModel ofPieChart = new OfPieChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return ofPieChart;
        }
        if (reader.IsEmptyElement)
        {
            return ofPieChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "ofPieType":
                    ofPieChart.OfPieType = ReadOfPieType(reader);
                    break;
                case "varyColors":
                    ofPieChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    ofPieChart.Series.Add(ReadPieSeries(reader));
                    break;
                case "dLbls":
                    ofPieChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "gapWidth":
                    ofPieChart.GapWidth = ReadBubbleScale(reader);
                    break;
                case "splitType":
                    ofPieChart.SplitType = ReadEnumOptionElement(reader);
                    break;
                case "splitPos":
                    // splitPos is read as a double, while splitType, custSplit and secondPieSize
                    // each use their own reader.
                    ofPieChart.SplitPosition = ReadDoubleValue(reader);
                    break;
                case "custSplit":
                    ofPieChart.CustomSplit = ReadSecondPiePoints(reader);
                    break;
                case "secondPieSize":
                    ofPieChart.SecondPieSize = ReadSecondPieSize(reader);
                    break;
                case "serLines":
                    ofPieChart.SeriesLines.Add(ReadSeriesFormat(reader));
                    break;
                case "extLst":
                    ofPieChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return ofPieChart;
    }

    /// <summary>
    /// Reads a bubble group: bubbleScale through ReadUnsignedIntValue2, sizeRepresents through
    /// ReadEnumValueElement, and series through ReadBubbleSeries.
    /// </summary>
    public static BubbleChartModel ReadBubbleChart(XmlReader reader)
    {
        BubbleChartModel bubbleChart = new BubbleChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return bubbleChart;
        }
        if (reader.IsEmptyElement)
        {
            return bubbleChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "varyColors":
                    bubbleChart.VaryColors = ReadBooleanValue(reader);
                    break;
                case "ser":
                    bubbleChart.Series.Add(ReadBubbleSeries(reader));
                    break;
                case "dLbls":
                    bubbleChart.DataLabels = ReadDataLabels(reader);
                    break;
                case "bubble3D":
                    bubbleChart.Bubble3D = ReadBooleanValue(reader);
                    break;
                case "bubbleScale":
                    bubbleChart.BubbleScale = ReadUnsignedIntValue2(reader);
                    break;
                case "showNegBubbles":
                    bubbleChart.ShowNegativeBubbles = ReadBooleanValue(reader);
                    break;
                case "sizeRepresents":
                    bubbleChart.SizeRepresents = ReadEnumValueElement(reader);
                    break;
                case "axId":
                    bubbleChart.AxisIds.Add(ReadIntValue(reader));
                    break;
                case "extLst":
                    bubbleChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return bubbleChart;
    }

    /// <summary>
    /// Reads one bandFmt element for ReadBandFormats. The idx child goes into c via
    /// ReadUnsignedIntValue and the spPr child into d via ReadShapeProperties; other children are
    /// walked over.
    /// </summary>
    public static BandFormat ReadDataPoint2(XmlReader reader)
    {
        BandFormat dataPoint = new BandFormat();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return dataPoint;
        }
        if (reader.IsEmptyElement)
        {
            return dataPoint;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "idx":
                    dataPoint.c = ReadUnsignedIntValue(reader);
                    break;
                case "spPr":
                    dataPoint.d = ReadShapeProperties(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return dataPoint;
    }

    /// <summary>
    /// Collects band formats in document order into c. It also handles a dumy element whose text is
    /// read directly, the only case in this file that sets flag.
    /// </summary>
    public static BandFormats ReadBandFormats(XmlReader reader)
    {
        BandFormats bandFormats = new BandFormats();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return bandFormats;
        }
        if (reader.IsEmptyElement)
        {
            return bandFormats;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "bandFmt":
                    // Each bandFmt becomes one BandFormat appended to c, so three bandFmt elements
                    // give three entries in file order.
                    bandFormats.c.Add(ReadDataPoint2(reader));
                    break;
                case "dumy":
                    // ReadElementContentAsBoolean parses the text as an XML boolean (true, false,
                    // 1 or 0). It leaves the reader on the node after dumy's end tag, already one
                    // node ahead.
                    bandFormats.Dummy = reader.ReadElementContentAsBoolean();
                    // Skips the next Read so that node is examined; without this, a sibling right
                    // after dumy, such as a bandFmt, would be passed over. If that node is the
                    // group's end tag, the depth checks end the loop.
                    flag = true;
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return bandFormats;
    }

    /// <summary>
    /// Reads a surface group. Series go through ReadRadarSeries, bandFmts through ReadBandFormats,
    /// and wireframe is a boolean value element.
    /// </summary>
    public static SurfaceChartModel ReadSurfaceChart(XmlReader reader)
    {
        SurfaceChartModel surfaceChart = new SurfaceChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return surfaceChart;
        }
        if (reader.IsEmptyElement)
        {
            return surfaceChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "wireframe":
                    surfaceChart.Wireframe = ReadBooleanValue(reader);
                    break;
                case "ser":
                    surfaceChart.Series.Add(ReadRadarSeries(reader));
                    break;
                case "bandFmts":
                    surfaceChart.BandFormats = ReadBandFormats(reader);
                    break;
                case "axId":
                    surfaceChart.AxisIds.Add(ReadIntValue(reader));
                    break;
                case "extLst":
                    surfaceChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return surfaceChart;
    }

    /// <summary>
    /// Reads a 3-D surface group with the same cases as ReadSurfaceChart, into a
    /// Surface3DChartModel.
    /// </summary>
    public static Surface3DChartModel ReadSurface3DChart(XmlReader reader)
    {
        Surface3DChartModel surface3DChart = new Surface3DChartModel();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return surface3DChart;
        }
        if (reader.IsEmptyElement)
        {
            return surface3DChart;
        }
        int depth = reader.Depth;
        bool flag = false;
        while (flag || reader.Read())
        {
            flag = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                case "wireframe":
                    surface3DChart.Wireframe = ReadBooleanValue(reader);
                    break;
                case "ser":
                    surface3DChart.Series.Add(ReadRadarSeries(reader));
                    break;
                case "bandFmts":
                    surface3DChart.BandFormats = ReadBandFormats(reader);
                    break;
                case "axId":
                    surface3DChart.AxisIds.Add(ReadIntValue(reader));
                    break;
                case "extLst":
                    surface3DChart.ExtensionList = ReadExtensionListWithFlag(reader);
                    break;
                }
            }
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        reader.MoveToElement();
        return surface3DChart;
    }

    /// <summary>
    /// Parses the val attribute as an AxisSide name into b of a new AxisPositionElement. It uses
    /// the same attribute scan and return to the element as the other attribute readers.
    /// </summary>
    public static AxisPositionElement ReadShape(XmlReader reader)
    {
        AxisPositionElement shape = new AxisPositionElement();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return shape;
        }
        while (reader.MoveToNextAttribute())
        {
            if (reader.LocalName == "val")
            {
                shape.b = (AxisSide)Enum.Parse(typeof(AxisSide), reader.ReadContentAsString());
            }
        }
        reader.MoveToElement();
        return shape;
    }

    /// <summary>
    /// Parses the val attribute as a CrossesValue name into b of a new CrossesElement. An element
    /// with no attributes is returned with b left at its default.
    /// </summary>
    public static CrossesElement ReadDisplayBlanksAs(XmlReader reader)
    {
        CrossesElement displayBlanks = new CrossesElement();
        if (reader.IsEmptyElement && !reader.HasAttributes)
        {
            return displayBlanks;
        }
        while (reader.MoveToNextAttribute())
        {
            if (reader.LocalName == "val")
            {
                // Names must match a CrossesValue member's case exactly, since ignoreCase is not
                // passed to Enum.Parse.
                displayBlanks.b = (CrossesValue)Enum.Parse(typeof(CrossesValue), reader.ReadContentAsString());
            }
        }
        reader.MoveToElement();
        return displayBlanks;
    }
}
