using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Specifies the collection of TextRun.
    /// </summary>
    public interface IRichText : IEnumerable<ITextRun>
    {
        /// <summary>
        /// Adds TextRun with a specified text at the end of the collection.
        /// </summary>
        /// <param name="text"> Text of the new TextRun. </param>
        ITextRun Add(string text);

        /// <summary>
        /// Gets a number of TextRun in the collection.
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Gets a plain text.
        /// </summary>
        /// <returns>A plain text of the collection.</returns>
        string PlainText { get;}
  }
}
