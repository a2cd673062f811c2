/*
 * Defines the SVG marker element: a container whose children are drawn at path vertices, sized and
 * positioned by its own attributes. Each attribute has a nullable public property that reads, sets
 * or clears it and calls Invalidate, plus an internal Get method that returns the stored value or
 * the default named in the summary. Both drawing paths, PaintContent and RenderContent, first call
 * CreateTransform, which sets the viewport size and composes the viewBox scale and reference-point
 * shift into the context transform. Then they apply clip, overflow clip and mask, and finally draw
 * the children. RenderContent ends with PopAttributes without pushing attributes itself, so it
 * relies on attribute state already pushed on the context when it is entered.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Buffers;
using System.Drawing;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// Represents a <see cref="SvgMarkerElement"/> object.
    /// </summary>
    /// <remarks>
    /// Supported attributes: <br/>
    /// <code>viewBox="<see cref="SvgViewBox"/>"</code> <br/>
    /// <code>preserveAspectRatio="<see cref="SvgPreserveAspectRatio">[defer] [align] [meetOrSlice]</see>"</code> <br/>
    /// <code>refX="<see cref="SvgLength"/>"</code> <br/>
    /// <code>refY="<see cref="SvgLength"/>"</code> <br/>
    /// <code>markerUnits="<see cref="SvgMarkerUnits">strokeWidth | userSpaceOnUse</see>"</code> <br/>
    /// <code>markerWidth="<see cref="SvgLength"/>"</code> <br/>
    /// <code>markerHeight="<see cref="SvgLength"/>"</code> <br/>
    /// <code>orient="<see cref="SvgAngle">auto | auto-start-reverse | angle</see>"</code> <br/>
    /// </remarks>
    /// <seealso cref="SvgPath.MarkerEnd"/>
    /// <seealso cref="SvgPath.MarkerMid"/>
    /// <seealso cref="SvgPath.MarkerStart"/>
    public class SvgMarkerElement : SvgElement
    {
        /// <summary>
        /// Attribute factory table shared by all markers, built once by the static constructor and
        /// used both to read attributes from XML and to reset them for writing.
        /// </summary>
        private static readonly Dictionary<string, Func<SvgAttribute>> _attributes;

        public const string SvgName = "marker";

        /// <summary>
        /// Backing field for Graphics; nothing in this class assigns it, so it holds whatever the
        /// caller last set through the property.
        /// </summary>
        private SvgGraphicsElement _graphicsElementChild;

        static SvgMarkerElement()
        {
            _attributes = CreateMarkerAttributes();
        }

        internal override void ReadAttributes(XmlReader reader, GcSvgDocument document)
            => CreateAttributes(reader, document, _attributes);

        internal override void WriteAttributes()
            => ResetAttributes(_attributes);

        internal override SvgElement CloneElement()
            => DeepCopy(new SvgMarkerElement());

        public SvgMarkerElement() : base(SvgElementType.Marker)
        {
        }
 
        public override string ElementName { get { return SvgName; } }

        internal override SvgGraphicsElement Graphics
        {
            get { return _graphicsElementChild; }
            set { _graphicsElementChild = value; }
        }

        /// <summary>
        /// Starts from the common element attributes and adds eight marker attributes; the orient
        /// attribute is stored under the OrientAngle key, which OrientAngle and GetOrientAngle both
        /// use.
        /// </summary>
        internal static Dictionary<string, Func<SvgAttribute>> CreateMarkerAttributes()
        {
            var result = SvgElement.CreateAttributes();
            SetAttribute(result, SvgAttributeType.ViewBox);
            SetAttribute(result, SvgAttributeType.PreserveAspectRatio);
            SetAttribute(result, SvgAttributeType.RefX);
            SetAttribute(result, SvgAttributeType.RefY);
            SetAttribute(result, SvgAttributeType.MarkerUnits);
            SetAttribute(result, SvgAttributeType.MarkerWidth);
            SetAttribute(result, SvgAttributeType.MarkerHeight);
            SetAttribute(result, SvgAttributeType.OrientAngle);
            return result;
        }

        /// <summary>
        /// Overflow is clipped unless the overflow attribute is present and set exactly to Visible,
        /// so a missing attribute or any other value returns true.
        /// </summary>
        internal override bool IsOverflowClipped()
        {
            var a = GetAttribute(SvgAttributeType.Overflow) as EnumAttribute<SvgOverflow>;
            if (a != null && a.Value == SvgOverflow.Visible)
                return false;
            return true;
        }

        /// <summary>
        /// Specifies the bounds of a user coordinate space that is fit into the bounds of element.
        /// </summary>
        public SvgViewBox? ViewBox
        {
            get { return ((ViewBoxAttribute)GetAttribute(SvgAttributeType.ViewBox))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.ViewBox);
                else
                    ((ViewBoxAttribute)CreateAttribute(SvgAttributeType.ViewBox)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Defines how to fit this element to the specified position and size.
        /// Default value is <see cref="SvgPreserveAspectRatio.Default"/>.
        /// </summary>
        public SvgPreserveAspectRatio? PreserveAspectRatio
        {
            get { return ((PreserveAspectRatioAttribute)GetAttribute(SvgAttributeType.PreserveAspectRatio))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.PreserveAspectRatio);
                else
                    ((PreserveAspectRatioAttribute)CreateAttribute(SvgAttributeType.PreserveAspectRatio)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Unlike the PreserveAspectRatio property, which returns null when the attribute is
        /// absent, this falls back to SvgPreserveAspectRatio.Default; CreateTransform uses it only
        /// when a viewBox is set.
        /// </summary>
        internal SvgPreserveAspectRatio GetPreserveAspectRatio()
        {
            var a = GetAttribute(SvgAttributeType.PreserveAspectRatio) as PreserveAspectRatioAttribute;
            if (a != null)
                return a.Value;
            return SvgPreserveAspectRatio.Default;
        }

        /// <summary>
        /// Specifies the x-axis position of where to place the reference point of the marker.
        /// Default value is <see cref="SvgLength.Zero"/>.
        /// </summary>
        public SvgLength? RefX
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.RefX))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.RefX);
                else
                    ((LengthAttribute)CreateAttribute(SvgAttributeType.RefX)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Resolved later in CreateTransform with ToPixel, after the viewport size has been set, so
        /// the reference point is measured in the marker's own coordinate system.
        /// </summary>
        internal SvgLength GetRefX()
        {
            var a = GetAttribute(SvgAttributeType.RefX) as LengthAttribute;
            if (a != null)
                return a.Value;
            return SvgLength.Zero;
        }

        /// <summary>
        /// Specifies the y-axis position of where to place the reference point of the marker.
        /// Default value is <see cref="SvgLength.Zero"/>.
        /// </summary>
        public SvgLength? RefY
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.RefY))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.RefY);
                else
                    ((LengthAttribute)CreateAttribute(SvgAttributeType.RefY)).Value = value.Value;
                Invalidate();
            }
        }

        internal SvgLength GetRefY()
        {
            var a = GetAttribute(SvgAttributeType.RefY) as LengthAttribute;
            if (a != null)
                return a.Value;
            return SvgLength.Zero;
        }

        /// <summary>
        /// Defines the meaning of attributes <see cref="MarkerHeight"/>, <see cref="RefX"/>,
        /// <see cref="RefY"/> and <see cref="MarkerWidth"/>.
        /// Default value is <see cref="SvgMarkerUnits.StrokeWidth"/>.
        /// </summary>
        public SvgMarkerUnits? MarkerUnits
        {
            get { return ((EnumAttribute<SvgMarkerUnits>)GetAttribute(SvgAttributeType.MarkerUnits))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.MarkerUnits);
                else
                    ((EnumAttribute<SvgMarkerUnits>)CreateAttribute(SvgAttributeType.MarkerUnits)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Returns StrokeWidth when the attribute is absent; nothing in this class reads the
        /// result.
        /// </summary>
        internal SvgMarkerUnits GetMarkerUnits()
        {
            var a = GetAttribute(SvgAttributeType.MarkerUnits) as EnumAttribute<SvgMarkerUnits>;
            if (a != null)
                return a.Value;
            return SvgMarkerUnits.StrokeWidth;
        }

        /// <summary>
        /// Specifies the width of the viewport into which the marker is to be fitted.
        /// Default value is equal to <see cref="SvgLength.Default3"/>.
        /// </summary>
        public SvgLength? MarkerWidth
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.MarkerWidth))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.MarkerWidth);
                else
                    ((LengthAttribute)CreateAttribute(SvgAttributeType.MarkerWidth)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Both size getters fall back to SvgLength.Default3 when the attribute is absent, so a
        /// marker without explicit sizes still gets a nonzero viewport.
        /// </summary>
        internal SvgLength GetMarkerWidth()
        {
            var a = GetAttribute(SvgAttributeType.MarkerWidth) as LengthAttribute;
            if (a != null)
                return a.Value;
            return SvgLength.Default3;
        }

        /// <summary>
        /// Specifies the height of the viewport into which the marker is to be fitted.
        /// Default value is equal to <see cref="SvgLength.Default3"/>.
        /// </summary>
        public SvgLength? MarkerHeight
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.MarkerHeight))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.MarkerHeight);
                else
                    ((LengthAttribute)CreateAttribute(SvgAttributeType.MarkerHeight)).Value = value.Value;
                Invalidate();
            }
        }

        internal SvgLength GetMarkerHeight()
        {
            var a = GetAttribute(SvgAttributeType.MarkerHeight) as LengthAttribute;
            if (a != null)
                return a.Value;
            return SvgLength.Default3;
        }

        /// <summary>
        /// Defines the orientation of the marker relative to the path segment.
        /// Default value is <see cref="SvgAngle.Zero"/>.
        /// </summary>
        public SvgAngle? OrientAngle
        {
            get { return ((SvgAngleAttribute)GetAttribute(SvgAttributeType.OrientAngle))?.Angle; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.OrientAngle);
                else
                    ((SvgAngleAttribute)CreateAttribute(SvgAttributeType.OrientAngle)).Angle = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Returns the stored angle or SvgAngle.Zero; this class does not itself rotate by the
        /// angle.
        /// </summary>
        internal SvgAngle GetOrientAngle()
        {
            var a = GetAttribute(SvgAttributeType.OrientAngle) as SvgAngleAttribute;
            if (a != null)
                return a.Angle;
            return SvgAngle.Zero;
        }

        /// <summary>
        /// Overridden with an empty body, so hit testing applies no style from this element.
        /// </summary>
        internal override void ApplyStyle(HitTestContext context)
        {
        }

        /// <summary>
        /// Attributes are pushed before CreateTransform changes the context and popped at the end,
        /// so the marker's transform and viewport are scoped to this call.
        /// </summary>
        internal override void PaintContent(RenderContext context, bool forClipPath)
        {
            context.PushAttributes();
            CreateTransform(context);
            // Clip, overflow clip and mask are pushed only while the context is visible, but the
            // children are painted in either case.
            if (context.Visible)
            {
                PushClip(context);
                // The overflow rectangle starts at the origin and uses the context's Width and
                // Height, read after CreateTransform has set the viewport size.
                if (IsOverflowClipped())
                    context.PushClip(new RectangleF(0, 0, context.Width, context.Height));
                PushMask(context);
            }
            PaintChildren(context);
            context.PopAttributes();
        }

        /// <summary>
        /// Checks for cancellation before any work; EnableMask decides whether anything is drawn at
        /// all and whether a transparency layer with the given bounds and opacity is needed.
        /// </summary>
        internal override void RenderContent(PaintContext context)
        {
            context.CheckCancel(this);
            CreateTransform(context);
            if (EnableMask(context, out var layer, out var bounds, out var opacity))
            {
                var gc = context.Graphics;
                if (layer)
                {
                    gc.PushTransparencyLayer(bounds.Bounds, opacity);
                }
                var preClip = PushClip(context);
                IDisposable clip = null;
                if (IsOverflowClipped())
                {
                    clip = context.PushClip(new RectangleF(0, 0, context.Width, context.Height));
                }
                var preMask = PushMask(context);
                RenderChildren(context);
                // Scopes are released in the reverse order of pushing (mask, overflow clip,
                // element clip), and the transparency layer is popped last, so the nesting stays
                // balanced.
                preMask?.Dispose();
                clip?.Dispose();
                preClip?.Dispose();
                if (layer)
                {
                    gc.PopTransparencyLayer();
                }
            }
            // Runs whether or not EnableMask allowed drawing, so the attribute state is popped on
            // both paths.
            context.PopAttributes();
        }

        /// <summary>
        /// Builds the marker's coordinate system. The marker width and height are resolved to
        /// pixels before the viewBox is pushed, so percentages in them refer to the outer viewport.
        /// </summary>
        private void CreateTransform(LayoutContext context)
        {
            var width = GetMarkerWidth().ToPixel(context, LengthAxis.X);
            var height = GetMarkerHeight().ToPixel(context, LengthAxis.Y);
            PushViewBox(context);
            var viewBox = GetAttribute(SvgAttributeType.ViewBox) as ViewBoxAttribute;
            if (viewBox != null)
            {
                var vb = viewBox.Value;
                var vbw = vb.Width;
                var vbh = vb.Height;
                // With a viewBox, the viewport becomes the viewBox size, so percentages in refX
                // and refY resolve against the viewBox.
                context.SetViewportSize(vbw, vbh);
                // If either marker size or either viewBox size is below 0.0001, the method returns
                // without scaling or shifting. Only the viewport size has changed, which avoids
                // dividing by zero.
                if (width >= 0.0001f && height >= 0.0001f && vbw >= 0.0001f && vbh >= 0.0001f)
                {
                    var scaleX = width / vbw;
                    var scaleY = height / vbh;
                    var pa = GetPreserveAspectRatio();
                    // Align None keeps the independent scales and stretches the content.
                    // Otherwise, Meet takes the smaller scale for both axes and Slice takes the
                    // larger. For example, a marker 6 by 3 with a 10 by 10 viewBox gives 0.6 and
                    // 0.3: Meet uses 0.3 for both, Slice uses 0.6, and None keeps 0.6 and 0.3.
                    if (pa.Align != SvgPreserveAspectRatioAlign.None)
                    {
                        if (pa.MeetOrSlice == SvgPreserveAspectRatioMeetOrSlice.Meet)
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
                    // The reference-point shift is composed after the scale, so refX and refY are
                    // given in viewBox units; a refX of 5 yields a translation of -5 before
                    // scaling.
                    var m = context.Transform.Scale(scaleX, scaleY);
                    var x = -GetRefX().ToPixel(context, LengthAxis.X);
                    var y = -GetRefY().ToPixel(context, LengthAxis.Y);
                    if (x != 0 || y != 0)
                        m = m.Translate(x, y);
                    context.SetTransform(m);
                    return;
                }
            }
            else
            {
                // Without a viewBox, the viewport is the marker's own width and height, there is
                // no scaling, and the transform changes only when refX or refY is nonzero.
                context.SetViewportSize(width, height);
                var x = -GetRefX().ToPixel(context, LengthAxis.X);
                var y = -GetRefY().ToPixel(context, LengthAxis.Y);
                if (x != 0 || y != 0)
                {
                    context.SetTransform(context.Transform.Translate(x, y));
                }
            }
        }
    }
}
