using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Operators;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Rendering
{
    /// <summary>
    /// Content streams read into the operator model (what the text map and the text editor work
    /// on) and painted on a bitmap through the page renderer.
    /// </summary>
    public class ContentTests
    {
        private static ContentSource Source(string content) => new ContentSource(null, new MemoryStream(Encoding.ASCII.GetBytes(content)), true);

        private static OperatorList Read(string content)
            => OperatorListBuilder.Build(Source(content), Matrix3x2.Identity, null, RenderOptions.Ignore, null, true);

        [Fact]
        public void PathsClipsAndMarkedContentAreReadWithTheirState()
        {
            var ops = Read("q 2 0 0 2 10 20 cm 1 w 0 0 m 10 0 l 10 5 l h S Q /P <</MCID 3>> BDC 0 0 4 4 re W n 1 1 2 2 re f EMC 0 0 m 5 5 l S");
            var paths = ops.OfType<PathOperator>().ToList();
            Assert.Equal(new[] { "S", "W", "n", "f", "S" }, paths.Select(p => p.Name));

            // The first path keeps its sub-path closed and the CTM of its q: user (10, 5) is device (30, 30).
            Assert.True(paths[0].Path.SubPaths.Single().Closed);
            Assert.Equal(RectangleF.FromLTRB(10, 20, 30, 30), paths[0].GetBounds());
            // After Q the CTM is back to the identity.
            Assert.Equal(RectangleF.FromLTRB(0, 0, 5, 5), paths[4].GetBounds());

            // Written back, the clip path stands once (with W), and the content reads back the same.
            var writer = new MemoryStream();
            var cw = new ContentWriter(null, writer, null, false);
            foreach (var op in ops)
                op.StoreOp(cw);
            cw.Flush();
            var again = Read(Encoding.ASCII.GetString(writer.ToArray())).OfType<PathOperator>().ToList();
            Assert.Equal(paths.Select(p => p.Name), again.Select(p => p.Name));
            Assert.Equal(paths.Select(p => p.GetBounds()), again.Select(p => p.GetBounds()));

            // The marked content holds the operators up to its EMC, and its MCID.
            var bdc = ops.OfType<BeginMarkedContentWithParams>().Single();
            Assert.Equal(3, bdc.Dict.GetInt(PdfName.Std.MCID, -1));
            Assert.Equal(new[] { "W", "n", "f" }, bdc.Operators.Select(o => o.Name));
            Assert.IsType<EndMarkedContent>(ops[ops.IndexOf(bdc) + 4]);
        }

        [Fact]
        public void WrittenOperatorsReadBackTheSame()
        {
            var ops = Read("0.5 g 1 0 0 RG 2 w 1 J 2 j [3 1] 0 d q 1 0 0 1 5 5 cm 0 0 10 10 re B Q 0 0 m 1 1 2 2 3 3 c f*");
            var writer = new MemoryStream();
            var cw = new ContentWriter(null, writer, null, false);
            foreach (var op in ops)
                op.StoreOp(cw);
            cw.Flush();
            var again = Read(Encoding.ASCII.GetString(writer.ToArray()));
            Assert.Equal(ops.Select(o => o.Name), again.Select(o => o.Name));
            for (int i = 0; i < ops.Count; i++)
                Assert.True(ops[i].IsSame(again[i]) || ops[i] is PathOperator, ops[i].Name);
            var dash = again.OfType<SetLineDashPattern>().Single();
            Assert.Equal(new[] { 3f, 1f }, dash.Pattern);
        }

        private static GcBitmap Render(string content, int w = 40, int h = 40)
        {
            var bitmap = new GcBitmap(w, h, true, 72, 72);
            using (var g = bitmap.CreateGraphics(Color.White))
            {
                // PDF space (y up) onto the bitmap (y down).
                var matrix = new Matrix3x2(1, 0, 0, -1, 0, h);
                var renderer = new PdfGraphicsRenderer(Source(content), matrix, null, g, null, RenderOptions.Render, new RectangleF(0, 0, w, h), false, null);
                renderer.RenderContent();
            }
            return bitmap;
        }

        private static Color At(GcBitmap b, int x, int y) => Color.FromArgb((int)b[x, y]);

        [Fact]
        public void FillsAreClippedAndStateIsRestoredByQ()
        {
            // A red square at the bottom left (PDF y up); a blue fill clipped to the top half;
            // the green fill after Q is not clipped any more.
            var b = Render("1 0 0 rg 0 0 10 10 re f q 0 20 40 20 re W n 0 0 1 rg 0 0 40 40 re f Q 0 1 0 rg 30 0 10 10 re f");
            Assert.Equal(Color.Red.ToArgb(), At(b, 5, 35).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), At(b, 20, 5).ToArgb());
            Assert.Equal(Color.White.ToArgb(), At(b, 20, 30).ToArgb());
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), At(b, 35, 35).ToArgb());
        }

        [Fact]
        public void StrokesFollowWidthAndCtm()
        {
            // A 4-wide black line along y = 20 (user space scaled by 2 from y = 10).
            var b = Render("2 0 0 2 0 0 cm 0 G 2 w 0 10 m 20 10 l S");
            Assert.True(At(b, 20, 20).R < 64);
            Assert.True(At(b, 20, 18).R < 64);
            Assert.Equal(Color.White.ToArgb(), At(b, 20, 25).ToArgb());
        }
    }
}
