/*
 * Declares the hooks of a replace operation: Reset, Collect of IRangeItem lists, Select of a
 * RangeBase, ReplaceOne returning a ReplaceAction, and ApplyReplacement on a Text.
 */
using GrapeCity.Documents.Word;
using System.Collections.Generic;

namespace GrapeCity.Documents.Fields
{
    internal interface IReplaceHandler
    {
        void Reset();

        List<IRangeItem> Collect();

        void Select(RangeBase range);

        /// <summary>
        /// contextEmbeddingField is passed by ref, so an implementation may swap the caller's
        /// IReplaceState.
        /// </summary>
        ReplaceAction ReplaceOne(ReplacingArgs args, bool firstTime, ref IReplaceState contextEmbeddingField);

        void ApplyReplacement(GrapeCity.Documents.Word.Text text, IReplaceState wordStat);
    }
}
