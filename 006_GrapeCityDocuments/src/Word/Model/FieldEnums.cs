using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word.Fields
{
    /// <summary>
    /// The character case a field's \* switch gives its result.
    /// </summary>
    public enum StringStyle
    {
        /// <summary>The result keeps its case.</summary>
        None,
        /// <summary>\* Upper: all capitals.</summary>
        [FieldName("Upper")]
        Upper,
        /// <summary>\* Lower: all lower case.</summary>
        [FieldName("Lower")]
        Lower,
        /// <summary>\* FirstCap: the first letter of the result capitalized.</summary>
        [FieldName("FirstCap")]
        FirstCap,
        /// <summary>\* Caps: the first letter of each word capitalized.</summary>
        [FieldName("Caps")]
        Caps,
    }

    /// <summary>
    /// How a field's result keeps its formatting when the field is updated (\* switch).
    /// </summary>
    public enum ResultFormat
    {
        /// <summary>No formatting switch.</summary>
        None,
        /// <summary>\* CHARFORMAT: the result takes the formatting of the field code's first character.</summary>
        [FieldName("CHARFORMAT")]
        CharFormat,
        /// <summary>\* MERGEFORMAT: the result keeps the formatting of the previous result.</summary>
        [FieldName("MERGEFORMAT")]
        MergeFormat,
    }

    /// <summary>
    /// What a SEQ field shows of its sequence.
    /// </summary>
    public enum SeqFieldBehavior
    {
        /// <summary>The next number of the sequence (the default, \n).</summary>
        Next,
        /// <summary>The previous number again (\c).</summary>
        Repeat,
        /// <summary>The sequence restarted at a given number (\r).</summary>
        ResetTo,
        /// <summary>The sequence restarted at each heading of a given level (\s).</summary>
        ResetAt,
        /// <summary>The number of the last item of the sequence before a bookmark.</summary>
        Bookmark,
    }
}
