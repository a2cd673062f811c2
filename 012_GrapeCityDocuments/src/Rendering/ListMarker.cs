using System.Text;

namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// The counter of one level of a list while the document is laid out: the number the last
  /// paragraph of that level got, and the marker that turns the counters into label text.
  /// </summary>
  internal class ListLevelInfo
  {
    private GrapeCity.Documents.Word.ListLevel level;
    private readonly int levelNumber;
    private int count;
    private bool started;

    /// <summary>The marker of this level's paragraphs.</summary>
    internal ListMarker marker;

    internal ListLevelInfo(GrapeCity.Documents.Word.ListLevel level, int levelNumber)
    {
      this.level = level;
      this.levelNumber = levelNumber;
    }

    internal GrapeCity.Documents.Word.ListLevel Level => this.level;

    /// <summary>The number of the last paragraph of this level.</summary>
    internal int Count => this.started ? this.count : this.level.StartAt;

    /// <summary>Takes the level as the paragraph now in hand has it (a list can override it).</summary>
    internal void SetLevel(GrapeCity.Documents.Word.ListLevel level)
    {
      this.level = level;
    }

    /// <summary>
    /// Counts a paragraph of this level: the first one gets the level's start value, the next
    /// ones one more each. The deeper levels that restart after this one start again.
    /// </summary>
    internal void CountParagraph(ListLevelInfo[] levels)
    {
      if (!this.started)
      {
        this.count = this.level.StartAt;
        this.started = true;
      }
      else
      {
        this.count++;
      }
      for (int i = this.levelNumber + 1; i < levels.Length; i++)
      {
        ListLevelInfo deeper = levels[i];
        if (deeper == null || !deeper.started)
          continue;
        // RestartAfterLevel is the zero-based level after whose paragraphs the deeper level
        // starts again, or -1 for any higher level.
        int restart = deeper.level.RestartAfterLevel;
        if (restart < 0 || this.levelNumber <= restart)
          deeper.started = false;
      }
    }
  }

  /// <summary>
  /// The label of a list paragraph: its text is the level's number format with %1 to %9 replaced
  /// by the counters of those levels, its font is the level's font, and it is aligned on its tab
  /// as the level's number alignment says.
  /// </summary>
  internal class ListMarker
  {
    private readonly GrapeCity.Documents.Word.ListLevel level;
    private readonly GrapeCity.Documents.Word.Font font;
    private readonly GrapeCity.Documents.Text.Font textFont;

    /// <summary>The id of the list the marker belongs to.</summary>
    internal readonly int listId;

    /// <summary>The alignment of the label on its tab stop.</summary>
    internal readonly GrapeCity.Documents.Text.TabStopAlignment tabAlignment;

    internal ListMarker(GrapeCity.Documents.Word.ListLevel level, GrapeCity.Documents.Word.Style style, int listId, DocumentLayoutContext context, ParagraphBox paragraph)
    {
      this.level = level;
      this.listId = listId;
      this.font = level.Font ?? style.Font;
      this.textFont = ModelConverter.ResolveFont(context, this.font);
      switch (level.NumberAlignment)
      {
        case GrapeCity.Documents.Word.ListNumberAlignment.Center:
          this.tabAlignment = GrapeCity.Documents.Text.TabStopAlignment.Center;
          break;
        case GrapeCity.Documents.Word.ListNumberAlignment.Right:
          this.tabAlignment = GrapeCity.Documents.Text.TabStopAlignment.Trailing;
          break;
        default:
          this.tabAlignment = GrapeCity.Documents.Text.TabStopAlignment.Leading;
          break;
      }
    }

    internal GrapeCity.Documents.Word.Font Font => this.font;

    internal GrapeCity.Documents.Text.Font TextFont => this.textFont;

    internal GrapeCity.Documents.Text.TabStopAlignment TabAlignment => this.tabAlignment;

    /// <summary>
    /// The label text for a paragraph of level <paramref name="levelNumber"/>. A bullet level
    /// shows its format text as it is; a level of no style shows nothing.
    /// </summary>
    internal string GetLabelText(ListLevelInfo[] levels, int levelNumber)
    {
      string format = this.level.NumberFormat ?? string.Empty;
      GrapeCity.Documents.Word.NumberStyle style = this.level.NumberStyle;
      if (style == GrapeCity.Documents.Word.NumberStyle.Bullet)
        return format;
      if (style == GrapeCity.Documents.Word.NumberStyle.None)
        return string.Empty;
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < format.Length; i++)
      {
        char c = format[i];
        if (c == '%' && i + 1 < format.Length && format[i + 1] >= '1' && format[i + 1] <= '9')
        {
          int index = format[i + 1] - '1';
          i++;
          ListLevelInfo info = index < levels.Length ? levels[index] : null;
          // A level not met yet shows its start value; Word starts lists at 1.
          int value = info != null ? info.Count : 1;
          // A legal-style level shows every counter as a decimal number.
          GrapeCity.Documents.Word.NumberStyle counterStyle = this.level.IsLegal || info == null
            ? GrapeCity.Documents.Word.NumberStyle.Decimal : info.Level.NumberStyle;
          sb.Append(FormatData.FormatStyle(value, counterStyle));
        }
        else
        {
          sb.Append(c);
        }
      }
      return sb.ToString();
    }
  }
}
