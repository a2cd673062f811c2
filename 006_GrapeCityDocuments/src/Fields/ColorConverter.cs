using System.Drawing;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// Turns the Word model's formatting values into the values drawing takes.
    /// </summary>
    internal static class ColorConverter
    {
        /// <summary>
        /// A DrawingML color as a drawing color: its RGB with the opacity (1 - transparency) as
        /// alpha, rounded to the nearest step.
        /// </summary>
        internal static Color ToColor(SolidColor color)
        {
            return Color.FromArgb((int)((1f - color.Transparency) * byte.MaxValue + 0.5f), color.RGB);
        }
    }
}
