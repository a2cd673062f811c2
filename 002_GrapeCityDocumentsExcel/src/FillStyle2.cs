/*
 * Holds a fill's type, color and opacity as plain settable values.
 */
using System.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Fill settings.
    /// </summary>
    internal class FillStyle2
    {
        public FillKind FillType
        {
            get => _fillType;
            set => _fillType = value;
        }

        public Color Color
        {
            get => _color;
            set => _color = value;
        }

        public double Opacity
        {
            get => _opacity;
            set => _opacity = value;
        }

        /// <summary>
        /// A new instance is a solid fill whose color is Color.Transparent (alpha 0) at opacity 1.
        /// </summary>
        private Color _color = Color.Transparent;
        private double _opacity = 1d;
        private FillKind _fillType = FillKind.Solid;
    }
}
