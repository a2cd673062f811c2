using GrapeCity.Documents.Common;
using System;
using System.Drawing;

namespace GrapeCity.Documents.Layout
{
    /// <summary>
    /// Represents a client-managed point on a <see cref="LayoutRect"/>.
    /// You can use this point to connect a flowchart Shape to a LayoutRect,
    /// for example.
    /// </summary>
    public class AnchorPoint
    {
        readonly LayoutRect rect;
        /// <summary>
        /// widthFactor and heightFactor scale the rect's width and height; leftOffset and topOffset are added as fixed offsets, as
        /// UpdateLocation shows.
        /// </summary>
        float widthFactor;
        float leftOffset;
        float heightFactor;
        float topOffset;
        PointF location;   //relative to rect.P0

        internal AnchorPoint(LayoutRect rect, 
            float widthFactor, float heightFactor, float leftOffset, float topOffset)
        {
            this.rect = rect;
            this.widthFactor = widthFactor;
            this.leftOffset = leftOffset;
            this.heightFactor = heightFactor;
            this.topOffset = topOffset;
        }

        /// <summary>
        /// Gets the <see cref="LayoutRect"/> this AnchorPoint is bound to.
        /// </summary>
        public LayoutRect Rect { get { return rect; } }

        /// <summary>
        /// Gets the <see cref="LayoutView"/> the Rect is contained by. May be null.
        /// </summary>
        public LayoutView View { get { return rect.View; } }
        
        /// <summary>
        /// Gets the location of the AnchorPoint relative to the Rect's top-left corner.
        /// </summary>
        public PointF Location { get { return location; } }

        /// <summary>
        /// Gets the transformed location of the AnchorPoint.
        /// </summary>
        public PointF TransformedLocation
        {
            get
            {
                // A detached rect yields the untransformed location.
                return rect.View?.Transform.Transform(location) ?? location;
            }
        }

        /// <summary>
        /// Gets the transformation matrix that translates the AnchorPoint's coordinates
        /// to the <see cref="View"/>'s coordinates.
        /// </summary>
        public Matrix Transform
        {
            get
            {
                // Without a view the matrix is a plain translation to the location.
                return rect.View?.Transform.Translate(location) ?? Matrix.CreateTranslation(location);
            }
        }

