using System;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// The rule that decides which points are inside a path when it is filled or clipped.
    /// </summary>
    public enum FillMode
    {
        /// <summary>A point is inside when a ray from it crosses the outline an odd number of times.</summary>
        Alternate = 0,
        /// <summary>A point is inside when the outline winds around it a non-zero number of times.</summary>
        Winding = 1,
        /// <summary>The PDF name of <see cref="Alternate"/>.</summary>
        EvenOdd = Alternate,
        /// <summary>The PDF name of <see cref="Winding"/>.</summary>
        Nonzero = Winding,
    }

    /// <summary>
    /// Tells whether a figure ends open or is closed by a line back to its start point.
    /// </summary>
    public enum FigureEnd
    {
        Open,
        Closed,
    }

    /// <summary>
    /// The direction an elliptical arc is drawn in.
    /// </summary>
    public enum SweepDirection
    {
        Counterclockwise,
        Clockwise,
        CounterClockwise = Counterclockwise,
    }

    /// <summary>
    /// Of the two arcs that join the same points with the same radii, which one is drawn.
    /// </summary>
    public enum ArcSize
    {
        Small,
        Large,
    }

    /// <summary>
    /// The shape at the open ends of a stroked line.
    /// </summary>
    public enum PenLineCap
    {
        Flat,
        Square,
        Round,
    }

    /// <summary>
    /// The shape of the corners where two stroked segments meet.
    /// </summary>
    public enum PenLineJoin
    {
        Miter,
        Bevel,
        Round,
        MiterClipped,
    }

    /// <summary>
    /// Predefined dash patterns of a <see cref="Pen"/>; <see cref="Custom"/> uses <see cref="Pen.DashPattern"/>.
    /// </summary>
    public enum DashStyle
    {
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot,
        Custom,
    }

    /// <summary>
    /// How a colour being drawn is combined with the colour under it.
    /// </summary>
    public enum BlendMode
    {
        Normal,
        Multiply,
        Screen,
        Overlay,
        Darken,
        Lighten,
        ColorDodge,
        ColorBurn,
        HardLight,
        SoftLight,
        Difference,
        Exclusion,
        Hue,
        Saturation,
        Color,
        Luminosity,
    }

    /// <summary>
    /// Which channel of a rendered transparency group becomes the mask.
    /// </summary>
    public enum TransparencyMaskType
    {
        Alpha,
        Luminosity,
    }

    /// <summary>
    /// Optional abilities of a <see cref="GcGraphics"/> surface.
    /// </summary>
    [Flags]
    public enum GcGraphicsFeatures
    {
        None = 0,
        /// <summary>
        /// The surface makes transparency groups and soft masks (<see cref="GcGraphics.CreateTransparencyGroup"/>,
        /// <see cref="GcGraphics.CreateTransparencyMask"/>, <see cref="GcGraphics.Composite"/>).
        /// </summary>
        TransparencyGroups = 1,
        /// <summary>The surface draws paths given in device space, ignoring its current transform.</summary>
        DrawPathNoTransform = 2,
        /// <summary>The surface honours <see cref="GcGraphics.BlendMode"/>.</summary>
        BlendModes = 8,
        /// <summary>The surface fills with an <see cref="ImageBrush"/> itself (tiles are not replayed one by one).</summary>
        ImageBrushes = 16,
    }

    /// <summary>
    /// The horizontal placement of an image within its bounds.
    /// </summary>
    public enum ImageAlignHorz
    {
        Left,
        Center,
        Right,
    }

    /// <summary>
    /// The vertical placement of an image within its bounds.
    /// </summary>
    public enum ImageAlignVert
    {
        Top,
        Center,
        Bottom,
        Middle = Center,
    }

    /// <summary>
    /// The hatch patterns of a <see cref="HatchBrush"/>.
    /// </summary>
    public enum HatchStyle
    {
        Horizontal,
        Vertical,
        ForwardDiagonal,
        BackwardDiagonal,
        Cross,
        DiagonalCross,
        Percent05,
        Percent10,
        Percent20,
        Percent25,
        Percent30,
        Percent40,
        Percent50,
        Percent60,
        Percent70,
        Percent75,
        Percent80,
        Percent90,
        LightDownwardDiagonal,
        LightUpwardDiagonal,
        DarkDownwardDiagonal,
        DarkUpwardDiagonal,
        WideDownwardDiagonal,
        WideUpwardDiagonal,
        LightVertical,
        LightHorizontal,
        NarrowVertical,
        NarrowHorizontal,
        DarkVertical,
        DarkHorizontal,
        DashedDownwardDiagonal,
        DashedUpwardDiagonal,
        DashedHorizontal,
        DashedVertical,
        SmallConfetti,
        LargeConfetti,
        ZigZag,
        Wave,
        DiagonalBrick,
        HorizontalBrick,
        Weave,
        Plaid,
        Divot,
        DottedGrid,
        DottedDiamond,
        Shingle,
        Trellis,
        Sphere,
        SmallGrid,
        SmallCheckerBoard,
        LargeCheckerBoard,
        OutlinedDiamond,
        SolidDiamond,
        LargeGrid,
        LightGrid,
        DarkCross,
        DarkDiagonalCross,
    }

    /// <summary>
    /// How an image is scaled when it is drawn.
    /// </summary>
    public enum InterpolationMode
    {
        NearestNeighbor,
        Linear,
        Cubic,
        Downscale,
    }
}
