using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Typesetting
{
    public class DrawTextTests
    {
        static readonly Font DejaVu = Font.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", true);

        /// <summary>A surface that records the glyphs drawn on it.</summary>
        sealed class RecordingGraphics : GcGraphics
        {
            public readonly List<(ushort[] glyphs, Matrix3x2 matrix)> Calls = new List<(ushort[], Matrix3x2)>();
            public override float Resolution { get; set; } = 72f;
            public override Matrix3x2 Transform { get; set; } = Matrix3x2.Identity;
            protected override IPath InternalCreatePath() => throw new System.NotSupportedException();
            protected override void InternalDrawPath(IPath path, Pen pen) { }
            protected override void InternalFillPath(IPath path, Color color) { }
            protected override void InternalFillPath(IPath path, Brush brush, RectangleF? bounds, Matrix3x2? brushTransform) { }
            public override void DrawGlyphs(Font font, ushort[] glyphs, float[] glyphAdvances, string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
                => Calls.Add(((ushort[])glyphs.Clone(), matrix));
        }

        [Fact]
        public void EmulatesBoldAndItalicAndDrawsRightToLeftRunsInVisualOrder()
        {
            var tables = DejaVu.CreateFontTables(TableTag.cmap);
            var g = new RecordingGraphics();
            var tl = g.CreateTextLayout();
            tl.Append("ab", new TextFormat { Font = DejaVu, FontSize = 10, FontBold = true, FontItalic = true });
            tl.PerformLayout();
            g.DrawTextLayout(tl, new PointF(0, 0));
            // Bold drawn twice, the second time shifted right; both slanted.
            Assert.Equal(2, g.Calls.Count);
            Assert.True(g.Calls[1].matrix.M31 > g.Calls[0].matrix.M31);
            // The matrix maps font space (y up from the baseline) to the page (y down); the slant
            // moves what is above the baseline to the right.
            Assert.True(g.Calls[0].matrix.M22 < 0f);
            Assert.True(g.Calls[0].matrix.M21 > 0f);
            Assert.Equal(new[] { tables.MapChar('a'), tables.MapChar('b') }, g.Calls[0].glyphs);

            g.Calls.Clear();
            var rtl = g.CreateTextLayout();
            rtl.Append("\u05D0\u05D1", new TextFormat { Font = DejaVu, FontSize = 10 });
            rtl.PerformLayout();
            g.DrawTextLayout(rtl, new PointF(0, 0));
            var call = Assert.Single(g.Calls);
            // Alef is read first, so it stands on the right: drawn last.
            Assert.Equal(new[] { tables.MapChar(0x05D1), tables.MapChar(0x05D0) }, call.glyphs);
            Assert.Equal(0f, call.matrix.M21);
        }
    }
}
