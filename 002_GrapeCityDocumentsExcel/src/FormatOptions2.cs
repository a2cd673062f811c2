/*
 * Holds a label and eight boolean switches for a format operation. Each property reads and writes
 * one private field, and only the Label setter validates its input.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  using System;

  internal class FormatOptions2
  {
    private bool showPageBreak;
    private string rangeName;
    private bool saveChartImage;
    private bool fitImage;
    private bool useOutlineLevels;
    private bool copyOuterBordersOnly;
    private bool copyCellFormat = true;
    private bool copyIndents;

    public string Label
    {
      get => this.rangeName;
      set
      {
        // Null is accepted. A label of 256 or more characters throws ArgumentException, so 255
        // characters is the longest allowed.
        if (value != null && value.Length > (int) byte.MaxValue)
          throw new ArgumentException(GrapeCity.Documents.Excel.Resources.WorkbookMessages.WorkbookPasswordLimit);
        this.rangeName = value;
      }
    }

    public bool Enabled
    {
      get => this.showPageBreak;
      set => this.showPageBreak = value;
    }

    public bool ReadOnly
    {
      get => this.saveChartImage;
      set => this.saveChartImage = value;
    }

    public bool Hidden
    {
      get => this.fitImage;
      set => this.fitImage = value;
    }

    public bool Locked
    {
      get => this.useOutlineLevels;
      set => this.useOutlineLevels = value;
    }

    public bool Bold
    {
      get => this.copyOuterBordersOnly;
      set => this.copyOuterBordersOnly = value;
    }

    /// <summary>
    /// Italic and Strikethrough default to true through copyCellFormat and copyRowSize, the latter
    /// declared at the end of the class; the other flags start false.
    /// </summary>
    public bool Italic
    {
      get => this.copyCellFormat;
      set => this.copyCellFormat = value;
    }

    public bool Underline
    {
      get => this.copyIndents;
      set => this.copyIndents = value;
    }

    public bool Strikethrough
    {
      get => this.copyRowSize;
      set => this.copyRowSize = value;
    }

    /// <summary>
    /// Internal-only switch backed by copyValueFormat, which starts false.
    /// </summary>
    internal bool Visible
    {
      get => this.copyValueFormat;
      set => this.copyValueFormat = value;
    }

    private bool copyRowSize = true;
    private bool copyValueFormat;
  }
}
