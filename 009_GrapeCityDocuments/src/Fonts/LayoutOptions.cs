namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// The settings of page content layout (PageContentLayout): which content is gathered and the
    /// tolerances used when glyphs are joined into lines.
    /// </summary>
    internal interface ILayoutOptions
    {
        /// <summary>
        /// Two lines whose boxes overlap by more than this part are tested as duplicates.
        /// </summary>
        float CoefDuplicateTokens { get; }

        /// <summary>
        /// The vertical overlap (a part of the shorter line) above which lines are neighbors.
        /// </summary>
        float CoefVertOverlay { get; }

        /// <summary>
        /// The horizontal overlap (a part of the font size) above which lines are neighbors.
        /// </summary>
        float CoefHorzOverlay { get; }

        /// <summary>
        /// The part of the font size by which baselines and sizes may differ on one line.
        /// </summary>
        float CoefPrecision { get; }

        /// <summary>
        /// The gap (a part of the font size) under which pieces of text join into one line.
        /// </summary>
        float CoefTokenization { get; }

        bool IncludeImages { get; }

        bool IncludePaths { get; }

        bool IncludeInvisibleText { get; }

        /// <summary>
        /// Text of different marked-content sections is kept apart.
        /// </summary>
        bool DetectLayers { get; }

        bool RemoveDuplicates { get; }
    }

    /// <summary>
    /// Reports a finished stage of PageContentLayout analysis: 0 duplicates removed, 1 lines merged,
    /// 2 layers detected.
    /// </summary>
    internal delegate void LayoutProgressCallback(PageContentLayout layout, int stage);

    internal delegate void LayoutCallback(LineBuilder builder, LayoutStep step);

    /// <summary>
    /// The stages of paragraph recognition that RecognitionLayoutBuilder reports, in their order.
    /// </summary>
    internal enum RecognitionStage
    {
        LinesLinked,
        ClustersBuilt,
        ClustersMerged,
        ClustersAligned,
        BlocksBuilt,
        BlocksSplit,
        ReadingOrderBuilt,
        BlocksSplitByAxes,
    }

    internal delegate void ProgressCallback(RecognitionLayoutBuilder builder, RecognitionStage stage);
}
