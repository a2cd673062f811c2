/*
 * Exposes a hyperlink cell type as properties over one CellStyle, created lazily with bh "8"
 * unless the internal constructor passes an existing style to write into. The string properties
 * pass values through unchanged, including null, while Target and ActiveOnClick fall back to
 * defaults when unset.
 */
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
      get => this.Style.LinkColor;
      set => this.Style.LinkColor = value;
    }

    /// <summary>VisitedLinkColor of a hyper-link.</summary>
    public string VisitedLinkColor
    {
      get => this.Style.VisitedLinkColor;
      set => this.Style.VisitedLinkColor = value;
    }

    /// <summary>Text of a hyper-link.</summary>
    public string Text
    {
      get => this.Style.Text;
      set => this.Style.Text = value;
    }

    /// <summary>Specifies tip text.</summary>
    public string LinkToolTip
    {
      get => this.Style.LinkToolTip;
      set => this.Style.LinkToolTip = value;
    }

    /// <summary>Specifies the method to open the link.</summary>
    public HyperLinkTargetType Target
    {
      get
      {
        // An unset target reads as HyperLinkTargetType.Blank, and the setter stores the enum's int
        // value.
        return this.Style.Target.HasValue ? (HyperLinkTargetType) this.Style.Target.Value : HyperLinkTargetType.Blank;
      }
      set => this.Style.Target = new int?((int) value);
    }

    /// <summary>Whether to enable by clicking the cell.</summary>
    public bool ActiveOnClick
    {
      // Unlike IsThreeState and Editable, an unset ActiveOnClick reads as true; it reads false
      // only after being set to false.
      get => !this.Style.ActiveOnClick.HasValue || this.Style.ActiveOnClick.Value;
      set => this.Style.ActiveOnClick = new bool?(value);
    }
  }
}
