using System;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// Specifies decoration lines rendered for text.
    /// </summary>
    [Flags]
    public enum TextDecorations
    {
        /// <summary>
        /// No decoration lines are rendered for text.
        /// </summary>
        None = 0,
        /// <summary>
        /// A strikethrough is rendered through text.
        /// </summary>
        Strikethrough = 1,
        /// <summary>
        /// An underline is rendered under text.
        /// </summary>
        Underline = 2,
        /// <summary>
        /// A double underline is rendered under text.
        /// </summary>
        DoubleUnderline = 4
    }
}
