/*
 * Fills a path with a two-colour hatch pattern. The constructor turns the pattern's back and fore
 * colours into Color values and picks a hatch style by the pattern type's integer value. Paint
 * builds a new HatchBrush on each call, adjusting both colours for the fill mode.
 */
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
    // BACKCOLOR と ForeColor で塗りつぶす、Pattern fill
    internal class PatternFillPainter : FillStyle
    {
        private readonly Color _backColor;

        private readonly Color _foreColor;

        private readonly HatchStyle _hatch;

        /// <summary>
        /// Indexed directly by (int)patternFill.Type, so the order must match that enumeration; a
        /// value outside the table's 54 entries throws IndexOutOfRangeException in the constructor.
        /// </summary>
        private static readonly HatchStyle[] s_hatchTable =
        {
            HatchStyle.Percent05, HatchStyle.Percent10, HatchStyle.Percent20, HatchStyle.Percent25,
            HatchStyle.Percent30, HatchStyle.Percent40, HatchStyle.Percent50, HatchStyle.Percent60,
            HatchStyle.Percent70, HatchStyle.Percent75, HatchStyle.Percent80, HatchStyle.Percent90,
            HatchStyle.Horizontal, HatchStyle.Vertical, HatchStyle.LightHorizontal, HatchStyle.LightVertical,
            HatchStyle.DarkHorizontal, HatchStyle.DarkVertical, HatchStyle.NarrowHorizontal, HatchStyle.NarrowVertical,
            HatchStyle.DashedHorizontal, HatchStyle.DashedVertical, HatchStyle.LargeGrid, HatchStyle.ForwardDiagonal,
            HatchStyle.BackwardDiagonal, HatchStyle.LightDownwardDiagonal, HatchStyle.LightUpwardDiagonal, HatchStyle.DarkDownwardDiagonal,
            HatchStyle.DarkUpwardDiagonal, HatchStyle.WideDownwardDiagonal, HatchStyle.WideUpwardDiagonal, HatchStyle.DashedDownwardDiagonal,
            HatchStyle.DashedUpwardDiagonal, HatchStyle.OutlinedDiamond, HatchStyle.SmallCheckerBoard, HatchStyle.LargeCheckerBoard,
            HatchStyle.SmallGrid, HatchStyle.LargeGrid, HatchStyle.DottedGrid, HatchStyle.SmallConfetti,
            HatchStyle.LargeConfetti, HatchStyle.HorizontalBrick, HatchStyle.DiagonalBrick, HatchStyle.SolidDiamond,
            HatchStyle.OutlinedDiamond, HatchStyle.DottedDiamond, HatchStyle.Plaid, HatchStyle.Sphere,
            HatchStyle.Weave, HatchStyle.Divot, HatchStyle.Shingle, HatchStyle.Wave,
            HatchStyle.Trellis, HatchStyle.ZigZag
        };

        public override FillType Type => FillType.Pattern;

        public override void Paint(GcGraphics g, IPath path, RectangleF bounds,
            LayoutElement element, FillMode mode)
        {
            // The brush is created per paint so AdjustColor sees the current fill mode; the stored
            // colours themselves never change.
            var brush = new HatchBrush(_hatch) {BackColor = AdjustColor(_backColor, mode), ForeColor = AdjustColor(_foreColor, mode)};

            g.FillPath(path, brush, null, null);
        }

        /// <summary>
        /// Reported as opaque whatever the colours' alpha values.
        /// </summary>
        public override bool IsOpaque => true;

        /// <summary>
        /// The back colour stands in as this fill's single representative colour.
        /// </summary>
        public override Color Color => _backColor;

        /// <summary>
        /// Visible if either colour has any alpha, even when the other is fully transparent.
        /// </summary>
        public override bool HasVisibleColor => _backColor.A != 0 || _foreColor.A != 0;

        internal PatternFillPainter(GrapeCity.Documents.Word.PatternFill patternFill)
        {
            this._backColor = ColorConverter.ToColor(patternFill.BackColor);
            this._foreColor = ColorConverter.ToColor(patternFill.ForeColor);
            // Hatch style is fixed at construction from the table above.
            _hatch = s_hatchTable[(int)patternFill.Type];
        }
    }
}
