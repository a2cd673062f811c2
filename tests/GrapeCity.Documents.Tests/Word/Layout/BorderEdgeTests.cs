using GrapeCity.Documents.Rendering;
using Xunit;

namespace GrapeCity.Documents.Tests.Word.Layout
{
    /// <summary>
    /// The thickness a border edge takes in the layout (job 004's table and paragraph borders):
    /// one stroke takes its width, two strokes with their gap three widths, three strokes five,
    /// and an edge with no border takes nothing.
    /// </summary>
    public class BorderEdgeTests
    {
        [Theory]
        [InlineData(LineEndStyle.Solid, 0.5f, 0.5f, true)]
        [InlineData(LineEndStyle.Double, 0.5f, 1.5f, true)]
        [InlineData(LineEndStyle.Triple, 0.5f, 2.5f, true)]
        [InlineData(LineEndStyle.None, 0.5f, 0f, false)]
        internal void ThicknessByStyle(LineEndStyle style, float width, float length, bool visible)
        {
            var edge = new BorderEdge { Style = style, Width = width, Padding = 4f };
            edge.ComputeMetrics();
            Assert.Equal(length, edge.Length, 3);
            Assert.Equal(length + 4f, edge.TotalLength, 3);
            Assert.Equal(visible, edge.IsVisible);
        }
    }
}
