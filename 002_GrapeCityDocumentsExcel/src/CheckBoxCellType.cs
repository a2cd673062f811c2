/*
 * Exposes a checkbox cell type as properties over one CellStyle, created lazily and tagged bh "5"
 * unless an existing style is passed to the internal constructor. Getters supply defaults for
 * unset values: Right alignment, not three-state and a box size of 12. BoxSize and AutoBoxSize
 * share one BoxSizeInfo, so setting one changes what the other reports.
 */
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
        if (this.style == null)
          this.style = new AutoIo.Styles.CellStyle() { bh = "5" };
        return this.style;
      }
    }

    internal CheckBoxCellType(AutoIo.Styles.CellStyle style)
    {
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
        // When no CaptionInfo exists, the getter returns null and the setter creates one first.
        return this.Style.Caption == null ? (string) null : this.Style.Caption.Text;
      }
      set
      {
        if (this.Style.Caption == null)
          this.Style.Caption = new CaptionInfo();
        this.Style.Caption.Text = value;
      }
    }

    /// <summary>TextTrue of checkbox</summary>
    public string TextTrue
    {
      get => this.Style.TextTrue;
      set => this.Style.TextTrue = value;
    }

    /// <summary>TextFalse of checkbox</summary>
    public string TextFalse
    {
      get => this.Style.TextFalse;
      set => this.Style.TextFalse = value;
    }

    /// <summary>TextIndeterminate of checkbox</summary>
    public string TextIndeterminate
    {
      get => this.Style.TextIndeterminate;
      set => this.Style.TextIndeterminate = value;
    }

    /// <summary>TextAlign of checkbox</summary>
    public CheckBoxAlign TextAlign
    {
      get
      {
        return !this.Style.TextAlign.HasValue ? CheckBoxAlign.Right : (CheckBoxAlign) this.Style.TextAlign.Value;
      }
      set => this.Style.TextAlign = new int?((int) value);
    }

    /// <summary>IsThreeState of checkbox</summary>
    public bool IsThreeState
    {
      get
      {
        return this.Style.IsThreeState.HasValue && this.Style.IsThreeState.Value;
      }
      set => this.Style.IsThreeState = new bool?(value);
    }

    /// <summary>BoxSize of checkbox</summary>
    public int BoxSize
    {
      get
      {
        // 12 is returned both when no size is stored and when the size is automatic. Otherwise the
        // value from BoxSizeInfo.GetWrittenValue is converted with Convert.ToInt32.
        return this.Style.BoxSize == null || this.AutoBoxSize ? 12 : Convert.ToInt32(BoxSizeInfo.GetWrittenValue(this.Style.BoxSize));
      }
      set
      {
        // Zero and negative sizes are ignored and leave the previous setting. A positive size
        // replaces the BoxSizeInfo and so turns automatic sizing off.
        if (value <= 0)
          return;
        this.Style.BoxSize = new BoxSizeInfo() { c = new double?((double) value) };
        this.AutoBoxSize = false;
      }
    }

    /// <summary>AutoBoxSize of checkbox</summary>
    public bool AutoBoxSize
    {
      get => this.Style.BoxSize != null && this.Style.BoxSize.d == "auto";
      set
      {
        if (value)
        {
          // Turning auto on replaces the whole BoxSizeInfo and discards any explicit size. Turning
          // it off only clears d, and does nothing when no info exists.
          this.Style.BoxSize = new BoxSizeInfo() { d = "auto" };
        }
        else
        {
          if (this.Style.BoxSize == null)
            return;
          this.Style.BoxSize.d = (string) null;
        }
      }
    }
  }
}
