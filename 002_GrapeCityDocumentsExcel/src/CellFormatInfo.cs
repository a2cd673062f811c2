/*
 * Holds the formatting state of one cell as plain mutable fields with no logic: its value, format
 * string, indent, four border values, rotation, width, height, fill and border objects,
 * alignments, padding, lock flag and pattern.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class CellFormatInfo
  {
    public ValueFlags font;
    public object value;
    public string format;
    public int indentLevel;
    public int borderLeft;
    public int borderRight;
    public int borderTop;
    public int borderBottom;
    public int rotation;
    public double width;
    public double height;
    public CellFormat4 fill;
    public FontInfo2 border;
    public HorizontalAlignment horizontalAlignment;
    public VerticalAlignment verticalAlignment;
    public int padding;
    public bool locked;
    public string pattern;
    /// <summary>
    /// These four private fields are reached only through the properties below, in order: Shrink,
    /// Indent, Scale and Hidden, each of which just reads or writes its field.
    /// </summary>
    private bool exportAsImage;
    private int imageType;
    private double imageDPI;
    private bool useFontAttrs;

    public bool Shrink
    {
      get => this.exportAsImage;
      set => this.exportAsImage = value;
    }

    public int Indent
    {
      get => this.imageType;
      set => this.imageType = value;
    }

    public double Scale
    {
      get => this.imageDPI;
      set => this.imageDPI = value;
    }

    public bool Hidden
    {
      get => this.useFontAttrs;
      set => this.useFontAttrs = value;
    }
  }
}
