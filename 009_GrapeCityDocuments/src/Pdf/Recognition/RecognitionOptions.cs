using GrapeCity.Documents.ColorSpaces;
using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf.Recognition
{
    /// <summary>
    /// The algorithms that find lines and paragraphs in page content.
    /// </summary>
    public enum RecognitionAlgorithm
    {
        /// <summary>
        /// Lines are linked into clusters, clusters into paragraphs and paragraphs into reading
        /// order (<see cref="AdvancedRecognitionOptions"/>); the default.
        /// </summary>
        Advanced,
        /// <summary>
        /// Words are joined into lines, each line one paragraph, in content order
        /// (<see cref="AcrobatLikeRecognitionOptions"/>).
        /// </summary>
        AcrobatLike,
    }

    /// <summary>
    /// The settings of text recognition: how glyphs are joined into lines and lines into
    /// paragraphs when text is extracted or a text map is built.
    /// </summary>
    public abstract class RecognitionOptions : ILayoutOptions
    {
        /// <summary>
        /// Gets or sets the part of the font size by which baselines and sizes may differ on one line.
        /// </summary>
        public float CoefPrecision { get; set; } = PageContentLayout.DefaultCoefPrecision;

        /// <summary>
        /// Gets or sets the gap (a part of the font size) under which pieces of text join into one word.
        /// </summary>
        public float CoefTokenization { get; set; } = PageContentLayout.DefaultCoefTokenization;

        /// <summary>
        /// Gets or sets the overlap above which two equal pieces of text are taken as one (text
        /// drawn twice for a bold look).
        /// </summary>
        public float CoefDuplicateTokens { get; set; } = PageContentLayout.DefaultCoefDuplicateTokens;

        /// <summary>
        /// Gets or sets the horizontal overlap (a part of the font size) above which lines are neighbors.
        /// </summary>
        public float CoefHorzOverlay { get; set; } = PageContentLayout.DefaultCoefHorzOverlay;

        /// <summary>
        /// Gets or sets the vertical overlap (a part of the shorter line) above which lines are neighbors.
        /// </summary>
        public float CoefVertOverlay { get; set; } = PageContentLayout.DefaultCoefVertOverlay;

        /// <summary>
        /// Gets or sets the gap between words (a part of the font size) above which a space is put
        /// between them in the text.
        /// </summary>
        public float CoefSpacing { get; set; } = 0.15f;

        /// <summary>
        /// Gets or sets a value indicating whether images are gathered with the text.
        /// </summary>
        public bool IncludeImages { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether paths are gathered with the text.
        /// </summary>
        public bool IncludePaths { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether text drawn in the invisible rendering mode is kept.
        /// </summary>
        public bool IncludeInvisibleText { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether text of different marked-content sections is kept apart.
        /// </summary>
        public bool DetectLayers { get; set; } = PageContentLayout.DefaultDetectLayers;

        /// <summary>
        /// Gets or sets a value indicating whether text drawn twice at one place is taken once.
        /// </summary>
        public bool RemoveDuplicates { get; set; } = true;

        /// <summary>
        /// Builds the text map of a page from its laid out content with these settings.
        /// </summary>
        internal abstract PageTextMap CreateContext(Page page, PageContentLayout layout);

        /// <summary>
        /// Builds the text map of a page from its laid out content; null options are the default
        /// (advanced) ones.
        /// </summary>
        internal static PageTextMap CreateContext(Page page, PageContentLayout layout, RecognitionOptions options)
        {
            return (options ?? AdvancedRecognitionOptions.Default).CreateContext(page, layout);
        }
    }

    /// <summary>
    /// The settings of the advanced recognition: lines next to each other are linked into
    /// clusters, clusters with like line spacing into paragraphs, and paragraphs are put into
    /// reading order.
    /// </summary>
    public class AdvancedRecognitionOptions : RecognitionOptions
    {
        /// <summary>
        /// The settings used where none are given.
        /// </summary>
        public static readonly AdvancedRecognitionOptions Default = new AdvancedRecognitionOptions();

        /// <summary>
        /// Gets or sets the gap between two lines on one row (a part of the font size) under
        /// which they are linked.
        /// </summary>
        public float CoefLinearization { get; set; } = 2f;

        /// <summary>
        /// Gets or sets the vertical gap between clusters (a part of the line height) under which
        /// they join one paragraph.
        /// </summary>
        public float CoefClustering { get; set; } = 1.5f;

        /// <summary>
        /// Gets or sets by how much (a part of the line height) a gap between the lines of a
        /// block may exceed the block's mean gap before the block is split there (a new paragraph).
        /// </summary>
        public float CoefInterlineChange { get; set; } = 0.1f;

        internal override PageTextMap CreateContext(Page page, PageContentLayout layout)
        {
            return new RecognitionLayoutBuilder().Recognize(page, layout, this, null);
        }
    }

    /// <summary>
    /// The settings of the simple recognition: words are joined into lines, and each line is a
    /// paragraph, in the order the content draws them.
    /// </summary>
    public class AcrobatLikeRecognitionOptions : RecognitionOptions
    {
        /// <summary>
        /// Gets or sets the vertical overlap (a part of the smaller height) from which a word goes
        /// on the same line as the words before it.
        /// </summary>
        public float CoefVertLinearization { get; set; } = 0.5f;

        internal override PageTextMap CreateContext(Page page, PageContentLayout layout)
        {
            return new LineBuilder().LayoutToPage(page, layout, this, null);
        }
    }
}

namespace GrapeCity.Documents.Pdf.Recognition
{
    /// <summary>
    /// The settings of reading the text of a logical structure: the text of each marked-content
    /// sequence is joined into lines as <see cref="AcrobatLikeRecognitionOptions"/> does.
    /// </summary>
    public class StructureRecognitionOptions : AcrobatLikeRecognitionOptions
    {
        /// <summary>
        /// The settings used where none are given.
        /// </summary>
        public static readonly StructureRecognitionOptions Default = new StructureRecognitionOptions();
    }
}
