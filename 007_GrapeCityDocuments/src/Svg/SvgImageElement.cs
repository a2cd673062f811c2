/*
 * Draws an SVG image element, which shows a referenced bitmap or nested SVG document inside a box
 * given by x, y, width and height attributes. Attributes are parsed through a static factory table
 * that is built once. Each public property reads or removes one attribute and invalidates graphics
 * on every write, while the internal Get methods fill in defaults for missing attributes.
 * RenderImage and PaintImage follow the same path: resolve the href, take the intrinsic size from
 * the bitmap or SVG, resolve width and height against their min/max limits, then fit the rectangle
 * with preserveAspectRatio. RenderImage feeds a render context with traced and clipped rectangles,
 * while PaintImage draws to graphics with mask opacity, a transparency layer and interpolation
 * settings, and undoes each setting afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Svg
{
    public class SvgImageElement : SvgGraphicsElement
    {
        public const string SvgName = "image";

        /// <summary>
        /// Attribute-name to factory table shared by all instances, filled once by the static
        /// constructor and used both when reading XML and when resetting attributes, so both paths
        /// agree on which attributes an image owns.
        /// </summary>
        private static readonly Dictionary<string, Func<SvgAttribute>> _mappings;

        static SvgImageElement()
        {
            _mappings = CreateGraphicsAttributeFactories();
        }
        /// <summary>
        /// Parses attributes of the current XML element with the image table, which adds href,
        /// aspect ratio, position, size and size-limit entries to the graphics entries.
        /// </summary>
        internal override void ReadAttributes(XmlReader reader, GcSvgDocument document)
        {
            SetAttributesFromXmlSpecific(reader, document, _mappings);
        }

        internal override void ResetAttributes()
        {
            PostSetAttributes(_mappings);
        }

        /// <summary>
        /// Creates an empty image element, hands it to ShallowCloneAttributes, and returns the
        /// result as the clone.
        /// </summary>
        internal override SvgElement CloneElement()
        {
            return ShallowCloneAttributes(new SvgImageElement());
        }

        public SvgImageElement() : base(SvgElementType.Image)
        {
        }

        public override string ElementName => SvgName;

        /// <summary>
        /// Hides the base static method of the same name and calls it explicitly through the base
        /// class name, then adds eleven image-specific entries to the table it returns.
        /// </summary>
        internal static Dictionary<string, Func<SvgAttribute>> CreateGraphicsAttributeFactories()
        {
            Dictionary<string, Func<SvgAttribute>> mappings = SvgGraphicsElement.CreateGraphicsAttributeFactories();
            AddSetter(mappings, SvgAttributeType.Href);
            AddSetter(mappings, SvgAttributeType.XLinkHref);
            AddSetter(mappings, SvgAttributeType.PreserveAspectRatio);
            AddSetter(mappings, SvgAttributeType.X);
            AddSetter(mappings, SvgAttributeType.Y);
            AddSetter(mappings, SvgAttributeType.Width);
            AddSetter(mappings, SvgAttributeType.Height);
            AddSetter(mappings, SvgAttributeType.MinWidth);
            AddSetter(mappings, SvgAttributeType.MaxWidth);
            AddSetter(mappings, SvgAttributeType.MinHeight);
            AddSetter(mappings, SvgAttributeType.MaxHeight);
            return mappings;
        }

        /// <summary>
        /// Content is clipped unless an overflow attribute exists and is exactly Visible; a missing
        /// overflow or any other value clips. The result decides whether the box is traced as a
        /// clip and whether a zero-sized box counts as empty.
        /// </summary>
        internal override bool ClipsContent()
        {
            EnumAttribute<SvgOverflow> overflow = GetAttribute(SvgAttributeType.Overflow) as EnumAttribute<SvgOverflow>;
            if (overflow != null && overflow.Value == SvgOverflow.Visible)
                return false;

            return true;
        }

        // https://www.w3.org/TR/SVG11/struct.html#ImageElementHrefAttribute
        public SvgReference Href
        {
            // When both are present, href wins; xlink:href is read only when href is absent or is
            // not a reference attribute.
            get =>
                (GetAttribute(SvgAttributeType.Href) is ReferenceAttribute href
                    ? href
                    : GetAttribute(SvgAttributeType.XLinkHref) as ReferenceAttribute)?.Value;
            set
            {
                // Both attributes are removed, so the getter returns null afterwards rather than
                // falling back to the other one.
                if (value == null)
                {
                    RemoveAttribute(SvgAttributeType.Href);
                    RemoveAttribute(SvgAttributeType.XLinkHref);
                }
                else
                {
                    // Writes go to an existing xlink:href so that it is not left holding a stale
                    // value next to a new href, and an existing href is updated as well. Only when
                    // there is no xlink:href is a plain href created.
                    if (GetAttribute(SvgAttributeType.XLinkHref) is ReferenceAttribute xLinkref)
                    {
                        xLinkref.Value = value;
                        if (GetAttribute(SvgAttributeType.Href) is ReferenceAttribute hrefAttr)
                            hrefAttr.Value = value;
                    }
                    else
                        ((ReferenceAttribute)GetOrAddAttribute(SvgAttributeType.Href)).Value = value;
                }

                InvalidateGraphics();
            }
        }

        /// <summary>
        /// Same pattern as the other properties: null removes the attribute so the internal getter
        /// falls back to its default, and every write, including removal, calls InvalidateGraphics.
        /// </summary>
        public SvgPreserveAspectRatio? PreserveAspectRatio
        {
            get => (GetAttribute(SvgAttributeType.PreserveAspectRatio) as PreserveAspectRatioAttribute)?.Value;
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.PreserveAspectRatio);
                else
                    ((PreserveAspectRatioAttribute)GetOrAddAttribute(SvgAttributeType.PreserveAspectRatio)).Value = value.Value;

                InvalidateGraphics();
            }
        }

        /// <summary>
        /// Missing attribute yields SvgPreserveAspectRatio.Default, so callers always get a value
        /// to test Align and MeetOrSlice on.
        /// </summary>
        internal SvgPreserveAspectRatio GetPreserveAspectRatio()
        {
            return GetAttribute(SvgAttributeType.PreserveAspectRatio) is PreserveAspectRatioAttribute svgPreserveAspectRatio
                ? svgPreserveAspectRatio.Value
                : SvgPreserveAspectRatio.Default;
        }

        public SvgLength? X
        {
            get => (GetAttribute(SvgAttributeType.X) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.X);
                else
                    ((LengthAttribute)GetOrAddAttribute(SvgAttributeType.X)).Value = value.Value;

                InvalidateGraphics();
            }
        }

        /// <summary>
        /// A missing x means zero, so the image box starts at the user-space origin horizontally.
        /// </summary>
        internal SvgLength GetX()
        {
            return GetAttribute(SvgAttributeType.X) is LengthAttribute x ? x.Value : SvgLength.Zero;
        }

        public SvgLength? Y
        {
            get => (GetAttribute(SvgAttributeType.Y) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.Y);
                else
                    ((LengthAttribute)GetOrAddAttribute(SvgAttributeType.Y)).Value = value.Value;

                InvalidateGraphics();
            }
        }

        internal SvgLength GetY()
        {
            return GetAttribute(SvgAttributeType.Y) is LengthAttribute y ? y.Value : SvgLength.Zero;
        }

        public SvgLength? Width
        {
            get => (GetAttribute(SvgAttributeType.Width) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.Width);
                else
                    ((LengthAttribute)GetOrAddAttribute(SvgAttributeType.Width)).Value = value.Value;

                InvalidateGraphics();
            }
        }

        /// <summary>
        /// A missing width yields Auto, which ResolveWidth turns into the intrinsic source width
        /// instead of a length.
        /// </summary>
        internal SvgLength GetWidth()
        {
            return GetAttribute(SvgAttributeType.Width) is LengthAttribute width ? width.Value : SvgLength.Auto;
        }

        public SvgLength? Height
        {
            get => (GetAttribute(SvgAttributeType.Height) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.Height);
                else
                    ((LengthAttribute)GetOrAddAttribute(SvgAttributeType.Height)).Value = value.Value;

                InvalidateGraphics();
            }
        }

        internal SvgLength GetHeight()
        {
            return GetAttribute(SvgAttributeType.Height) is LengthAttribute height ? height.Value : SvgLength.Auto;
        }

        public SvgLength? MinWidth
        {
            get => (GetAttribute(SvgAttributeType.MinWidth) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.MinWidth);
                else
                    ((LengthAttribute)GetOrAddAttribute(SvgAttributeType.MinWidth)).Value = value.Value;

                InvalidateGraphics();
            }
        }

        /// <summary>
        /// Defaults to zero, and ResolveWidth always applies the minimum, so a missing min-width
        /// clamps only negative widths.
        /// </summary>
        internal SvgLength GetMinWidth()
        {
            return GetAttribute(SvgAttributeType.MinWidth) is LengthAttribute minWidth ? minWidth.Value : SvgLength.Zero;
        }

        public SvgLength? MaxWidth
        {
            get => (GetAttribute(SvgAttributeType.MaxWidth) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.MaxWidth);
                else
                    ((LengthAttribute)GetOrAddAttribute(SvgAttributeType.MaxWidth)).Value = value.Value;

                InvalidateGraphics();
            }
        }
        
        /// <summary>
        /// Defaults to Auto, which ResolveWidth treats as no upper limit and skips.
        /// </summary>
        internal SvgLength GetMaxWidth()
        {
            return GetAttribute(SvgAttributeType.MaxWidth) is LengthAttribute maxWidth ? maxWidth.Value : SvgLength.Auto;
        }

        public SvgLength? MinHeight
        {
            get => (GetAttribute(SvgAttributeType.MinHeight) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.MinHeight);
                else
                    ((LengthAttribute)GetOrAddAttribute(SvgAttributeType.MinHeight)).Value = value.Value;

                InvalidateGraphics();
            }
        }

        /// <summary>
        /// Minimum and maximum height follow the same defaults as width: zero for the minimum, Auto
        /// (no limit) for the maximum.
        /// </summary>
        internal SvgLength GetMinHeight()
        {
            return GetAttribute(SvgAttributeType.MinHeight) is LengthAttribute minHeight ? minHeight.Value : SvgLength.Zero;
        }

        public SvgLength? MaxHeight
        {
            get => (GetAttribute(SvgAttributeType.MaxHeight) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                    RemoveAttribute(SvgAttributeType.MaxHeight);
                else
                    ((LengthAttribute)GetOrAddAttribute(SvgAttributeType.MaxHeight)).Value = value.Value;

                InvalidateGraphics();
            }
        }

        internal SvgLength GetMaxHeight()
        {
            return GetAttribute(SvgAttributeType.MaxHeight) is LengthAttribute maxHeight ? maxHeight.Value : SvgLength.Auto;
        }

        internal override void ResetLayout(HitTestContext context)
        {
        }

        /// <summary>
        /// Early returns come before Save, so every Save here is matched by the Restore at the end;
        /// only bitmap and SVG references are handled.
        /// </summary>
        internal override void RenderImage(RenderContext context, bool checkVisibility)
        {
            SvgReference href = Href;

            if (href == null)
                return;

            SvgReferenceType referenceType = href.ReferenceType;

            if (referenceType != SvgReferenceType.Bitmap && referenceType != SvgReferenceType.Svg)
                return;

            context.Save();

            PrepareTransform(context);
            PrepareClip(context);

            if (checkVisibility)
                context.PopLayerIfHidden();

            // -1 marks an unknown intrinsic size; it is passed as the fallback to
            // ResolveWidth/ResolveHeight, so it is what they return when the size attribute is
            // Auto.
            float srcWidth = -1f;
            float srcHeight = -1f;
            bool isIntrinsicSizeExists = false;

            if (referenceType == SvgReferenceType.Bitmap)
            {
                GcBitmap bmp = href.Bitmap;
                srcWidth = bmp.Width;
                srcHeight = bmp.Height;
                isIntrinsicSizeExists = true;
            }
            else
            {
                // SizeF.IsEmpty is true only when both dimensions are zero, so a size with just
                // one zero dimension still counts as an intrinsic size.
                SizeF size = href.Svg.GetIntrinsicSize(SvgLengthUnits.Pixels);

                if (!size.IsEmpty)
                {
                    srcWidth = size.Width;
                    srcHeight = size.Height;
                    isIntrinsicSizeExists = true;
                }
            }

            float width = ResolveWidth(context, srcWidth);
            float height = ResolveHeight(context, srcHeight);
            float x = GetX().ToReal(context, LengthAxis.Horizontal);
            float y = GetY().ToReal(context, LengthAxis.Vertical);
            RectangleF rect = new RectangleF(x, y, width, height);

            // The box is traced before aspect-ratio fitting, so any clip follows the element's
            // viewport rectangle, not the fitted image.
            if (context.IsTranceRender)
            {
                ApplyClipRenderingAntiAlias(context);

                if (ClipsContent())
                    context.TraceRect(rect);

                ApplyImageRendering(context);
            }

            SvgPreserveAspectRatio par = GetPreserveAspectRatio();

            // Fitting needs the source size for its scale factors, so it runs only when an
            // intrinsic size exists; with align None the image stretches to the whole box.
            if (par.Align != SvgPreserveAspectRatioAlign.None && isIntrinsicSizeExists)
                rect = ApplyAspectRatio(rect, par, srcWidth, srcHeight);

            // For bitmaps only the fitted rectangle is added as a clipped shape; a nested SVG
            // draws itself into the context at the fitted rectangle.
            if (referenceType == SvgReferenceType.Bitmap)
                context.AddClippedRect(new GraphicsPath(new IFigure[] {new RectangularFigure(rect)}));
            else
                href.Svg.DrawPicture(context, rect);

            context.Restore();
        }

        /// <summary>
        /// Paints the image to the context's graphics. Mark and Unmark bracket the work, and the
        /// visibility, href and type checks return before the Mark, so the pair always matches.
        /// </summary>
        internal override void PaintImage(PaintContext context)
        {
            if (IsVisible() == false)
                return;

            SvgReference href = Href;

            if (href == null)
                return;

            SvgReferenceType referenceType = href.ReferenceType;

            if (referenceType != SvgReferenceType.Bitmap && referenceType != SvgReferenceType.Svg)
                return;

            context.MarkGraphicsElement(this);

            PrepareTransform(context);
            PrepareClip(context);

            GcGraphics g = context.Graphics;
            RenderContext mask = null;
            float maskOpacity = 0f;
            bool isMasked = false;
            bool isIntrinsicSizeExists = false;
            bool isEmpty = false;
            bool clipsContent = ClipsContent();

            float srcWidth = -1f;
            float srcHeight = -1f;

            if (referenceType == SvgReferenceType.Bitmap)
            {
                // Bitmaps take their opacity from CalculateMask: a value below 0.0001 makes the
                // image empty, and a value above 1 is clamped, e.g. 1.5 becomes 1, before it is
                // passed to DrawImage.
                maskOpacity = CalculateMask();
                if (maskOpacity < 0.0001f)
                    isEmpty = true;
                else if (1 < maskOpacity)
                    maskOpacity = 1f;

                GcBitmap bmp = href.Bitmap;
                srcWidth = bmp.Width;
                srcHeight = bmp.Height;
                isIntrinsicSizeExists = true;
            }
            else
            {
                SizeF size = href.Svg.GetIntrinsicSize(SvgLengthUnits.Pixels);

                if (!size.IsEmpty)
                {
                    srcWidth = size.Width;
                    srcHeight = size.Height;
                    isIntrinsicSizeExists = true;
                }
            }

            if (!isEmpty)
            {
                SvgPreserveAspectRatio par = GetPreserveAspectRatio();

                float width = ResolveWidth(context, srcWidth);
                float height = ResolveHeight(context, srcHeight);

                // A near-zero box is skipped only when content is clipped, stretched (align None)
                // or lacks an intrinsic size. Otherwise fitting can still give a visible image: a
                // source of 100x50 with a 0x20 box has scaleX 0 and scaleY 0.4, slice takes 0.4,
                // and the result is 40x20, shifted left by 20 when the x alignment splits the
                // leftover.
                if (width < 0.0001f || height < 0.0001f)
                {
                    if (clipsContent || par.Align == SvgPreserveAspectRatioAlign.None || !isIntrinsicSizeExists)
                        isEmpty = true;
                }

                if (!isEmpty)
                {
                    // Bitmaps already have their opacity from CalculateMask, so they skip
                    // TryPushMask and keep isMasked false. For SVG content, TryPushMask decides
                    // whether drawing happens at all and supplies the mask, its opacity and
                    // whether a layer is needed.
                    if (referenceType == SvgReferenceType.Bitmap || TryPushMask(context, out isMasked, out mask, out maskOpacity))
                    {
                        // The transparency layer covers the mask's bounding box and is popped
                        // last, after every other setting has been disposed.
                        if (isMasked)
                            g.PushTransparencyLayer(mask.BBox, maskOpacity);

                        IDisposable clipAntiAliasDisposable = ApplyClipRenderingAntiAlias(context);
                        float x = GetX().ToReal(context, LengthAxis.Horizontal);
                        float y = GetY().ToReal(context, LengthAxis.Vertical);
                        RectangleF rect = new RectangleF(x, y, width, height);

                        // The trace is taken on the unfitted box, like in RenderImage, and its
                        // disposable is held until drawing is done.
                        IDisposable traceDisposable = null;
                        if (clipsContent)
                            traceDisposable = context.TraceRect(rect);

                        IDisposable imageRenderingDisposable = ApplyImageRendering(context);

                        // Fitting replaces rect, so the draw calls below stretch the image into an
                        // already aspect-corrected rectangle.
                        if (par.Align != SvgPreserveAspectRatioAlign.None && isIntrinsicSizeExists)
                            rect = ApplyAspectRatio(rect, par, srcWidth, srcHeight);


                        if (referenceType == SvgReferenceType.Bitmap)
                        {
                            if (g is GcBitmapGraphics bmpDrawing)
                            {
                                var renderer = bmpDrawing.Renderer;

                                if (renderer != null)
                                {
                                    // The renderer's interpolation mode is saved and restored
                                    // after drawing, so the image-rendering setting affects only
                                    // this image. Auto maps to linear, quality to cubic and speed
                                    // to nearest neighbour; any other value keeps the current
                                    // mode.
                                    var oldInterpolate = renderer.InterpolationMode;
                                    switch (GetImageRendering())
                                    {
                                        case SvgImageRendering.Auto:
                                            renderer.InterpolationMode = InterpolationMode.Linear;
                                            break;
                                        case SvgImageRendering.OptimizeQuality:
                                            renderer.InterpolationMode = InterpolationMode.Cubic;
                                            break;
                                        case SvgImageRendering.OptimizeSpeed:
                                            renderer.InterpolationMode = InterpolationMode.NearestNeighbor;
                                            break;
                                        default:
                                            break;
                                    }

                                    // StretchImage fills the fitted rectangle exactly, because
                                    // aspect handling has already been done by ApplyAspectRatio.
                                    bmpDrawing.DrawImage(href.Bitmap, rect, default, ImageAlign.StretchImage,
                                        maskOpacity);
                                    renderer.InterpolationMode = oldInterpolate;
                                }
                            }
                            else
                                g.DrawImage(href.Bitmap, rect, default, ImageAlign.StretchImage, maskOpacity);
                        }
                        else
                            href.Svg.DrawPicture(g, rect);

                        // Settings are undone in reverse order of creation: image rendering, then
                        // trace, then clip anti-aliasing, and finally the transparency layer
                        // pushed first.
                        if (imageRenderingDisposable != null)
                            imageRenderingDisposable.Dispose();

                        if (traceDisposable != null)
                            traceDisposable.Dispose();

                        if (clipAntiAliasDisposable != null)
                            clipAntiAliasDisposable.Dispose();

                        if (isMasked)
                            g.PopTransparencyLayer();
                    }
                }
            }

            context.Unmark();
        }


        /// <summary>
        /// With an Auto width the fallback is returned unchanged and no limits apply. Otherwise the
        /// maximum is applied first and the minimum second, so the minimum wins when they conflict:
        /// width 300, max 200 and min 250 give 200, then 250.
        /// </summary>
        internal float ResolveWidth(LayoutContext context, float parentWidth)
        {
            float ret = parentWidth;
            SvgLength widthLength = GetWidth();
                
            if(widthLength.Units != SvgLengthUnits.Auto)
            {
                ret = widthLength.ToReal(context, LengthAxis.Horizontal);

                SvgLength max = GetMaxWidth();
                if (max.Units != SvgLengthUnits.Auto) {
                    float maxWidth = max.ToReal(context, LengthAxis.Horizontal);
                    if (ret > maxWidth)
                        ret = maxWidth;
                }

                float minWidth = GetMinWidth().ToReal(context, LengthAxis.Horizontal);

                if (ret < minWidth)
                    ret = minWidth;
            }

            return ret;
        }


        /// <summary>
        /// Mirrors ResolveWidth on the vertical axis: Auto returns the fallback, otherwise the
        /// maximum applies first and the minimum last, so the minimum wins when they conflict.
        /// </summary>
        internal float ResolveHeight(LayoutContext context, float parentHeight)
        {
            float ret = parentHeight;
            var heightLength = GetHeight();

            if(heightLength.Units != SvgLengthUnits.Auto)
            {
                ret = heightLength.ToReal(context, LengthAxis.Vertical);

                SvgLength max = GetMaxHeight();
                if (max.Units != SvgLengthUnits.Auto)
                {
                    float maxHeight = max.ToReal(context, LengthAxis.Vertical);
                    if (ret > maxHeight)
                        ret = maxHeight;
                }

                float minHeight = GetMinHeight().ToReal(context, LengthAxis.Vertical);
                if (ret < minHeight)
                    ret = minHeight;
            }

            return ret;
        }

        /// <summary>
        /// Scales the source size into the box and places it by alignment. For a 200x100 box at 0,0
        /// and a 50x50 source: scaleX is 4 and scaleY is 2; meet uses 2 for a 100x100 image, and
        /// splitting the x leftover gives x = 50; slice uses 4 for 200x200, and splitting the y
        /// leftover gives y = -50.
        /// </summary>
        internal RectangleF ApplyAspectRatio(RectangleF r, SvgPreserveAspectRatio par, float srcWidth,
            float srcHeight)
        {
            float x = r.X;
            float y = r.Y;
            float widthDest = r.Width;
            float heightDest = r.Height;
            float scaleX = widthDest / srcWidth;
            float scaleY = heightDest / srcHeight;

            // Meet keeps the smaller scale so the whole image fits inside the box; the other
            // branch keeps the larger one so the image covers the box and may overflow it.
            if (par.MeetOrSlice == SvgPreserveAspectRatioMeetOrSlice.Meet)
            {
                if (scaleX > scaleY)
                    scaleX = scaleY;
                else
                    scaleY = scaleX;
            }
            else
            {
                if (scaleX > scaleY)
                    scaleY = scaleX;
                else
                    scaleX = scaleY;
            }

            // When AlignX() holds, half of the leftover width is added; when AlignXMax() holds,
            // all of it is added; otherwise x stays at the box's left edge. The leftover is
            // negative under slice, which moves the image left.
            if (par.AlignX())
            {
                x += (widthDest - srcWidth * scaleX) * .5f;
            }
            else if (par.AlignXMax())
            {
                x += widthDest - srcWidth * scaleX;
            }

            // The vertical placement follows the same rule with AlignY() and AlignYMax(), using
            // the leftover height.
            if (par.AlignY())
            {
                y += (heightDest - srcHeight * scaleY) * .5f;
            }
            else if (par.AlignYMax())
            {
                y += heightDest - srcHeight * scaleY;
            }

            return new RectangleF(x, y,
                srcWidth * scaleX, srcHeight * scaleY);
        }
    }
}
