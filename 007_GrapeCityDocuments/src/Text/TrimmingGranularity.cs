using System;
using System.Buffers.Binary;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// Specifies the granularity at which trimming occurs.
    /// </summary>
    [Flags]
    public enum TrimmingGranularity
    {
        /// <summary>
        /// No characters are trimmed.
        /// </summary>
        None = 0,
        /// <summary>
        /// Text is trimmed a character at a time.
        /// </summary>
        Character = 1,
        /// <summary>
        /// Text is trimmed a word at a time.
        /// </summary>
        Word = 2,
    }

}
