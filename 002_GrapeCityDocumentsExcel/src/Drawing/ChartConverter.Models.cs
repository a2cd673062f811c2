/*
 * Maps chart-part model values to chart object values and back: axis crossing, display units and
 * image formats by plain switches, and a plot area's chart type by inspecting its chart groups.
 * GetChartType is the entry point for the type. It sends a plot area holding only an extended
 * region to GetChartExChartType, a single group to GetGroupChartType, and several groups to the
 * stock-with-volume or combo test. GetGroupChartType hands bar, line, scatter and radar groups to
 * helpers that share one rule: a null grouping or style element means its default. The axis id
 * helpers read the groups' id lists, with the first group's list standing for the primary axes.
 * Every member is static and keeps no state.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The conversions between the chart objects and the chart part's model: crossing, display
    /// units, and the chart type a plot area stands for.
    /// </summary>
    internal static partial class ChartConverter
    {
        /// <summary>Where the other axis crosses, from the axis model's crosses value.</summary>
        public static AxisCrosses ToAxisCrosses(CrossesValue crosses)
        {
            // Only max and min have a crossing of their own; every other value falls to Automatic.
            switch (crosses)
            {
                case CrossesValue.max:
                    return AxisCrosses.Maximum;
                case CrossesValue.min:
                    return AxisCrosses.Minimum;
                default:
                    return AxisCrosses.Automatic;
            }
        }

        /// <summary>The display unit of a value axis, from the built-in unit of its model.</summary>
        public static DisplayUnit ToDisplayUnit(BuiltInUnit unit)
        {
            // Billions maps to ThousandMillions, and trillions or any value not listed falls
            // through the default branch to MillionMillions.
            switch (unit)
            {
                case BuiltInUnit.hundreds:
                    return DisplayUnit.Hundreds;
                case BuiltInUnit.thousands:
                    return DisplayUnit.Thousands;
                case BuiltInUnit.tenThousands:
                    return DisplayUnit.TenThousands;
                case BuiltInUnit.hundredThousands:
                    return DisplayUnit.HundredThousands;
                case BuiltInUnit.millions:
                    return DisplayUnit.Millions;
                case BuiltInUnit.tenMillions:
                    return DisplayUnit.TenMillions;
                case BuiltInUnit.hundredMillions:
                    return DisplayUnit.HundredMillions;
                case BuiltInUnit.billions:
                    return DisplayUnit.ThousandMillions;
                default:
                    return DisplayUnit.MillionMillions;
            }
        }

        /// <summary>
        /// The built-in unit a display unit is written as; thousands for a unit that has none
        /// (the callers write a custom unit or nothing then).
        /// </summary>
        public static BuiltInUnit ToBuiltInUnit(DisplayUnit unit)
        {
            // Thousands has no case of its own and reaches BuiltInUnit.thousands through the
            // default, as does any unit without a built-in counterpart, so such units cannot be
            // told apart from Thousands by the result.
            switch (unit)
            {
                case DisplayUnit.Hundreds:
                    return BuiltInUnit.hundreds;
                case DisplayUnit.TenThousands:
                    return BuiltInUnit.tenThousands;
                case DisplayUnit.HundredThousands:
                    return BuiltInUnit.hundredThousands;
                case DisplayUnit.Millions:
                    return BuiltInUnit.millions;
                case DisplayUnit.TenMillions:
                    return BuiltInUnit.tenMillions;
                case DisplayUnit.HundredMillions:
                    return BuiltInUnit.hundredMillions;
                case DisplayUnit.ThousandMillions:
                    return BuiltInUnit.billions;
                case DisplayUnit.MillionMillions:
                    return BuiltInUnit.trillions;
                default:
                    return BuiltInUnit.thousands;
            }
        }

        /// <summary>The image format a picture of the type is written as (a data uri's format).</summary>
        public static ImageFormat2 ToImageFormat(ImageType type)
        {
            // PNG, Unknown and any other type not listed are all written as png.
            switch (type)
            {
                case ImageType.JPG:
                    return ImageFormat2.jpg;
                case ImageType.JPEG:
                    return ImageFormat2.jpeg;
                case ImageType.GIF:
                    return ImageFormat2.gif;
                case ImageType.ICO:
                    return ImageFormat2.ico;
                case ImageType.SVG:
                    return ImageFormat2.svg;
                case ImageType.EMF:
                    return ImageFormat2.emf;
                case ImageType.WMF:
                    return ImageFormat2.wmf;
                default:
                    return ImageFormat2.png;
            }
        }

        /// <summary>The picture type of an image format read from a data uri; Unknown for bitmaps and TIFF.</summary>
        public static ImageType ToImageType(ImageFormat2 format)
        {
            // png maps back to PNG, so ToImageFormat followed by ToImageType returns every listed
            // type unchanged, while Unknown comes back as PNG.
            switch (format)
            {
                case ImageFormat2.png:
                    return ImageType.PNG;
                case ImageFormat2.jpg:
                    return ImageType.JPG;
                case ImageFormat2.jpeg:
                    return ImageType.JPEG;
                case ImageFormat2.gif:
                    return ImageType.GIF;
                case ImageFormat2.ico:
                    return ImageType.ICO;
                case ImageFormat2.svg:
                    return ImageType.SVG;
                case ImageFormat2.emf:
                    return ImageType.EMF;
                case ImageFormat2.wmf:
                    return ImageType.WMF;
                default:
                    return ImageType.Unknown;
            }
        }

        /// <summary>Whether a plot area is an extended chart's (it has a plot area region).</summary>
        public static bool IsChartExPlotArea(Drawing.OOModels.PlotArea plotArea) => plotArea != null && plotArea.ai != null;

        /// <summary>
        /// The chart type a plot area stands for: the layout of an extended chart's series, the
        /// one chart group's kind and settings, a stock with its volume bars, or a combination.
        /// </summary>
        public static ChartType GetChartType(Drawing.OOModels.PlotArea plotArea)
        {
            // A missing plot area gives the enum's default value.
            if (plotArea == null)
            {
                return default(ChartType);
            }
            // An extended chart is recognised only when there are no classic chart groups; a plot
            // area holding both groups and ai is typed as a classic chart.
            if ((plotArea.i == null || plotArea.i.Count == 0) && plotArea.ai != null)
            {
                return GetChartExChartType(plotArea.ai);
            }
            // No groups and no ai also give the default type.
            if (plotArea.i == null || plotArea.i.Count == 0)
            {
                return default(ChartType);
            }
            // A single group is typed from that group alone; the stock and bar test below applies
            // only with two or more groups.
            if (plotArea.i.Count == 1)
            {
                return GetGroupChartType(plotArea.i[0]);
            }
            // The loop keeps the last group of type fjm and notes whether any fka group is
            // present.
            fjm stock = null;
            bool hasBars = false;
            foreach (ChartGroup group in plotArea.i)
            {
                if (group is fjm stockGroup)
                {
                    stock = stockGroup;
                }
                else if (group is fka)
                {
                    hasBars = true;
                }
            }
            // Exactly two groups, one fjm and one fka, read as a stock chart with volume: four or
            // more entries in the fjm group's a give StockVOHLC, fewer give StockVHLC. Two fka
            // groups, or fjm and fka plus a third group, give Combo.
            if (stock != null && hasBars && plotArea.i.Count == 2)
            {
                return stock.a.Count >= 4 ? ChartType.StockVOHLC : ChartType.StockVHLC;
            }
            return ChartType.Combo;
        }

        private static ChartType GetChartExChartType(DrawingCollection region)
        {
            // The region's elements are the series, and each Title carries a ChartExType layout.
            List<DrawingElement> series = region.Elements;
            // An empty region or a null first series falls back to Treemap.
            if (series == null || series.Count == 0 || series[0] == null)
            {
                return ChartType.Treemap;
            }
            // A paretoLine anywhere in the list decides the type before the first series is looked
            // at, so a region whose first series is clusteredColumn but which also holds a
            // paretoLine gives Pareto, not Histogram.
            foreach (DrawingElement item in series)
            {
                if (item != null && item.Title == ChartExType.paretoLine)
                {
                    return ChartType.Pareto;
                }
            }
            // Otherwise the first series alone decides: clusteredColumn reads as Histogram and any
            // unlisted layout as Treemap.
            switch (series[0].Title)
            {
                case ChartExType.boxWhisker:
                    return ChartType.BoxWhisker;
                case ChartExType.clusteredColumn:
                    return ChartType.Histogram;
                case ChartExType.funnel:
                    return ChartType.Funnel;
                case ChartExType.regionMap:
                    return ChartType.RegionMap;
                case ChartExType.sunburst:
                    return ChartType.Sunburst;
                case ChartExType.waterfall:
                    return ChartType.Waterfall;
                default:
                    return ChartType.Treemap;
            }
        }

        internal static ChartType GetGroupChartType(ChartGroup group)
        {
            // The group's runtime type selects the chart family; a group type not matched here
            // gives the default ChartType.
            switch (group)
            {
                case fka bar:
                    return GetBarType(bar.e, bar.f, false);
                case fkb bar3D:
                    return GetBarType(bar3D.e, bar3D.f, true);
                case fjk line:
                    return GetLineType(line.f, HasMarkers(line.c, line.h));
                // An fjl group always gives Line3D, whatever its grouping or markers.
                case fjl _:
                    return ChartType.Line3D;
                case fkd area:
                    return Pick(area.f, ChartType.Area, ChartType.AreaStacked, ChartType.AreaStacked100);
                case fke area3D:
                    return Pick(area3D.f, ChartType.Area3D, ChartType.AreaStacked3D, ChartType.AreaStacked1003D);
                case fki doughnut:
                    return IsExploded(doughnut.e) ? ChartType.DoughnutExploded : ChartType.Doughnut;
                // Only an a whose c is OfPieKind.bar gives BarOfPie; a missing a or any other kind
                // gives PieOfPie.
                case fkl ofPie:
                    return ofPie.a != null && ofPie.a.c == OfPieKind.bar ? ChartType.BarOfPie : ChartType.PieOfPie;
                case fkh pie3D:
                    return IsExploded(pie3D.e) ? ChartType.PieExploded3D : ChartType.Pie3D;
                case fkg pie:
                    return IsExploded(pie.e) ? ChartType.PieExploded : ChartType.Pie;
                case fjp scatter:
                    return GetScatterType(scatter);
                case fjs radar:
                    return GetRadarType(radar);
                // Wireframe is chosen only when a exists and its c is true; the 3D case below
                // follows the same rule.
                case fkq surface:
                    return surface.a != null && surface.a.c ? ChartType.SurfaceTopViewWireframe : ChartType.SurfaceTopView;
                case fkr surface3D:
                    return surface3D.a != null && surface3D.a.c ? ChartType.SurfaceWireframe : ChartType.Surface;
                case fkm bubble:
                    return bubble.g != null && bubble.g.c ? ChartType.Bubble3DEffect : ChartType.Bubble;
                // A lone fjm group uses the same four-entry threshold as GetChartType, picking
                // between StockOHLC and StockHLC, which are the variants without volume.
                case fjm stock:
                    return stock.a.Count >= 4 ? ChartType.StockOHLC : ChartType.StockHLC;
                default:
                    return default(ChartType);
            }
        }

        private static ChartType GetBarType(BarDirectionElement direction, BarGroupingElement grouping, bool is3D)
        {
            // A missing direction element means vertical bars, so the column types are chosen; a
            // missing grouping element counts as clustered.
            bool horizontal = direction != null && direction.c == BarDirection.bar;
            BarGrouping kind = grouping != null ? grouping.c : BarGrouping.clustered;
            switch (kind)
            {
                case BarGrouping.stacked:
                    return horizontal ? (is3D ? ChartType.BarStacked3D : ChartType.BarStacked) : (is3D ? ChartType.ColumnStacked3D : ChartType.ColumnStacked);
                case BarGrouping.percentStacked:
                    return horizontal ? (is3D ? ChartType.BarStacked1003D : ChartType.BarStacked100) : (is3D ? ChartType.ColumnStacked1003D : ChartType.ColumnStacked100);
                // Standard differs from clustered only for vertical 3D, giving Column3D instead of
                // ColumnClustered3D. For example, direction bar with grouping standard and is3D
                // true still gives BarClustered3D.
                case BarGrouping.standard:
                    return horizontal ? (is3D ? ChartType.BarClustered3D : ChartType.BarClustered) : (is3D ? ChartType.Column3D : ChartType.ColumnClustered);
                default:
                    return horizontal ? (is3D ? ChartType.BarClustered3D : ChartType.BarClustered) : (is3D ? ChartType.ColumnClustered3D : ChartType.ColumnClustered);
            }
        }

        private static ChartType GetLineType(GroupingElement grouping, bool markers)
        {
            // A missing grouping element counts as standard, giving Line or LineMarkers.
            ChartGrouping kind = grouping != null ? grouping.b : ChartGrouping.standard;
            switch (kind)
            {
                case ChartGrouping.stacked:
                    return markers ? ChartType.LineMarkersStacked : ChartType.LineStacked;
                case ChartGrouping.percentStacked:
                    return markers ? ChartType.LineMarkersStacked100 : ChartType.LineStacked100;
                default:
                    return markers ? ChartType.LineMarkers : ChartType.Line;
            }
        }

        private static ChartType Pick(GroupingElement grouping, ChartType standard, ChartType stacked, ChartType percentStacked)
        {
            ChartGrouping kind = grouping != null ? grouping.b : ChartGrouping.standard;
            // For example, grouping stacked on an fke group returns AreaStacked3D, while a null or
            // standard grouping returns the first type passed in.
            return kind == ChartGrouping.stacked ? stacked : kind == ChartGrouping.percentStacked ? percentStacked : standard;
        }

        /// <summary>
        /// A group shows markers unless it turns them off or every series' marker symbol is none.
        /// </summary>
        private static bool HasMarkers<T>(BooleanValue groupMarker, List<T> series) where T : SeriesBase
        {
            // An explicit false on the group turns markers off whatever the series say; a null
            // group value, which the scatter and radar callers pass, leaves the decision to the
            // series.
            if (groupMarker != null && !groupMarker.c)
            {
                return false;
            }
            // With no series there is nothing to contradict markers, so the answer is true.
            if (series == null || series.Count == 0)
            {
                return true;
            }
            foreach (T item in series)
            {
                SeriesBase shared = item;
                // A series lacking either marker element counts as showing markers. For example,
                // two series both with symbol none give false, but one with symbol none plus one
                // with no marker element give true.
                if (shared.e == null || shared.e.e == null || shared.e.e.b != ChartSymbol.none)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsExploded(List<PieSeriesElement> series)
        {
            if (series != null)
            {
                foreach (PieSeriesElement item in series)
                {
                    // One series with a positive a.b is enough to make the whole group exploded;
                    // null series and null a are skipped.
                    if (item != null && item.a != null && item.a.b > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static ChartType GetScatterType(fjp scatter)
        {
            // A missing style element counts as marker, which falls to plain XYScatter.
            ScatterStyle style = scatter.a != null ? scatter.a.b : ScatterStyle.marker;
            bool markers = HasMarkers(null, scatter.f);
            // Smooth and smoothMarker both resolve by the series markers, as do line and
            // lineMarker; marker and any other style give XYScatter even when no series shows
            // markers.
            switch (style)
            {
                case ScatterStyle.smooth:
                case ScatterStyle.smoothMarker:
                    return markers ? ChartType.XYScatterSmooth : ChartType.XYScatterSmoothNoMarkers;
                case ScatterStyle.line:
                case ScatterStyle.lineMarker:
                    return markers ? ChartType.XYScatterLines : ChartType.XYScatterLinesNoMarkers;
                default:
                    return ChartType.XYScatter;
            }
        }

        private static ChartType GetRadarType(fjs radar)
        {
            // A filled style wins outright. A marker style yields RadarMarkers only when
            // HasMarkers finds a series with markers, and a standard or missing style gives Radar.
            RadarStyle style = radar.a != null ? radar.a.b : RadarStyle.standard;
            if (style == RadarStyle.filled)
            {
                return ChartType.RadarFilled;
            }
            return style == RadarStyle.marker && HasMarkers(null, radar.f) ? ChartType.RadarMarkers : ChartType.Radar;
        }

        /// <summary>
        /// Whether an anchor holds its chart as alternate content (mc:AlternateContent), as an
        /// extended chart's graphic frame is written: the choice's graphic frame refers to a chart
        /// part.
        /// </summary>
        public static bool IsChartExAnchor(Drawing.OOModels.DrawingAnchor anchor)
        {
            // Each ?. step makes a missing element anywhere along the chain yield false rather
            // than throw.
            return anchor?.w?.a?.f?.c?.b?.f != null;
        }

        /// <summary>
        /// Gives the same answer as IsChartExAnchor for the same anchor.
        /// </summary>
        public static bool c(Drawing.OOModels.DrawingAnchor anchor) => IsChartExAnchor(anchor);

        /// <summary>
        /// The ids of the axes the chart groups of an axis group are plotted on: the groups on the
        /// axes of the first group are the primary ones, the others the secondary ones.
        /// </summary>
        public static List<uint> GetAxisIds(Drawing.OOModels.PlotArea plotArea, AxisGroup axisGroup)
        {
            // A new list is returned in every case, and it is empty when the plot area or its
            // groups are missing.
            List<uint> ids = new List<uint>();
            if (plotArea?.i == null || plotArea.i.Count == 0)
            {
                return ids;
            }
            // The first group's id list is the reference, so the first group itself always counts
            // as primary.
            List<IndexedItem> primary = plotArea.i[0].a;
            foreach (ChartGroup group in plotArea.i)
            {
                // SameIds compares in order, so a group with ids 2,1 counts as secondary against a
                // primary of 1,2. For example, with groups holding ids [1,2], [3,4] and [1,2],
                // Primary gives [1,2] and Secondary gives [3,4].
                bool onPrimary = SameIds(group.a, primary);
                if (onPrimary == (axisGroup == AxisGroup.Primary))
                {
                    foreach (IndexedItem id in group.a)
                    {
                        // Each id is kept once, in the order it is first met.
                        if (!ids.Contains(id.b))
                        {
                            ids.Add(id.b);
                        }
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Whether a series' categories are dates: every category that is there is a date (and one
        /// is); with visibleOnly the categories of hidden cells were left out when they were read.
        /// </summary>
        public static bool AreDateValues(IDrawingHost sheet, object[] values, bool visibleOnly)
        {
            // A null array is not a date series.
            if (values == null)
            {
                return false;
            }
            bool any = false;
            foreach (object value in values)
            {
                // Empty categories are skipped, so gaps do not stop a series from counting as
                // dates.
                if (value == null)
                {
                    continue;
                }
                if (!(value is System.DateTime))
                {
                    // The first non-null value that is not a DateTime ends the scan with false.
                    return false;
                }
                any = true;
            }
            // any stays false when every value is null or the array is empty. For example, {null,
            // date, date} gives true and {date, 5.0} gives false.
            return any;
        }

        /// <summary>
        /// The formula text of a series' ranges: one range as itself, several as a union in
        /// parentheses; in R1C1 or A1 style, each with the sheet it names.
        /// </summary>
        public static string FormatReferences(IList<CellReference> references, bool r1c1)
        {
            List<string> parts = new List<string>();
            foreach (CellReference reference in references)
            {
                // R1C1 text is made with both base arguments null; A1 text is made with 0, 0 and
                // the reference's own sheet name.
                parts.Add(r1c1 ? reference.ToR1C1String(null, null) : reference.ToA1String(0, 0, reference.SheetName));
            }
            // Only exactly one part is left bare: two references give "(first,second)" and an
            // empty list gives "()".
            return parts.Count == 1 ? parts[0] : "(" + string.Join(",", parts) + ")";
        }

        /// <summary>The formula text of a series' ranges under the name the template writer calls it by.</summary>
        public static string ToFormula(IList<CellReference> references, bool r1c1) => FormatReferences(references, r1c1);

        /// <summary>The ids of every axis a chart group of the plot area is plotted on.</summary>
        public static List<uint> GetAllAxisIds(Drawing.OOModels.PlotArea plotArea)
        {
            List<uint> ids = new List<uint>();
            // Missing groups give an empty list, and a present but empty group list also ends
            // empty because the loop adds nothing.
            if (plotArea?.i == null)
            {
                return ids;
            }
            foreach (ChartGroup group in plotArea.i)
            {
                // Ids of all groups, primary and secondary, are merged without duplicates in
                // first-seen order.
                foreach (IndexedItem id in group.a)
                {
                    if (!ids.Contains(id.b))
                    {
                        ids.Add(id.b);
                    }
                }
            }
            return ids;
        }

        private static bool SameIds(List<IndexedItem> first, List<IndexedItem> second)
        {
            // Lists of different length never match, and lists of equal length must hold the same
            // ids in the same positions.
            if (first.Count != second.Count)
            {
                return false;
            }
            for (int i = 0; i < first.Count; i++)
            {
                if (first[i].b != second[i].b)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
