using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Resources;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
  /// <summary>Extended types of cells for ComboBox.</summary>
  public class ComboBoxCellType : BaseCellType
  {
    private AutoIo.Styles.CellStyle style;

    internal AutoIo.Styles.CellStyle Style
    {
      get
      {
        // Type name "7" marks a combo box.
        if (this.style == null)
          this.style = new AutoIo.Styles.CellStyle() { bh = "7" };
        return this.style;
      }
    }

    internal ComboBoxCellType(AutoIo.Styles.CellStyle style)
    {
      this.style = style;
    }

    public ComboBoxCellType()
    {
    }

    /// <summary>EditorValueType of combobox</summary>
    public EditorValueType EditorValueType
    {
      get
      {
        // An unset value type reads as Text.
        return this.Style.EditorValueType.HasValue ? (EditorValueType) this.Style.EditorValueType.Value : EditorValueType.Text;
      }
      set => this.Style.EditorValueType = new int?((int) value);
    }

    /// <summary>The list items of a combo box cell.</summary>
    public IList<object> Items
    {
      // Returns the list kept by the style, so callers edit the items in place.
      get => this.Style.GetComboItems();
    }

    /// <summary>The height of a combo-box item in pixels.</summary>
    public int ItemHeight
    {
      // An unset height reads as 0; no range is checked on set.
      get => !this.Style.ItemHeight.HasValue ? 0 : this.Style.ItemHeight.Value;
      set => this.Style.ItemHeight = new int?(value);
    }

    /// <summary>Whether the combo-box cell can be edited.</summary>
    public bool Editable
    {
      // An unset flag reads as false.
      get => this.Style.Editable.HasValue && this.Style.Editable.Value;
      set => this.Style.Editable = new bool?(value);
    }

    /// <summary>Maximum number of drop-down items to be displayed.</summary>
    public int MaxDropDownItems
    {
      // An unset maximum reads as 0; any value is stored as given.
      get => !this.Style.MaxDropDownItems.HasValue ? 0 : this.Style.MaxDropDownItems.Value;
      set => this.Style.MaxDropDownItems = new int?(value);
    }
  }
}
