using System;
using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// Says how an image is placed in a rectangle: aligned, scaled to fit (keeping its aspect
    /// ratio or not), or tiled.
    /// </summary>
    public class ImageAlign
    {
        /// <summary>The image is stretched to fill the rectangle.</summary>
        public static ImageAlign StretchImage => new ImageAlign(ImageAlignHorz.Left, ImageAlignVert.Top, true, true, false, false, false);

        /// <summary>The image keeps its size and sits at the top left corner.</summary>
        public static ImageAlign Default => new ImageAlign();

        /// <summary>The image is scaled to fit, keeping its aspect ratio, and centred.</summary>
        public static ImageAlign ScaleImage => new ImageAlign(ImageAlignHorz.Center, ImageAlignVert.Center, true, true, true, false, false);

        /// <summary>The image keeps its size and is centred.</summary>
        public static ImageAlign CenterImage => new ImageAlign(ImageAlignHorz.Center, ImageAlignVert.Center, false, false, false, false, false);

        /// <summary>The image keeps its size and is repeated over the rectangle.</summary>
        public static ImageAlign TileImage => new ImageAlign(ImageAlignHorz.Left, ImageAlignVert.Top, false, false, false, true, true);

        public ImageAlign()
        {
            AlignHorz = ImageAlignHorz.Left;
            AlignVert = ImageAlignVert.Top;
        }

        /// <param name="horizontalAlignment">Horizontal placement.</param>
        /// <param name="verticalAlignment">Vertical placement.</param>
        /// <param name="keepHorizontalCenter">Scale the image to the rectangle's width.</param>
        /// <param name="keepVerticalCenter">Scale the image to the rectangle's height.</param>
        /// <param name="stretchImage">When scaling, keep the image's aspect ratio.</param>
        /// <param name="tileHorizontalLeft">Repeat the image horizontally.</param>
        /// <param name="tileVerticalTop">Repeat the image vertically.</param>
        public ImageAlign(ImageAlignHorz horizontalAlignment, ImageAlignVert verticalAlignment, bool keepHorizontalCenter,
            bool keepVerticalCenter, bool stretchImage, bool tileHorizontalLeft, bool tileVerticalTop)
        {
            AlignHorz = horizontalAlignment;
            AlignVert = verticalAlignment;
            BestFitHorz = keepHorizontalCenter;
            BestFitVert = keepVerticalCenter;
            KeepAspectRatio = stretchImage;
            TileHorz = tileHorizontalLeft;
            TileVert = tileVerticalTop;
        }

        public ImageAlignHorz AlignHorz { get; set; }

        public ImageAlignVert AlignVert { get; set; }

        public bool BestFitHorz { get; set; }

        public bool BestFitVert { get; set; }

        public bool KeepAspectRatio { get; set; }

        public bool TileHorz { get; set; }

        public bool TileVert { get; set; }

        public override bool Equals(object obj)
        {
            var o = obj as ImageAlign;
            return o != null && o.AlignHorz == AlignHorz && o.AlignVert == AlignVert && o.BestFitHorz == BestFitHorz
                && o.BestFitVert == BestFitVert && o.KeepAspectRatio == KeepAspectRatio && o.TileHorz == TileHorz && o.TileVert == TileVert;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(AlignHorz, AlignVert, BestFitHorz, BestFitVert, KeepAspectRatio, TileHorz, TileVert);
        }

        /// <summary>
        /// The rectangles the image (of the given size in the same units as the bounds) is drawn
        /// into, clipped to nothing: with tiling there are several, else one.
        /// </summary>
        public RectangleF[] GetImageRects(RectangleF bounds, float imageWidth, float imageHeight)
        {
            float w = imageWidth, h = imageHeight;
            if (BestFitHorz || BestFitVert)
            {
                if (KeepAspectRatio && w > 0 && h > 0)
                {
                    float kx = BestFitHorz ? bounds.Width / w : float.MaxValue;
                    float ky = BestFitVert ? bounds.Height / h : float.MaxValue;
                    float k = Math.Min(kx, ky);
                    w *= k;
                    h *= k;
                }
                else
                {
                    if (BestFitHorz)
                        w = bounds.Width;
                    if (BestFitVert)
                        h = bounds.Height;
                }
            }
            float x = bounds.X, y = bounds.Y;
            switch (AlignHorz)
            {
                case ImageAlignHorz.Center: x += (bounds.Width - w) / 2; break;
                case ImageAlignHorz.Right: x += bounds.Width - w; break;
            }
            switch (AlignVert)
            {
                case ImageAlignVert.Center: y += (bounds.Height - h) / 2; break;
                case ImageAlignVert.Bottom: y += bounds.Height - h; break;
            }
            if ((!TileHorz && !TileVert) || w <= 0 || h <= 0)
                return new[] { new RectangleF(x, y, w, h) };
            // Step back to the first tile that reaches into the bounds.
            if (TileHorz)
                while (x > bounds.X)
                    x -= w;
            if (TileVert)
                while (y > bounds.Y)
                    y -= h;
            var list = new List<RectangleF>();
            for (float ty = y; ty < bounds.Bottom; ty += h)
            {
                for (float tx = x; tx < bounds.Right; tx += w)
                {
                    list.Add(new RectangleF(tx, ty, w, h));
                    if (!TileHorz)
                        break;
                }
                if (!TileVert)
                    break;
            }
            return list.ToArray();
        }
    }
}
