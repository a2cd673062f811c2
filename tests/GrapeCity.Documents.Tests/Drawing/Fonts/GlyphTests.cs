/*
 * Tests glyph outline building for TrueType and Type 1 fonts. RecordingPath implements IPath and
 * keeps only the end point of each segment per figure, so the checks see only those points. The
 * Type 1 test builds a whole font in memory: each charstring is encoded with Number, given four
 * leading bytes and encrypted with one key. The charstrings are placed in a private section, which
 * is prefixed again and encrypted as a whole with a second key before Type1Font parses it back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Text;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Fonts
{
    public class GlyphTests
    {
        /// <summary>A path that records its figures and points, so outlines can be checked.</summary>
        sealed class RecordingPath : IPath
        {
            public readonly List<List<PointF>> Figures = new List<List<PointF>>();
            List<PointF> _current;
            FillMode _mode;
            public bool FigureStarted => _current != null;
            public bool FigureHasSegments => _current != null && _current.Count > 1;
            public void SetFillMode(FillMode fillMode) => _mode = fillMode;
            public FillMode GetFillMode() => _mode;
            public void BeginFigure(PointF point) => _current = new List<PointF> { point };
            public void AddLine(PointF point) => _current.Add(point);
            /// <summary>
            /// Control points are dropped and only the end point is recorded, so anything measured
            /// from Figures ignores a curve's bulge.
            /// </summary>
            public void AddBezier(PointF c1, PointF c2, PointF end) => _current.Add(end);
            public void AddQuadraticBezier(PointF c, PointF end) => _current.Add(end);
            public void AddArc(ArcSegment arc) => _current.Add(arc.Point);
            public void EndFigure(FigureEnd figureEnd) { Figures.Add(_current); _current = null; }
            public void CancelFigure() => _current = null;
            /// <summary>
            /// Records only the top-left and bottom-right corners, as one line.
            /// </summary>
            public void AddRect(RectangleF r, FigureEnd e) { BeginFigure(r.Location); AddLine(new PointF(r.Right, r.Bottom)); EndFigure(e); }
            public void AddEllipse(RectangleF r, FigureEnd e) => AddRect(r, e);
            /// <summary>
            /// An open figure is recorded before closing, so nothing drawn is lost.
            /// </summary>
            public void Close() { if (_current != null) EndFigure(FigureEnd.Open); IsClosed = true; }
            public bool IsClosed { get; private set; }
            /// <summary>
            /// Always returns an empty rectangle; the tests read Figures instead.
            /// </summary>
            public RectangleF GetBounds(Matrix3x2 transform) => RectangleF.Empty;
            public void Dispose() { }
        }

        [Fact]
        public void TrueTypeGlyphOutlineHasItsContoursInEms()
        {
            var font = Font.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", true);
            font.EnableHinting = false;
            var tables = font.CreateFontTables(TableTag.cmap);
            var glyphs = new[] { tables.MapChar('o'), tables.MapChar('l') };
            var path = new RecordingPath();
            // Advances are in ems: the 0.6 of 'o' places 'l' at x 0.6, which the asserts below
            // rely on.
            GlyphsRenderer.BuildGlyphsPath(path, font, glyphs, new[] { 0.6f, 0.3f }, 2);
            // 'o' has two contours and 'l' one; the path's y grows downward, so points above the
            // baseline are negative, and 'l' starts one advance (0.6 em) to the right.
            Assert.Equal(3, path.Figures.Count);
            var o = new List<PointF>(path.Figures[0]);
            o.AddRange(path.Figures[1]);
            Assert.All(o, p => Assert.InRange(p.X, 0f, 0.6f));
            Assert.Contains(o, p => p.Y < -0.5f);
            Assert.All(path.Figures[2], p => Assert.True(p.X >= 0.6f));
        }

        [Fact]
        public void Type1FontIsDecryptedAndItsCharstringsRun()
        {
            // A square glyph: hsbw 0 500, rmoveto 100 0, rlineto 300 0, 0 300, -300 0, closepath, endchar.
            byte[] square = Charstring(0, 500, 13, 100, 0, 21, 300, 0, 5, 0, 300, 5, -300, 0, 5, 9, 14);
            var priv = new List<byte>();
            void Text(string t) => priv.AddRange(Encoding.Latin1.GetBytes(t));
            // lenIV 4 tells the parser to skip the four leading bytes that Charstring puts on each
            // program.
            Text("dup /Private 8 dict dup begin /lenIV 4 def /Subrs 0 array\n/CharStrings 2 dict dup begin\n/.notdef ");
            var empty = Encrypt(Charstring(0, 250, 13, 14), 4330);
            Text(empty.Length + " RD ");
            priv.AddRange(empty);
            Text(" ND\n/square ");
            var sq = Encrypt(square, 4330);
            Text(sq.Length + " RD ");
            priv.AddRange(sq);
            Text(" ND\nend\nend\n");
            // Code 65 is mapped to /square in Encoding, which GetEncodedName(65) checks.
            var clear = "%!PS-AdobeFont-1.0: Test\n/FontName /TestSquare def\n/FontMatrix [0.001 0 0 0.001 0 0] readonly def\n/Encoding 256 array\ndup 65 /square put\nreadonly def\ncurrentfile eexec\n";
            var data = new List<byte>(Encoding.Latin1.GetBytes(clear));
            // The four bytes added by Prefix come before the private section's text, inside the
            // encrypted part.
            data.AddRange(Encrypt(Prefix(priv.ToArray()), 55665));

            var font = new Type1Font(data.ToArray());
            Assert.Equal("TestSquare", font.FontName);
            Assert.Equal("square", font.GetEncodedName(65));
            int gi = font.GetGlyphIndex("square");
            var glyph = font.CharStrings[gi];
            Assert.Equal(500f, glyph.AdvanceWidth);
            // The move plus three lines; closepath adds no point. Starting at sidebearing 0,
            // rmoveto reaches (100, 0) and the lines reach (400, 0), (400, 300) and (100, 300), so
            // index 2 is (400, 300).
            Assert.Equal(4, glyph.Outlines.Length);
            Assert.Equal(new PointF(400, 300), new PointF(glyph.Outlines[2].x, glyph.Outlines[2].y));
            Assert.Equal(0.001f, font.CharSpaceToEmX);
        }

        static byte[] Prefix(byte[] d)
        {
            // The new array starts zero-filled, so the first four bytes are zero.
            var r = new byte[d.Length + 4];
            Buffer.BlockCopy(d, 0, r, 4, d.Length);
            return r;
        }

        /// <summary>A charstring with the 4 lenIV bytes; 5, 9, 13, 14 and 21 are operators (no operand here takes those values).</summary>
        static byte[] Charstring(params int[] items)
        {
            var r = new List<byte> { 0, 0, 0, 0 };
            foreach (var v in items)
                r.AddRange(v == 5 || v == 9 || v == 13 || v == 14 || v == 21 ? new[] { (byte)v } : Number(v));
            return r.ToArray();
        }

        static byte[] Number(int v)
        {
            // One byte for -107..107; for example, 100 becomes 239.
            if (v >= -107 && v <= 107)
                return new[] { (byte)(v + 139) };
            // Two bytes for 108..1131. For 300: 300 - 108 = 192, 247 + 192 / 256 = 247 and 192 %
            // 256 = 192, giving bytes 247 and 192.
            if (v >= 108 && v <= 1131)
                return new[] { (byte)((v - 108) / 256 + 247), (byte)((v - 108) % 256) };
            // The negative mirror: -300 gives bytes 251 and 192.
            if (v <= -108 && v >= -1131)
                return new[] { (byte)((-v - 108) / 256 + 251), (byte)((-v - 108) % 256) };
            // Anything else is 255 followed by a 32-bit big-endian integer.
            return new byte[] { 255, (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        static byte[] Encrypt(byte[] plain, int key)
        {
            int r = key;
            var c = new byte[plain.Length];
            for (int i = 0; i < plain.Length; i++)
            {
                // Each plain byte is XORed with the high byte of r. With key 4330, the first has r
                // >> 8 = 16, so a zero byte becomes 16.
                c[i] = (byte)(plain[i] ^ (r >> 8));
                // The next r depends on the cipher byte just produced, so the output can only be
                // read back in the same order, starting from the same key.
                r = ((c[i] + r) * 52845 + 22719) & 0xFFFF;
            }
            return c;
        }
    }
}
