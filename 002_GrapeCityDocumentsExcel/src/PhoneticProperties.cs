namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A shared string's phoneticPr: the font of its phonetic text (a), the kana it is shown in
    /// (b) and its alignment (c); the writer reads them as FontId, Type and Alignment. A missing
    /// attribute keeps the default the writer leaves out: full-width katakana, left.
    /// </summary>
    internal class PhoneticProperties
    {
        public uint a;

        public KanaConversion b = KanaConversion.fullwidthKatakana;

        public TextJustification c = TextJustification.left;

        public uint FontId
        {
            get => a;
            set => a = value;
        }

        public KanaConversion Type
        {
            get => b;
            set => b = value;
        }

        public TextJustification Alignment
        {
            get => c;
            set => c = value;
        }
    }
}
