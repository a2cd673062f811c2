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
    }
}
