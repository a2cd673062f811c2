using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    // Gradient brushes drawn on a PDF graphics: each fill becomes a shading pattern of the
    // content's resources (P1, P2...), an axial or radial shading placed by the pattern's matrix,
    // painted with /Pattern cs /Pn scn and the path.
    public partial class EldeRaGraphics
    {
        private static readonly PdfName s_PatternType = PdfName.GetOrCreate("PatternType");
        private static readonly PdfName s_Matrix = PdfName.GetOrCreate("Matrix");

        /// <summary>The patterns filled with, by the resource names the content uses for them.</summary>
        private readonly List<KeyValuePair<PdfName, PdfDictObject>> m_Patterns = new List<KeyValuePair<PdfName, PdfDictObject>>();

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
            PdfShading shading;
            if (brush is LinearGradientBrush linear)
            {
                // The axis in the brush's space, so that lines of one colour stay at right angles to it.
                var p0 = new PointF(b.X + linear.StartPoint.X * b.Width, b.Y + linear.StartPoint.Y * b.Height);
                var p1 = new PointF(b.X + linear.EndPoint.X * b.Width, b.Y + linear.EndPoint.Y * b.Height);
                shading = PdfShading.CreateAxialColor(Doc, p0, p1, gradient.StartColor, gradient.EndColor, gradient.GradientStops);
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
            }
            else
                return false;

            var name = AddShadingPattern(shading, space);
            WriteOp("q");
            // One alpha for all the colours goes into the graphics state; PDF/A-1 allows none.
            float alpha = UniformAlpha(gradient) * LayerOpacity;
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
            return true;
        }

        /// <summary>The alpha of the gradient's colours when all have the same, else 1 (the colours are painted opaque).</summary>
        private static float UniformAlpha(GradientBrush gradient)
        {
            int a = gradient.StartColor.A;
            if (gradient.EndColor.A != a)
                return 1f;
            if (gradient.GradientStops != null)
                foreach (var s in gradient.GradientStops)
                    if (s != null && s.Color.A != a)
                        return 1f;
            return a / 255f;
        }

        /// <summary>Makes a shading pattern (PatternType 2) of the shading with the matrix, a resource of the content under the next free name.</summary>
        private PdfName AddShadingPattern(PdfShading shading, Matrix3x2 m)
        {
            var pattern = new PdfDictObject();
            pattern.Set(PdfName.Std.Type, PdfName.Std.Pattern);
            pattern.Set(s_PatternType, new PdfNumber(2));
            pattern.Set(PdfName.Std.Shading, shading.PdfObject);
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
            m_Patterns.Add(new KeyValuePair<PdfName, PdfDictObject>(name, pattern));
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
