using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Operators;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Applies redaction annotations: on each page, the operators that paint inside a marked
    /// area (text, images, forms, paths, shadings) are taken out of the page's content, the areas
    /// are filled with the annotation's overlay colour when it has one, and the annotations are
    /// removed from the page.
    /// </summary>
    internal static class RedactionEngine
    {
        /// <summary>Redacts the content marked by the annotations, page by page.</summary>
        internal static void Redact(IList<RedactAnnotation> annotations, RedactOptions options)
        {
            var byPage = new Dictionary<Page, List<RedactAnnotation>>();
            var pages = new List<Page>();
            foreach (var annotation in annotations)
            {
                var page = annotation?.Page;
                if (page == null)
                    continue;
                if (!byPage.TryGetValue(page, out var list))
                {
                    byPage.Add(page, list = new List<RedactAnnotation>());
                    pages.Add(page);
                }
                if (!list.Contains(annotation))
                    list.Add(annotation);
            }
            foreach (var page in pages)
                RedactPage(page, byPage[page]);
        }

        private static void RedactPage(Page page, List<RedactAnnotation> annotations)
        {
            // The areas in page space (y down from the top, 72 dpi), where the operators' bounds are.
            var areas = new List<KeyValuePair<RectangleF, Color?>>();
            foreach (var annotation in annotations)
            {
                var color = annotation.OverlayFillColor;
                foreach (var area in annotation.Area)
                    areas.Add(new KeyValuePair<RectangleF, Color?>(RectHelper.BoundRect(page, area), color));
            }

            var operators = page.GetOperators(null, 72, 72, true);
            var kept = new OperatorList();
            foreach (var op in operators)
            {
                if (op is IVisualOperator visual && Intersects(visual.GetBounds(), areas))
                    continue;
                kept.Add(op);
            }
            if (kept.Count != operators.Count)
            {
                var ms = new MemoryStream();
                var writer = new ContentWriter(page.Doc, ms, null, false);
                foreach (var op in kept)
                    op.StoreOp(writer);
                page.ContentStreams.Clear();
                page.ContentStreams.Add().SetContent(ms, false);
            }

            // The overlay is drawn after the content it covers was removed.
            bool overlay = false;
            foreach (var area in areas)
                overlay |= area.Value.HasValue;
            if (overlay)
            {
                using (var g = page.Graphics)
                {
                    foreach (var area in areas)
                        if (area.Value.HasValue)
                            g.FillRectangle(area.Key, area.Value.Value);
                }
            }

            foreach (var annotation in annotations)
                page.Annotations.Remove(annotation);
        }

        private static bool Intersects(RectangleF? bounds, List<KeyValuePair<RectangleF, Color?>> areas)
        {
            if (!bounds.HasValue)
                return false;
            var b = bounds.Value;
            foreach (var area in areas)
            {
                var a = area.Key;
                // Touching edges do not count: something must be painted inside the area.
                if (b.Left < a.Right && a.Left < b.Right && b.Top < a.Bottom && a.Top < b.Bottom)
                    return true;
            }
            return false;
        }
    }
}
