namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// 欄位轉義
    /// </summary>
    internal class CharSegment : IKindOwner
    {
        readonly char value;

        /// <summary>
        /// Stores the single character that followed a backslash in the field code.
        /// </summary>
        public CharSegment(char value) => this.value = value;

        /// <summary>
        /// 轉義字元
        /// </summary>
        public char Value => this.value;

        /// <summary>
        /// 欄位轉義
        /// </summary>
        public BlockKind Kind => BlockKind.Inline;
    }
}
