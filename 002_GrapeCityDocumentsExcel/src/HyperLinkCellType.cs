using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Resources;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
  /// <summary>Extensions of hyper-link.</summary>
  public class HyperLinkCellType : BaseCellType
  {
    private AutoIo.Styles.CellStyle style;

    internal AutoIo.Styles.CellStyle Style
    {
      get
      {
        // Type name "8" marks a hyperlink.
        if (this.style == null)
          this.style = new AutoIo.Styles.CellStyle() { bh = "8" };
        return this.style;
      }
    }

    internal HyperLinkCellType(AutoIo.Styles.CellStyle style)
    {
      this.style = style;
    }

    public HyperLinkCellType()
    {
    }

    /// <summary>LinkColor of a hyper-link.</summary> 
    public string LinkColor
    {
      get => this.Style.an;
      set => this.Style.an = value;
    }

    /// <summary>VisitedLinkColor of a hyper-link.</summary>
    public string VisitedLinkColor
    {
      get => this.Style.ao;
      set => this.Style.ao = value;
    }

    /// <summary>Text of a hyper-link.</summary>
    public string Text
    {
      // Uses the same style member as the button text.
      get => this.Style.bf;
      set => this.Style.bf = value;
    }

    /// <summary>Specifies tip text.</summary>
    public string LinkToolTip
    {
      get => this.Style.ap;
      set => this.Style.ap = value;
    }

    /// <summary>Specifies the method to open the link.</summary>
    public HyperLinkTargetType Target
    {
      get
      {
        // An unset target reads as Blank.
        return this.Style.aq.HasValue ? (HyperLinkTargetType) this.Style.aq.Value : HyperLinkTargetType.Blank;
      }
      set => this.Style.aq = new int?((int) value);
    }

    /// <summary>Whether to enable by clicking the cell.</summary>
    public bool ActiveOnClick
    {
      // An unset flag reads as true, unlike the other boolean options, which default to false.
      get => !this.Style.@as.HasValue || this.Style.@as.Value;
      set => this.Style.@as = new bool?(value);
    }
  }
}
