using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Log;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Bitmaps decoded from the images of a document, shared by the pages of one export so an image
    /// drawn on several pages (a logo, a background) is decoded once. Entries are keyed by the
    /// image's cache key and the colour a stencil mask takes; at most Capacity entries are kept, the
    /// least recently used going first. Bitmaps the cache decoded itself are disposed when they go
    /// and when the cache is disposed; bitmaps the image keeps for itself are left to the image.
    /// </summary>
    internal sealed class RenderingCache : IDisposable
    {
        private sealed class Entry
        {
            public (object Key, Color Color) Key;
            public GcBitmap Bitmap;
            public bool Owned;
        }

        private readonly Dictionary<(object, Color), LinkedListNode<Entry>> _map = new Dictionary<(object, Color), LinkedListNode<Entry>>();
        private readonly LinkedList<Entry> _order = new LinkedList<Entry>();

        public RenderingCache(int capacity)
        {
            Capacity = Math.Max(1, capacity);
        }

        /// <summary>The most images kept at once.</summary>
        public int Capacity { get; }

        /// <summary>
        /// Returns the bitmap of the image for the given fill colour, decoding it on first use. The
        /// caller must not dispose it. A failed decode is logged and gives null, or rethrows when
        /// rethrow (strict rendering) is set; a failure is not cached, so a later call tries again.
        /// </summary>
        public GcBitmap GetImage(PdfImageBase image, object cacheKey, Color color, bool rethrow)
        {
            var key = (cacheKey, color);
            if (_map.TryGetValue(key, out var node))
            {
                _order.Remove(node);
                _order.AddFirst(node);
                return node.Value.Bitmap;
            }
            GcBitmap bitmap;
            bool owned;
            try
            {
                bitmap = image.GetBitmap(color, Color.Transparent, out owned);
            }
            catch (Exception ex)
            {
                EldeRaDocument.ParserLog?.AddItem(new LogEntryException(ex));
                if (rethrow)
                    throw;
                return null;
            }
            if (bitmap == null)
                return null;
            while (_map.Count >= Capacity)
                Evict(_order.Last);
            node = _order.AddFirst(new Entry { Key = key, Bitmap = bitmap, Owned = owned });
            _map.Add(key, node);
            return bitmap;
        }

        private void Evict(LinkedListNode<Entry> node)
        {
            _order.Remove(node);
            _map.Remove(node.Value.Key);
            if (node.Value.Owned)
                node.Value.Bitmap.Dispose();
        }

        public void Dispose()
        {
            while (_order.Last != null)
                Evict(_order.Last);
        }
    }

    /// <summary>
    /// A soft mask built for the graphics surface from a soft-mask dictionary: the mask object the
    /// surface made (GcGraphics.CreateTransparencyMask) and the pixel bounds of its group. Disposing
    /// it releases the surface's mask.
    /// </summary>
    internal sealed class SoftMaskResult : IDisposable
    {
        public Rectangle Bounds;
        public object Mask;

        public void Dispose()
        {
            (Mask as IDisposable)?.Dispose();
            Mask = null;
        }
    }
}
