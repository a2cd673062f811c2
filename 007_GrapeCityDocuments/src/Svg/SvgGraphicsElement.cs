/*
 * Abstract base for SVG graphics elements. It stores the owning graphics element behind the
 * ParentGraphics override and hands subclasses the shared element attribute table, which they
 * extend with their own attributes.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Svg
{
    public abstract class SvgGraphicsElement : SvgElement
    {
        private SvgGraphicsElement _ownerElement;

        protected SvgGraphicsElement(SvgElementType elementType)
            : base(elementType)
        {
        }

        internal override SvgGraphicsElement ParentGraphics
        {
            get => _ownerElement;
            set => _ownerElement = value;
        }

        #region Element Definition

        internal static Dictionary<string, System.Func<SvgAttribute>> CreateGraphicsAttributeFactories()
        {
            return SvgElement.GetElementFactory();
        }

        #endregion
    }
}
