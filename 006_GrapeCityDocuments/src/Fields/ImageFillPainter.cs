/*
 * Fills a shape's path with a picture. The constructor reads the picture source (embedded bytes, a
 * local file, or a web address downloaded to a temp file) and the crop, stretch, tile, flip and
 * transparency settings, turning percentages into fractions and mirroring edge values when the
 * picture is flipped. Paint loads the bitmap on first use, flips it, and scales it for tiling.
 * Otherwise it insets the target bounds by the stretch offsets and applies the crop, then draws
 * the result clipped to the path. The prepared bitmap is kept in _cropedBitmap and handed to the
 * page layout's cache, so later Paint calls reuse it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// All settings are fixed in the constructor; only the cached bitmap changes after
    /// construction.
    /// </summary>
    internal class ImageFillPainter : FillStyle
    {
        /// <summary>
        /// Embedded picture bytes; when present they win over _url, both here and in Paint.
        /// </summary>
        private readonly byte[]? _image;
        /// <summary>
        /// Path of a local picture file or of a temp file holding a downloaded one; null when the
        /// source is neither.
        /// </summary>
        private readonly string? _url;

        /// <summary>
        /// Bitmap already flipped, resized and clipped by an earlier Paint call; reused while it is
        /// not disposed.
        /// </summary>
        private GcBitmap? _cropedBitmap;

        public override FillType Type => FillType.Image;

        /// <summary>
        /// Used only for tiling; non-tiled fills always draw with ImageAlign.StretchImage.
        /// </summary>
        private readonly ImageAlign _imageAlign;
        /// <summary>
        /// Crop fractions of the bitmap size; a negative value adds empty space on that side
        /// instead of removing pixels.
        /// </summary>
        private readonly float _leftCrop;
        private readonly float _rightCrop;
        private readonly float _topCrop;
        private readonly float _bottomCrop;

        /// <summary>
        /// Stretch insets as fractions of the target bounds, applied only when not tiling.
        /// </summary>
        private readonly float _leftStretch;
        private readonly float _rightStretch;
        private readonly float _topStretch;
        private readonly float _bottomStretch;

        /// <summary>
        /// Tile scale factors, e.g. 0.5 halves the bitmap's pixel size before drawing.
        /// </summary>
        private readonly float _tileHorzScale;
        private readonly float _tileVertScale;

        // float 塗りつぶし アルファ値
        private readonly float _opacity;

        private readonly bool _horzFlip;
        private readonly bool _vertFlip;
        private readonly bool _useCrop;
        private readonly bool _useTile;

        /// <summary>
        /// Builds or reuses the prepared bitmap, adjusts bounds for stretch and crop, draws, then
        /// decides whether the bitmap is cached or disposed.
        /// </summary>
        public override void Paint(GcGraphics g, IPath path, RectangleF bounds,
            LayoutElement element, FillMode mode)
        {
            var bitmap = _cropedBitmap;
            bool fromCache = true;
            // A disposed cached bitmap counts as missing and is rebuilt from the source.
            if (bitmap == null || bitmap.IsDisposed)
            {
                try
                {
                    bitmap = null;
                    // fromCache turns false only when a bitmap is freshly loaded, which later
                    // allows clipping and caching.
                    if (this._image != null)
                    {
                        bitmap = new GcBitmap();
                        bitmap.Load(this._image);
                        fromCache = false;
                    }
                    else if (!string.IsNullOrWhiteSpace(_url) && File.Exists(_url))
                    {
                        bitmap = new GcBitmap();
                        bitmap.Load(_url);
                        fromCache = false;
                    }

                    // Both flips together equal a 180° rotation, so one FlipRotate call covers
                    // every combination.
                    if (bitmap != null && (_horzFlip || _vertFlip))
                    {
                        FlipRotateAction action;

                        if (!_vertFlip)
                        {
                            action = FlipRotateAction.FlipHorizontal;
                        }
                        else if (!_horzFlip)
                        {
                            action = FlipRotateAction.FlipVertical;
                        }
                        else
                        {
                            action = FlipRotateAction.Rotate180;
                        }

                        // FlipRotate yields a new bitmap, so the loaded one is disposed and
                        // replaced.
                        var flipped = bitmap.FlipRotate(action);
                        bitmap.Dispose();
                        bitmap = flipped;
                    }

                    if (bitmap != null && _useTile)
                    {
                        // Rounds to the nearest pixel: scale 0.5 on a 301-pixel width gives 150.5
                        // + 0.5 = 151.
                        int width = (int)(_tileHorzScale * bitmap.PixelWidth + 0.5f);
                        int height = (int)(_tileVertScale * bitmap.PixelHeight + 0.5f);
                        // A scale small enough to round to zero keeps the original size rather
                        // than asking for a zero-pixel bitmap.
                        if (width == 0) width = bitmap.PixelWidth;
                        if (height == 0) height = bitmap.PixelHeight;

                        var resized = bitmap.Resize(width, height, InterpolationMode.Linear);
                        bitmap.Dispose();
                        bitmap = resized;
                    }
                }
                catch (Exception)
                {
                    // Any load or transform failure ends painting with nothing drawn.
                    bitmap.Dispose();
                    return;
                }
            }

            // With no bytes and no existing file, bitmap stays null and nothing is painted.
            if (bitmap != null)
            {
                ImageAlign ia;

                // Tiled fills keep the whole bitmap and bounds; crop and stretch settings are
                // ignored here.
                if (_useTile)
                {
                    ia = _imageAlign;
                }
                else
                {
                    ia = ImageAlign.StretchImage;
                    // Insets the target area: X = 0, width 200, left 0.1, right 0.2 gives X = 20
                    // and width 200 − 0.3 × 200 = 140.
                    bounds.X += _leftStretch * bounds.Width;
                    bounds.Y += _topStretch * bounds.Height;
                    bounds.Width -= (_leftStretch + _rightStretch) * bounds.Width;
                    bounds.Height -= (_topStretch + _bottomStretch) * bounds.Height;

                    // Crop is applied after the flip, which is why the constructor swaps the crop
                    // edges when flipping.
                    if (_useCrop)
                    {
                        int pixw = bitmap.PixelWidth;
                        int pixh = bitmap.PixelHeight;

                        // Only positive crops become pixel counts, rounded to nearest: 0.25 of 400
                        // pixels gives 100; negative crops count as 0 here and are handled by the
                        // bounds math below.
                        int left = _leftCrop >= 0 ? (int)(_leftCrop * pixw + 0.5f) : 0;
                        int right = _rightCrop >= 0 ? (int)(_rightCrop * pixw + 0.5f) : 0;
                        int top = _topCrop >= 0 ? (int)(_topCrop * pixh + 0.5f) : 0;
                        int bottom = _bottomCrop >= 0 ? (int)(_bottomCrop * pixh + 0.5f) : 0;

                        // If the crops would remove the whole width or height, the bitmap is
                        // disposed and nothing is drawn.
                        if (left + right < pixw && top + bottom < pixh)
                        {
                            // Starts from the full bitmap and trims each side that has a positive
                            // crop.
                            var clipedRect = new Rectangle(0, 0, pixw, pixh);
                            bool clip = false;
                            if (left > 0)
                            {
                                clipedRect.X += left;
                                clipedRect.Width -= left;
                                clip = true;
                            }

                            if (top > 0)
                            {
                                clipedRect.Y += top;
                                clipedRect.Height -= top;
                                clip = true;
                            }

                            if (right > 0)
                            {
                                clipedRect.Width -= right;
                                clip = true;
                            }

                            if (bottom > 0)
                            {
                                clipedRect.Height -= bottom;
                                clip = true;
                            }

                            // Only a freshly loaded bitmap is clipped; a cached one already holds
                            // the clipped pixels.
                            if (clip && !fromCache)
                            {
                                var clipedBitmap = bitmap.Clip(clipedRect);
                                bitmap.Dispose();
                                bitmap = clipedBitmap;
                            }

                            // Negative left/right crops together give the extra width, as a
                            // fraction of the bitmap, that stays empty.
                            float rangeX = 0;
                            if (_leftCrop < 0) // negative value is specified, outer of bitmap is filled
                            {
                                rangeX -= _leftCrop;
                            }

                            if (_rightCrop < 0)
                            {
                                rangeX -= _rightCrop;
                            }

                            if (rangeX > 0)
                            {
                                // The picture takes only its share of the bounds: width 100
                                // pixels, left crop −0.5 gives allW 150, so with bounds width 300
                                // X moves by 100 and the width becomes 200.
                                float allW = rangeX * pixw + clipedRect.Width;
                                if (_leftCrop < 0)
                                {
                                    bounds.X += bounds.Width * -_leftCrop * pixw / allW;
                                }

                                bounds.Width = bounds.Width * clipedRect.Width / allW;
                            }

                            float rangeY = 0;
                            if (_topCrop < 0)
                            {
                                rangeY -= _topCrop;
                            }

                            if (_bottomCrop < 0)
                            {
                                rangeY -= _bottomCrop;
                            }

                            if (rangeY > 0)
                            {
                                // Same split as for width: the empty top and bottom space shrinks
                                // the drawn height, and only a negative top crop moves Y down.
                                float allH = rangeY * pixh + clipedRect.Height;
                                if (_topCrop < 0)
                                {
                                    bounds.Y += bounds.Height * -_topCrop * pixh / allH;
                                }

                                bounds.Height = bounds.Height * clipedRect.Height / allH;
                            }
                        }
                        else
                        {
                            bitmap.Dispose();
                            return;
                        }
                    }
                }

                try
                {
                    // Fallback graphics get a solid red fill of the path instead of the picture.
                    if (g is FallbackGraphics)
                    {
                        g.FillPath(path, Color.Red);
                    }
                    else
                    {
                        // The clip limits drawing to the shape's outline and is released when this
                        // block ends.
                        using var clip = g.PushClip(path);
                        // ia is StretchImage for non-tiled fills, so the bitmap fills the adjusted
                        // bounds.
                        g.DrawImage(bitmap, bounds, null, ia, this._opacity);
                    }
                }
                finally
                {
                    // Runs even if drawing throws, so a freshly built bitmap is always either
                    // cached or disposed when the graphics allows.
                    if (!fromCache)
                    {
                        var page = element.Page;
                        if (page != null)
                        {
                            // Only elements that have a page get caching; the layout also takes
                            // the bitmap through AddCacheBitmap.
                            _cropedBitmap = bitmap;
                            page.WordLayout.AddCacheBitmap(bitmap);
                        }
                        else if (g.ImageCanBeDisposedAfterDrawing)
                        {
                            // it's not cached because it has not Page property.
                            bitmap.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Never reported as opaque, since the picture may have transparent parts and drawn opacity
        /// below 1.
        /// </summary>
        public override bool IsOpaque => false;

        public override Color Color => Color.Empty;

        /// <summary>
        /// Treated as invisible once opacity is at or below this small threshold.
        /// </summary>
        public override bool HasVisibleColor => _opacity > 0.00196f;

        /// <summary>
        /// Converts picture data, frame flip flags and layout options into the fields Paint reads;
        /// wc receives temp files to delete later.
        /// </summary>
        internal ImageFillPainter(ImageData imageData, SharedObject frameData, ShapeLayoutInfo wc)
        {
            // Embedded bytes win; the source URI is looked at only when there are none.
            var bytes = imageData.ImageBytes;
            if (bytes != null)
            {
                this._image = bytes;
            }
            else
            {
                Uri? uri = imageData.Source;
                if (uri != null)
                {
                    // Local file URIs are used straight from their local path; Paint checks that
                    // the file exists.
                    if (uri.IsFile && uri.IsLoopback)
                    {
                        _url = uri.LocalPath;
                    }
                    else if (GrapeCity.Documents.Word.ImageData.IsPublicWebAddress(uri))
                    {
                        // A public web picture is downloaded to a temp file; the path is added to
                        // the dispose list before downloading, so it is tracked even if the
                        // download throws.
                        using var wc1 = new WebClient();
                        string tempFile = Path.GetTempFileName();
                        wc.Options.TempFilesForDispose.Add(tempFile);
                        wc1.DownloadFile(uri, tempFile);
                        _url = tempFile;
                    }
                }
            }

            // Transparency becomes opacity, e.g. 0.3 gives 0.7.
            this._opacity = 1 - (float)imageData.Transparency;

            this._horzFlip = frameData.HorizontalFlip;
            this._vertFlip = frameData.VerticalFlip;
            // Crop percentages become fractions, e.g. 25 becomes 0.25; they are stored even for
            // tiled fills, which Paint does not crop.
            if (imageData.UseCrop)
            {
                this._useCrop = true;
                var extent = imageData.Crop;
                this._leftCrop = extent.LeftEdge * 0.01f;
                this._rightCrop = extent.RightEdge * 0.01f;
                this._topCrop = extent.TopEdge * 0.01f;
                this._bottomCrop = extent.BottomEdge * 0.01f;
                // Paint crops the already flipped bitmap, so edges given for the unflipped picture
                // must trade places.
                if (this._horzFlip)
                {
                    float n = this._leftCrop;
                    float m = this._rightCrop;
                    this._rightCrop = n;
                    this._leftCrop = m;
                }

                if (this._vertFlip)
                {
                    float m = this._topCrop;
                    float n = this._bottomCrop;
                    this._bottomCrop = m;
                    this._topCrop = n;
                }
            }

            // Tiling and stretching exclude each other: a tiled fill leaves all stretch fields at
            // 0.
            if (imageData.FillType == ImageFillType.Tile)
            {
                this._useTile = true;

                TileFill tileFill = imageData.Tile;
                // Scale percentages become factors, e.g. 50 becomes 0.5.
                this._tileHorzScale = tileFill.HorizontalScale * 0.01f;
                this._tileVertScale = tileFill.VerticalScale * 0.01f;

                ImageAlignHorz imageAlignHorz;
                ImageAlignVert imageAlignVert;

                // Any alignment not listed falls back to top-left through the shared default
                // label.
                switch (tileFill.Alignment)
                {
                    /*
                    From MS-DOCX-ed.pdf
                    1.TopLeft
                    2.Top
                    3.TopRight
                    4.Left
                    5.Center
                    6.Right
                    7.BottomLeft
                    8.Bottom
                    9.BottomRight
                    */
                    case RectangleAlignment.TopLeft:
                    default:
                        // 1
                        imageAlignHorz = ImageAlignHorz.Left;
                        imageAlignVert = ImageAlignVert.Top;
                        break;

                    case RectangleAlignment.Top:
                        // 2
                        imageAlignHorz = ImageAlignHorz.Center;
                        imageAlignVert = ImageAlignVert.Top;
                        break;

                    case RectangleAlignment.TopRight:
                        // 3
                        imageAlignHorz = ImageAlignHorz.Right;
                        imageAlignVert = ImageAlignVert.Top;
                        break;

                    case RectangleAlignment.Left:
                        // 4
                        imageAlignHorz = ImageAlignHorz.Left;
                        imageAlignVert = ImageAlignVert.Center;
                        break;

                    case RectangleAlignment.Center:
                        // 5
                        imageAlignHorz = ImageAlignHorz.Center;
                        imageAlignVert = ImageAlignVert.Center;
                        break;

                    case RectangleAlignment.Right:
                        // 6
                        imageAlignHorz = ImageAlignHorz.Right;
                        imageAlignVert = ImageAlignVert.Center;
                        break;

                    case RectangleAlignment.BottomLeft:
                        // 7
                        imageAlignHorz = ImageAlignHorz.Left;
                        imageAlignVert = ImageAlignVert.Bottom;
                        break;

                    case RectangleAlignment.Bottom:
                        // 8
                        imageAlignHorz = ImageAlignHorz.Center;
                        imageAlignVert = ImageAlignVert.Bottom;
                        break;

                    case RectangleAlignment.BottomRight:
                        // 9
                        imageAlignHorz = ImageAlignHorz.Right;
                        imageAlignVert = ImageAlignVert.Bottom;
                        break;
                }

                // A flipped picture mirrors its anchor: left and right swap, while center stays
                // put.
                if (_horzFlip && imageAlignHorz != ImageAlignHorz.Center)
                {
                    imageAlignHorz = imageAlignHorz == ImageAlignHorz.Left
                        ? ImageAlignHorz.Right
                        : ImageAlignHorz.Left;
                }

                // Top and bottom swap under a vertical flip; center is unchanged.
                if (_vertFlip && imageAlignVert != ImageAlignVert.Center)
                {
                    imageAlignVert = imageAlignVert == ImageAlignVert.Top
                        ? ImageAlignVert.Bottom
                        : ImageAlignVert.Top;
                }

                this._imageAlign = new ImageAlign(imageAlignHorz, imageAlignVert, false, false, false, true, true);
            }
            else
            {
                // Stretch edges are percentages of the target bounds, e.g. 10 becomes 0.1.
                EdgeExtent extent = imageData.Stretch;
                this._leftStretch = extent.LeftEdge * 0.01f;
                this._rightStretch = extent.RightEdge * 0.01f;
                this._topStretch = extent.TopEdge * 0.01f;
                this._bottomStretch = extent.BottomEdge * 0.01f;
                // Stretch insets are mirrored under a flip, the same way as the crop edges.
                if (this._horzFlip)
                {
                    float n = this._leftStretch;
                    float m = this._rightStretch;
                    this._rightStretch = n;
                    this._leftStretch = m;
                }

                if (this._vertFlip)
                {
                    float m = this._topStretch;
                    float n = this._bottomStretch;
                    this._bottomStretch = m;
                    this._topStretch = n;
                }
            }
        }
    }
}
