using System.Numerics;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// A glyph's coverage cells (one byte per pixel: the count of covered mask samples) as a fill
    /// source: the glyph blits of BitmapRenderer hand one to DrawBrushRegion when a clip region is
    /// set, so the region decides which pixels are painted and the cells how strongly. Each kind
    /// reads the cells in the order its blit lays them out. A cell of FullCoverage or more paints
    /// the colour as it is; a smaller one scales its alpha; pixels outside the glyph get nothing.
    /// </summary>
    internal abstract unsafe class GlyphMaskSource : FillSource
    {
        protected readonly byte* Mask;
        protected readonly int Stride;
        readonly int _left, _top, _width, _height;
        readonly uint _color;
        readonly int _fullCoverage;

        protected GlyphMaskSource(byte* mask, int stride, int left, int top, int width, int height, uint color, int fullCoverage)
        {
            Mask = mask;
            Stride = stride;
            _left = left;
            _top = top;
            _width = width;
            _height = height;
            _color = color;
            _fullCoverage = fullCoverage;
        }

        protected int Width => _width;
        protected int Height => _height;

        /// <summary>The cell of pixel (column, row) of the visible glyph rectangle, counted from its top-left corner.</summary>
        protected abstract int Cell(int column, int row);

        internal override void GetRow(int x, int y, int count, Matrix3x2 deviceToUser, uint[] colors)
        {
            int row = y - _top;
            uint alpha = _color >> 24;
            for (int i = 0; i < count; i++)
            {
                int column = x + i - _left;
                if (row < 0 || row >= _height || column < 0 || column >= _width)
                {
                    colors[i] = 0;
                    continue;
                }
                int k = Cell(column, row);
                if (k >= _fullCoverage)
                    colors[i] = _color;
                else
                    colors[i] = ((alpha * (uint)k + (uint)(_fullCoverage >> 1)) / (uint)_fullCoverage << 24) | (_color & 0xFFFFFFu);
            }
        }
    }

    /// <summary>Cells stored row by row from the top-left (upright glyphs).</summary>
    internal sealed unsafe class CoverageBuffer : GlyphMaskSource
    {
        readonly int _skipColumns, _skipRows;

        internal CoverageBuffer(byte* mask, int stride, int skipColumns, int skipRows, int left, int top, int width, int height, uint color, int fullCoverage)
            : base(mask, stride, left, top, width, height, color, fullCoverage)
        {
            _skipColumns = skipColumns;
            _skipRows = skipRows;
        }

        protected override int Cell(int column, int row) => Mask[(row + _skipRows) * Stride + column + _skipColumns];
    }

    /// <summary>Cells stored row by row from the bottom-right (glyphs turned half a turn).</summary>
    internal sealed unsafe class HorizontalMaskSource : GlyphMaskSource
    {
        readonly int _skipColumns, _skipRows;

        internal HorizontalMaskSource(byte* mask, int stride, int skipColumns, int skipRows, int left, int top, int width, int height, uint color, int fullCoverage)
            : base(mask, stride, left, top, width, height, color, fullCoverage)
        {
            _skipColumns = skipColumns;
            _skipRows = skipRows;
        }

        protected override int Cell(int column, int row) => Mask[(Height - 1 - row + _skipRows) * Stride + Width - 1 - column + _skipColumns];
    }

    /// <summary>Cells stored column by column, the columns from the right, the rows from the top (glyphs turned a quarter).</summary>
    internal sealed unsafe class VerticalMaskSource : GlyphMaskSource
    {
        readonly int _skipRows, _skipColumns;

        internal VerticalMaskSource(byte* mask, int stride, int skipRows, int skipColumns, int left, int top, int width, int height, uint color, int fullCoverage)
            : base(mask, stride, left, top, width, height, color, fullCoverage)
        {
            _skipRows = skipRows;
            _skipColumns = skipColumns;
        }

        protected override int Cell(int column, int row) => Mask[(Width - 1 - column + _skipColumns) * Stride + row + _skipRows];
    }

    /// <summary>Cells stored column by column, the columns from the left, the rows from the bottom (glyphs turned a quarter the other way).</summary>
    internal sealed unsafe class MaskBlitContext : GlyphMaskSource
    {
        readonly int _skipRows, _skipColumns;

        internal MaskBlitContext(byte* mask, int stride, int skipRows, int skipColumns, int left, int top, int width, int height, uint color, int fullCoverage)
            : base(mask, stride, left, top, width, height, color, fullCoverage)
        {
            _skipRows = skipRows;
            _skipColumns = skipColumns;
        }

        protected override int Cell(int column, int row) => Mask[(column + _skipColumns) * Stride + Height - 1 - row + _skipRows];
    }
}
