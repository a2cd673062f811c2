using System;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The frame of a picture as the PDF export draws it.</summary>
    internal partial class PictureFormat
    {
        /// <summary>
        /// The picture format this one takes its unset properties from (a grouped shape's picture
        /// from the group's): set through the flag tree's Parent, which SetParent keeps as parent.
        /// </summary>
        internal PictureFormat Parent
        {
            get { return this.parent; }
            set { base.Parent = value; }
        }

        /// <summary>
        /// The corner radius of the picture's frame in points: for a picture framed as a rounded
        /// rectangle, its first adjustment (the corner as a part of the shorter side, 0.16667 when
        /// the shape has none) of the shorter side; 0 for a plain rectangle or any other frame.
        /// </summary>
        internal double CornerRadius
        {
            get
            {
                if (this.owner == null || this.owner.AutoShapeType != AutoShapeType.RoundedRectangle)
                {
                    return 0d;
                }
                double corner = 0.16667;
                AdjustmentList adjustments = this.owner.Adjustments;
                if (adjustments != null && adjustments.Count > 0)
                {
                    corner = adjustments[0];
                }
                corner = Math.Max(0d, Math.Min(0.5, corner));
                return Math.Min(this.owner.Width, this.owner.Height) * corner;
            }
        }
    }
}
