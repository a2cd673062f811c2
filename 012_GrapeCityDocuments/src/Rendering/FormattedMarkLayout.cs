/*
 * Holds the layout view of a formatted mark: the mark's properties, the paragraph box it belongs
 * to, and both its Word font and a text font resolved from it. It is built either from a run's
 * layout data or directly from a paragraph box.
 */
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

#nullable disable
namespace GrapeCity.Documents.Rendering
{
  internal class FormattedMarkLayout : InlineItem, ParagraphElement
  {
    private readonly MarkProperties properties;
    private readonly RunLayout runLayout;
    private readonly GrapeCity.Documents.Text.Font textFont;
    private readonly GrapeCity.Documents.Word.Font wordFont;
    private readonly ParagraphBox paragraph;

    public MarkProperties Properties => this.properties;

    public FormatData Format => this.properties.format;

    public bool Enabled => this.properties.pageCount;

    public DocumentLayoutContext Page => this.paragraph.Context;

    public ParagraphBox Story => this.paragraph;

    public RunLayout Context => this.runLayout;

    public GrapeCity.Documents.Text.Font TextFont => this.textFont;

    public GrapeCity.Documents.Word.Font WordFont => this.wordFont;

    internal FormattedMarkLayout(MarkProperties subDocumentContent, RunLayout layoutData)
    {
      this.properties = subDocumentContent;
      this.runLayout = layoutData;
      this.paragraph = layoutData.Paragraph;
      this.wordFont = layoutData.RunFont;
      // The text font is resolved against the run layout's context; the paragraph-box constructor
      // below uses the box's own context instead.
      this.textFont = ModelConverter.ResolveFont(layoutData.Context, this.wordFont);
    }

    /// <summary>
    /// Leaves runLayout null, so Context returns null for marks built this way, and the font comes
    /// from the paragraph's own mark.
    /// </summary>
    internal FormattedMarkLayout(MarkProperties subDocumentContent, ParagraphBox paragraph)
    {
      this.properties = subDocumentContent;
      this.paragraph = paragraph;
      this.wordFont = paragraph.Paragraph.Mark.Font;
      this.textFont = ModelConverter.ResolveFont(paragraph.Context, this.wordFont);
    }
  }
}
