/*
 * Holds one image placed on a page layout: the image object, its rotated outline in Bounds, its
 * axis-aligned Rect, its flags and Index, which ImageItem reports as its order. Clone assigns each
 * field to a new element, so Page still points at the same layout until the caller re-points it,
 * as PageLayout2.Clone does.
 */
using System;
using System.Drawing;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Recognition.Core;
using GrapeCity.Documents.Pdf.Text;

namespace GrapeCity.Documents.Fonts
{
    internal class ImageElement
    {
        public PageLayout2 Page;

        public GrapeCity.Documents.Pdf.Graphics.Images.PdfImageBase Image;
        public GrapeCity.Documents.Common.Quadrilateral Bounds;
        public System.Drawing.RectangleF Rect;

        public ImageElement Clone()
        {
            return new ImageElement()
            {
                Page = this.Page,
                Index = this.Index,
                Image = this.Image,
                Bounds = this.Bounds,
                Rect = this.Rect,
                Flags = this.Flags,
            };
        }

        public GrapeCity.Documents.Pdf.Recognition.Core.ImageFlags Flags;
        public int Index;
    }
}
