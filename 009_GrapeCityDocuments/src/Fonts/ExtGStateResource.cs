using System;
using System.IO;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// A pattern of the resources (PDF 1.7, 8.7.3): a tiling pattern (PatternType 1, a content
    /// stream repeated at XStep, YStep) or a shading pattern (PatternType 2), both placed by
    /// their Matrix.
    /// </summary>
    public class ExtGStateResource : PdfDictWrapper
    {
        private PatternInstance m_Instance;
        private bool m_InstanceRead;

        internal ExtGStateResource(IPdfDict pdfObject) : base(pdfObject) { }

        /// <summary>Wraps a pattern dictionary or stream of the resources.</summary>
        internal static ExtGStateResource Create(EldeRaDocument doc, IPdfDict pdfDict) => new ExtGStateResource(pdfDict);

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new ExtGStateResource(null);

        /// <summary>Gets the resources of a tiling pattern's content; null for other patterns or none.</summary>
        internal PageResources ContentResources => m_PdfObject?.Get<IPdfDict>(PdfName.GetOrCreate("Resources")) is IPdfDict res ? PageResources.Wrap(null, res) : null;

        /// <summary>Gives the content of a tiling pattern (its decoded stream) to the callback; a pattern with no content gives nothing.</summary>
        internal void ReadContent(Func<Stream, bool> use)
        {
            if (m_PdfObject is PdfStreamObjectBase stream)
                using (var data = stream.GetStream())
                    if (data != null)
                        use(data);
        }

        /// <summary>Gets what paints the pattern, read once; null when the pattern is of no known type.</summary>
        internal PatternInstance GetInstance(EldeRaDocument doc)
        {
            if (!m_InstanceRead)
            {
                m_InstanceRead = true;
                m_Instance = ReadInstance(doc);
            }
            return m_Instance;
        }

        private PatternInstance ReadInstance(EldeRaDocument doc)
        {
            if (m_PdfObject == null || !m_PdfObject.TryGetInt(PdfName.GetOrCreate("PatternType"), out int type))
                return null;
            Matrix3x2? matrix = null;
            var m = m_PdfObject.GetFloatArray(PdfName.GetOrCreate("Matrix"));
            if (m != null && m.Length == 6)
                matrix = new Matrix3x2(m[0], m[1], m[2], m[3], m[4], m[5]);
            if (type == 1)
            {
                var bbox = m_PdfObject.GetRect(PdfName.GetOrCreate("BBox"));
                if (bbox == null || !m_PdfObject.TryGetFloat(PdfName.GetOrCreate("XStep"), out float xStep) || !m_PdfObject.TryGetFloat(PdfName.GetOrCreate("YStep"), out float yStep)
                    || xStep == 0f || yStep == 0f)
                    return null;
                var resources = m_PdfObject.Get<IPdfDict>(PdfName.GetOrCreate("Resources"));
                return new TilingPatternInfo
                {
                    Matrix = matrix,
                    BBox = bbox.Value,
                    XStep = xStep,
                    YStep = yStep,
                    PaintType = m_PdfObject.GetInt(PdfName.GetOrCreate("PaintType"), 1),
                    Resources = resources == null ? null : PageResources.Wrap(doc, resources),
                    ContentStream = this,
                };
            }
            if (type == 2)
            {
                var shading = m_PdfObject.Get<IPdfDict>(PdfName.Std.Shading);
                if (shading == null)
                    return null;
                return new ShadingPatternInfo { Matrix = matrix, Shading = PdfShading.Wrap(doc, shading), Doc = doc };
            }
            return null;
        }

        /// <summary>What paints a pattern into a path.</summary>
        internal abstract class PatternInstance
        {
            /// <summary>The matrix from pattern space to the default space of the page; null for identity.</summary>
            public Matrix3x2? Matrix;

            /// <summary>Fills the path with the pattern; paint is the colour of an uncoloured tiling pattern.</summary>
            public abstract void Paint(PdfGraphicsRenderer renderer, IPath path, ColorSpace2.PatternPaint paint);
        }

        /// <summary>A tiling pattern: its cell (BBox), the steps between cells and the content stream drawing a cell.</summary>
        internal sealed class TilingPatternInfo : PatternInstance
        {
            public RectangleF BBox;
            public float XStep;
            public float YStep;

            /// <summary>1 for a coloured pattern, 2 for an uncoloured one (painted in the colour given).</summary>
            public int PaintType;

            /// <summary>The resources of the cell's content; null when it has none.</summary>
            public PageResources Resources;

            /// <summary>The pattern stream, whose data draws a cell.</summary>
            public PdfDictWrapper ContentStream;

            public override void Paint(PdfGraphicsRenderer renderer, IPath path, ColorSpace2.PatternPaint paint) => renderer.PaintTilingPattern(path, this, paint);
        }

        /// <summary>A shading pattern: the shading, placed by the pattern's matrix.</summary>
        internal sealed class ShadingPatternInfo : PatternInstance
        {
            public PdfShading Shading;
            public EldeRaDocument Doc;

            public override void Paint(PdfGraphicsRenderer renderer, IPath path, ColorSpace2.PatternPaint paint) => Shading.GetShading(Doc).Paint(renderer, path, Matrix);
        }
    }
}
