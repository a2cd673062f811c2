using System.Drawing;

namespace GrapeCity.Documents.Imaging
{
    public unsafe partial class GcBitmap
    {
        /// <summary>
        /// A graphics that draws into this bitmap, after clearing it to a background colour.
        /// </summary>
        public GcBitmapGraphics CreateGraphics(Color backColor)
        {
            Clear(backColor);
            return new GcBitmapGraphics(this, 0f, 0f);
        }

        /// <summary>
        /// A graphics that draws into this bitmap as it is, its coordinates moved by (offsetX,
        /// offsetY) pixels (a bitmap that holds part of a larger drawing).
        /// </summary>
        public GcBitmapGraphics GetGraphics(float offsetX = 0f, float offsetY = 0f) => new GcBitmapGraphics(this, offsetX, offsetY);
    }
}
