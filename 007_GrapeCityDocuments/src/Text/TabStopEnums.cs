namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// Specifies the alignment of a tab stop.
    /// </summary>
    public enum TabStopAlignment
    {
        /// <summary>
        /// The leading edge of the text is aligned to the position.
        /// </summary>
        Leading,
        /// <summary>
        /// The trailing edge of the text is aligned to the position.
        /// </summary>
        Trailing,
        /// <summary>
        /// The center of the text is aligned to the position
        /// </summary>
        Center,
        /// <summary>
        /// The separator char (typically ".") is aligned to the position.
        /// </summary>
        Separator,
    }


    /// <summary>
    /// Values are implicit and start at zero, so None is the default. Inserting or reordering
    /// members shifts every later value, which breaks any value that was stored or cast to an
    /// integer.
    /// </summary>
    public enum TabStopLeader
    {
        None,
        Dot,
        Hyphen,
        Underline,
        MiddleDot,
    }
}
