using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using OO = GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The extended chart (cx:chartSpace) parts of the chart part reader: the chart data
    /// (cx:chartData), the format overrides (cx:fmtOvrs), the plot area region with its series
    /// (cx:plotAreaRegion), an axis (cx:axis) and a text's data (cx:txData), read into the models
    /// the workbook JSON reader fills from the same parts (ChartModelReader), and the binding of the
    /// series to their data once the whole chart space is read. Each read ends on the element's end
    /// tag (on the element itself when it is empty), as the chart part reader's own reads do; a
    /// child the models have no place for is passed over.
    /// </summary>
    internal static class ChartDataHelper
    {
        /// <summary>cx:chartData: its data blocks (cx:data: id, numDim and strDim).</summary>
        public static OO.ChartDataModel ReadChartData(XmlReader reader)
        {
            OO.ChartDataModel chartData = new OO.ChartDataModel();
            foreach (string name in Children(reader))
            {
                if (name == "data")
                {
                    chartData.Items.Add(ReadData(reader));
                }
            }
            return chartData;
        }

        private static OO.ChartDataItemModel ReadData(XmlReader reader)
        {
            OO.ChartDataItemModel item = new OO.ChartDataItemModel
            {
                NumericDimensions = new List<OO.NumericDimension>(),
                StringDimensions = new List<OO.DimensionModel>(),
            };
            item.Id = ReadUInt(reader, "id") ?? 0;
            foreach (string name in Children(reader))
            {
                switch (name)
                {
                    case "numDim":
                        item.NumericDimensions.Add(ReadNumericDimension(reader));
                        break;
                    case "strDim":
                        item.StringDimensions.Add(ReadStringDimension(reader));
                        break;
                }
            }
            return item;
        }

        private static OO.NumericDimension ReadNumericDimension(XmlReader reader)
        {
            OO.NumericDimension dimension = new OO.NumericDimension { g = new List<OO.Level>() };
            OO.DimensionType type;
            if (System.Enum.TryParse(reader.GetAttribute("type"), out type))
            {
                dimension.Type = type;
            }
            int levels = ReadDimension(reader, out dimension.e, out dimension.f);
            for (int i = 0; i < levels; i++)
            {
                dimension.g.Add(new OO.Level());
            }
            return dimension;
        }

        private static OO.DimensionModel ReadStringDimension(XmlReader reader)
        {
            OO.DimensionModel dimension = new OO.DimensionModel { g = new List<OO.DimensionLevelModel>() };
            OO.LevelType type;
            if (System.Enum.TryParse(reader.GetAttribute("type"), out type))
            {
                dimension.Type = type;
            }
            int levels = ReadDimension(reader, out dimension.e, out dimension.f);
            for (int i = 0; i < levels; i++)
            {
                dimension.g.Add(new OO.DimensionLevelModel());
            }
            return dimension;
        }

        /// <summary>
        /// A dimension's formula (f), its name's formula (nf) and the number of its levels of cached
        /// values (lvl), which are passed over: the series take their values from their cells again.
        /// </summary>
        private static int ReadDimension(XmlReader reader, out OO.FormulaReference formula, out OO.FormulaReference nameFormula)
        {
            formula = null;
            nameFormula = null;
            int levels = 0;
            foreach (string name in Children(reader))
            {
                switch (name)
                {
                    case "f":
                        formula = ReadFormula(reader);
                        break;
                    case "nf":
                        nameFormula = ReadFormula(reader);
                        break;
                    case "lvl":
                        levels++;
                        Skip(reader);
                        break;
                }
            }
            return levels;
        }

        /// <summary>cx:f / cx:nf: the formula text and the direction its cells run in (dir).</summary>
        private static OO.FormulaReference ReadFormula(XmlReader reader)
        {
            OO.FormulaReference formula = new OO.FormulaReference();
            OO.TextDirection2 direction;
            if (System.Enum.TryParse(reader.GetAttribute("dir"), out direction))
            {
                formula.Direction = direction;
            }
            formula.Text = ReadText(reader);
            return formula;
        }

        /// <summary>cx:fmtOvrs: one override per data point index (cx:fmtOvr idx: its spPr and extLst).</summary>
        public static OO.AnchorPointList ReadFormatOverrides(XmlReader reader)
        {
            OO.AnchorPointList overrides = new OO.AnchorPointList();
            foreach (string name in Children(reader))
            {
                if (name != "fmtOvr")
                {
                    continue;
                }
                OO.AnchorPoint point = new OO.AnchorPoint { Index = ReadUInt(reader, "idx") ?? 0 };
                foreach (string child in Children(reader))
                {
                    switch (child)
                    {
                        case "spPr":
                            point.Location = ChartXmlReader.ReadShapeProperties(reader);
                            break;
                        case "extLst":
                            point.Path = ChartXmlReader.ReadExtensionListWithFlag(reader);
                            break;
                    }
                }
                overrides.Points.Add(point);
            }
            return overrides;
        }

        /// <summary>cx:plotAreaRegion: the plot surface's shape properties and the series, in order.</summary>
        public static OO.DrawingCollection ReadPlotAreaRegion(XmlReader reader)
        {
            OO.DrawingCollection region = new OO.DrawingCollection();
            foreach (string name in Children(reader))
            {
                switch (name)
                {
                    case "plotSurface":
                        OO.ShapeReference surface = new OO.ShapeReference();
                        foreach (string child in Children(reader))
                        {
                            if (child == "spPr")
                            {
                                surface.Location = ChartXmlReader.ReadShapeProperties(reader);
                            }
                        }
                        region.Reference = surface;
                        break;
                    case "series":
                        region.Elements.Add(ReadSeries(reader));
                        break;
                }
            }
            return region;
        }

        /// <summary>
        /// cx:series: its layout (layoutId: the extended chart type), hidden, uniqueId and formatIdx,
        /// then its text, shape properties, data points, data labels, data id and layout properties,
        /// as the workbook JSON reader keeps them (ChartModelReader.ReadSeries).
        /// </summary>
        private static OO.DrawingElement ReadSeries(XmlReader reader)
        {
            OO.DrawingElement series = new OO.DrawingElement();
            OO.ChartExType layout;
            if (System.Enum.TryParse(reader.GetAttribute("layoutId"), out layout))
            {
                series.Title = layout;
            }
            string hidden = reader.GetAttribute("hidden");
            if (hidden != null)
            {
                series.IsHidden = XmlConvert.ToBoolean(hidden);
            }
            series.Label = reader.GetAttribute("uniqueId");
            series.Order = ReadUInt(reader, "formatIdx");
            List<OO.DataPoint> points = new List<OO.DataPoint>();
            foreach (string name in Children(reader))
            {
                switch (name)
                {
                    case "tx":
                        series.Style = ChartXmlReader.ReadSeriesText(reader);
                        break;
                    case "spPr":
                        series.Location = ChartXmlReader.ReadShapeProperties(reader);
                        break;
                    case "dataPt":
                        points.Add(ReadDataPoint(reader));
                        break;
                    case "dataLabels":
                        ((OO.SeriesBase)series).g = ReadDataLabels(reader);
                        break;
                    case "dataId":
                        series.Axis = new OO.DataId { Id = ReadUInt(reader, "val") ?? 0 };
                        break;
                    case "layoutPr":
                        series.ShapeProperties = ReadLayoutProperties(reader);
                        break;
                }
            }
            series.SeriesItems = points;
            return series;
        }

        private static OO.DataPoint ReadDataPoint(XmlReader reader)
        {
            OO.DataPoint point = new OO.DataPoint { i = new OO.UnsignedIntValue { b = ReadUInt(reader, "idx") ?? 0 } };
            foreach (string name in Children(reader))
            {
                if (name == "spPr")
                {
                    point.n = ChartXmlReader.ReadShapeProperties(reader);
                }
            }
            return point;
        }

        /// <summary>
        /// cx:dataLabels: the position, number format, shape and text properties, what the labels show
        /// (visibility: series name, category name, value, as ChartModelReader.ReadDataLabelVisibility
        /// keeps them), the separator, and the single labels (dataLabel) and hidden ones (dataLabelHidden).
        /// </summary>
        private static OO.DataLabels ReadDataLabels(XmlReader reader)
        {
            OO.DataLabels labels = new OO.DataLabels();
            labels.r = ReadPosition(reader);
            foreach (string name in Children(reader))
            {
                switch (name)
                {
                    case "numFmt":
                        labels.o = ChartXmlReader.ReadNumberFormat(reader);
                        break;
                    case "spPr":
                        labels.p = ChartXmlReader.ReadShapeProperties(reader);
                        break;
                    case "txPr":
                        labels.q = ChartXmlReader.ReadTextBody(reader);
                        break;
                    case "visibility":
                        labels.z = new OO.ShapeFlags
                        {
                            IsLocked = ReadFlag(reader, "seriesName"),
                            IsVisible = ReadFlag(reader, "categoryName"),
                            IsPrintable = ReadFlag(reader, "value"),
                        };
                        Skip(reader);
                        break;
                    case "separator":
                        labels.y = ReadText(reader);
                        break;
                    case "dataLabel":
                        labels.a.Add(ReadDataLabel(reader));
                        break;
                    case "dataLabelHidden":
                        labels.a.Add(new OO.ChartDataLabel { a = new OO.UnsignedIntValue { b = ReadUInt(reader, "idx") ?? 0 }, n = new BooleanValue { c = true } });
                        Skip(reader);
                        break;
                }
            }
            return labels;
        }

        /// <summary>cx:dataLabel: one point's label (idx, pos) and what it shows (as showSerName, showCatName, showVal).</summary>
        private static OO.ChartDataLabel ReadDataLabel(XmlReader reader)
        {
            OO.ChartDataLabel label = new OO.ChartDataLabel { a = new OO.UnsignedIntValue { b = ReadUInt(reader, "idx") ?? 0 } };
            label.r = ReadPosition(reader);
            foreach (string name in Children(reader))
            {
                switch (name)
                {
                    case "numFmt":
                        label.o = ChartXmlReader.ReadNumberFormat(reader);
                        break;
                    case "spPr":
                        label.p = ChartXmlReader.ReadShapeProperties(reader);
                        break;
                    case "txPr":
                        label.q = ChartXmlReader.ReadTextBody(reader);
                        break;
                    case "visibility":
                        label.v = new BooleanValue { c = ReadFlag(reader, "seriesName") };
                        label.u = new BooleanValue { c = ReadFlag(reader, "categoryName") };
                        label.t = new BooleanValue { c = ReadFlag(reader, "value") };
                        Skip(reader);
                        break;
                    case "separator":
                        label.y = ReadText(reader);
                        break;
                }
            }
            return label;
        }

        private static OO.DataLabelPositionValue ReadPosition(XmlReader reader)
        {
            OO.DataLabelPosition2 position;
            return System.Enum.TryParse(reader.GetAttribute("pos"), out position) ? new OO.DataLabelPositionValue { b = position } : null;
        }

        /// <summary>cx:layoutPr: what a box and whisker series shows (visibility), the parent label layout and the subtotal points.</summary>
        private static OO.ShapeProperties ReadLayoutProperties(XmlReader reader)
        {
            OO.ShapeProperties properties = new OO.ShapeProperties();
            foreach (string name in Children(reader))
            {
                switch (name)
                {
                    case "visibility":
                        properties.LightSettings = new OO.StatisticsVisibility
                        {
                            k = ReadFlag(reader, "connectorLines"),
                            m = ReadFlag(reader, "meanLine"),
                            o = ReadFlag(reader, "meanMarker"),
                            q = ReadFlag(reader, "nonoutliers"),
                            s = ReadFlag(reader, "outliers"),
                        };
                        Skip(reader);
                        break;
                    case "parentLabelLayout":
                        OO.ParentLabelLayout parentLabels = new OO.ParentLabelLayout();
                        OO.LabelAlignment2 alignment;
                        if (System.Enum.TryParse(reader.GetAttribute("val"), out alignment))
                        {
                            parentLabels.b = alignment;
                        }
                        properties.FillSettings = parentLabels;
                        Skip(reader);
                        break;
                    case "subtotals":
                        OO.IndexList subtotals = new OO.IndexList { Indices = new List<uint>() };
                        foreach (string child in Children(reader))
                        {
                            uint? index = child == "idx" ? ReadUInt(reader, "val") : null;
                            if (index.HasValue)
                            {
                                subtotals.Indices.Add(index.Value);
                            }
                        }
                        properties.IndexList = subtotals;
                        break;
                }
            }
            return properties;
        }

        /// <summary>
        /// cx:axis: its id and hidden flag, its category scaling (gap width) or value scaling
        /// (bounds and units; "auto" left null), title, gridlines, tick marks, tick labels, number
        /// format and shape and text properties. An axis without tickLabels shows none.
        /// </summary>
        public static OO.Axis2 ReadAxis(XmlReader reader)
        {
            OO.fpf axis = new OO.fpf { h = ReadUInt(reader, "id") ?? 0, u = OO.ChartExAxisKind.Value };
            string hidden = reader.GetAttribute("hidden");
            if (hidden != null)
            {
                axis.y = new BooleanValue { c = XmlConvert.ToBoolean(hidden) };
            }
            bool tickLabels = false;
            foreach (string name in Children(reader))
            {
                switch (name)
                {
                    case "catScaling":
                        axis.u = OO.ChartExAxisKind.Ary;
                        axis.a = new OO.ChartExCategoryScaling { GapWidth = ReadDouble(reader, "gapWidth") };
                        Skip(reader);
                        break;
                    case "valScaling":
                        axis.u = OO.ChartExAxisKind.Value;
                        axis.b = new OO.ChartExValueScaling
                        {
                            Maximum = ReadDouble(reader, "max"),
                            Minimum = ReadDouble(reader, "min"),
                            MajorUnit = ReadDouble(reader, "majorUnit"),
                            MinorUnit = ReadDouble(reader, "minorUnit"),
                        };
                        Skip(reader);
                        break;
                    case "title":
                        axis.ac = ChartXmlReader.ReadLegend(reader);
                        break;
                    case "majorGridlines":
                        axis.aa = ChartXmlReader.ReadSeriesFormat(reader);
                        break;
                    case "minorGridlines":
                        axis.ab = ChartXmlReader.ReadSeriesFormat(reader);
                        break;
                    case "majorTickMarks":
                        axis.ae = ReadTickMarks(reader);
                        break;
                    case "minorTickMarks":
                        axis.af = ReadTickMarks(reader);
                        break;
                    case "tickLabels":
                        tickLabels = true;
                        Skip(reader);
                        break;
                    case "numFmt":
                        axis.ad = ChartXmlReader.ReadNumberFormat(reader);
                        break;
                    case "spPr":
                        axis.ah = ChartXmlReader.ReadShapeProperties(reader);
                        break;
                    case "txPr":
                        axis.ai = ChartXmlReader.ReadTextBody(reader);
                        break;
                }
            }
            axis.ag = new OO.TickLabelPositionElement { b = tickLabels ? OO.TickLabelPosition2.nextTo : OO.TickLabelPosition2.none };
            return axis;
        }

        private static OO.TickMarkElement ReadTickMarks(XmlReader reader)
        {
            OO.TickMarkElement marks = new OO.TickMarkElement();
            OO.TickMark2 type;
            if (System.Enum.TryParse(reader.GetAttribute("type"), out type))
            {
                marks.b = type;
            }
            Skip(reader);
            return marks;
        }

        /// <summary>cx:txData: a text's formula (f) and its cached value (v).</summary>
        public static OO.ChartExTextData ReadTextData(XmlReader reader)
        {
            OO.ChartExTextData data = new OO.ChartExTextData();
            foreach (string name in Children(reader))
            {
                switch (name)
                {
                    case "f":
                        data.c = new OO.ChartExFormula { d = ReadText(reader) };
                        break;
                    case "v":
                        data.d = ReadText(reader);
                        break;
                }
            }
            return data;
        }

        /// <summary>
        /// Gives each series the formulas of the data block its data id names: the values (the
        /// first numeric dimension) as its action and the categories (the first string dimension) as
        /// its target, as the chart writes them back (Chart2.CreateSeriesDataFormulas). A series
        /// without a data id, or whose block is missing, keeps what it has.
        /// </summary>
        public static void BindChartData(List<OO.DrawingElement> series, List<OO.ChartDataItemModel> data)
        {
            if (series == null || data == null)
            {
                return;
            }
            foreach (OO.DrawingElement element in series)
            {
                if (element == null || element.Axis == null)
                {
                    continue;
                }
                OO.ChartDataItemModel item = data.Find(d => d != null && d.Id == element.Axis.Id);
                if (item == null)
                {
                    continue;
                }
                OO.ActionLink link = new OO.ActionLink();
                if (item.NumericDimensions != null && item.NumericDimensions.Count > 0 && item.NumericDimensions[0].Formula != null)
                {
                    link.Action = item.NumericDimensions[0].Formula.Text;
                }
                if (item.StringDimensions != null && item.StringDimensions.Count > 0 && item.StringDimensions[0].Formula != null)
                {
                    link.Target = item.StringDimensions[0].Formula.Text;
                }
                element.Hyperlink = link;
            }
        }

        /// <summary>
        /// The local names of the element's child elements, one at a time, with the reader on each
        /// child's start tag; a child the caller reads must leave the reader on its end tag (or on
        /// itself when empty). The walk ends on the element's end tag.
        /// </summary>
        private static IEnumerable<string> Children(XmlReader reader)
        {
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                yield break;
            }
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1)
                {
                    yield return reader.LocalName;
                }
            }
        }

        /// <summary>Moves to the element's end tag (stays on it when it is empty).</summary>
        private static void Skip(XmlReader reader)
        {
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;
            }
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
            }
        }

        /// <summary>The element's text, the reader left on its end tag.</summary>
        private static string ReadText(XmlReader reader)
        {
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return string.Empty;
            }
            StringBuilder text = new StringBuilder();
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.SignificantWhitespace || reader.NodeType == XmlNodeType.Whitespace)
                {
                    text.Append(reader.Value);
                }
            }
            return text.ToString();
        }

        private static uint? ReadUInt(XmlReader reader, string name)
        {
            string text = reader.GetAttribute(name);
            uint value;
            return text != null && uint.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : (uint?)null;
        }

        /// <summary>A number attribute; null when absent or "auto".</summary>
        private static double? ReadDouble(XmlReader reader, string name)
        {
            string text = reader.GetAttribute(name);
            double value;
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }

        private static bool ReadFlag(XmlReader reader, string name)
        {
            string text = reader.GetAttribute(name);
            return text != null && XmlConvert.ToBoolean(text);
        }
    }
}
