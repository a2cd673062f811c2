using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Svg
{
    // The layout, drawing, measuring and hit-testing steps every element has; the element classes override
    // those they do otherwise (an svg sets up its viewport, a switch takes its first valid child, defs draw nothing).
    public abstract partial class SvgElement
    {
        /// <summary>Whether the element draws: graphics elements do (defs do not), paint servers, stops, titles and the like do not.</summary>
        internal virtual bool IsRenderable() => this is SvgGraphicsElement;

        /// <summary>Whether the element draws where it stands in the tree (a symbol draws only through a use element).</summary>
        internal virtual bool CanHaveRenderContent() => IsRenderable();

        /// <summary>Readies the element to be drawn: the copies its references show are brought up to date.</summary>
        internal virtual void PrepareRendering(PaintContext dc)
        {
            ResolveReference();
        }

        /// <summary>Whether the element clips what overflows its viewport (overflow hidden or scroll).</summary>
        internal virtual bool ClipsOverflow()
        {
            var overflow = GetAttribute(SvgAttributeType.Overflow) as EnumAttribute<SvgOverflow>;
            return overflow != null && (overflow.Value == SvgOverflow.Hidden || overflow.Value == SvgOverflow.Scroll);
        }

        /// <summary>Draws the element with its transform, presentation attributes, opacity and clip path (nothing when its display is none).</summary>
        internal virtual void Paint(PaintContext g)
        {
            if (!SvgRenderer.IsHidden(this))
                RenderWithTransparency(g);
        }

        /// <summary>
        /// Draws the element: its user space, presentation attributes, clip path and transparency layer are set up,
        /// then <see cref="FinishTransparentRendering"/> draws what it holds.
        /// </summary>
        internal virtual void RenderWithTransparency(PaintContext context)
        {
            context.Renderer.DrawElement(this, context);
        }

        /// <summary>Draws what the element holds (its children; a shape its outline) in the state set up for it.</summary>
        internal virtual void FinishTransparentRendering(PaintContext context)
        {
            PaintImage(context);
        }

        /// <summary>Draws what the element shows (the same step under the name the image element overrides).</summary>
        internal virtual void PaintImage(PaintContext context)
        {
            RenderIfVisible(context);
        }

        /// <summary>Draws the elements under this one (a switch draws only its first valid child).</summary>
        internal virtual void PaintFirstValidChild(PaintContext g)
        {
            foreach (var c in (GetChildElements() ?? Children).ToArray())
                c.Paint(g);
        }

        /// <summary>Takes the element's presentation attributes and font size into the context, for what it draws.</summary>
        internal void PaintStart(LayoutContext context)
        {
            PopulateState(context);
            if (context is PaintContext pc)
                pc.Style = pc.Renderer.Inherit(this, pc.Style);
        }

        /// <summary>Measures what the element draws into the context's bounds (as a group of its own with beginGroup).</summary>
        internal virtual void Render(RenderContext g, bool beginGroup)
        {
            if (!CanHaveRenderContent() || SvgRenderer.IsHidden(this))
                return;
            g.BeginMeasure();
            RenderWithEffects(g, beginGroup);
            g.EndMeasure();
        }

        /// <summary>
        /// Measures the element: its user space is set up (start begins its group), then <see cref="FinishRendering"/>
        /// measures what it holds.
        /// </summary>
        internal virtual void RenderWithEffects(RenderContext context, bool start)
        {
            context.Save();
            ApplyTransformation(context);
            if (start)
                context.Start();
            FinishRendering(context);
            context.Restore();
        }

        /// <summary>Measures what the element holds (its children; a shape its outline).</summary>
        internal virtual void FinishRendering(RenderContext context)
        {
            RenderImage(context, false);
        }

        /// <summary>Measures what the element shows (the same step under the name the image element overrides).</summary>
        internal virtual void RenderImage(RenderContext context, bool checkVisibility)
        {
            CollectTextRuns(context);
        }

        internal virtual void RenderFirstValidChild(RenderContext g)
        {
            foreach (var c in (GetChildElements() ?? Children).ToArray())
                c.Render(g, true);
        }

        /// <summary>Adds the elements under the context's point to its hits.</summary>
        internal virtual void HitTest(HitTestContext context)
        {
            if (!CanHaveRenderContent() || SvgRenderer.IsHidden(this))
                return;
            ResetLayout(context);
            ApplyHitTest(context);
        }

        /// <summary>Sets the layout the element is hit-tested in: the font size it inherits.</summary>
        internal virtual void ResetLayout(HitTestContext context)
        {
            ReadOwnerState(context);
        }

        /// <summary>Hit-tests the element in its user space.</summary>
        internal virtual void ApplyHitTest(HitTestContext context)
        {
            context.Save();
            ApplyTransformation(context);
            HitTestFirstValidChild(context);
            context.Restore();
        }

        internal virtual void HitTestFirstValidChild(HitTestContext context)
        {
            foreach (var c in (GetChildElements() ?? Children).ToArray())
                c.HitTest(context);
        }

        /// <summary>Whether the element clips what it shows to its box (the same as <see cref="ClipsOverflow"/>, which an image overrides).</summary>
        internal virtual bool ClipsContent() => ClipsOverflow();

        /// <summary>Whether the element clips to its viewport (the same as <see cref="ClipsOverflow"/>).</summary>
        internal bool ClipsToViewport() => ClipsOverflow();

        /// <summary>
        /// Clips to the clip path the element's clip-path property refers to (drawing: until the result is disposed;
        /// measuring: the bounds are clipped for the rest of the element). Null when there is none.
        /// </summary>
        internal IDisposable ApplyClipPath(LayoutContext context) => ApplyClip(context, "clip-path");

        /// <summary>
        /// A mask is taken as the clip of its shapes (what the mask covers is drawn, its luminance is not weighed).
        /// Null when the element has none.
        /// </summary>
        internal IDisposable ApplyMask(LayoutContext context) => ApplyClip(context, "mask");

        private IDisposable ApplyClip(LayoutContext context, string property)
        {
            var target = SvgRenderer.FindReference(this, SvgRenderer.Get(this, property));
            if (target == null)
                return null;
            if (context is PaintContext pc)
                return pc.Renderer.PushClipPath(target, pc);
            if (context is RenderContext rc)
            {
                var b = new SvgPathBounds();
                foreach (var c in target.Children)
                    if (c is SvgGeometryElement shape)
                        shape.BuildPathData(rc, false)?.AddTo(b);
                if (!b.IsEmpty)
                    rc.CachePattern(b.Bounds);
            }
            return null;
        }

        /// <summary>Whether the element is visible (its visibility, inherited, is not hidden or collapse).</summary>
        internal bool IsVisible()
        {
            for (var e = this; e != null; e = e.Parent)
            {
                var v = SvgRenderer.Get(e, "visibility");
                if (v != null && v != "inherit")
                    return v == "visible";
            }
            return true;
        }

        /// <summary>The element's image-rendering property, inherited.</summary>
        internal SvgImageRendering GetImageRendering()
        {
            for (var e = this; e != null; e = e.Parent)
            {
                var v = SvgRenderer.Get(e, "image-rendering");
                if (v != null && v != "inherit")
                    return Enum.TryParse(v.Replace("-", string.Empty), true, out SvgImageRendering r) ? r : SvgImageRendering.Auto;
            }
            return SvgImageRendering.Auto;
        }

        /// <summary>Takes the element's transform into the context (and, drawing, into the graphics).</summary>
        internal void PrepareTransform(LayoutContext context)
        {
            ApplyTransformation(context);
            if (context is PaintContext pc)
                pc.Graphics.Transform = pc.Transform;
        }

        /// <summary>Takes the element's clip path into the context, until the element's drawing ends (Unmark or Restore).</summary>
        internal void PrepareClip(LayoutContext context)
        {
            var clip = ApplyClipPath(context);
            if (clip != null && context is PaintContext pc)
                pc.Keep(clip);
        }

        /// <summary>
        /// With shape-rendering crispEdges, the graphics' user space is moved to whole device pixels (so clip edges
        /// fall on pixel edges) until the result is disposed; null otherwise.
        /// </summary>
        internal IDisposable ApplyClipRenderingAntiAlias(LayoutContext context)
        {
            if (!(context is PaintContext pc) || SvgRenderer.Get(this, "shape-rendering") != "crispEdges")
                return null;
            var g = pc.Graphics;
            var saved = g.Transform;
            var m = saved;
            m.M31 = (float)Math.Round(m.M31);
            m.M32 = (float)Math.Round(m.M32);
            g.Transform = m;
            return new Restore(() => g.Transform = saved);
        }

        /// <summary>The graphics' interpolation of images by the element's image-rendering, until the result is disposed.</summary>
        internal IDisposable ApplyImageRendering(LayoutContext context)
        {
            if (!(context is PaintContext pc))
                return null;
            var g = pc.Graphics;
            var saved = g.InterpolationMode;
            switch (GetImageRendering())
            {
                case SvgImageRendering.OptimizeSpeed:
                case SvgImageRendering.Pixelated:
                case SvgImageRendering.CrispEdges:
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    break;
                case SvgImageRendering.OptimizeQuality:
                    g.InterpolationMode = InterpolationMode.Cubic;
                    break;
            }
            return new Restore(() => g.InterpolationMode = saved);
        }

        /// <summary>The opacity a bitmap is drawn with: the element's opacity.</summary>
        internal float CalculateMask() => Math.Clamp(SvgRenderer.Num(SvgRenderer.Get(this, "opacity"), 1f), 0f, 1f);

        /// <summary>
        /// Whether the element is drawn (its opacity above 0); below 1 it is drawn in a layer of the bounds it measures
        /// (mask) with that opacity (maskOpacity).
        /// </summary>
        internal bool TryPushMask(PaintContext context, out bool isMasked, out RenderContext mask, out float maskOpacity)
        {
            maskOpacity = CalculateMask();
            mask = new RenderContext(context.ViewportWidth, context.ViewportHeight, context.Transform) { FontSize = context.FontSize };
            isMasked = maskOpacity < 1f;
            if (maskOpacity < 0.0001f)
                return false;
            if (isMasked)
                RenderImage(mask, false);
            return true;
        }

        private sealed class Restore : IDisposable
        {
            private Action _undo;

            public Restore(Action undo)
            {
                _undo = undo;
            }

            public void Dispose()
            {
                _undo?.Invoke();
                _undo = null;
            }
        }

        #region markers and patterns

        /// <summary>The graphics element the element is drawn for (a marker: the shape it marks).</summary>
        internal virtual SvgGraphicsElement Graphics { get; set; }

        /// <summary>Whether what overflows the element's viewport is clipped (the same as <see cref="ClipsOverflow"/>, which markers and patterns override).</summary>
        internal virtual bool IsOverflowClipped() => ClipsOverflow();

        /// <summary>Sets the style state the element is hit-tested in: the font sizes of its parents and its own.</summary>
        internal virtual void ApplyStyle(HitTestContext context)
        {
            ReadOwnerState(context);
            PopulateState(context);
        }

        /// <summary>Measures the content of an element drawn where it is used (a marker at a vertex).</summary>
        internal virtual void PaintContent(RenderContext context, bool forClipPath)
        {
            context.PushAttributes();
            PaintChildren(context);
            context.PopAttributes();
        }

        /// <summary>
        /// Draws the content of an element drawn where it is used (a marker at a vertex); the caller has pushed the
        /// state (PushAttributes), which this pops.
        /// </summary>
        internal virtual void RenderContent(PaintContext context)
        {
            context.CheckCancel(this);
            RenderChildren(context);
            context.PopAttributes();
        }

        internal IDisposable PushClip(LayoutContext context) => ApplyClipPath(context);

        internal IDisposable PushMask(LayoutContext context) => ApplyMask(context);

        internal void PaintChildren(RenderContext context) => RenderFirstValidChild(context);

        internal void RenderChildren(PaintContext context) => PaintFirstValidChild(context);

        /// <summary>The element's viewport begins at the current user space (a marker's at its vertex).</summary>
        internal void PushViewBox(LayoutContext context) => context.UpdateCurrentViewportMatrix(context.Transform);

        internal bool EnableMask(PaintContext context, out bool layer, out RenderContext bounds, out float opacity) =>
            NeededToDraw(context, out layer, out bounds, out opacity);

        #endregion

        /// <summary>Takes the element's transform attribute into the context's user space.</summary>
        internal void ApplyTransformation(LayoutContext g)
        {
            if (g.TransformedElement == this)
                return;
            g.TransformedElement = this;
            var t = GetAttribute("transform");
            if (t != null)
                g.SetTransform(SvgTransform.CreateTransformMatrix(SvgTransform.ParseList(t)) * g.Transform);
        }

        /// <summary>The font size of the element's parents into the context (what em lengths of the element are of).</summary>
        internal void ReadOwnerState(LayoutContext g)
        {
            var chain = new List<SvgElement>();
            for (var e = Parent; e != null; e = e.Parent)
                chain.Add(e);
            for (int i = chain.Count - 1; i >= 0; i--)
                chain[i].PopulateState(g);
        }

        /// <summary>The element's own font size into the context.</summary>
        internal void PopulateState(LayoutContext g)
        {
            var fs = SvgRenderer.Get(this, "font-size");
            if (fs != null && SvgLength.TryParse(fs, out var l) && l.Units != SvgLengthUnits.Auto)
                g.FontSize = l.ToPixels(g.FontSize, g.FontSize);
        }

        /// <summary>
        /// Takes the element's presentation attributes (what its children inherit) and its clip path into the context
        /// until the result is disposed.
        /// </summary>
        internal IDisposable InvalidateAttrState(LayoutContext g)
        {
            var state = g.SaveState();
            if (g is PaintContext pc)
                pc.Style = pc.Renderer.Inherit(this, pc.Style);
            var clip = ApplyClipPath(g);
            return clip == null ? state : new Restore(() =>
            {
                clip.Dispose();
                state.Dispose();
            });
        }

        /// <summary>
        /// Takes the element's own state (its font size; for drawing, its user space as the graphics' transform)
        /// into the context until the result is disposed.
        /// </summary>
        internal IDisposable ForceReadSelfState(LayoutContext g)
        {
            var state = g.SaveState();
            PopulateState(g);
            if (g is PaintContext pc)
                pc.Graphics.Transform = pc.Transform;
            return state;
        }

        /// <summary>
        /// Whether the element is to be drawn (displayed, not fully transparent); when its opacity is below 1 it is
        /// drawn in a transparency layer of the bounds measured.
        /// </summary>
        internal bool NeededToDraw(PaintContext g, out bool needsTransparencyLayer, out RenderContext bounds, out float transparency)
        {
            transparency = SvgRenderer.Num(SvgRenderer.Get(this, "opacity"), 1f);
            needsTransparencyLayer = transparency < 1f;
            bounds = new RenderContext(g.ViewportWidth, g.ViewportHeight, g.Transform) { FontSize = g.FontSize };
            if (SvgRenderer.IsHidden(this) || transparency <= 0f)
                return false;
            if (needsTransparencyLayer)
                RenderFirstValidChild(bounds);
            return true;
        }

        internal bool PrepareTransparency(PaintContext g, out bool useLayer, out RenderContext layerContext, out float opacity) =>
            NeededToDraw(g, out useLayer, out layerContext, out opacity);
    }

    /// <summary>
    /// A basic shape: its outline is path data built from its attributes (in the user space of a layout), filled and
    /// stroked by its paints.
    /// </summary>
    public abstract class SvgGeometryElement : SvgGraphicsElement
    {
        protected SvgGeometryElement(SvgElementType elementType)
            : base(elementType)
        {
        }

        /// <summary>The attribute table of the shapes (the circle and ellipse files name it so): the graphics element's.</summary>
        internal static Dictionary<string, Func<SvgAttribute>> GetSvgGeometryAttributes() => CreateGraphicsAttributeFactories();

        /// <summary>
        /// The outline in the layout's user space; null when the shape has none (a zero size). With fullDefinition
        /// (or ensureNotEmpty) a tiny outline stands for an empty one. The shapes override one of the two names.
        /// </summary>
        internal virtual SvgPathData BuildPathData(LayoutContext context, bool fullDefinition) => GetPathData(context, fullDefinition);

        /// <summary>A shape of no geometry of its own has no outline.</summary>
        internal virtual SvgPathData GetPathData(LayoutContext context, bool ensureNotEmpty) => null;

        /// <summary>A shape measures its outline.</summary>
        internal override void FinishRendering(RenderContext context)
        {
            context.AddPath(BuildPathData(context, false));
        }

        /// <summary>A shape draws its outline with its paints.</summary>
        internal override void FinishTransparentRendering(PaintContext context)
        {
            if (IsVisible())
                context.Renderer.DrawShapeContent(this, context);
        }

        internal override void ApplyHitTest(HitTestContext context)
        {
            context.Save();
            ApplyTransformation(context);
            if (context.Holds(BuildPathData(context, false)))
                context.Hits.Add(this);
            context.Restore();
        }
    }
}
