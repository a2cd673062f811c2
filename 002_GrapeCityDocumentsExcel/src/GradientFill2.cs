/*
 * Holds gradient fill settings (a gradient spec, an enabled flag, a center point and a reflect
 * flag), each plain settable.
 */
using System.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Gradient fill settings.
    /// </summary>
    internal class GradientFill2
    {
        /// <summary>
        /// Null until set, even though Enabled starts true with no gradient assigned.
        /// </summary>
        private GradientSpec _gradient;
        private bool _reflect;
        private bool _enabled = true;
        /// <summary>
        /// PointF is a struct, so change Center by assigning a whole new point.
        /// </summary>
        private PointF _center = new PointF(0.5f, 0.5f);

        public GradientSpec Gradient
        {
            get => _gradient;
            set => _gradient = value;
        }

        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public PointF Center
        {
            get => _center;
            set => _center = value;
        }

        public bool Reflect
        {
            get => _reflect;
            set => _reflect = value;
        }
    }
}
