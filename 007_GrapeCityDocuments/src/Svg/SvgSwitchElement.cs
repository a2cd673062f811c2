/*
 * Models a switch element, which processes at most one child: the first one that is a graphics
 * element and passes ConditionEvaluator. Hit testing, measuring and painting each take a snapshot
 * of the children and stop at the first match. The attribute table adds nothing to the graphics
 * element attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// Represents the <c>switch</c> element.
    /// </summary>
    public class SvgSwitchElement : SvgGraphicsElement
    {
        #region object model

        /// <summary>
        /// Initializes a new instance of the <see cref="SvgSwitchElement"/> class.
        /// </summary>
        public SvgSwitchElement()
            : base(SvgElementType.Switch)
        {
        }

        /// <summary>
        /// Represents the name of the <c>switch</c> element.
        /// </summary>
        public const string SvgName = "switch";

        /// <summary>
        /// Gets the name of the element.
        /// </summary>
        public override string ElementName => SvgName;

        #endregion

        /// <summary>
        /// Shared by every instance and built from the graphics element set without any additions.
        /// </summary>
        private static readonly Dictionary<string, Func<SvgAttribute>> _attributeFactories = CreateGraphicsAttributeFactories();

        internal new static Dictionary<string, Func<SvgAttribute>> CreateGraphicsAttributeFactories()
        {
            var dic = SvgGraphicsElement.CreateGraphicsAttributeFactories();

            return dic;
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
            return this.CloneCore(new SvgSwitchElement());
        }

        /// <summary>
        /// Null or empty children produce no hit test, and non-graphics children are skipped
        /// without ending the search.
        /// </summary>
        internal override void HitTestFirstValidChild(HitTestContext sgp)
        {
            var children = this.Children;
            var childCount = children?.Count ?? 0;
            if (childCount > 0)
            {
                // A snapshot, so the loop works on a fixed array of the children taken at this
                // point.
                var cs = children.ToArray();
                for (int i = 0; i < childCount; i++)
                {
                    if (cs[i] is SvgGraphicsElement child)
                    {
                        if (ConditionEvaluator.Evaluate(sgp, child))
                        {
                            child.HitTest(sgp);
                            break;
                        }
                    }
                }
            }
        }

        internal override void RenderFirstValidChild(RenderContext g)
        {
            var children = this.Children;
            var childCount = children?.Count ?? 0;
            if (childCount > 0)
            {
                var cs = children.ToArray();
                for (int i = 0; i < childCount; i++)
                {
                    if (cs[i] is SvgGraphicsElement child && ConditionEvaluator.Evaluate(g, child))
                    {
                        // The chosen child gets this switch's ParentGraphics rather than the
                        // switch itself.
                        child.ParentGraphics = this.ParentGraphics;
                        // beginGroup is false, so the child does not open its own group.
                        child.Render(g, false);
                        break;
                    }
                }
            }
        }

        internal override void PaintFirstValidChild(PaintContext g)
        {
            var children = this.Children;
            var childCount = children?.Count ?? 0;
            if (childCount > 0)
            {
                var cs = children.ToArray();
                for (int i = 0; i < childCount; i++)
                {
                    if (cs[i] is SvgGraphicsElement child && ConditionEvaluator.Evaluate(g, child))
                    {
                        // Uses the same ParentGraphics handoff as Render, so measuring and
                        // painting see the same parent.
                        child.ParentGraphics = this.ParentGraphics;
                        child.Paint(g);
                        break;
                    }
                }
            }
        }

    }
}
