using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The border style of a threaded comment's shape under the serializer's border names, as the
    /// note writer (CommentSerializer.WriteLineStyle) gives a note's: a ThinThin line is "double",
    /// else the dash style decides (dots "dotted", dashes "dashed", anything else "solid").
    /// </summary>
    internal partial class ThreadedCommentSerializer
    {
        private static void WriteLineStyle(ILineFormat line, JsonWriter2 writer)
        {
            if (line.Style == LineStyle.ThinThin)
            {
                writer.WriteProperty(ThreadedCommentSerializer.BorderStyleKey, ThreadedCommentSerializer.DoubleBorder);
                return;
            }
            switch (line.DashStyle)
            {
                case LineDashStyle.SquareDot:
                case LineDashStyle.RoundDot:
                    writer.WriteProperty(ThreadedCommentSerializer.BorderStyleKey, ThreadedCommentSerializer.DottedBorder);
                    break;
                case LineDashStyle.Dash:
                case LineDashStyle.DashDot:
                case LineDashStyle.DashDotDot:
                case LineDashStyle.LongDash:
                case LineDashStyle.LongDashDot:
                case LineDashStyle.LongDashDotDot:
                    writer.WriteProperty(ThreadedCommentSerializer.BorderStyleKey, ThreadedCommentSerializer.DashedBorder);
                    break;
                default:
                    writer.WriteProperty(ThreadedCommentSerializer.BorderStyleKey, ThreadedCommentSerializer.SolidBorder);
                    break;
            }
        }
    }
}
