namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// The line styles a border is drawn with (<see cref="BorderLine"/>). The order matters: the
    /// styles from Double to ThinThickThinLargeGap are the compound ones, drawn as parallel strokes.
    /// </summary>
    internal enum LineStyle
    {
        None,
        Single,
        Dotted,
        DashSmallGap,
        Dashed,
        DotDash,
        DotDotDash,
        Double,
        Triple,
        ThinThickSmallGap,
        ThickThinSmallGap,
        ThinThickThinSmallGap,
        ThinThickMediumGap,
        ThickThinMediumGap,
        ThinThickThinMediumGap,
        ThinThickLargeGap,
        ThickThinLargeGap,
        ThinThickThinLargeGap,
        Wave,
        DoubleWave,
        DashDotStroked,
        ThreeDEmboss,
        ThreeDEngrave,
        Outset,
        Inset,
    }
}
