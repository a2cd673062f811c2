using System;
using System.Collections.Generic;
using System.ComponentModel;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;
using Matrix = System.Numerics.Matrix3x2;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// Represents a <see cref="SvgGradientElement"/> object.
    /// </summary>
    /// <remarks>
    /// Supported attributes: <br/>
    /// <code>gradientUnits="<see cref="SvgUnitType">userSpaceOnUse | objectBoundingBox</see>"</code> <br/>
    /// <code>gradientTransform="<see cref="SvgTransform">transform-list</see>"</code> <br/>
    /// <code>spreadMethod="<see cref="SvgSpreadMethod">pad | reflect | repeat</see>"</code> <br/>
    /// <code>href="<see cref="SvgReference"/>"</code> <br/>
    /// <code xml:space="preserve">xlink:href="<see cref="SvgReference"/>"</code> <br/>
    /// </remarks>
    public abstract class SvgGradientElement : SvgElement
    {
        /// <summary>
        /// Concrete subclasses pass their own element type; the base class holds only the
        /// attributes shared by all gradients.
        /// </summary>
        protected SvgGradientElement(SvgElementType elementType) 
            : base(elementType)
        {
        }

        /// <summary>
        /// Builds the attribute factory table shared by gradients, so a subclass can extend it with
        /// its own geometry attributes.
        /// </summary>
        internal static Dictionary<string, Func<SvgAttribute>> CreateGradientAttributes()
        {
            var result = SvgElement.CreateAttributes();
            SetAttribute(result, SvgAttributeType.GradientUnits);
            SetAttribute(result, SvgAttributeType.GradientTransform);
            SetAttribute(result, SvgAttributeType.SpreadMethod);
            // Both href and xlink:href are registered so either spelling is accepted when reading.
            SetAttribute(result, SvgAttributeType.Href);
            SetAttribute(result, SvgAttributeType.XLinkHref);
            return result;
        }

        /// <summary>
        /// Specifies the coordinate system when this element is referenced while rendering.
        /// Default value is <see cref="SvgUnitType.ObjectBoundingBox"/>.
        /// </summary>
        public SvgUnitType? GradientUnits
        {
            get { return ((EnumAttribute<SvgUnitType>)GetAttribute(SvgAttributeType.GradientUnits))?.Value; }
            set
            {
                // Assigning null removes the attribute, so the getter returns null and rendering
                // falls back to the object bounding box default.
                if (value == null)
                    ClearAttribute(SvgAttributeType.GradientUnits);
                else
                    ((EnumAttribute<SvgUnitType>)CreateAttribute(SvgAttributeType.GradientUnits)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Resolves the effective units: this element's own attribute first, then the referenced
        /// gradient's, then ObjectBoundingBox. Only one level of reference is consulted here.
        /// </summary>
        internal SvgUnitType GetGradientUnits(SvgGradientElement href)
        {
            var a = GetAttribute(SvgAttributeType.GradientUnits);
            if (a == null && href != null)
                a = href.GetAttribute(SvgAttributeType.GradientUnits);
            // A type test rather than a cast, so a missing attribute or one of another type yields
            // the default instead of throwing.
            if (a is EnumAttribute<SvgUnitType> ga)
                return ga.Value;
            return SvgUnitType.ObjectBoundingBox;
        }

        /// <summary>
        /// Specifies a transformation that is applied to the new coordinate system initially established
        /// based on the value of attribute <see cref="SvgElement.Transform"/>.
        /// </summary>
        public List<SvgTransform> GradientTransform
        {
            get { return ((TransformListAttribute)GetAttribute(SvgAttributeType.GradientTransform))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.GradientTransform);
                else
                    ((TransformListAttribute)CreateAttribute(SvgAttributeType.GradientTransform)).Value = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Follows the same lookup order as the units: own attribute, then the referenced gradient,
        /// then identity.
        /// </summary>
        internal Matrix GetGradientTransformMatrix(LayoutContext context, SvgGradientElement href)
        {
            var a = GetAttribute(SvgAttributeType.GradientTransform);
            if (a == null && href != null)
                a = href.GetAttribute(SvgAttributeType.GradientTransform);
            if (a is TransformListAttribute ta)
                return SvgTransform.CreateTransformMatrix(context, ta.Value);
            return Matrix.Identity;
        }

        /// <summary>
        /// Sets gradient transformation to the <see cref="GradientTransform"/> attribute.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override List<SvgTransform> Transform
        {
            // The inherited Transform is redirected to gradientTransform, so setting Transform
            // never writes a separate transform attribute.
            get { return ((TransformListAttribute)GetAttribute(SvgAttributeType.GradientTransform))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.GradientTransform);
                else
                    ((TransformListAttribute)CreateAttribute(SvgAttributeType.GradientTransform)).Value = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Specifies what happens if the gradient starts or ends inside the bounds of the target rectangle.
        /// Default value is <see cref="SvgSpreadMethod.Pad"/>.
        /// </summary>
        public SvgSpreadMethod? SpreadMethod
        {
            get { return ((EnumAttribute<SvgSpreadMethod>)GetAttribute(SvgAttributeType.SpreadMethod))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.SpreadMethod);
                else
                    ((EnumAttribute<SvgSpreadMethod>)CreateAttribute(SvgAttributeType.SpreadMethod)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// The spread method is inherited from href when this element has none, and defaults to
        /// Pad.
        /// </summary>
        internal SvgSpreadMethod GetSpreadMethod(SvgGradientElement href)
        {
            var a = GetAttribute(SvgAttributeType.SpreadMethod);
            if (a == null && href != null)
                a = href.GetAttribute(SvgAttributeType.SpreadMethod);
            if (a is EnumAttribute<SvgSpreadMethod> sa)
                return sa.Value;
            return SvgSpreadMethod.Pad;
        }

        /// <summary>
        /// Specifies a reference to another element.
        /// </summary>
        public SvgReference Href
        {
            get
            {
                //href or xlink:href
                var a = GetAttribute(SvgAttributeType.Href);
                // href takes precedence over xlink:href when both are present.
                if (a == null)
                    return ((ReferenceAttribute)GetAttribute(SvgAttributeType.XLinkHref))?.Value;
                else
                    return ((ReferenceAttribute)a).Value;
            }
            set
            {
                if (value == null)
                {
                    // Clearing removes both spellings so the getter cannot fall back to a leftover
                    // xlink:href.
                    ClearAttribute(SvgAttributeType.Href);
                    ClearAttribute(SvgAttributeType.XLinkHref);
                }
                else
                {
                    var refType = value.ReferenceType;
                    // Only ID references (or None) are accepted here; any other reference type
                    // throws.
                    if (refType != SvgReferenceType.ID && refType != SvgReferenceType.None)
                        throw SvgException.ReferenceIDOnly(refType, nameof(SvgGradientElement));
                    // An existing xlink:href is updated in place, keeping the spelling the
                    // document already uses, and an existing href as well; otherwise href is created.
                    var a = GetAttribute(SvgAttributeType.XLinkHref);
                    if (a == null || GetAttribute(SvgAttributeType.Href) != null)
                        ((ReferenceAttribute)CreateAttribute(SvgAttributeType.Href)).Value = value;
                    if (a != null)
                        ((ReferenceAttribute)a).Value = value;
                }
                Invalidate();
            }
        }
    }
}
