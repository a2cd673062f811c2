/*
 * Wraps the InlineRichText built for one parsed token as a segment of kind Block, next to
 * CharSegment's Inline segments for switch characters.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// 欄位替換
    /// </summary>
    internal class RichTextSegment : IKindOwner
    {
        readonly InlineRichText content;

        public RichTextSegment(InlineRichText content) => this.content = content;

        /// <summary>
        /// 替換結果
        /// </summary>
        public InlineRichText Content => this.content;

        /// <summary>
        /// 欄位替換
        /// </summary>
        public BlockKind Kind => BlockKind.Block;
    }
}
