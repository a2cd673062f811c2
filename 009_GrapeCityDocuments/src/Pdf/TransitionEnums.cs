namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// The transition style of a page (the S entry of a transition dictionary, PDF 32000-1 table 162).
    /// The member names are the PDF names, so a name read from the file maps to the member directly.
    /// </summary>
    public enum TransitionStyle
    {
        /// <summary>A name this library does not know.</summary>
        Unknown = -1,
        /// <summary>Two lines sweep across the screen, revealing the new page.</summary>
        Split,
        /// <summary>Multiple lines, evenly spaced, sweep across the screen.</summary>
        Blinds,
        /// <summary>A rectangular box sweeps inward from the edges or outward from the centre.</summary>
        Box,
        /// <summary>A single line sweeps across the screen.</summary>
        Wipe,
        /// <summary>The old page dissolves gradually to reveal the new one.</summary>
        Dissolve,
        /// <summary>Like Dissolve, but the effect sweeps across the page in a wide band.</summary>
        Glitter,
        /// <summary>The new page simply replaces the old one (the default).</summary>
        R,
        /// <summary>Changes are flown out or in (PDF 1.5).</summary>
        Fly,
        /// <summary>The old page slides off as the new one slides on (PDF 1.5).</summary>
        Push,
        /// <summary>The new page slides on, covering the old one (PDF 1.5).</summary>
        Cover,
        /// <summary>The old page slides off, uncovering the new one (PDF 1.5).</summary>
        Uncover,
        /// <summary>The new page gradually becomes visible through the old one (PDF 1.5).</summary>
        Fade,
    }

    /// <summary>The dimension of a Split or Blinds transition (the Dm entry: H or V).</summary>
    public enum TransitionDimension
    {
        /// <summary>Horizontal (name H; the default).</summary>
        Horizontal,
        /// <summary>Vertical (name V).</summary>
        Vertical,
    }

    /// <summary>The direction of motion of a Split, Box or Fly transition (the M entry: I or O).</summary>
    public enum TransitionMotionDirection
    {
        /// <summary>From the edges of the page inward (name I; the default).</summary>
        Inward,
        /// <summary>From the centre of the page outward (name O).</summary>
        Outward,
    }

    /// <summary>
    /// The direction in which a Wipe, Glitter, Fly, Cover, Uncover or Push transition moves (the Di
    /// entry: an angle in degrees counterclockwise from left-to-right, or the name None for Fly).
    /// </summary>
    public enum TransitionDirection
    {
        /// <summary>An angle this library does not know.</summary>
        Unknown = -1,
        /// <summary>0 degrees (the default).</summary>
        LeftToRight,
        /// <summary>90 degrees.</summary>
        BottomToTop,
        /// <summary>180 degrees.</summary>
        RightToLeft,
        /// <summary>270 degrees.</summary>
        TopToBottom,
        /// <summary>315 degrees (Glitter only).</summary>
        TopLeftToBottomRight,
        /// <summary>The name None (Fly with a scale other than 1 only).</summary>
        None,
    }
}
