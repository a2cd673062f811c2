/*
 * Models the SVG use element, which renders a private copy of the element its href points to.
 * ResolveReference looks the target up by ID, deep-copies it into ClonedElements with this element
 * as parent, and re-copies it when the target's _typeGeneration changes. GetChildElements exposes
 * that copy, and the painting overrides translate by x/y and delegate to it. When the copy is
 * missing or is not a graphics element, RenderWithEffects draws a rectangle sized by the clamped
 * width/height. Setting Href discards the copy so the next ResolveReference builds it again.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Svg
{
  public class SvgUseElement : SvgGraphicsElement
  {
    /// <summary>
    /// Shared by every instance and built once in the static constructor.
    /// </summary>
    private static readonly Dictionary<string, Func<SvgAttribute>> _attributeFactories;
    /// <summary>
    /// Holds at most the single copied target. It is null until ResolveReference succeeds, and is
    /// cleared when Href changes or the target disappears.
    /// </summary>
    private SvgElementCollection ClonedElements;
    /// <summary>
    /// The target's _typeGeneration at copy time; a mismatch later means the copy is stale and must
    /// be rebuilt.
    /// </summary>
    private int _usedElementType;
    /// <summary>
    /// Set only while the copy's own references are being resolved, so that re-entering
    /// ResolveReference on this instance can be detected.
    /// </summary>
    private bool _cloning;

    public const string SvgName = "use";

    static SvgUseElement()
    {
      _attributeFactories = CreateGraphicsAttributeFactories();
    }

    public SvgUseElement() : base(SvgElementType.Use)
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
      return CloneInto(new SvgUseElement());
    }

    /// <summary>
    /// Adds both href and xlink:href plus the position and sizing attributes to the base graphics
    /// table. Unlike the symbol, no viewBox or refX/refY is added.
    /// </summary>
    internal static new Dictionary<string, Func<SvgAttribute>> CreateGraphicsAttributeFactories()
    {
      var factories = SvgGraphicsElement.CreateGraphicsAttributeFactories();
      AddAttributeFactory(factories, SvgAttributeType.Href);
      AddAttributeFactory(factories, SvgAttributeType.XLinkHref);
      AddAttributeFactory(factories, SvgAttributeType.X);
      AddAttributeFactory(factories, SvgAttributeType.Y);
      AddAttributeFactory(factories, SvgAttributeType.Width);
      AddAttributeFactory(factories, SvgAttributeType.Height);
      AddAttributeFactory(factories, SvgAttributeType.MinWidth);
      AddAttributeFactory(factories, SvgAttributeType.MaxWidth);
      AddAttributeFactory(factories, SvgAttributeType.MinHeight);
      AddAttributeFactory(factories, SvgAttributeType.MaxHeight);
      return factories;
    }

    #region attributes

    /// <summary>
    /// href takes priority; xlink:href is read only when href is absent, and null is returned when
    /// neither exists.
    /// </summary>
    public SvgReference Href
    {
      get
      {
        var attribute = GetAttribute(SvgAttributeType.Href);
        if (attribute == null)
          return ((ReferenceAttribute)GetAttribute(SvgAttributeType.XLinkHref))?.Value;
        return ((ReferenceAttribute)attribute).Value;
      }
      set
      {
        if (value == null)
        {
          RemoveAttribute(SvgAttributeType.Href);
          RemoveAttribute(SvgAttributeType.XLinkHref);
        }
        else
        {
          var referenceType = value.ReferenceType;
          // Only ID and Url references are accepted. ResolveReference below copies only ID
          // references, so a Url reference leaves nothing to render.
          if (referenceType != SvgReferenceType.ID && referenceType != SvgReferenceType.Url)
            throw SvgException.UnsupportedReferenceType(referenceType, "SvgUseElement");
          // An existing xlink:href is updated in place so that only one reference attribute is
          // written; an existing href is updated as well.
          var xlinkHref = GetAttribute(SvgAttributeType.XLinkHref);
          if (xlinkHref == null || GetAttribute(SvgAttributeType.Href) != null)
            ((ReferenceAttribute)GetOrCreateAttribute(SvgAttributeType.Href)).Value = value;
          if (xlinkHref != null)
            ((ReferenceAttribute)xlinkHref).Value = value;
        }
        // Dropping the copy forces the next ResolveReference to look the new target up and copy it
        // fresh.
        var c = ClonedElements;
        if (c != null)
        {
          c.Clear();
          ClonedElements = null;
        }
        OnChanged();
      }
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
    /// Defaults to Auto, not 100%: SvgSymbolElement.ApplyViewportTransform reads Auto as
    /// unspecified and then uses the symbol's own width.
    /// </summary>
    internal SvgLength ResolveWidth()
    {
      var attribute = GetAttribute(SvgAttributeType.Width) as LengthAttribute;
      if (attribute != null)
        return attribute.Value;
      return SvgLength.Auto;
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
      if (attribute != null)
        return attribute.Value;
      return SvgLength.Auto;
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

    internal SvgLength ResolveMinWidth()
    {
      var attribute = GetAttribute(SvgAttributeType.MinWidth) as LengthAttribute;
      if (attribute != null)
        return attribute.Value;
      // Zero by default, so the lower clamp has no effect on non-negative sizes.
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

    internal SvgLength ResolveMaxWidth()
    {
      var attribute = GetAttribute(SvgAttributeType.MaxWidth) as LengthAttribute;
      if (attribute != null)
        return attribute.Value;
      // Auto by default, which makes callers skip the upper clamp.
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

    #region layout
    /// <summary>
    /// Returns the copied target instead of any parsed children, and returns null before the
    /// reference has been resolved.
    /// </summary>
    internal override SvgElementCollection GetChildElements()
    {
      return ClonedElements;
    }

    internal override void ResolveReference()
    {
      // Entering again while _cloning is set means resolving the copy reached this same instance,
      // which would recurse without end.
      if (_cloning)
      {
        // Cyclic reference detected.
        throw SvgException.CyclicReference(this);
      }

      var href = Href;
      var doc = Document;
      // Nothing to resolve without an ID reference and an owning document; any existing copy is
      // kept as it is.
      if (href == null || href.ReferenceType != SvgReferenceType.ID || doc == null)
        return;

      SvgElement referred = null;
      var c = ClonedElements;
      var svgElement = doc.GetElementByID(href.ID);
      // The target no longer exists, so the old copy is detached and dropped, and rendering falls
      // back to the placeholder.
      if (svgElement == null)
      {
        if (c != null)
        {
          referred = c.ToArray()[0];
          referred.Parent = null;
          ClonedElements = null;
        }

        return;
      }
      if (c != null)
      {
        referred = c.ToArray()[0];
        // The target's generation changed since it was copied, so the old copy is detached and
        // replaced below.
        if ((_usedElementType != svgElement._typeGeneration))
        {
          //Used element is changed.
          referred.Parent = null;
          referred = null;
        }
      }

      if (referred == null)
      {
        // A fresh copy is attached to this element and to its document, and it becomes the only
        // item in ClonedElements.
        referred = svgElement.CreateCopy();
        referred.Document = this.Document;
        referred.Parent = this;
        ClonedElements = new SvgElementCollection(this, new SvgElement[] { referred }, 1);
        _usedElementType = svgElement._typeGeneration;
      }

      // The flag stays set only while the copy resolves its own references, and finally clears it
      // even when a cyclic-reference exception propagates.
      _cloning = true;
      try
      {
        referred.ResolveReference();
      }
      finally
      {
        _cloning = false;

      }

    }

    #endregion


    #region painting
    #region CSS painting
    /// <summary>
    /// Hit-tests the copy under this element's transformation plus an x/y translation. It returns
    /// before Save when there is no graphics copy, so nothing is tested then.
    /// </summary>
    internal override void ApplyHitTest(HitTestContext context)
    {
      var referred = ClonedElements;
      if (referred == null || referred.Count <= 0)
      {
        return;
      }
      var g = referred[0]as SvgGraphicsElement;
      if (g == null)
      {
        return;
      }

      context.Save();
      PaintStart(context);
      ApplyTransformation(context);

      float offsetX = ResolveX().GetPixelLength(context, LengthAxis.Horizontal);
      float offsetY = ResolveY().GetPixelLength(context, LengthAxis.Vertical);

      if (offsetX != 0 || offsetY != 0)
      {
        context.SetTransform(context.Transform.Translate(offsetX, offsetY));
      }

      g.ApplyHitTest(context); 

      context.Restore();
    }

    /// <summary>
    /// paintStart is handled here after this element's transformation is set, so the copy is always
    /// rendered with false and does not start a second time.
    /// </summary>
    internal override void RenderWithEffects(RenderContext context, bool paintStart)
    {
      context.Save();
      PaintStart(context);
      ApplyTransformation(context);

      if (paintStart)
        context.Start();

      float offsetX = ResolveX().GetPixelLength(context, LengthAxis.Horizontal);
      float offsetY = ResolveY().GetPixelLength(context, LengthAxis.Vertical);

      SvgElementCollection referred = ClonedElements;
      SvgGraphicsElement g = null;
      if (referred != null && referred.Count > 0)
        g = referred[0] as SvgGraphicsElement;

      if (g != null)
      {          
        // A zero translation on both axes is skipped; x 10 and y 0 still translate.
        if (offsetX != 0 || offsetY != 0)
        {
          context.SetTransform(context.Transform.Translate(offsetX, offsetY));
        }

        // Links the copy back to this element for the duration of rendering.
        g.ParentGraphics = this;
        g.RenderWithEffects(context, false);
      }
      else
      {
        // cloning failed or the referenced element is not a graphics element
        float w = 0;
        float h = 0;
        // An unspecified side stays 0. Max is applied before min, so width 50, maxWidth 40 and
        // minWidth 45 gives 50 → 40 → 45.
        var lengthW = ResolveWidth();
        if (lengthW.Units != SvgLengthUnits.Auto)
        {
          w = lengthW.GetPixelLength(context, LengthAxis.Horizontal);
          var maxWidth = ResolveMaxWidth();
          if (maxWidth.Units != SvgLengthUnits.Auto)
          {
            var local = maxWidth.GetPixelLength(context, LengthAxis.Horizontal);
            if (w > local)
              w = local;
          }
          var local2 = ResolveMinWidth().GetPixelLength(context, LengthAxis.Horizontal);
          if (w < local2)
            w = local2;
        }
        var lengthH = ResolveHeight();
        if (lengthH.Units != SvgLengthUnits.Auto)
        {
          h = lengthH.GetPixelLength(context, LengthAxis.Vertical);
          var maxHeight = ResolveMaxHeight();
          if (maxHeight.Units != SvgLengthUnits.Auto)
          {
            var local = maxHeight.GetPixelLength(context, LengthAxis.Vertical);
            if (h > local)
              h = local;
          }
          var local2 = ResolveMinHeight().GetPixelLength(context, LengthAxis.Vertical);
          if (h < local2)
            h = local2;
        }

        // render dummy
        context.DrawPath(new GrapeCity.Documents.Imaging.GraphicsPath(
          new IFigure[] { new RectangularFigure(offsetX, offsetY, w, h ) }));
      }

      context.Restore();
    }

    /// <summary>
    /// Empty: all drawing happens in the copy or in the placeholder above.
    /// </summary>
    internal override void FinishRendering(RenderContext context)
    {
    }

    /// <summary>
    /// Unlike RenderWithEffects, no placeholder is drawn: without a graphics copy it returns before
    /// Save and renders nothing.
    /// </summary>
    internal override void RenderWithTransparency(PaintContext context)
    {
      var referred = ClonedElements;
      if (referred == null || referred.Count <= 0)
      {
        return;
      }
      var g = referred[0] as SvgGraphicsElement;
      if (g == null)
      {
        return;
      }

      context.Save(this);
      PaintStart(context);
      ApplyTransformation(context);

      bool useLayer;
      RenderContext layerContext;
      float opacity;
      if (PrepareTransparency(context, out useLayer, out layerContext, out opacity))
      {
        GcGraphics graphics = context.Graphics;
        if (useLayer)
          graphics.PushTransparencyLayer(layerContext.Bounds, opacity);

        // x/y are resolved after the transparency layer is pushed and before the translation, so
        // the layer bounds come from PrepareTransparency rather than from this offset.
        float offsetX = ResolveX().GetPixelLength(context, LengthAxis.Horizontal);
        float offsetY = ResolveY().GetPixelLength(context, LengthAxis.Vertical);
        if (offsetX != 0 || offsetY != 0)
        {
          context.SetTransform(context.Transform.Translate(offsetX, offsetY));
        }

        g.ParentGraphics = this;
        g.RenderWithTransparency(context);

        // Pops the layer only when it was pushed above, keeping the push and pop balanced before
        // Restore.
        if (useLayer)
          graphics.PopTransparencyLayer();
      }

      context.Restore();
    }

    /// <summary>
    /// Empty: the copy's own RenderWithTransparency does all the drawing.
    /// </summary>
    internal override void FinishTransparentRendering(PaintContext context)
    {
    }
    #endregion
    #endregion

  }
}