        /// <summary>
        /// Gets or sets a value that defines the x-position of the AnchorPoint
        /// relative to the width of the rect.
        /// </summary>
        public float WidthFactor
        {
            get { return widthFactor; }
            set
            {
                // Assigning an equal value raises no change notification.
                if (widthFactor != value)
                {
                    widthFactor = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that defines the y-position of the AnchorPoint
        /// relative to the height of the rect.
        /// </summary>
        public float HeightFactor
        {
            get { return heightFactor; }
            set
            {
                if (heightFactor != value)
                {
                    heightFactor = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that defines the x-position of the AnchorPoint
        /// relative to the left side of the rect.
        /// </summary>
        public float LeftOffset
        {
            get { return leftOffset; }
            set
            {
                if (leftOffset != value)
                {
                    leftOffset = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that defines the y-position of the AnchorPoint
        /// relative to the top side of the rect.
        /// </summary>
        public float TopOffset
        {
            get { return topOffset; }
            set
            {
                if (topOffset != value)
                {
                    topOffset = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Maps this AnchorPoint to the target view.
        /// </summary>
        /// <param name="targetView">The <see cref="LayoutView"/> to map this AnchorPoint to.</param>
        public PointF MapToView(LayoutView targetView)
        {
            var srcView = rect.View;
            if (srcView == null)
            {
                LayoutException.Throw(FaultReason.AnchorPointRectIsDetached, rect.Tag);
            }
            // A null target maps into the source view's transformed space.
            if (targetView == null)
            {
                return srcView.Transform.Transform(location);
            }
            // Across views the point goes out through the source transform and back through the
            // target's inverse; within the same view it is returned unchanged.
            if (targetView != srcView)
            {
                return targetView.InverseTransform.Transform
                    (srcView.Transform.Transform(location));
            }
            return location;
        }


        /// <summary>
        /// Maps this AnchorPoint to the specified rect. 
        /// When this method returns, the coordinates are relative to the target rect's
        /// P0 (as if the value returned from <see cref="MapToView(LayoutView)"/> 
        /// was transformed with the target rect's View.InverseTransform).
        /// </summary>
        /// <remarks>
        /// If the source rect and the target rect are not in the same view, 
        /// anchorPoint.MapToView(targetRect.View) method is called to obtain the
        /// point in the target rect's view coordinate space and that point
        /// is converted to coordinate space relative to the target rect.
        /// </remarks>
        /// <param name="targetRect">
        /// A resolved and valid non-null rect in a view. May not be null.
        /// </param>
        /// <returns>The location of this AnchorPoint relative to the target rect.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="targetRect"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="LayoutException">
        /// The target rect is not resolved, the target rect or the rect this AnchorPoint is
        /// bound to is not contained by a view.
        /// </exception>
        public PointF MapToRect(LayoutRect targetRect)
        {
            if (targetRect == null)
            {
                throw new ArgumentNullException(nameof(targetRect));
            }
            if (!targetRect.ResolvedAndValid)
            {
                LayoutException.Throw(FaultReason.TargetRectIsNotResolved, targetRect.Tag);
            }
            var tV = targetRect.View;
            if (tV == null)
            {
                LayoutException.Throw(FaultReason.TargetRectIsDetached, targetRect.Tag);
            }
            var srcView = rect.View;
            if (srcView == null)
            {
                LayoutException.Throw(FaultReason.AnchorPointRectIsDetached, rect.Tag);
            }
            // p ends up in the target view's coordinates before the target rect's P0 is
            // subtracted.
            var p = location;
            if (tV != srcView)
            {
                p = tV.InverseTransform.Transform(srcView.Transform.Transform(p));
            }
            // Each case undoes the matching UpdateLocationRotated method, giving coordinates in
            // the target rect's unrotated frame. Although default is listed first, it applies only
            // to angles without their own case, so 180 and any other angle take the negated form.
            switch (targetRect.RotationAngle)
            {
                case 0:
                    return new PointF(p.X - targetRect.P0X, p.Y - targetRect.P0Y);
                default:
                    return new PointF(targetRect.P0X - p.X, targetRect.P0Y - p.Y);
                case 90:
                    return new PointF(p.Y - targetRect.P0Y, targetRect.P0X - p.X);
                case 270:
                    return new PointF(targetRect.P0Y - p.Y, p.X - targetRect.P0X);
            }

        }

        /// <summary>
        /// On each axis the location is factor times size, plus the fixed offset, plus the caller's
        /// offset.
        /// </summary>
        internal void UpdateLocation(float width, float height, float offsetX, float offsetY)
        {
            location = new PointF(widthFactor * width + leftOffset + offsetX, heightFactor * height + topOffset + offsetY);
        }
        /// <summary>
        /// A 180 rotation negates both coordinates.
        /// </summary>
        internal void UpdateLocationRotated180(float width, float height, float offsetX, float offsetY)
        {
            location = new PointF(-(widthFactor * width + leftOffset + offsetX), -(heightFactor * height + topOffset + offsetY));
        }
        /// <summary>
        /// Maps (x, y) to (-y, x). With wf 0.5, width 100, hf 0, to 10 and all other terms 0, the
        /// point (50, 10) becomes (-10, 50), and the 90 case in MapToRect turns it back into (50,
        /// 10).
        /// </summary>
        internal void UpdateLocationRotated90(float width, float height, float offsetX, float offsetY)
        {
            location = new PointF(-(heightFactor * height + topOffset + offsetY), widthFactor * width + leftOffset + offsetX);
        }
        /// <summary>
        /// Maps (x, y) to (y, -x), the inverse of the 90 case.
        /// </summary>
        internal void UpdateLocationRotated270(float width, float height, float offsetX, float offsetY)
        {
            location = new PointF(heightFactor * height + topOffset + offsetY, -(widthFactor * width + leftOffset + offsetX));
        }

        /// <summary>
        /// Requires the rect to be in a view, since r.View is dereferenced. A change on the view's
        /// root rect is reported as a size change; on any other rect it is reported as a location
        /// change.
        /// </summary>
        void OnChanged()
        {
            var r = this.rect;
            r.OnChanged();
            if (r.View.Root == r)
            {
                r.OnSizeChanged();
            }
            else
            {
                r.OnLocationChanged();
            }
        }
    }
}
