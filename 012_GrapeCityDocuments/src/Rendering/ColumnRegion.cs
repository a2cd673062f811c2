namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// The line numbering of a section while its pages are laid out: the number the next line
  /// gets, which lines show their number (every CountBy-th), how far left of the text the
  /// numbers stand, and where the count starts again (each page, each section, or never).
  /// </summary>
  internal class ColumnRegion
  {
    private readonly int countBy;
    private readonly float distance;
    private readonly GrapeCity.Documents.Word.LineNumberingRestart restart;
    private int startNumber;
    private int currentNumber;

    internal ColumnRegion(GrapeCity.Documents.Word.LineNumbering numbering)
    {
      this.countBy = numbering.CountBy > 0 ? numbering.CountBy : 1;
      // A distance of 0 means automatic, which Word takes as a quarter inch.
      this.distance = numbering.Distance > 0 ? numbering.Distance : 18f;
      this.restart = numbering.RestartMode;
      this.startNumber = numbering.StartingNumber > 0 ? numbering.StartingNumber : 1;
      this.currentNumber = this.startNumber;
    }

    /// <summary>The number the count starts at on each page or section, or where it goes on.</summary>
    internal int StartNumber
    {
      get { return this.startNumber; }
      set { this.startNumber = value; }
    }

    /// <summary>The number of the next line.</summary>
    internal int CurrentNumber
    {
      get { return this.currentNumber; }
      set { this.currentNumber = value; }
    }

    /// <summary>Same as <see cref="CurrentNumber"/>.</summary>
    internal int LineNumber
    {
      get { return this.currentNumber; }
      set { this.currentNumber = value; }
    }

    /// <summary>The distance between the numbers and the text, in points.</summary>
    internal float Distance => this.distance;

    /// <summary>Whether the line that gets <see cref="CurrentNumber"/> shows it.</summary>
    internal bool ShouldPrint => this.currentNumber % this.countBy == 0;

    /// <summary>Moves to the next line's number.</summary>
    internal void Advance()
    {
      this.currentNumber++;
    }

    /// <summary>The count goes on through the whole document.</summary>
    internal bool IsContinuous => this.restart == GrapeCity.Documents.Word.LineNumberingRestart.Continuous;

    /// <summary>The count goes on from page to page within the section.</summary>
    internal bool ContinuesInSection => this.restart == GrapeCity.Documents.Word.LineNumberingRestart.NewSection;

    /// <summary>The count starts again on each page.</summary>
    internal bool RestartEachPage => this.restart == GrapeCity.Documents.Word.LineNumberingRestart.NewPage;

    /// <summary>The number reached on a page is carried to the next page or section.</summary>
    internal bool CarriesOver => !this.RestartEachPage;

    /// <summary>Whether the count was never started on the page (no numbered line was met).</summary>
    internal bool IsFinished => this.currentNumber == this.startNumber;
  }
}
