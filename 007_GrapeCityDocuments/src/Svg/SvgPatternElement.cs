using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Buffers;
using System.ComponentModel;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// Represents a <see cref="SvgPatternElement"/> object.
    /// </summary>
    /// <remarks>
    /// Supported attributes: <br/>
    /// <code>x="<see cref="SvgLength"/>"</code> <br/>
    /// <code>y="<see cref="SvgLength"/>"</code> <br/>
    /// <code>width="<see cref="SvgLength"/>"</code> <br/>
    /// <code>height="<see cref="SvgLength"/>"</code> <br/>
    /// <code>preserveAspectRatio="<see cref="SvgPreserveAspectRatio">[defer] [align] [meetOrSlice]</see>"</code> <br/>
    /// <code>viewBox="<see cref="SvgViewBox"/>"</code> <br/>
    /// <code>patternUnits="<see cref="SvgUnitType">userSpaceOnUse | objectBoundingBox</see>"</code> <br/>
    /// <code>patternContentUnits="<see cref="SvgUnitType">userSpaceOnUse | objectBoundingBox</see>"</code> <br/>
    /// <code>patternTransform="<see cref="SvgTransform">transform-list</see>"</code> <br/>
    /// <code>href="<see cref="SvgReference"/>"</code> <br/>
    /// <code xml:space="preserve">xlink:href="<see cref="SvgReference"/>"</code> <br/>
    /// </remarks>
    public class SvgPatternElement : SvgElement
    {
        /// <summary>
        /// Attribute factory table shared by all patterns and built once in the static constructor.
        /// </summary>
        private static readonly Dictionary<string, Func<SvgAttribute>> _attributes;

        public const string SvgName = "pattern";

        static SvgPatternElement()
        {
            _attributes = CreatePatternAttributes();
        }

        internal override void ReadAttributes(XmlReader reader, GcSvgDocument document)
            => CreateAttributes(reader, document, _attributes);

        internal override void WriteAttributes()
            => ResetAttributes(_attributes);

        internal override SvgElement CloneElement()
            => DeepCopy(new SvgPatternElement());

        public SvgPatternElement() : base(SvgElementType.Pattern)
        {
        }

        public override string ElementName { get { return SvgName; } }

        internal static Dictionary<string, Func<SvgAttribute>> CreatePatternAttributes()
        {
            var result = SvgElement.CreateAttributes();
            SetAttribute(result, SvgAttributeType.X);
            SetAttribute(result, SvgAttributeType.Y);
            SetAttribute(result, SvgAttributeType.Width);
            SetAttribute(result, SvgAttributeType.Height);
            SetAttribute(result, SvgAttributeType.PreserveAspectRatio);
            SetAttribute(result, SvgAttributeType.ViewBox);
            SetAttribute(result, SvgAttributeType.PatternUnits);
            SetAttribute(result, SvgAttributeType.PatternContentUnits);
            // The third argument registers "transform" as an alias, so a plain transform attribute
            // is also read into patternTransform.
            SetAttribute(result, SvgAttributeType.PatternTransform, "transform");
            SetAttribute(result, SvgAttributeType.Href);
            SetAttribute(result, SvgAttributeType.XLinkHref);
            return result;
        }

        /// <summary>
        /// Tile content is clipped unless overflow is explicitly Visible.
        /// </summary>
        internal override bool IsOverflowClipped()
        {
            var a = GetAttribute(SvgAttributeType.Overflow) as EnumAttribute<SvgOverflow>;
            if (a != null && a.Value == SvgOverflow.Visible)
                return false;
            return true;
        }

        /// <summary>
        /// Specifies the x-axis coordinate of the pattern tile.
        /// Default value is <see cref="SvgLength.Zero"/>.
        /// </summary>
        public SvgLength? X
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.X))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.X);
                else
                    ((LengthAttribute)CreateAttribute(SvgAttributeType.X)).Value = value.Value;
                Invalidate();
            }
        }

        internal SvgLength GetX()
        {
            var a = GetAttribute(SvgAttributeType.X) as LengthAttribute;
            if (a != null)
                return a.Value;
            return SvgLength.Zero;
        }

        /// <summary>
        /// Specifies the y-axis coordinate of the pattern tile.
        /// Default value is <see cref="SvgLength.Zero"/>.
        /// </summary>
        public SvgLength? Y
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.Y))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.Y);
                else
                    ((LengthAttribute)CreateAttribute(SvgAttributeType.Y)).Value = value.Value;
                Invalidate();
            }
        }

        internal SvgLength GetY()
        {
            var a = GetAttribute(SvgAttributeType.Y) as LengthAttribute;
            if (a != null)
                return a.Value;
            return SvgLength.Zero;
        }

        /// <summary>
        /// Specifies the width of the pattern tile.
        /// Default value is <see cref="SvgLength.Zero"/>.
        /// </summary>
        public SvgLength? Width
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.Width))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.Width);
                else
                    ((LengthAttribute)CreateAttribute(SvgAttributeType.Width)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// A width of Auto is treated as zero, just like an absent attribute.
        /// </summary>
        internal SvgLength GetWidth()
        {
            var a = GetAttribute(SvgAttributeType.Width) as LengthAttribute;
            if (a != null)
            {
                if (a.Value.Units != SvgLengthUnits.Auto)
                    return a.Value;
            }
            return SvgLength.Zero;
        }

        /// <summary>
        /// Specifies the height of the pattern tile.
        /// Default value is <see cref="SvgLength.Zero"/>.
        /// </summary>
        public SvgLength? Height
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.Height))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.Height);
                else
                    ((LengthAttribute)CreateAttribute(SvgAttributeType.Height)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// As with width, Auto and absence both resolve to zero.
        /// </summary>
        internal SvgLength GetHeight()
        {
            var a = GetAttribute(SvgAttributeType.Height) as LengthAttribute;
            if (a != null)
            {
                if (a.Value.Units != SvgLengthUnits.Auto)
                    return a.Value;
            }
            return SvgLength.Zero;
        }

        /// <summary>
        /// Defines how to fit this element to the specified position and size.
        /// Default value is <see cref="SvgPreserveAspectRatio.Default"/>.
        /// </summary>
        /// <remarks>
        /// This attribute is effective if the <see cref="ViewBox"/> attribute is not none.
        /// </remarks>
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

        internal SvgPreserveAspectRatio GetPreserveAspectRatio()
        {
            var a = GetAttribute(SvgAttributeType.PreserveAspectRatio) as PreserveAspectRatioAttribute;
            if (a != null)
                return a.Value;
            return SvgPreserveAspectRatio.Default;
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
        /// Defines the coordinate system that attributes <see cref="X"/>, <see cref="Height"/>,
        /// <see cref="Y"/> and <see cref="Width"/> refer to.
        /// Default value is <see cref="SvgUnitType.ObjectBoundingBox"/>.
        /// </summary>
        public SvgUnitType? PatternUnits
        {
            get { return ((EnumAttribute<SvgUnitType>)GetAttribute(SvgAttributeType.PatternUnits))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.PatternUnits);
                else
                    ((EnumAttribute<SvgUnitType>)CreateAttribute(SvgAttributeType.PatternUnits)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Unlike content units, tile geometry defaults to ObjectBoundingBox.
        /// </summary>
        internal SvgUnitType GetPatternUnits()
        {
            var a = GetAttribute(SvgAttributeType.PatternUnits) as EnumAttribute<SvgUnitType>;
            if (a != null)
                return a.Value;
            return SvgUnitType.ObjectBoundingBox;
        }

        /// <summary>
        /// Defines the coordinate system for the content of this element.
        /// Default value is <see cref="SvgUnitType.UserSpaceOnUse"/>.
        /// </summary>
        /// <remarks>
        /// If this element has the <see cref="ViewBox"/> attribute, the value is overruled.
        /// </remarks>
        public SvgUnitType? PatternContentUnits
        {
            get { return ((EnumAttribute<SvgUnitType>)GetAttribute(SvgAttributeType.PatternContentUnits))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.PatternContentUnits);
                else
                    ((EnumAttribute<SvgUnitType>)CreateAttribute(SvgAttributeType.PatternContentUnits)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Content defaults to UserSpaceOnUse, the opposite default of patternUnits.
        /// </summary>
        internal SvgUnitType GetPatternContentUnits()
        {
            var a = GetAttribute(SvgAttributeType.PatternContentUnits) as EnumAttribute<SvgUnitType>;
            if (a != null)
                return a.Value;
            return SvgUnitType.UserSpaceOnUse;
        }

        /// <summary>
        /// Specifies additional transformation of the pattern.
        /// </summary>
        public List<SvgTransform> PatternTransform
        {
            get { return ((TransformListAttribute)GetAttribute(SvgAttributeType.PatternTransform))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.PatternTransform);
                else
                    ((TransformListAttribute)CreateAttribute(SvgAttributeType.PatternTransform)).Value = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Sets pattern transformation to the <see cref="PatternTransform"/> attribute.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override List<SvgTransform> Transform
        {
            // The inherited Transform is redirected to patternTransform, matching the "transform"
            // alias used when reading.
            get { return ((TransformListAttribute)GetAttribute(SvgAttributeType.PatternTransform))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.PatternTransform);
                else
                    ((TransformListAttribute)CreateAttribute(SvgAttributeType.PatternTransform)).Value = value;
                Invalidate();
            }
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
                    // Both spellings are cleared so no stale xlink:href remains visible through
                    // the getter.
                    ClearAttribute(SvgAttributeType.Href);
                    ClearAttribute(SvgAttributeType.XLinkHref);
                }
                else
                {
                    var refType = value.ReferenceType;
                    // Only ID references (or None) are accepted; other reference types throw.
                    if (refType != SvgReferenceType.ID && refType != SvgReferenceType.None)
                        throw SvgException.ReferenceIDOnly(refType, nameof(SvgPatternElement));
                    // An existing xlink:href is updated in place, and an existing href as well; otherwise
                    // href is created.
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
