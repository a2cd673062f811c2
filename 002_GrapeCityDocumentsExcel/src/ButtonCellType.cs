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
        // Type name "6" marks a button.
        if (this.style == null)
          this.style = new AutoIo.Styles.CellStyle() { bh = "6" };
        return this.style;
      }
    }

    /// <summary>
    /// The given style is shared with the caller, not copied.
    /// </summary>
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
        // An unset margin reads as 2; the other three margins share this default.
        return this.Style.v.HasValue ? this.Style.v.Value : 2.0;
      }
      set => this.Style.v = new double?(value);
    }

    /// <summary>MarginRight property.</summary>
    public double MarginRight
    {
      get
      {
        return this.Style.t.HasValue ? this.Style.t.Value : 2.0;
      }
      set => this.Style.t = new double?(value);
    }

    /// <summary>MarginTop property.</summary>
    public double MarginTop
    {
      get
      {
        return this.Style.s.HasValue ? this.Style.s.Value : 2.0;
      }
      set => this.Style.s = new double?(value);
    }

    /// <summary>MarginBottom property.</summary>
    public double MarginBottom
    {
      get
      {
        return this.Style.u.HasValue ? this.Style.u.Value : 2.0;
      }
      set => this.Style.u = new double?(value);
    }

    /// <summary>Text of button.</summary>
    public string Text
    {
      get => this.Style.bf;
      set => this.Style.bf = value;
    }

    /// <summary>Color of a button's background.</summary>
    public string ButtonBackColor
    {
      get => this.Style.w;
      set => this.Style.w = value;
    }
  }
}
