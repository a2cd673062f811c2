using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    // Gradient, hatch and image brushes drawn on a PDF graphics: each fill becomes a pattern of
    // the content's resources (P1, P2...), a shading pattern (an axial or radial shading) or a
    // tiling pattern placed by the pattern's matrix, painted with /Pattern cs /Pn scn and the path.
    public partial class EldeRaGraphics
    {
        private static readonly PdfName s_PatternType = PdfName.GetOrCreate("PatternType");
        private static readonly PdfName s_Matrix = PdfName.GetOrCreate("Matrix");

        /// <summary>The patterns filled with, by the resource names the content uses for them.</summary>
        private readonly List<KeyValuePair<PdfName, IPdfDict>> m_Patterns = new List<KeyValuePair<PdfName, IPdfDict>>();

        /// <summary>
        /// Fills a path with a gradient brush as a shading pattern. The brush's coordinates are
        /// relative to the bounds (the path's bounds in the brush's space when none are given), the
        /// brush transform maps the brush's space to the graphics', and the current transform that
        /// to the page. False when the brush is no gradient or paints nothing.
        /// </summary>
        private bool FillWithGradient(PdfPath path, Brush brush, RectangleF? bounds, Matrix3x2? brushTransform)
        {
            if (!(brush is GradientBrush gradient))
                return false;
            var toBrush = Matrix3x2.Identity;
            if (brushTransform.HasValue && !Matrix3x2.Invert(brushTransform.Value, out toBrush))
                return true;
            var b = bounds ?? path.GetBounds(toBrush);
            // The pattern space is the brush's space, placed on the page like the path.
            var space = (brushTransform ?? Matrix3x2.Identity) * ToPdfMatrix;
            PdfShading shading, mask = null;
            if (brush is LinearGradientBrush linear)
            {
                // The axis in the brush's space, so that lines of one colour stay at right angles to it.
                var p0 = new PointF(b.X + linear.StartPoint.X * b.Width, b.Y + linear.StartPoint.Y * b.Height);
                var p1 = new PointF(b.X + linear.EndPoint.X * b.Width, b.Y + linear.EndPoint.Y * b.Height);
                if (p0 == p1)
                {
                    // An axis of no length has the start colour everywhere.
                    InternalFillPath(path, gradient.GetColorAt(0f));
                    return true;
                }
                shading = PdfShading.CreateAxialColor(Doc, p0, p1, gradient.StartColor, gradient.EndColor, gradient.GradientStops);
                if (UniformAlpha(gradient) < 0f)
                    mask = PdfShading.CreateAxialOpacity(Doc, p0, p1, gradient.StartColor, gradient.EndColor, gradient.GradientStops);
            }
            else if (brush is RadialGradientBrush radial)
            {
                // The circles are relative to the bounds (ellipses in bounds that are no square):
                // the pattern space is the bounds' unit square.
                var c1 = radial.CenterOfEndCircle;
                var c0 = radial.CenterOfStartCircle ?? c1;
                float r0 = radial.CenterOfStartCircle.HasValue ? Math.Max(0f, radial.RadiusOfStartCircle) : 0f;
                float r1 = Math.Max(0f, radial.RadiusOfEndCircle);
                space = Matrix3x2.CreateScale(b.Width != 0f ? b.Width : 1f, b.Height != 0f ? b.Height : 1f) * Matrix3x2.CreateTranslation(b.X, b.Y) * space;
                // Inside the start circle the start colour; past the end circle the end colour
                // only when the brush covers the rectangle.
                shading = PdfShading.CreateRadialColor(Doc, c0, r0, c1, r1, gradient.StartColor, gradient.EndColor, gradient.GradientStops, true, radial.CoverRectangle, false, false);
                if (UniformAlpha(gradient) < 0f)
                    mask = PdfShading.CreateRadialOpacity(Doc, c0, r0, c1, r1, gradient.StartColor, gradient.EndColor, gradient.GradientStops, true, radial.CoverRectangle, false, false);
            }
            else
                return false;

            var name = AddShadingPattern(shading, space);
            var level = Doc?.ConformanceLevel ?? PdfAConformanceLevel.None;
            if (mask == null || level == PdfAConformanceLevel.PdfA1a || level == PdfAConformanceLevel.PdfA1b)
            {
                FillWithPattern(path, name, Math.Max(0f, UniformAlpha(gradient)));
                return true;
            }
            // Alphas that change along the gradient: a luminosity soft mask whose group paints the
            // alphas as a gray shading of the same geometry, over the path's bounds.
            var box = path.GetBounds(ToPdfMatrix);
            var group = new PdfDict();
            group.Set(PdfName.Std.S, PdfName.GetOrCreate("Transparency"));
            group.Set(PdfName.GetOrCreate("CS"), s_DeviceGray);
            var shadings = new PdfDict();
            shadings.Set(PdfName.GetOrCreate("Sh1"), mask.PdfObject);
            var resources = new PdfDict();
            resources.Set(PdfName.Std.Shading, shadings);
            var form = new StreamPdfObject(new MemoryStream(Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture,
                "q {0:0.######} {1:0.######} {2:0.######} {3:0.######} {4:0.######} {5:0.######} cm /Sh1 sh Q\n", space.M11, space.M12, space.M21, space.M22, space.M31, space.M32)), false));
            form.Set(PdfName.Std.Type, s_XObject);
            form.Set(PdfName.Std.Subtype, PdfName.GetOrCreate("Form"));
            form.Set(PdfName.GetOrCreate("BBox"), new PdfArray(new IPdfObject[] { new PdfNumber(box.Left), new PdfNumber(box.Top), new PdfNumber(box.Right), new PdfNumber(box.Bottom) }));
            form.Set(PdfName.GetOrCreate("Group"), group);
            form.Set(PdfName.Std.Resources, resources);
            var softMask = new PdfDict();
            softMask.Set(PdfName.Std.Type, PdfName.GetOrCreate("Mask"));
            softMask.Set(PdfName.Std.S, PdfName.GetOrCreate("Luminosity"));
            softMask.Set(PdfName.GetOrCreate("G"), form);
            FillWithPattern(path, name, 1f, softMask);
            return true;
        }

        /// <summary>
        /// Fills a path with a pattern: /Pattern cs /Pn scn, the path, f; with an alpha below 1 in
        /// the graphics state (none in PDF/A-1, which allows no transparency).
        /// </summary>
        private void FillWithPattern(PdfPath path, PdfName name, float alpha, IPdfDict softMask = null)
        {
            WriteOp("q");
            if (softMask != null)
                WriteExtGState(s_SMask, softMask);
            alpha *= LayerOpacity;
            var level = Doc?.ConformanceLevel ?? PdfAConformanceLevel.None;
            if (alpha < 1f && level != PdfAConformanceLevel.PdfA1a && level != PdfAConformanceLevel.PdfA1b)
                WriteAlpha(true, Math.Max(0f, alpha));
            m_Writer.StartNewLine();
            m_Writer.WriteName(PdfName.Std.Pattern);
            m_Writer.WriteOperator("cs");
            m_Writer.StartNewLine();
            m_Writer.WriteName(name);
            m_Writer.WriteOperator("scn");
            WritePath(path);
            WriteOp(path.GetFillMode() == FillMode.Winding ? "f" : "f*");
            WriteOp("Q");
        }

        /// <summary>
        /// Fills a path with a hatch or image brush as a tiling pattern (PatternType 1). A hatch
        /// repeats its 8 x 8 cells of one unit each, in the fore colour over the back colour (a
        /// transparent one left unpainted), from the top left of the canvas; an image repeats at its
        /// size in pixels from the top left of the bounds in the brush's space. False when the
        /// brush is neither or cannot be written.
        /// </summary>
        private bool FillWithTiling(PdfPath path, Brush brush, RectangleF? bounds, Matrix3x2? brushTransform)
        {
            var cell = new StringBuilder();
            var resources = new PdfDict();
            float w, h, alpha = 1f;
            Matrix3x2 space;
            if (brush is HatchBrush hatch)
            {
                w = h = 8f;
                // Cells of one unit of the canvas, rows from its top down.
                float scale = 72f / m_Resolution;
                space = Matrix3x2.CreateScale(scale) * new Matrix3x2(1, 0, 0, -1, 0, m_CanvasSize.Height * scale);
                if (hatch.BackColor.A != 0)
                    cell.Append(Rgb(hatch.BackColor)).Append(" rg 0 0 8 8 re f\n");
                if (hatch.ForeColor.A != 0)
                {
                    cell.Append(Rgb(hatch.ForeColor)).Append(" rg\n");
                    var rows = hatch.GetPattern();
                    for (int y = 0; y < 8; y++)
                        for (int x = 0; x < 8; x++)
                            if ((rows[y] & (0x80 >> x)) != 0)
                                cell.Append(x).Append(' ').Append(y).Append(" 1 1 re\n");
                    cell.Append("f\n");
                }
            }
            else if (brush is ImageBrush imageBrush && imageBrush.Image != null && imageBrush.Image.Width > 0 && imageBrush.Image.Height > 0)
            {
                var level = Doc?.ConformanceLevel ?? PdfAConformanceLevel.None;
                var xobject = CreateImageXObject(imageBrush.Image, level == PdfAConformanceLevel.PdfA1a || level == PdfAConformanceLevel.PdfA1b);
                if (xobject == null)
                    return false;
                var xobjects = new PdfDict();
                xobjects.Set(PdfName.GetOrCreate("Im1"), xobject);
                resources.Set(PdfName.Std.XObject, xobjects);
                w = imageBrush.Image.Width;
                h = imageBrush.Image.Height;
                var toBrush = Matrix3x2.Identity;
                if (brushTransform.HasValue && !Matrix3x2.Invert(brushTransform.Value, out toBrush))
                    return true;
                var anchor = bounds ?? path.GetBounds(toBrush);
                space = Matrix3x2.CreateTranslation(anchor.X, anchor.Y) * (brushTransform ?? Matrix3x2.Identity) * ToPdfMatrix;
                // The image's first row at the top of the cell (the pattern space's y goes down).
                cell.Append(string.Format(CultureInfo.InvariantCulture, "q {0} 0 0 {1} 0 {2} cm /Im1 Do Q\n", w, -h, h));
                alpha = Math.Clamp(imageBrush.Opacity, 0f, 1f);
            }
            else
                return false;

            var pattern = new StreamPdfObject(new MemoryStream(Encoding.ASCII.GetBytes(cell.ToString()), false));
            pattern.Set(PdfName.Std.Type, PdfName.Std.Pattern);
            pattern.Set(s_PatternType, new PdfNumber(1));
            pattern.Set(PdfName.GetOrCreate("PaintType"), new PdfNumber(1));
            pattern.Set(PdfName.GetOrCreate("TilingType"), new PdfNumber(1));
            pattern.Set(PdfName.GetOrCreate("BBox"), new PdfArray(new IPdfObject[] { new PdfNumber(0), new PdfNumber(0), new PdfNumber(w), new PdfNumber(h) }));
            pattern.Set(PdfName.GetOrCreate("XStep"), new PdfNumber(w));
            pattern.Set(PdfName.GetOrCreate("YStep"), new PdfNumber(h));
            pattern.Set(PdfName.Std.Resources, resources);
            FillWithPattern(path, AddPattern(pattern, space), alpha);
            return true;
        }

        private static string Rgb(Color c) =>
            string.Format(CultureInfo.InvariantCulture, "{0:0.####} {1:0.####} {2:0.####}", c.R / 255f, c.G / 255f, c.B / 255f);

        /// <summary>The alpha of the gradient's colours when all have the same, else -1 (they go into a soft mask).</summary>
        private static float UniformAlpha(GradientBrush gradient)
        {
            int a = gradient.StartColor.A;
            if (gradient.EndColor.A != a)
                return -1f;
            if (gradient.GradientStops != null)
                foreach (var s in gradient.GradientStops)
                    if (s != null && s.Color.A != a)
                        return -1f;
            return a / 255f;
        }

        /// <summary>Makes a shading pattern (PatternType 2) of the shading with the matrix, a resource of the content under the next free name.</summary>
        private PdfName AddShadingPattern(PdfShading shading, Matrix3x2 m)
        {
            var pattern = new PdfDictObject();
            pattern.Set(PdfName.Std.Type, PdfName.Std.Pattern);
            pattern.Set(s_PatternType, new PdfNumber(2));
            pattern.Set(PdfName.Std.Shading, shading.PdfObject);
            return AddPattern(pattern, m);
        }

        /// <summary>Sets the matrix of a pattern and makes it a resource of the content under the next free name.</summary>
        private PdfName AddPattern(IPdfDict pattern, Matrix3x2 m)
        {
            pattern.Set(s_Matrix, new PdfArray(new IPdfObject[]
            {
                new PdfNumber(m.M11), new PdfNumber(m.M12), new PdfNumber(m.M21),
                new PdfNumber(m.M22), new PdfNumber(m.M31), new PdfNumber(m.M32),
            }));
            PdfName name;
            int n = m_Patterns.Count + 1;
            do
                name = PdfName.GetOrCreate("P" + n++);
            while (m_ReservedNames != null && m_ReservedNames.Contains(name.AsString()));
            m_Patterns.Add(new KeyValuePair<PdfName, IPdfDict>(name, pattern));
            return name;
        }

        /// <summary>Makes the Pattern entry of the resources of the content: each pattern filled with, under its name; null when none was.</summary>
        internal PdfDict BuildPatternResources()
        {
            if (m_Patterns.Count == 0)
                return null;
            var patterns = new PdfDict();
            foreach (var kv in m_Patterns)
                patterns.Set(kv.Key, kv.Value);
            return patterns;
        }
    }
}
