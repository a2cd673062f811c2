namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a run of rich text in a cell: text that shares one font.
    /// </summary>
    public interface ITextRun
    {
        /// <summary>
        /// Gets the font of the text run.
        /// </summary>
        IFont Font { get; }

        /// <summary>
        /// Gets or sets the text of the text run.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Deletes the text run.
        /// </summary>
        void Delete();

        /// <summary>
        /// Inserts a new text run with the given text after this one.
        /// </summary>
        /// <param name="text">The text to insert.</param>
        /// <returns>The inserted text run.</returns>
        ITextRun InsertAfter(string text);

        /// <summary>
        /// Inserts a new text run with the given text before this one.
        /// </summary>
        /// <param name="text">The text to insert.</param>
        /// <returns>The inserted text run.</returns>
        ITextRun InsertBefore(string text);
    }
}
