using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Renderer;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    public partial class Page
    {
        private static readonly PdfName s_AS = PdfName.GetOrCreate("AS");
        private static readonly PdfName s_AP = PdfName.GetOrCreate("AP");

        /// <summary>
        /// Draws the page on a graphics, into bounds (in the units of the graphics): its content,
        /// then the normal appearances of its annotations (form fields' widgets only with
        /// drawFormFields; those the filter turns down, hidden ones and those of hidden layers
        /// not). With ignoreErrors, content that cannot be drawn is skipped; otherwise it throws.
        /// </summary>
        internal void Draw(GcGraphics graphics, RectangleF bounds, ViewState viewState, bool drawAnnotations, bool drawFormFields,
            RenderingCache renderingCache, bool ignoreErrors, SaveAsImageOptions.DrawAnnotationFilterCallback drawAnnotationFilter)
        {
            PageRenderer.DrawContent(this, graphics, bounds, viewState, renderingCache, ignoreErrors);
            if (!drawAnnotations && !drawFormFields)
                return;
            var pageMatrix = PageRenderer.GetPageMatrix(this, bounds);
            var deviceMatrix = pageMatrix * graphics.GetMatrix();
            foreach (var annotation in Annotations)
            {
                bool isWidget = annotation is WidgetAnnotation;
                if (isWidget ? !drawFormFields : !drawAnnotations)
                    continue;
                var flags = annotation.Flags;
                if ((flags & (AnnotationFlags.Hidden | AnnotationFlags.NoView)) != 0)
                    continue;
                if (drawAnnotationFilter != null)
                {
                    bool draw = true;
                    drawAnnotationFilter(m_Doc, this, annotation, ref draw);
                    if (!draw)
                        continue;
                }
                var appearance = GetNormalAppearance(annotation);
                if (appearance == null)
                {
                    annotation.DrawOnPage(this, graphics, pageMatrix, deviceMatrix);
                    continue;
                }
                if (viewState != null && appearance.Layer != null && !viewState.IsLayerActive(appearance.Layer))
                    continue;
                GetAppearanceTransform(annotation, appearance, pageMatrix, out var transform, out var resources);
                using (var stream = appearance.GetStream())
                {
                    var options = ignoreErrors ? RenderOptions.Render : RenderOptions.Render | RenderOptions.Throw;
                    var renderer = new PdfGraphicsRenderer(new ContentSource(m_Doc, stream, ignoreErrors), transform, resources, graphics, renderingCache, options, PageRenderer.DeviceBounds(graphics, bounds), false, viewState);
                    renderer.RenderContent();
                }
            }
        }

        /// <summary>
        /// The normal appearance (AP N) of an annotation: its form, or for an annotation with
        /// appearance states (check boxes, radio buttons) the form of its state (AS).
        /// </summary>
        private FormXObject GetNormalAppearance(AnnotationBase annotation)
        {
            var form = annotation.GetAppearanceXObject();
            if (form != null)
                return form;
            var dict = (IPdfDict)annotation;
            var n = dict.Get<IPdfDict>(s_AP, true)?.Get<IPdfDict>(PdfName.Std.N, true);
            var state = dict.Get<PdfName>(s_AS, true);
            if (n == null || n is PdfStreamObjectBase || state == null)
                return null;
            return n.Get<IPdfDict>(state, true) is PdfStreamObjectBase stream ? new FormXObject(m_Doc, stream) : null;
        }

        /// <summary>
        /// Gets the matrix an annotation's appearance form is drawn with (PDF 1.7, 12.5.5): the
        /// form's bounding box, through its matrix, is fitted onto the annotation's rectangle, then
        /// mapped by pageTransform; and the resources its content runs with (the form's own, else
        /// the page's).
        /// </summary>
        internal void GetAppearanceTransform(AnnotationBase annotation, FormXObject form, Matrix3x2 pageTransform, out Matrix3x2 transform, out PageResources resources)
        {
            var formMatrix = form.Matrix;
            var box = form.Bounds;
            // The box through the form's matrix, as its bounding rectangle.
            var corners = new[]
            {
                Vector2.Transform(new Vector2(box.Left, box.Top), formMatrix),
                Vector2.Transform(new Vector2(box.Right, box.Top), formMatrix),
                Vector2.Transform(new Vector2(box.Left, box.Bottom), formMatrix),
                Vector2.Transform(new Vector2(box.Right, box.Bottom), formMatrix),
            };
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (var p in corners)
            {
                x0 = Math.Min(x0, p.X); y0 = Math.Min(y0, p.Y);
                x1 = Math.Max(x1, p.X); y1 = Math.Max(y1, p.Y);
            }
            var rect = annotation.Rect;
            float sx = x1 > x0 ? rect.Width / (x1 - x0) : 1f;
            float sy = y1 > y0 ? rect.Height / (y1 - y0) : 1f;
            var fit = Matrix3x2.CreateTranslation(-x0, -y0) * Matrix3x2.CreateScale(sx, sy) * Matrix3x2.CreateTranslation(rect.Left, rect.Top);
            transform = formMatrix * fit * pageTransform;
            resources = form.InternalResources ?? InternalResources;
        }
    }
}
