/*
 * Exposes a button cell type as typed properties that read and write one CellStyle. That style is
 * created lazily on first access and tagged with bh "6". If the internal constructor supplies an
 * existing style, every setter writes straight into that object instead. Margins fall back to 2.0
 * when unset, while Text and ButtonBackColor pass through unchanged, including null.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Resources;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
  /// <summary>Extensions of button.</summary>
  public class ButtonCellType : BaseCellType
  {
    private AutoIo.Styles.CellStyle style;

    internal AutoIo.Styles.CellStyle Style
    {
      get
      {
        // Because creation is lazy, reading any property of a new instance also creates the style.
        if (this.style == null)
          this.style = new AutoIo.Styles.CellStyle() { bh = "6" };
        return this.style;
      }
    }

    internal ButtonCellType(AutoIo.Styles.CellStyle style)
    {
      this.style = style;
    }

    public ButtonCellType()
    {
    }

    /// <summary>MarginLeft property.</summary>
    public double MarginLeft
    {
      get
      {
        // An unset margin reads as 2.0 without storing it, so the style holds no margin until a
        // setter runs.
        return this.Style.MarginLeft.HasValue ? this.Style.MarginLeft.Value : 2.0;
      }
      set => this.Style.MarginLeft = new double?(value);
    }

    /// <summary>MarginRight property.</summary>
    public double MarginRight
    {
      get
      {
        return this.Style.MarginRight.HasValue ? this.Style.MarginRight.Value : 2.0;
      }
      set => this.Style.MarginRight = new double?(value);
    }

    /// <summary>MarginTop property.</summary>
    public double MarginTop
    {
      get
      {
        return this.Style.MarginTop.HasValue ? this.Style.MarginTop.Value : 2.0;
      }
      set => this.Style.MarginTop = new double?(value);
    }

    /// <summary>MarginBottom property.</summary>
    public double MarginBottom
    {
      get
      {
        return this.Style.MarginBottom.HasValue ? this.Style.MarginBottom.Value : 2.0;
      }
      set => this.Style.MarginBottom = new double?(value);
    }

    /// <summary>Text of button.</summary>
    public string Text
    {
      get => this.Style.Text;
      set => this.Style.Text = value;
    }

    /// <summary>Color of a button's background.</summary>
    public string ButtonBackColor
    {
      get => this.Style.ButtonBackColor;
      set => this.Style.ButtonBackColor = value;
    }
  }
}
