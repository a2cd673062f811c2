using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Annotations
{
    /// <summary>
    /// A redaction annotation (Redact, PDF 1.7, 12.5.6.23): marks content of a page to be removed
    /// by <see cref="EldeRaDocument.Redact(RedactAnnotation, RedactOptions)"/>.
    /// </summary>
    public class RedactAnnotation : MarkupAnnotation
    {
        internal static readonly PdfName s_Redact = PdfName.GetOrCreate("Redact");

        internal RedactAnnotation(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>Initializes a new redaction annotation.</summary>
        public RedactAnnotation() : base(s_Redact)
        {
        }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new RedactAnnotation((IPdfDict)null);

        private static readonly PdfName s_QuadPoints = PdfName.GetOrCreate("QuadPoints");

        /// <summary>
        /// Gets the areas to redact in the page's PDF space: the bounds of each quadrilateral of
        /// QuadPoints (8 numbers each), or the annotation's rectangle when it has none.
        /// </summary>
        public IList<RectangleF> Area
        {
            get
            {
                var result = new List<RectangleF>();
                var q = m_PdfObject.GetFloatArray(s_QuadPoints, true);
                if (q != null)
                {
                    for (int i = 0; i + 8 <= q.Length; i += 8)
                    {
                        float x1 = q[i], y1 = q[i + 1], x2 = q[i], y2 = q[i + 1];
                        for (int j = 2; j < 8; j += 2)
                        {
                            x1 = System.Math.Min(x1, q[i + j]);
                            x2 = System.Math.Max(x2, q[i + j]);
                            y1 = System.Math.Min(y1, q[i + j + 1]);
                            y2 = System.Math.Max(y2, q[i + j + 1]);
                        }
                        result.Add(RectangleF.FromLTRB(x1, y1, x2, y2));
                    }
                }
                if (result.Count == 0 && !Rect.IsEmpty)
                    result.Add(Rect);
                return result;
            }
        }

        /// <summary>
        /// Gets or sets the colour that fills the redacted areas once the content is removed (IC);
        /// null for none (the areas are left empty).
        /// </summary>
        public Color? OverlayFillColor
        {
            get
            {
                var c = m_PdfObject.GetFloatArray(PdfName.Std.IC, true);
                if (c == null || c.Length != 3)
                    return null;
                static int B(float v) => (int)System.Math.Round(System.Math.Max(0f, System.Math.Min(1f, v)) * 255);
                return Color.FromArgb(B(c[0]), B(c[1]), B(c[2]));
            }
            set
            {
                if (value == null)
                    m_PdfObject.Remove(PdfName.Std.IC);
                else
                    m_PdfObject.Set(PdfName.Std.IC, new PdfArray(value.Value.R / 255f, value.Value.G / 255f, value.Value.B / 255f));
            }
        }
    }

    /// <summary>Options of the redaction of the content marked by redaction annotations.</summary>
    public class RedactOptions
    {
        /// <summary>The options used when none are given.</summary>
        internal static readonly RedactOptions Default = new RedactOptions();
    }
}
