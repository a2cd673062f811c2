using System;
using System.Drawing;

namespace GrapeCity.Documents.Drawing
{
    public abstract partial class GcGraphics
    {
        /// <summary>
        /// Makes an off-screen group of the given device pixels: what is drawn on its
        /// <see cref="IGcTransparencyGroup.Graphics"/> is later put back with <see cref="Composite"/>
        /// or turned into a soft mask with <see cref="CreateTransparencyMask"/>. Only a surface whose
        /// <see cref="Features"/> include <see cref="GcGraphicsFeatures.TransparencyGroups"/> makes groups.
        /// </summary>
        /// <param name="bounds">The group's pixels on this surface.</param>
        /// <param name="isolated">The group starts transparent instead of with a copy of the backdrop.</param>
        /// <param name="knockout">Each object of the group is composited with the group's initial backdrop, not with the earlier objects.</param>
        /// <param name="forMask">The group is drawn to be used as a soft mask.</param>
        public virtual IGcTransparencyGroup CreateTransparencyGroup(Rectangle bounds, bool isolated, bool knockout, bool forMask)
        {
            throw new NotSupportedException($"{GetType().Name} does not support transparency groups.");
        }

        /// <summary>
        /// Draws the <paramref name="sourceRect"/> pixels of a group onto this surface with their top
        /// left corner at <paramref name="location"/> (device pixels), multiplied by
        /// <paramref name="alpha"/> when given, and blended by <see cref="BlendMode"/>.
        /// </summary>
        public virtual void Composite(IGcTransparencyGroup group, Rectangle sourceRect, Point location, float? alpha)
        {
            throw new NotSupportedException($"{GetType().Name} does not support transparency groups.");
        }

        /// <summary>
        /// Makes a soft mask from a group drawn for a mask: its alpha, or its luminosity, gives each
        /// pixel's coverage, passed through <paramref name="filter"/> when given. The result is the
        /// surface's own mask object, for <see cref="SetTransparencyMask"/>; null when the surface
        /// makes none.
        /// </summary>
        public virtual object CreateTransparencyMask(IGcTransparencyGroup group, TransparencyMaskType maskType, Rectangle bounds, IGcTransparencyMaskFilter filter)
        {
            return null;
        }

        /// <summary>
        /// Applies a mask made by <see cref="CreateTransparencyMask"/> to what is drawn from now
        /// on; null removes it.
        /// </summary>
        public virtual void SetTransparencyMask(object mask)
        {
        }

        /// <summary>
        /// Starts a run of drawing calls that the surface may batch (a page rendered in one go);
        /// ends with <see cref="EndBlockOperation"/>. Calls may nest.
        /// </summary>
        public virtual void BeginBlockOperation()
        {
        }

        /// <summary>Ends the run started by <see cref="BeginBlockOperation"/>.</summary>
        public virtual void EndBlockOperation()
        {
        }
    }
}
