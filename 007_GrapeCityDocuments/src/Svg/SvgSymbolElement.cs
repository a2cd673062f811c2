/*
 * Models the SVG symbol element: typed accessors over the element's attribute store, Resolve
 * methods that fill in defaults, and render overrides that set up a viewport before the children
 * are drawn. Both render paths save the context, call ApplyViewportTransform, and end with
 * Restore, so the transform, viewport and clips reach only this subtree. When the symbol's parent
 * is an SvgUseElement, that element's width and height take priority over the symbol's own. The
 * viewBox, preserveAspectRatio and refX/refY then map symbol units onto that viewport.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Svg
{
  public class SvgSymbolElement : SvgGraphicsElement
  {
    /// <summary>
    /// Shared by every instance and built once in the static constructor. It is handed to the base
    /// ReadAttributes and ResetAttributes helpers.
    /// </summary>
    private static readonly Dictionary<string, Func<SvgAttribute>> _attributeFactories;

    public const string SvgName = "symbol";

    static SvgSymbolElement()
    {
      _attributeFactories = CreateGraphicsAttributeFactories();
    }

    public SvgSymbolElement() : base(SvgElementType.Symbol)
    {
    }

    public override string ElementName
    {
      get { return SvgName; }
    }

    internal override void ReadAttributes(XmlReader reader, GcSvgDocument document)
    {
      ReadAttributes(reader, document, _attributeFactories);
    }

    internal override void ResetAttributes()
    {
      ResetAttributes(_attributeFactories);
    }

    internal override SvgElement Clone()
    {
      return CloneInto(new SvgSymbolElement());
    }

    /// <summary>
    /// Extends the base graphics table with the symbol's sizing, reference-point, viewBox and
    /// aspect-ratio attributes. Declared new, so this class's static constructor gets the extended
    /// table while SvgGraphicsElement keeps its own.
    /// </summary>
    internal static new Dictionary<string, Func<SvgAttribute>> CreateGraphicsAttributeFactories()
    {
      var factories = SvgGraphicsElement.CreateGraphicsAttributeFactories();
      AddAttributeFactory(factories, SvgAttributeType.RefX);
      AddAttributeFactory(factories, SvgAttributeType.RefY);
      AddAttributeFactory(factories, SvgAttributeType.X);
      AddAttributeFactory(factories, SvgAttributeType.Y);
      AddAttributeFactory(factories, SvgAttributeType.Width);
      AddAttributeFactory(factories, SvgAttributeType.Height);
      AddAttributeFactory(factories, SvgAttributeType.PreserveAspectRatio);
      AddAttributeFactory(factories, SvgAttributeType.ViewBox);
      AddAttributeFactory(factories, SvgAttributeType.MinWidth);
      AddAttributeFactory(factories, SvgAttributeType.MaxWidth);
      AddAttributeFactory(factories, SvgAttributeType.MinHeight);
      AddAttributeFactory(factories, SvgAttributeType.MaxHeight);
      return factories;
    }

    internal override bool CanHaveRenderContent()
    {
      return false;
    }

    #region attributes

    /// <summary>
    /// The getter returns null when the attribute is absent, and throws on the cast if a stored
    /// attribute has another type. The setter removes the attribute on null and otherwise creates
    /// or updates it, calling OnChanged either way. Every nullable property below follows this
    /// pattern.
    /// </summary>
    public SvgLength? RefX
    {
      get { return ((LengthAttribute)GetAttribute(SvgAttributeType.RefX))?.Value; }
      set
      {
        if (!value.HasValue)
          RemoveAttribute(SvgAttributeType.RefX);
        else
          ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.RefX)).Value = value.Value;
        OnChanged();
      }
    }

    /// <summary>
    /// Uses as, so an absent or mistyped attribute yields Auto. ApplyViewportTransform reads Auto
    /// as no reference point and leaves that axis's offset at zero.
    /// </summary>
    internal SvgLength ResolveRefX()
    {
      var attribute = GetAttribute(SvgAttributeType.RefX) as LengthAttribute;
      if (attribute != null)
        return attribute.Value;
      return SvgLength.Auto;
    }

    public SvgLength? RefY
    {
      get { return ((LengthAttribute)GetAttribute(SvgAttributeType.RefY))?.Value; }
      set
      {
        if (!value.HasValue)
          RemoveAttribute(SvgAttributeType.RefY);
        else
          ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.RefY)).Value = value.Value;
        OnChanged();
      }
    }

    internal SvgLength ResolveRefY()
    {
      var attribute = GetAttribute(SvgAttributeType.RefY) as LengthAttribute;
      if (attribute != null)
        return attribute.Value;
      return SvgLength.Auto;
    }

    public SvgLength? X
    {
      get { return ((LengthAttribute)GetAttribute(SvgAttributeType.X))?.Value; }
      set
      {
        if (!value.HasValue)
          RemoveAttribute(SvgAttributeType.X);
        else
          ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.X)).Value = value.Value;
        OnChanged();
      }
    }

    /// <summary>
    /// Defaults to Zero; this value becomes xObject, the point refX is aligned to in
    /// ApplyViewportTransform.
    /// </summary>
    internal SvgLength ResolveX()
    {
      var attribute = GetAttribute(SvgAttributeType.X) as LengthAttribute;
      if (attribute != null)
        return attribute.Value;
      return SvgLength.Zero;
    }

    public SvgLength? Y
    {
      get { return ((LengthAttribute)GetAttribute(SvgAttributeType.Y))?.Value; }
      set
      {
        if (!value.HasValue)
          RemoveAttribute(SvgAttributeType.Y);
        else
          ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.Y)).Value = value.Value;
        OnChanged();
      }
    }

    internal SvgLength ResolveY()
    {
      var attribute = GetAttribute(SvgAttributeType.Y) as LengthAttribute;
      if (attribute != null)
        return attribute.Value;
      return SvgLength.Zero;
    }

    public SvgLength? Width
    {
      get { return ((LengthAttribute)GetAttribute(SvgAttributeType.Width))?.Value; }
      set
      {
        if (!value.HasValue)
          RemoveAttribute(SvgAttributeType.Width);
        else
          ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.Width)).Value = value.Value;
        OnChanged();
      }
    }

    /// <summary>
    /// An explicit Auto is treated like a missing attribute, so callers get 100% instead of Auto,
    /// for example when width="auto" is set.
    /// </summary>
    internal SvgLength ResolveWidth()
    {
      var attribute = GetAttribute(SvgAttributeType.Width) as LengthAttribute;
      if (attribute != null && attribute.Value.Units != SvgLengthUnits.Auto)
        return attribute.Value;
      return SvgLength.Percent100;
    }

    public SvgLength? Height
    {
      get { return ((LengthAttribute)GetAttribute(SvgAttributeType.Height))?.Value; }
      set
      {
        if (!value.HasValue)
          RemoveAttribute(SvgAttributeType.Height);
        else
          ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.Height)).Value = value.Value;
        OnChanged();
      }
    }

    internal SvgLength ResolveHeight()
    {
      var attribute = GetAttribute(SvgAttributeType.Height) as LengthAttribute;
      if (attribute != null && attribute.Value.Units != SvgLengthUnits.Auto)
        return attribute.Value;
      return SvgLength.Percent100;
    }

    public SvgPreserveAspectRatio? PreserveAspectRatio
    {
      get { return ((PreserveAspectRatioAttribute)GetAttribute(SvgAttributeType.PreserveAspectRatio))?.Value; }
      set
      {
        if (!value.HasValue)
          RemoveAttribute(SvgAttributeType.PreserveAspectRatio);
        else
          ((PreserveAspectRatioAttribute)GetOrCreateAttribute(SvgAttributeType.PreserveAspectRatio)).Value = value.Value;
        OnChanged();
      }
    }

    internal SvgPreserveAspectRatio ResolvePreserveAspectRatio()
    {
      var attribute = GetAttribute(SvgAttributeType.PreserveAspectRatio) as PreserveAspectRatioAttribute;
      if (attribute != null)
        return attribute.Value;
      return SvgPreserveAspectRatio.Default;
    }

    public SvgViewBox? ViewBox
    {
      get { return ((ViewBoxAttribute)GetAttribute(SvgAttributeType.ViewBox))?.Value; }
      set
      {
        if (!value.HasValue)
          RemoveAttribute(SvgAttributeType.ViewBox);
        else
          ((ViewBoxAttribute)GetOrCreateAttribute(SvgAttributeType.ViewBox)).Value = value.Value;
        OnChanged();
      }
    }

    public SvgLength? MinWidth
    {
      get { return ((LengthAttribute)GetAttribute(SvgAttributeType.MinWidth))?.Value; }
      set
      {
        if (!value.HasValue)
          RemoveAttribute(SvgAttributeType.MinWidth);
        else
          ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.MinWidth)).Value = value.Value;
        OnChanged();
      }
    }

    /// <summary>
    /// Zero by default, so the lower clamp in ApplyViewportTransform changes nothing for
    /// non-negative widths.
    /// </summary>
    internal SvgLength ResolveMinWidth()
    {
      var attribute = GetAttribute(SvgAttributeType.MinWidth) as LengthAttribute;
      if (attribute != null)
        return attribute.Value;
      return SvgLength.Zero;
    }

    public SvgLength? MaxWidth
    {
      get { return ((LengthAttribute)GetAttribute(SvgAttributeType.MaxWidth))?.Value; }
      set
      {
        if (!value.HasValue)
          RemoveAttribute(SvgAttributeType.MaxWidth);
        else
          ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.MaxWidth)).Value = value.Value;
        OnChanged();
      }
    }

    /// <summary>
    /// Auto by default, which makes ApplyViewportTransform skip the upper clamp entirely.
    /// </summary>
    internal SvgLength ResolveMaxWidth()
    {
      var attribute = GetAttribute(SvgAttributeType.MaxWidth) as LengthAttribute;
      if (attribute != null)
        return attribute.Value;
      return SvgLength.Auto;
    }

    public SvgLength? MinHeight
    {
      get { return ((LengthAttribute)GetAttribute(SvgAttributeType.MinHeight))?.Value; }
      set
      {
        if (!value.HasValue)
          RemoveAttribute(SvgAttributeType.MinHeight);
        else
          ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.MinHeight)).Value = value.Value;
        OnChanged();
      }
    }

    internal SvgLength ResolveMinHeight()
    {
      var attribute = GetAttribute(SvgAttributeType.MinHeight) as LengthAttribute;
      if (attribute != null)
        return attribute.Value;
      return SvgLength.Zero;
    }

    public SvgLength? MaxHeight
    {
      get { return ((LengthAttribute)GetAttribute(SvgAttributeType.MaxHeight))?.Value; }
      set
      {
        if (!value.HasValue)
          RemoveAttribute(SvgAttributeType.MaxHeight);
        else
          ((LengthAttribute)GetOrCreateAttribute(SvgAttributeType.MaxHeight)).Value = value.Value;
        OnChanged();
      }
    }

    internal SvgLength ResolveMaxHeight()
    {
      var attribute = GetAttribute(SvgAttributeType.MaxHeight) as LengthAttribute;
      if (attribute != null)
        return attribute.Value;
      return SvgLength.Auto;
    }

    #endregion

    #region painting

    /// <summary>
    /// Empty: the symbol adds no hit-test handling of its own.
    /// </summary>
    internal override void ApplyHitTest(HitTestContext context)
    {
    }

    /// <summary>
    /// Save comes first so that Restore undoes the viewport transform, viewport size and any clips
    /// or mask pushed here. Start runs only after the transform is set, and clip path, viewport
    /// clip and mask are applied only when effects are enabled.
    /// </summary>
    internal override void RenderWithEffects(RenderContext context, bool start)
    {
      context.Save();
      ApplyViewportTransform(context);
      if (start)
        context.Start();
      if (context.EffectsEnabled)
      {
        ApplyClipPath(context);
        if (ClipsToViewport())
          context.PushClip(new RectangleF(0f, 0f, context.ViewportWidth, context.ViewportHeight));
        ApplyMask(context);
      }
      FinishRendering(context);
      context.Restore();
    }

    internal override void RenderWithTransparency(PaintContext context)
    {
      context.Save(this);
      ApplyViewportTransform(context);
      bool useLayer;
      RenderContext layerContext;
      float opacity;
      // When PrepareTransparency returns false nothing is drawn, but the saved state is still
      // restored below.
      if (PrepareTransparency(context, out useLayer, out layerContext, out opacity))
      {
        GcGraphics graphics = context.Graphics;
        if (useLayer)
          graphics.PushTransparencyLayer(layerContext.Bounds, opacity);
        IDisposable clipPath = ApplyClipPath(context);
        IDisposable viewportClip = null;
        if (ClipsToViewport())
          viewportClip = context.PushClip(new RectangleF(0f, 0f, context.ViewportWidth, context.ViewportHeight));
        IDisposable mask = ApplyMask(context);
        FinishTransparentRendering(context);
        // Disposed in the reverse order of creation, and the layer is popped last, so the pushes
        // made above stay correctly nested.
        mask?.Dispose();
        viewportClip?.Dispose();
        clipPath?.Dispose();
        if (useLayer)
          graphics.PopTransparencyLayer();
      }
      context.Restore();
    }

    /// <summary>
    /// Sets the context's viewport and transform for the symbol's children. Width and height come
    /// from the parent use element when it specifies them, and otherwise from the symbol. An
    /// optional viewBox scale and a refX/refY translation are then composed onto the current
    /// transform.
    /// </summary>
    private void ApplyViewportTransform(LayoutContext context)
    {
      float vpWidth = 0f;
      float vpHeight = 0f;
      bool useWidthSpecified = false;
      bool useHeightSpecified = false;
      // Only a direct SvgUseElement parent counts; for any other parent the symbol's own sizes are
      // used.
      var useSymbol = Parent as SvgUseElement;
      if (useSymbol != null)
      {
        var svgLengthW = useSymbol.ResolveWidth();
        if (svgLengthW.Units != SvgLengthUnits.Auto)
        {
          vpWidth = svgLengthW.GetPixelLength(context, LengthAxis.Horizontal);
          var maxWidth = useSymbol.ResolveMaxWidth();
          if (maxWidth.Units != SvgLengthUnits.Auto)
          {
            var local = maxWidth.GetPixelLength(context, LengthAxis.Horizontal);
            // Max is applied before min, so min wins when they conflict: width 300, maxWidth 200,
            // minWidth 250 gives 300 → 200 → 250.
            if (vpWidth > local)
              vpWidth = local;
          }
          var local2 = useSymbol.ResolveMinWidth().GetPixelLength(context, LengthAxis.Horizontal);
          if (vpWidth < local2)
            vpWidth = local2;
          // Tells the code after ApplyTransformation not to overwrite this axis with the symbol's
          // own size.
          useWidthSpecified = true;
        }
        var svgLengthH = useSymbol.ResolveHeight();
        if (svgLengthH.Units != SvgLengthUnits.Auto)
        {
          vpHeight = svgLengthH.GetPixelLength(context, LengthAxis.Vertical);
          var maxHeight = useSymbol.ResolveMaxHeight();
          if (maxHeight.Units != SvgLengthUnits.Auto)
          {
            var local3 = maxHeight.GetPixelLength(context, LengthAxis.Vertical);
            if (vpHeight > local3)
              vpHeight = local3;
          }
          var local4 = useSymbol.ResolveMinHeight().GetPixelLength(context, LengthAxis.Vertical);
          if (vpHeight < local4)
            vpHeight = local4;
          useHeightSpecified = true;
        }
      }

      // Runs after the use element's lengths are resolved and before the symbol's own, so only the
      // symbol's lengths are converted under the symbol's own transformation.
      ApplyTransformation(context);

      // Reached when no use parent exists or its width is Auto. ResolveWidth never returns Auto,
      // so a missing width becomes 100%.
      if (!useWidthSpecified)
      {
        vpWidth = ResolveWidth().GetPixelLength(context, LengthAxis.Horizontal);
        var maxWidth = ResolveMaxWidth();
        if (maxWidth.Units != SvgLengthUnits.Auto)
        {
          var local = maxWidth.GetPixelLength(context, LengthAxis.Horizontal);
          if (vpWidth > local)
            vpWidth = local;
        }
        var local2 = ResolveMinWidth().GetPixelLength(context, LengthAxis.Horizontal);
        if (vpWidth < local2)
          vpWidth = local2;
      }
      if (!useHeightSpecified)
      {
        vpHeight = ResolveHeight().GetPixelLength(context, LengthAxis.Vertical);
        var maxHeight = ResolveMaxHeight();
        if (maxHeight.Units != SvgLengthUnits.Auto)
        {
          var local = maxHeight.GetPixelLength(context, LengthAxis.Vertical);
          if (vpHeight > local)
            vpHeight = local;
        }
        var local2 = ResolveMinHeight().GetPixelLength(context, LengthAxis.Vertical);
        if (vpHeight < local2)
          vpHeight = local2;
      }

      float offsetX = 0;
      float offsetY = 0;
      // Resolved before SetViewport changes the context below.
      float xObject = ResolveX().GetPixelLength(context, LengthAxis.Horizontal);
      float yObject = ResolveY().GetPixelLength(context, LengthAxis.Vertical);

      var viewBox = GetAttribute(SvgAttributeType.ViewBox) as ViewBoxAttribute;
      if (viewBox != null)
      {
        var vb = viewBox.Value;
        float vbWidth = vb.Width;
        float vbHeight = vb.Height;
        // Once the viewport is switched to the viewBox size, the refX/refY lengths below are
        // converted against it.
        context.SetViewport(vbWidth, vbHeight);

        // Any side below 0.0001 skips scaling and offsetting entirely, which avoids dividing by
        // zero. The viewport is still set to the viewBox size.
        if (vpWidth >= 0.0001f && vpHeight >= 0.0001f && vbWidth >= 0.0001f && vbHeight >= 0.0001f)
        {
          float scaleX = vpWidth / vbWidth;
          float scaleY = vpHeight / vbHeight;

          var par = ResolvePreserveAspectRatio();
          // With Align None the two scales stay independent, so the content can stretch unevenly.
          if (par.Align != SvgPreserveAspectRatioAlign.None)
          {
            // Meet keeps the smaller scale so the whole viewBox fits inside. For example, a
            // viewBox of 100×50 in a 200×200 viewport gives scaleX 2 and scaleY 4, and both become
            // 2.
            if (par.MeetOrSlice == SvgPreserveAspectRatioMeetOrSlice.Meet)
            {
              if (scaleX > scaleY)
                scaleX = scaleY;
              else
                scaleY = scaleX;
            }
            else
            {
              // Slice keeps the larger scale so the viewport is fully covered; in the 100×50 into
              // 200×200 example both scales become 4.
              if (scaleX > scaleY)
                scaleY = scaleX;
              else
                scaleX = scaleY;
            }
          }

          var refX = ResolveRefX();
          if (refX.Units != SvgLengthUnits.Auto)
          {
            float x2 = refX.GetPixelLength(context, LengthAxis.Horizontal);
            // refX is in viewBox units, so it is scaled before being subtracted. With x 0, refX 10
            // and scale 2, offsetX is -20, which puts viewBox point 10 at x.
            offsetX = xObject - x2 * scaleX;
          }

          var refY = ResolveRefY();
          if (refY.Units != SvgLengthUnits.Auto)
          {
            float y2 = refY.GetPixelLength(context, LengthAxis.Vertical);
            offsetY = yObject - y2 * scaleY;
          }

          var m = context.Transform;

          // The translation is composed before the scale, and it is expressed in outer units
          // because the scale is already folded into the offset.
          if (offsetX != 0 || offsetY != 0)
          {
            m = m.Translate(offsetX, offsetY);
          }

          context.SetTransform(m.Scale(scaleX, scaleY));
        }
      }
      else
      {
        // Without a viewBox the computed width and height become the viewport directly and no
        // scaling is applied.
        context.SetViewport(vpWidth, vpHeight);

        var refX = ResolveRefX();
        if (refX.Units != SvgLengthUnits.Auto)
        {
          // No scale is involved here: x 30 with refX 10 gives offsetX 20.
          offsetX = xObject - refX.GetPixelLength(context, LengthAxis.Horizontal);
        }

        var refY = ResolveRefY();
        if (refY.Units != SvgLengthUnits.Auto)
        {
          offsetY = yObject - refY.GetPixelLength(context, LengthAxis.Vertical);
        }

        if (offsetX != 0 || offsetY != 0)
        {
          context.SetTransform(context.Transform.Translate(offsetX, offsetY));
        }
      }
    }

    #endregion
  }
}
