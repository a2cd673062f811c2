using System;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Resources;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
  /// <summary>Extensions of checkbox.</summary>
  public class CheckBoxCellType : BaseCellType
  {
    private AutoIo.Styles.CellStyle style;

    internal AutoIo.Styles.CellStyle Style
    {
      get
      {
        // Created on first use with type name "5", which CellControl treats as a checkbox.
        if (this.style == null)
          this.style = new AutoIo.Styles.CellStyle() { bh = "5" };
        return this.style;
      }
    }

    internal CheckBoxCellType(AutoIo.Styles.CellStyle style)
    {
      // The given style is shared, not copied, so setters change it directly.
      this.style = style;
    }

    public CheckBoxCellType()
    {
    }

    /// <summary>Caption of checkbox</summary>
    public string Caption
    {
      get
      {
        return this.Style.ab == null ? (string) null : this.Style.ab.Text;
      }
      set
      {
        // The caption holder is created only on first write; reads of an unset caption give null.
        if (this.Style.ab == null)
          this.Style.ab = new CaptionInfo();
        this.Style.ab.Text = value;
      }
    }

    /// <summary>TextTrue of checkbox</summary>
    public string TextTrue
    {
      get => this.Style.ac;
      set => this.Style.ac = value;
    }

    /// <summary>TextFalse of checkbox</summary>
    public string TextFalse
    {
      get => this.Style.ae;
      set => this.Style.ae = value;
    }

    /// <summary>TextIndeterminate of checkbox</summary>
    public string TextIndeterminate
    {
      get => this.Style.ad;
      set => this.Style.ad = value;
    }

    /// <summary>TextAlign of checkbox</summary>
    public CheckBoxAlign TextAlign
    {
      get
      {
        // With no stored alignment the getter reports Right.
        return !this.Style.bg.HasValue ? CheckBoxAlign.Right : (CheckBoxAlign) this.Style.bg.Value;
      }
      set => this.Style.bg = new int?((int) value);
    }

    /// <summary>IsThreeState of checkbox</summary>
    public bool IsThreeState
    {
      get
      {
        return this.Style.af.HasValue && this.Style.af.Value;
      }
      set => this.Style.af = new bool?(value);
    }

    /// <summary>BoxSize of checkbox</summary>
    public int BoxSize
    {
      get
      {
        // Auto sizing or no stored size reports 12, whatever size value is kept.
        return this.Style.ay == null || this.AutoBoxSize ? 12 : Convert.ToInt32(BoxSizeInfo.GetWrittenValue(this.Style.ay));
      }
      set
      {
        // Zero or negative sizes are silently ignored, so auto mode stays as it was.
        if (value <= 0)
          return;
        // Replacing the size object also drops the "auto" marker; the next line clears it again.
        this.Style.ay = new BoxSizeInfo() { c = new double?((double) value) };
        this.AutoBoxSize = false;
      }
    }

    /// <summary>AutoBoxSize of checkbox</summary>
    public bool AutoBoxSize
    {
      get => this.Style.ay != null && this.Style.ay.d == "auto";
      set
      {
        if (value)
        {
          this.Style.ay = new BoxSizeInfo() { d = "auto" };
        }
        else
        {
          // Turning auto off with no size stored leaves the size unset, so BoxSize still reads 12.
          if (this.Style.ay == null)
            return;
          this.Style.ay.d = (string) null;
        }
      }
    }
  }
}
