/*
 * Draws an image inside a cell. CreateImageShape gets the image bytes either from the workbook's
 * local images, by the LocalImageValue Id, or from its web images, by the WebImageValue key under
 * ImageCacheLock. It takes the image type from the entry's ContentType or from the leading bytes.
 * For every type except SVG, ApplyImageLayout then crops, sizes and aligns the image within
 * Bounds. RenderCellShapes puts the shape straight into Content, and BuildLayout wraps it in a
 * DeferredTransform.
 */
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class ImageLayout2 : CellIconRenderer
    {
        readonly bool useLocalImage;
        readonly bool isLegacy;
        /// <summary>
        /// The shorter constructors pass false for useLocalImage and isLegacy.
        /// </summary>
        public ImageLayout2(CellContext context, PageSettings settings) : this(context, settings, false, false)
        { }
        public ImageLayout2(CellContext context, PageSettings settings, bool useLocalImage) : this(context, settings, useLocalImage, false) { }
        public ImageLayout2(CellContext context, PageSettings settings, bool useLocalImage, bool isLegacy) : base(context, settings)
        {
            this.useLocalImage = useLocalImage;
            this.isLegacy = isLegacy;
        }

        public bool IsLegacy
        {
            get { return isLegacy; }
        }
        protected override void RenderCellShapes()
        {
            Content = CreateImageShape();
        }

        /// <summary>
        /// In local mode, image is a new WebImageValue, so the crop and sizing settings are that
        /// object's defaults. Local mode needs CellValue to be a LocalImageValue. Both paths need
        /// Book.Context.Model to be a Workbook2. Null is returned only when no web image can be
        /// read from the cell value.
        /// </summary>
        private RenderItem CreateImageShape()
        {
            WebImageValue image;
            var shape = new ImageShape(Bounds);
            ImageEntry entry;
            if (useLocalImage)
            {
                image = new WebImageValue();
                entry = (ImageEntry)(Book.Context.Model as Workbook2).Images.LocalImages.Get((CellValue as LocalImageValue).Id);
            }
            else
            {
                image = GetImageValue();
                if (image == null)
                {
                    return null;
                }
                // Only the web-image lookup runs under the ImageCacheLock.SyncRoot lock; the
                // local-image lookup does not.
                lock (ImageCacheLock.SyncRoot)
                {
                    entry = (ImageEntry)(Book.Context.Model as Workbook2).Images.WebImages.Get(image.Key);
                }
            }
            shape.ImageData = entry.Data;
            if (entry.ContentType != null)
            {
                shape.Kind = LineDashConverter.ParseImageType(entry.ContentType);
            }
            else
            {
                shape.Kind = DetectImageType(entry.Data);
            }
            // An SVG shape keeps the Bounds frame given to its constructor and ignores crop,
            // alignment and sizing mode.
            if (shape.Kind != Drawing.ImageType.SVG)
            {
                ApplyImageLayout(image, shape, entry);
            }

            return shape;
        }

        /// <summary>
        /// Accepts a plain WebImageValue, or a CellValue2 from which RichValueHelper can extract
        /// one. Any other value gives null.
        /// </summary>
        private WebImageValue GetImageValue()
        {
            if (CellValue is WebImageValue webImage)
            {
                return webImage;
            }
            else if (CellValue is CellValue2 richValue && RichValueHelper.TryGetWebImage(richValue, out var linkedImage))
            {
                return linkedImage;
            }
            return null;
        }

        /// <summary>
        /// The leading-byte checks pick JPG, PNG or SVG. Null data, fewer than four bytes, or no
        /// match all fall back to PNG.
        /// </summary>
        private static Drawing.ImageType DetectImageType(byte[] data)
        {
            if (data != null && data.Length >= 4)
            {
                if (data[0] == 255 && data[1] == 216 && data[2] == 255)
                    return Drawing.ImageType.JPG;
                if (data[0] == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71)
                    return Drawing.ImageType.PNG;
                if (data[0] == 60 || (data[0] == 239 && data[1] == 187 && data[2] == 191))
                    return Drawing.ImageType.SVG;
            }
            return Drawing.ImageType.PNG;
        }

        /// <summary>
        /// Decodes the bytes to read the pixel size, converted to points. Any crop field that is
        /// set turns cropping on; missing fields default to offset 0 and the full bitmap size.
        /// Width and height are clamped to the bitmap: 100 px wide, cropLeft 80 and cropWidth 50
        /// gives cropWidth 20. A crop of zero or negative size removes the image data.
        /// </summary>
        private void ApplyImageLayout(WebImageValue image, ImageShape shape, ImageEntry entry)
        {

            using (var sourceStream = new MemoryStream(entry.Data))
            {
                using (var bmp = GrapeCity.Documents.Drawing.Image.FromStream(sourceStream, false, 0))
                {
                    double width = MathUtil.ToPoints(bmp.Width, -1), height = MathUtil.ToPoints(bmp.Height, -1);
                    double x = 0, y = 0;
                    var crop = image.Crop;
                    int cropLeft = 0, cropTop = 0, cropWidth = bmp.Width, cropHeight = bmp.Height;
                    bool cropped = false;
                    if (crop.Left != null)
                    {
                        cropped = true;
                        cropLeft = crop.Left.Value;
                    }
                    if (crop.Top != null)
                    {
                        cropped = true;
                        cropTop = crop.Top.Value;
                    }
                    if (crop.Height != null)
                    {
                        cropped = true;
                        cropHeight = crop.Height.Value;
                    }
                    if (crop.Width != null)
                    {
                        cropped = true;
                        cropWidth = crop.Width.Value;
                    }
                    if (cropped)
                    {
                        if (cropWidth + cropLeft > bmp.Width)
                        {
                            cropWidth = bmp.Width - cropLeft;
                        }
                        if (cropHeight + cropTop > bmp.Height)
                        {
                            cropHeight = bmp.Height - cropTop;
                        }
                        if (cropWidth <= 0 || cropHeight <= 0)
                        {
                            shape.ImageData = null;
                            shape.ImageStream = null;
                        }
                        else
                        {
                            GcBitmap bitmap = bmp.ToGcBitmap();
                            // The cropped region is saved as PNG into a new stream, which is
                            // rewound to position 0 so it is read from the start. The stream is
                            // not disposed here; it stays with shape.ImageStream. The drawn size
                            // becomes the crop size.
                            MemoryStream ms = new MemoryStream();
                            bitmap.SaveAsPng(ms, new Rectangle(cropLeft, cropTop, cropWidth, cropHeight));
                            ms.Position = 0;
                            shape.ImageData = null;
                            shape.ImageStream = ms;
                            width = MathUtil.ToPoints(cropWidth, -1); height = MathUtil.ToPoints(cropHeight, -1);
                        }
                    }
                    // The alignment starts as a clone of the cell's Format.Alignment, with General
                    // turned into Left. The crop's HorizontalAlign and VerticalAlign values 0, 1
                    // and 2 override it; any other value leaves it as it was.
                    var alignment = Format.Alignment.Clone();
                    if (alignment.Horizontal == HorizontalAlignment.General)
                    {
                        alignment.Horizontal = HorizontalAlignment.Left;
                    }
                    if (crop.HorizontalAlign != null)
                    {
                        switch (crop.HorizontalAlign)
                        {
                            case 0:
                                alignment.Horizontal = HorizontalAlignment.Left;
                                break;
                            case 1:
                                alignment.Horizontal = HorizontalAlignment.Center;
                                break;
                            case 2:
                                alignment.Horizontal = HorizontalAlignment.Right;
                                break;
                        }
                    }
                    if (crop.VerticalAlign != null)
                    {
                        switch (crop.VerticalAlign)
                        {
                            case 0:
                                alignment.Vertical = VerticalAlignment.Top;
                                break;
                            case 1:
                                alignment.Vertical = VerticalAlignment.Center;
                                break;
                            case 2:
                                alignment.Vertical = VerticalAlignment.Bottom;
                                break;
                        }
                    }
                    // SizingMode 0 fits the image within Bounds and aligns it. Mode 1 stretches it
                    // to Bounds. Mode 2 keeps the natural size and aligns it. Mode 3 uses
                    // image.Width and Height, converted from pixels, and keeps the aspect ratio
                    // when only one is given: natural 200x100 with Width 50 gives height 100 * 50
                    // / 200 = 25. Any other mode leaves x and y at 0 at natural size.
                    if (image.SizingMode == 0)
                    {
                        var fitted = Worksheet.FitToBounds(width, height, this.Bounds.Width, Bounds.Height);
                        var offsets = Worksheet.GetAlignedOffsets(fitted.Item1, fitted.Item2, base.Bounds.Width, Bounds.Height, alignment, 0);
                        x = offsets.Item1;
                        y = offsets.Item2;
                        width = fitted.Item1;
                        height = fitted.Item2;
                    }
                    else if (image.SizingMode == 1)
                    {
                        width = Bounds.Width;
                        height = Bounds.Height;
                    }
                    else if (image.SizingMode == 2)
                    {
                        var offsets = Worksheet.GetAlignedOffsets(width, height, Bounds.Width, Bounds.Height, alignment, 0);
                        x = offsets.Item1;
                        y = offsets.Item2;
                    }
                    else if (image.SizingMode == 3)
                    {
                        if (image.Width != null && image.Height != null)
                        {
                            width = MathUtil.ToPoints((double)image.Width, -1);
                            height = MathUtil.ToPoints((double)image.Height, -1);
                        }
                        else if (image.Width != null)
                        {
                            height = height * (MathUtil.ToPoints((double)image.Width, -1)) / width;
                            width = MathUtil.ToPoints((double)image.Width, -1);
                        }
                        else if (image.Height != null)
                        {
                            width = width * (MathUtil.ToPoints((double)image.Height, -1)) / height;
                            height = MathUtil.ToPoints((double)image.Height, -1);
                        }
                        var offsets = Worksheet.GetAlignedOffsets(width, height, Bounds.Width, Bounds.Height, alignment, 0);
                        x = offsets.Item1;
                        y = offsets.Item2;
                    }
                    // The frame is placed relative to the cell's origin, and ClipBounds is set to
                    // the cell Bounds.
                    shape.Frame = new RectF(Bounds.X + y, Bounds.Y + x, width, height);
                    shape.ClipBounds = Bounds;
                }
            }
        }

        /// <summary>
        /// Wraps the image shape in a DeferredTransform, for callers that need a container node
        /// instead of the shape itself.
        /// </summary>
        internal RenderItem BuildLayout()
        {
            var result = new DeferredTransform();
            result.Children.Add(CreateImageShape());
            return result;
        }
    }
}
