/*
 * Models an svg element: nullable properties read and write its position, size, min/max size,
 * viewBox and preserveAspectRatio attributes in the shared attribute store. It also writes the
 * element back to XML and sets up the viewport before its first valid child is measured or
 * painted. Render and Paint both call UpdateCurrentViewport first. That method takes the viewport
 * size from an enclosing use element or from this element's own width and height, then maps the
 * viewBox onto that size through the current viewport matrix. The _duringMeasure and _duringDraw
 * flags make a nested Render or Paint of the same element throw instead of recursing. When the
 * element is outermost, WriteTo expects the namespace prefix set to have been filled by
 * CreateGraphicsAttributeFactories and not yet cleared by ClearNamespacePrefixes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// Represents the <c>svg</c> element.
    /// </summary>
    public class SvgSvgElement : SvgGraphicsElement
    {
        /// <summary>
        /// Namespace prefixes gathered by CreateGraphicsAttributeFactories; ClearNamespacePrefixes
        /// sets this to null, and WriteTo reads it only when the element is outermost.
        /// </summary>
        private HashSet<string> _usedNamespacePrefix;
        /// <summary>
        /// Selects several rules: only the outermost element writes namespace declarations, defers
        /// overflow clipping to the base class and skips use-element sizing and min/max clamping.
        /// </summary>
        private bool _outermost;
        /// <summary>
        /// Set only while children are being painted, so a Paint call that reaches this element
        /// again throws.
        /// </summary>
        private bool _duringDraw;
        /// <summary>
        /// Set only while children are being measured, so a Render call that reaches this element
        /// again throws.
        /// </summary>
        private bool _duringMeasure;

        #region object model

        /// <summary>
        /// Initializes a new instance of the <see cref="SvgSvgElement"/> class.
        /// </summary>
        public SvgSvgElement()
            : base(SvgElementType.Svg)
        {
        }

        /// <summary>
        /// Represents the name of the <c>svg</c> element.
        /// </summary>
        public const string SvgName = "svg";

        /// <summary>
        /// Gets the name of the element.
        /// </summary>
        public override string ElementName => SvgName;

        /// <summary>
        /// Gets or sets a <see cref="SvgLength"/> that defines the X coordinate.
        /// </summary>
        public SvgLength? X
        {
            // Yields null when the attribute is absent or is not a length attribute.
            get => (GetAttribute(SvgAttributeType.X) as LengthAttribute)?.Value;
            set
            {
                // Assigning null removes the attribute instead of storing an empty value, so the
                // getter returns null again.
                if (value == null)
                {
                    ResetAttribute(SvgAttributeType.X);
                }
                else
                {
                    ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.X)).Value = value.Value;
                }
                // Raised after both a reset and an assignment, so listeners see removals too.
                OnValueChanged();
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="SvgLength"/> that defines the Y coordinate.
        /// </summary>
        public SvgLength? Y
        {
            get => (GetAttribute(SvgAttributeType.Y) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                {
                    ResetAttribute(SvgAttributeType.Y);
                }
                else
                {
                    ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.Y)).Value = value.Value;
                }
                OnValueChanged();
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="SvgLength"/> that defines the width.
        /// </summary>
        public SvgLength? Width
        {
            get => (GetAttribute(SvgAttributeType.Width) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                {
                    ResetAttribute(SvgAttributeType.Width);
                }
                else
                {
                    ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.Width)).Value = value.Value;
                }
                OnValueChanged();
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="SvgLength"/> that defines the height.
        /// </summary>
        public SvgLength? Height
        {
            get => (GetAttribute(SvgAttributeType.Height) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                {
                    ResetAttribute(SvgAttributeType.Height);
                }
                else
                {
                    ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.Height)).Value = value.Value;
                }
                OnValueChanged();
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="GrapeCity.Documents.Svg.SvgPreserveAspectRatio"/> that defines the ratio.
        /// </summary>
        public SvgPreserveAspectRatio? PreserveAspectRatio
        {
            get => (GetAttribute(SvgAttributeType.PreserveAspectRatio) as PreserveAspectRatioAttribute)?.Value;
            set
            {
                if (value == null)
                {
                    ResetAttribute(SvgAttributeType.PreserveAspectRatio);
                }
                else
                {
                    ((PreserveAspectRatioAttribute)GetOrCreateAttribute(SvgAttributeType.PreserveAspectRatio)).Value = value.Value;
                }
                OnValueChanged();
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="GrapeCity.Documents.Svg.SvgViewBox"/>  that defines the view-box.
        /// </summary>
        public SvgViewBox? ViewBox
        {
            get => (GetAttribute(SvgAttributeType.ViewBox) as ViewBoxAttribute)?.Value;
            set
            {
                if (value == null)
                {
                    ResetAttribute(SvgAttributeType.ViewBox);
                }
                else
                {
                    ((ViewBoxAttribute)GetOrCreateAttribute(SvgAttributeType.ViewBox)).Value = value.Value;
                }
                OnValueChanged();
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="SvgLength"/> that defines the minimal width.
        /// </summary>
        public SvgLength? MinWidth
        {
            get => (GetAttribute(SvgAttributeType.MinWidth) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                {
                    ResetAttribute(SvgAttributeType.MinWidth);
                }
                else
                {
                    ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.MinWidth)).Value = value.Value;
                }
                OnValueChanged();
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="SvgLength"/> that defines the maximum width.
        /// </summary>
        public SvgLength? MaxWidth
        {
            get => (GetAttribute(SvgAttributeType.MaxWidth) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                {
                    ResetAttribute(SvgAttributeType.MaxWidth);
                }
                else
                {
                    ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.MaxWidth)).Value = value.Value;
                }
                OnValueChanged();
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="SvgLength"/> that defines the minimal height.
        /// </summary>
        public SvgLength? MinHeight
        {
            get => (GetAttribute(SvgAttributeType.MinHeight) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                {
                    ResetAttribute(SvgAttributeType.MinHeight);
                }
                else
                {
                    ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.MinHeight)).Value = value.Value;
                }
                OnValueChanged();
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="SvgLength"/> that defines the maximum height.
        /// </summary>
        public SvgLength? MaxHeight
        {
            get => (GetAttribute(SvgAttributeType.MaxHeight) as LengthAttribute)?.Value;
            set
            {
                if (value == null)
                {
                    ResetAttribute(SvgAttributeType.MaxHeight);
                }
                else
                {
                    ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.MaxHeight)).Value = value.Value;
                }
                OnValueChanged();
            }
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether this is the outermost <c>svg</c> element of the document.
        /// </summary>
        public bool Outermost
        {
            get => _outermost;
            internal set => _outermost = value;
        }

        /// <summary>
        /// Writes the start tag, then this element's attributes, then namespace declarations, then
        /// children; attributes and declarations must precede child content because XmlWriter
        /// cannot add attributes once content has started.
        /// </summary>
        internal override void WriteTo(XmlWriter w)
        {
            w.WriteStartElement(SvgName, "http://www.w3.org/2000/svg");

            WriteAttributes(w);

            if (_outermost)
            {
                var nsPrefixes = _usedNamespacePrefix;
                if (nsPrefixes.Count > 0)
                {
                    var document = this.Document;
                    foreach (string prefix in nsPrefixes)
                    {
                        // Each prefix becomes an xmlns:prefix declaration whose URI the owning
                        // document resolves from the prefix.
                        w.WriteAttributeString("xmlns", prefix, null, document.GetNamespaceByPrefix(prefix));
                    }
                }
            }

            WriteChildElements(w);

            w.WriteEndElement();
        }

        /// <summary>
        /// Although it shares its name with the static factory builder of the base class, this
        /// instance method builds no factories: it collects the used namespace prefixes into a new
        /// set and stores that set for WriteTo.
        /// </summary>
        internal new void CreateGraphicsAttributeFactories()
        {
            var attrs = new HashSet<string>();
            CollectNSPrefixesOfUsedAttributes(attrs);
            _usedNamespacePrefix = attrs;
        }

        internal void ClearNamespacePrefixes()
        {
            _usedNamespacePrefix = null;
        }

        /// <summary>
        /// Built once and shared by every instance; ReadAttributes and ResetAttributes use it to
        /// map attribute names to constructors.
        /// </summary>
        private static readonly Dictionary<string, Func<SvgAttribute>> _attributeFactories = CreateAttributeFactories();

        /// <summary>
        /// Starts from the graphics element factories and adds the ten svg-specific geometry
        /// attributes.
        /// </summary>
        internal static Dictionary<string, Func<SvgAttribute>> CreateAttributeFactories()
        {
            var dic = SvgGraphicsElement.CreateGraphicsAttributeFactories();

            Add(dic, SvgAttributeType.X);
            Add(dic, SvgAttributeType.Y);
            Add(dic, SvgAttributeType.Width);
            Add(dic, SvgAttributeType.Height);
            Add(dic, SvgAttributeType.PreserveAspectRatio);
            Add(dic, SvgAttributeType.ViewBox);
            Add(dic, SvgAttributeType.MinWidth);
            Add(dic, SvgAttributeType.MaxWidth);
            Add(dic, SvgAttributeType.MinHeight);
            Add(dic, SvgAttributeType.MaxHeight);

            return dic;
        }

        /// <summary>
        /// Nested svg elements clip unless overflow is explicitly visible, so an absent or non-enum
        /// overflow attribute still means clipping; the outermost element keeps the base rule.
        /// </summary>
        internal override bool ClipsOverflow()
        {
            if (_outermost)
            {
                return base.ClipsOverflow();
            }

            var overflowAttr = GetAttribute(SvgAttributeType.Overflow) as EnumAttribute<SvgOverflow>;
            if (overflowAttr != null && overflowAttr.Value == SvgOverflow.Visible)
            {
                return false;
            }

            return true;
        }

        internal override void ReadAttributes(XmlReader r, GcSvgDocument doc)
        {
            this.ReadAttributes(r, doc, _attributeFactories);
        }

        internal override void ResetAttributes()
        {
            this.ResetAttributes(_attributeFactories);
        }

        internal override SvgElement Clone()
        {
            return this.CloneCore(new SvgSvgElement());
        }

        /// <summary>
        /// An absent x attribute means zero, so the viewport is not shifted horizontally.
        /// </summary>
        internal SvgLength GetX()
        {
            var svgLengthAttr = GetAttribute(SvgAttributeType.X) as LengthAttribute;
            if (svgLengthAttr != null)
            {
                return svgLengthAttr.Value;
            }
            return SvgLength.Zero;
        }

        /// <summary>
        /// An absent y attribute means zero, so the viewport is not shifted vertically.
        /// </summary>
        internal SvgLength GetY()
        {
            var svgLengthAttr = GetAttribute(SvgAttributeType.Y) as LengthAttribute;
            if (svgLengthAttr != null)
            {
                return svgLengthAttr.Value;
            }
            return SvgLength.Zero;
        }


        /// <summary>
        /// Both an absent width and a width of auto resolve to 100%, so the width fills the context
        /// it is converted against.
        /// </summary>
        internal SvgLength GetEffectiveWidth()
        {
            var svgLengthAttr = GetAttribute(SvgAttributeType.Width) as LengthAttribute;
            if (svgLengthAttr != null)
            {
                if (svgLengthAttr.Value.Units != SvgLengthUnits.Auto)
                {
                    return svgLengthAttr.Value;
                }
            }
            return SvgLength.Percent100;
        }

        /// <summary>
        /// Both an absent height and a height of auto resolve to 100%, matching the width rule.
        /// </summary>
        internal SvgLength GetEffectiveHeight()
        {
            var svgLengthAttr = GetAttribute(SvgAttributeType.Height) as LengthAttribute;
            if (svgLengthAttr != null)
            {
                if (svgLengthAttr.Value.Units != SvgLengthUnits.Auto)
                {
                    return svgLengthAttr.Value;
                }
            }
            return SvgLength.Percent100;
        }

        /// <summary>
        /// Falls back to the default ratio when the attribute is missing, so UpdateCurrentViewport
        /// always has an alignment to test.
        /// </summary>
        internal SvgPreserveAspectRatio GetPreserveAspectRatio()
        {
            var attr = GetAttribute(SvgAttributeType.PreserveAspectRatio) as PreserveAspectRatioAttribute;
            if (attr != null)
            {
                return attr.Value;
            }
            return SvgPreserveAspectRatio.Default;
        }

        /// <summary>
        /// A missing minimum width means zero, which never raises a non-negative width.
        /// </summary>
        internal SvgLength GetMinWidth()
        {
            var svgLengthAttr = GetAttribute(SvgAttributeType.MinWidth) as LengthAttribute;
            if (svgLengthAttr != null)
            {
                return svgLengthAttr.Value;
            }
            return SvgLength.Zero;
        }

        /// <summary>
        /// A missing maximum width returns Auto, which UpdateCurrentViewport treats as no upper
        /// limit.
        /// </summary>
        internal SvgLength GetMaxWidth()
        {
            var svgLengthAttr = GetAttribute(SvgAttributeType.MaxWidth) as LengthAttribute;
            if (svgLengthAttr != null)
            {
                return svgLengthAttr.Value;
            }
            return SvgLength.Auto;
        }

        /// <summary>
        /// A missing minimum height means zero, which never raises a non-negative height.
        /// </summary>
        internal SvgLength GetMinHeight()
        {
            var svgLengthAttr = GetAttribute(SvgAttributeType.MinHeight) as LengthAttribute;
            if (svgLengthAttr != null)
            {
                return svgLengthAttr.Value;
            }
            return SvgLength.Zero;
        }

        /// <summary>
        /// A missing maximum height returns Auto, which UpdateCurrentViewport treats as no upper
        /// limit.
        /// </summary>
        internal SvgLength GetMaxHeight()
        {
            var svgLengthAttr = GetAttribute(SvgAttributeType.MaxHeight) as LengthAttribute;
            if (svgLengthAttr != null)
            {
                return svgLengthAttr.Value;
            }
            return SvgLength.Auto;
        }

        internal override void HitTest(HitTestContext context)
        {
        }

        /// <summary>
        /// Measure pass: the viewport is established before attribute state and clipping are
        /// processed, because both depend on the current viewport size.
        /// </summary>
        internal override void Render(RenderContext g, bool beginGroup)
        {
            if (_duringMeasure)
                throw SvgException.InvalidOperation(this);

            // EndMeasure at the end of the method closes this measure scope.
            g.BeginMeasure();

            UpdateCurrentViewport(g);

            if (beginGroup)
            {
                g.BeginGroup();
            }

            if (g.ProcessAttributes)
            {
                InvalidateAttrState(g);

                if (ClipsOverflow())
                {
                    // The clip rectangle covers the whole new viewport, from the origin to the
                    // current viewport width and height.
                    g.CachePattern(RectangleF.FromLTRB(0, 0, g.CurrentViewportWidth, g.CurrentViewportHeight));
                }
                ForceReadSelfState(g);
            }

            // The flag covers only the child pass, and the finally block clears it even if a child
            // throws.
            _duringMeasure = true;
            try
            {
                this.RenderFirstValidChild(g);
            }
            finally
            {
                _duringMeasure = false;
            }

            g.EndMeasure();
        }

        /// <summary>
        /// Paint pass: it mirrors Render, but it keeps the scoped objects it acquires and releases
        /// them after the children are painted.
        /// </summary>
        internal override void Paint(PaintContext g)
        {
            if (_duringDraw)
                throw SvgException.InvalidOperation(this);

            g.BeginDraw(this);

            UpdateCurrentViewport(g);

            // When nothing needs drawing, EndDraw still runs to close the BeginDraw scope opened
            // above.
            if (!this.NeededToDraw(g, out var needsTransparencyLayer, out var bounds, out var transparency))
            {
                g.EndDraw();
                return;
            }

            var gcGraphics = g.Graphics;
            if (needsTransparencyLayer)
            {
                // The transparency layer is pushed before any state is set up, so it encloses
                // clipping and child painting.
                gcGraphics.PushTransparencyLayer(bounds.CurrentRectObjectBoundingBox, transparency);
            }

            var attrState = InvalidateAttrState(g);

            // Stays null when the element does not clip, and the null-conditional Dispose below
            // then does nothing.
            IDisposable surface = null;
            if (ClipsOverflow())
            {
                surface = g.CachePattern(RectangleF.FromLTRB(0, 0, g.CurrentViewportWidth, g.CurrentViewportHeight));
            }

            var svgState = ForceReadSelfState(g);

            _duringDraw = true;
            try
            {
                this.PaintFirstValidChild(g);
            }
            finally
            {
                _duringDraw = false;
            }

            // Releases the scopes in the reverse order of acquisition: own state, clip surface,
            // attribute state, then the transparency layer, then the draw scope.
            svgState?.Dispose();
            surface?.Dispose();
            attrState?.Dispose();

            if (needsTransparencyLayer)
            {
                gcGraphics.PopTransparencyLayer();
            }
            g.EndDraw();
        }

        /// <summary>
        /// Fixes the viewport size (contextWidth and contextHeight) and the viewport matrix for
        /// children. A use parent supplies sizes first, own attributes fill in the rest, and then
        /// the viewBox is fitted, or the viewport is only translated when there is no usable
        /// viewBox.
        /// </summary>
        void UpdateCurrentViewport(LayoutContext g)
        {
            float contextWidth = 0, contextHeight = 0;
            bool contextWidthDefined = false, contextHeightDefined = false;
            SvgViewBox? viewBox;

            // Only a nested svg whose direct parent is a use element takes its size from that use
            // element.
            if (!_outermost)
            {
                this.ReadOwnerState(g);

                var use = this.Parent as SvgUseElement;
                if (use != null)
                {
                    var uWidth = use.ResolveWidth();
                    // An auto use width leaves contextWidthDefined false, so this element's own
                    // width is used below.
                    if (uWidth.Units != SvgLengthUnits.Auto)
                    {
                        contextWidth = uWidth.ToUser(g, LengthAxis.Horizontal);

                        var uMaxWidth = use.ResolveMaxWidth();
                        if (uMaxWidth.Units != SvgLengthUnits.Auto)
                        {
                            var max = uMaxWidth.ToUser(g, LengthAxis.Horizontal);
                            if (contextWidth > max)
                                contextWidth = max;
                        }

                        // The minimum is applied after the maximum, so the minimum wins when they
                        // conflict: width 300, max 200 and min 250 give 300 → 200 → 250.
                        var uMinWidth = use.ResolveMinWidth().ToUser(g, LengthAxis.Horizontal);
                        if (contextWidth < uMinWidth)
                            contextWidth = uMinWidth;
                        contextWidthDefined = true;
                    }

                    var uHeight = use.ResolveHeight();
                    if (uHeight.Units != SvgLengthUnits.Auto)
                    {
                        contextHeight = uHeight.ToUser(g, LengthAxis.Vertical);

                        var uMaxHeight = use.ResolveMaxHeight();
                        if (uMaxHeight.Units != SvgLengthUnits.Auto)
                        {
                            var max = uMaxHeight.ToUser(g, LengthAxis.Vertical);
                            if (contextHeight > max)
                                contextHeight = max;
                        }

                        // As with width, the minimum is applied last and overrides the maximum.
                        var uMinHeight = use.ResolveMinHeight().ToUser(g, LengthAxis.Vertical);
                        if (contextHeight < uMinHeight)
                            contextHeight = uMinHeight;
                        contextHeightDefined = true;
                    }

                }
            }

            // Runs after ReadOwnerState and before this element's own lengths are converted to
            // user units.
            PopulateState(g);

            viewBox = (GetAttribute(SvgAttributeType.ViewBox) as ViewBoxAttribute)?.Value;

            // Nested elements clamp their own width between min and max; the outermost element
            // skips clamping and uses the viewBox width only when the converted width is negative.
            if (!contextWidthDefined)
            {
                contextWidth = GetEffectiveWidth().ToUser(g, LengthAxis.Horizontal);
                if (!_outermost)
                {
                    var maxWidth = GetMaxWidth();
                    if (maxWidth.Units != SvgLengthUnits.Auto)
                    {
                        var max = maxWidth.ToUser(g, LengthAxis.Horizontal);
                        if (contextWidth > max)
                            contextWidth = max;
                    }

                    var minWidth = GetMinWidth().ToUser(g, LengthAxis.Horizontal);
                    if (contextWidth < minWidth)
                        contextWidth = minWidth;
                }
                else if (contextWidth < 0 && viewBox != null)
                {
                    contextWidth = viewBox.Value.Width;
                }
            }
            // Same fallback and clamping as width, using the vertical axis.
            if (!contextHeightDefined)
            {
                contextHeight = GetEffectiveHeight().ToUser(g, LengthAxis.Vertical);
                if (!_outermost)
                {
                    var maxHeight = GetMaxHeight();
                    if (maxHeight.Units != SvgLengthUnits.Auto)
                    {
                        var max = maxHeight.ToUser(g, LengthAxis.Vertical);
                        if (contextHeight > max)
                            contextHeight = max;
                    }

                    var minHeight = GetMinHeight().ToUser(g, LengthAxis.Vertical);
                    if (contextHeight < minHeight)
                        contextHeight = minHeight;
                }
                else if (contextHeight < 0 && viewBox != null)
                {
                    contextHeight = viewBox.Value.Height;
                }
            }

            // x and y are converted before the viewBox changes the viewport size, so percentages
            // resolve against the incoming viewport.
            var translateX = this.GetX().ToUser(g, LengthAxis.Horizontal);
            var translateY = this.GetY().ToUser(g, LengthAxis.Vertical);

            if (viewBox != null)
            {
                var vb = viewBox.Value;
                var vbWidth = vb.Width;
                var vbHeight = vb.Height;
                // Children resolve their percentages against the viewBox size, not the context
                // size.
                g.UpdateCurrentViewport(vbWidth, vbHeight);

                // Sizes under 0.0001 skip scaling to avoid dividing by zero or near-zero; the code
                // then falls through to a plain translation.
                if (contextWidth >= 0.0001f && contextHeight >= 0.0001f
                    && vbWidth >= 0.0001f && vbHeight >= 0.0001f)
                {
                    var scaleX = contextWidth / vbWidth;
                    var scaleY = contextHeight / vbHeight;

                    var par = GetPreserveAspectRatio();
                    // Meet keeps the smaller scale and slice keeps the larger; with alignment
                    // none, both axes keep their own scales.
                    if (par.Align != SvgPreserveAspectRatioAlign.None)
                    {
                        var meet = par.MeetOrSlice == SvgPreserveAspectRatioMeetOrSlice.Meet;
                        if (meet)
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
                    }

                    // Moves the viewBox origin to the element's x/y. For viewBox min-x 10 with
                    // scale 2, the content shifts by −20.
                    var translateX2 = (translateX - vb.MinX * scaleX);
                    var translateY2 = (translateY - vb.MinY * scaleY);

                    if (par.IsXMid())
                    {
                        // With a 200×100 context, a 0 0 100 100 viewBox and meet, both scales
                        // become 1, so mid alignment adds (200 − 100) × 0.5 = 50.
                        translateX2 += (contextWidth - vbWidth * scaleX) * .5f;
                    }
                    else if (par.IsXMax())
                    {
                        translateX2 += (contextWidth - vbWidth * scaleX);
                    }

                    if (par.IsYMid())
                    {
                        translateY2 += (contextHeight - vbHeight * scaleY) * .5f;
                    }
                    else if (par.IsYMax())
                    {
                        // With slice, both scales become 2 in the same example, so max alignment
                        // adds 100 − 200 = −100, which pushes the overflow upward.
                        translateY2 += (contextHeight - vbHeight * scaleY);
                    }

                    // The translation is applied before the scale, so the offsets are in parent
                    // user units.
                    var m1 = g.CurrentViewportMatrix.Translate(translateX2, translateY2);
                    g.UpdateCurrentViewportMatrix(m1.Scale(scaleX, scaleY));

                    return;
                }

                if (translateX != 0 || translateY != 0)
                {
                    g.UpdateCurrentViewportMatrix(g.CurrentViewportMatrix.Translate(translateX, translateY));
                    return;
                }
            }
            else
            {
                // Without a viewBox, the viewport is the context size and user units are not
                // scaled.
                g.UpdateCurrentViewport(contextWidth, contextHeight);

                if (translateX != 0 || translateY != 0)
                {
                    g.UpdateCurrentViewportMatrix(g.CurrentViewportMatrix.Translate(translateX, translateY));
                }
            }

        }
    }
}
