using System;
using System.Collections.Generic;
using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Adds find and replace to any RangeBase.
    /// </summary>
    public static class RangeBaseFindReplaceExtensions
    {
        /// <summary>
        /// Replaces a specified text in a range or in the specified text range with another text.
        /// </summary>
        /// <param name="findPattern">Specifies the text pattern that you want to replace.</param>
        /// <param name="replaceText">The replacement text.</param>
        /// <param name="options">An options object that specifies the characteristics of the search.</param>
        /// <returns>The number of replaced text. -1 returns if replacement Count is greater than 10000.</returns>

        public static int Replace(this RangeBase searchRange, string findPattern, string replaceText, FindReplaceOptions options = null)
        {
            // By the documented contract, -1 is returned when more than 10000 replacements would
            // be needed.
            return cv.b(searchRange, findPattern, replaceText, options);
        }

        /// <summary>
        /// Search for content that matches a search pattern in the document.
        /// </summary>
        /// <param name="searchRange">
        /// A specified range (sub-range of the document) or in the entire document that will be searched.
        /// If it is the entire document, it can only be <see cref="DocumentBase.Range()"/> , but not <see cref="DocumentBase.GetRange(int,int)"/>
        /// </param>
        /// <param name="findPattern">
        /// Find search pattern.
        /// </param>
        /// <param name="options">
        /// Additional characteristics of the search: match case, match wildcards, etc.
        /// </param>
        /// <returns>
        /// Returned a key-value pair enumerable collection,
        /// key is <see cref="GrapeCity.Documents.Word.Range"/>, valueis mapped text content in a search node.
        /// </returns>
        public static IEnumerable<FindResult> Find(this RangeBase searchRange, string findPattern, FindOptions options = null)
        {
            return cv.a(searchRange, findPattern, options);
        }
    }
}
