using System.Numerics;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// A hatch brush as a fill source: its 8 x 8 pattern repeats over the device pixels (so the
    /// hatch stays crisp whatever the transform), set bits in the fore colour, the others in the
    /// back colour.
    /// </summary>
    internal sealed class HatchBrushFill : FillSource
    {
        private readonly byte[] _pattern;
        private readonly uint _fore, _back;

        public HatchBrushFill(HatchBrush brush)
        {
            _pattern = brush.GetPattern();
            _fore = (uint)brush.ForeColor.ToArgb();
            _back = (uint)brush.BackColor.ToArgb();
        }

        internal override void GetRow(int x, int y, int count, Matrix3x2 deviceToUser, uint[] colors)
        {
            byte bits = _pattern[y & 7];
            for (int i = 0; i < count; i++)
                colors[i] = (bits & (0x80 >> ((x + i) & 7))) != 0 ? _fore : _back;
        }
    }
}
