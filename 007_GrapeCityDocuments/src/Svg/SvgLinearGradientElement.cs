using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// Represents a <see cref="SvgLinearGradientElement"/> object.
    /// </summary>
    /// <remarks>
    /// Supported attributes: <br/>
    /// Those of <see cref="SvgGradientElement"/> <br/>
    /// <code>x1="<see cref="SvgLength">length-percentage</see>"</code> <br/>
    /// <code>y1="<see cref="SvgLength">length-percentage</see>"</code> <br/>
    /// <code>x2="<see cref="SvgLength">length-percentage</see>"</code> <br/>
    /// <code>y2="<see cref="SvgLength">length-percentage</see>"</code> <br/>
    /// </remarks>
    public class SvgLinearGradientElement : SvgGradientElement
    {
        /// <summary>
        /// Attribute factory table shared by all instances and built once in the static
        /// constructor.
        /// </summary>
        private static readonly Dictionary<string, Func<SvgAttribute>> _attributes;

        public const string SvgName = "linearGradient";

        static SvgLinearGradientElement()
        {
            // Calls the hidden version below, so the table also includes x1, y1, x2 and y2.
            _attributes = CreateGradientAttributes();
        }

        /// <summary>
        /// Parsing recognizes only the attributes listed in the shared table.
        /// </summary>
        internal override void ReadAttributes(XmlReader reader, GcSvgDocument document)
            => CreateAttributes(reader, document, _attributes);

        internal override void WriteAttributes()
            => ResetAttributes(_attributes);

        /// <summary>
        /// The clone starts as a new empty linear gradient, and DeepCopy then fills it from this
        /// element.
        /// </summary>
        internal override SvgElement CloneElement()
            => DeepCopy(new SvgLinearGradientElement());

        public SvgLinearGradientElement()
            : base(SvgElementType.LinearGradient)
        {
        }

        public override string ElementName { get { return SvgName; } }

        /// <summary>
        /// Hides the base method and extends its table with the endpoint coordinates; the static
        /// constructor relies on this version being chosen.
        /// </summary>
        internal static new Dictionary<string, Func<SvgAttribute>> CreateGradientAttributes()
        {
            var result = SvgGradientElement.CreateGradientAttributes();
            SetAttribute(result, SvgAttributeType.X1);
            SetAttribute(result, SvgAttributeType.Y1);
            SetAttribute(result, SvgAttributeType.X2);
            SetAttribute(result, SvgAttributeType.Y2);
            return result;
        }

        /// <summary>
        /// Defines the x-axis coordinate of the start point of the linear gradient.
        /// Default value is equal to <see cref="SvgLength.Zero"/>.
        /// </summary>
        public SvgLength? X1
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.X1))?.Value; }
            set
            {
                // Null clears the attribute, so the getter reports null and the default of zero
                // applies.
                if (value == null)
                    ClearAttribute(SvgAttributeType.X1);
                else
                    ((LengthAttribute)CreateAttribute(SvgAttributeType.X1)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Defines the y-axis coordinate of the start point of the linear gradient.
        /// Default value is equal to <see cref="SvgLength.Zero"/>.
        /// </summary>
        public SvgLength? Y1
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.Y1))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.Y1);
                else
                    ((LengthAttribute)CreateAttribute(SvgAttributeType.Y1)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Defines the x-axis coordinate of the end point of the linear gradient.
        /// Default value is equal to <see cref="SvgLength.RightCoordinate"/>.
        /// </summary>
        public SvgLength? X2
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.X2))?.Value; }
            set
            {
                // With no x2 the end point defaults to RightCoordinate, so an attribute-free
                // gradient runs horizontally across the box.
                if (value == null)
                    ClearAttribute(SvgAttributeType.X2);
                else
                    ((LengthAttribute)CreateAttribute(SvgAttributeType.X2)).Value = value.Value;
                Invalidate();
            }
        }

        /// <summary>
        /// Defines the y-axis coordinate of the end point of the linear gradient.
        /// Default value is equal to <see cref="SvgLength.Zero"/>.
        /// </summary>
        public SvgLength? Y2
        {
            get { return ((LengthAttribute)GetAttribute(SvgAttributeType.Y2))?.Value; }
            set
            {
                if (value == null)
                    ClearAttribute(SvgAttributeType.Y2);
                else
                    ((LengthAttribute)CreateAttribute(SvgAttributeType.Y2)).Value = value.Value;
                Invalidate();
            }
        }
    }
}
