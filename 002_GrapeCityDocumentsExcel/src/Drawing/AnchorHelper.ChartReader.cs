namespace GrapeCity.Documents.Excel.Drawing
{
    internal static partial class AnchorHelper
    {
        /// <summary>
        /// Whether a drawing part's anchor holds a chart: a graphic frame whose graphic data is a
        /// chart (c:chart). The chart part reader keeps such anchors even when their alternate
        /// content has no text.
        /// </summary>
        public static bool c(OOModels.DrawingAnchor anchor)
        {
            return anchor.c != null && anchor.c.c != null && anchor.c.c.b != null && anchor.c.c.b.f != null;
        }

        /// <summary>
        /// Whether a plot area is an extended chart's, whose series take their data from the chart
        /// data by their data ids: it has a plot area region with its series.
        /// </summary>
        public static bool IsValid(OOModels.PlotArea plotArea)
        {
            return plotArea != null && plotArea.Region != null && plotArea.Region.Elements != null;
        }
    }
}
