/*
 * Stores one cell's text, value, check state, font name, color, bold flag, tag, extra object and
 * hidden and locked flags. Setting Text to a different string clears Value, Tag and Extra.
 * Clearing Value goes through its setter, so NotifyChanged runs unless Value was already null.
 * Copy carries over only font, text, color and the bold, hidden and locked flags, so the copy
 * starts with null Value, Tag, Extra and IsChecked.
 */
namespace GrapeCity.Documents.Excel
{
  internal class CellFormat5
  {
    private string text;
    private object value;
    private bool? isChecked;
    private string fontName;
    private string color;
    private bool isBold;
    private object tag;
    private object extra;
    private bool isHidden;
    private bool isLocked;

    public bool? IsChecked
    {
      get => this.isChecked;
      set => this.isChecked = value;
    }

    public string FontName
    {
      get => this.fontName;
      set => this.fontName = value;
    }

    public string Text
    {
      get => this.text;
      set
      {
        if (!(this.text != value))
          return;
        this.text = value;
        this.Value = (object) null;
        this.Tag = (object) null;
        this.Extra = (object) null;
      }
    }

    public string Color
    {
      get => this.color;
      set => this.color = value;
    }

    public bool IsBold
    {
      get => this.isBold;
      set => this.isBold = value;
    }

    public object Value
    {
      get => this.value;
      set
      {
        // Object == compares references, so assigning a newly boxed 5 over an old boxed 5 still
        // counts as a change and calls NotifyChanged.
        if (this.value == value)
          return;
        this.value = value;
        this.NotifyChanged();
      }
    }

    public object Tag
    {
      get => this.tag;
      set => this.tag = value;
    }

    public object Extra
    {
      get => this.extra;
      set => this.extra = value;
    }

    public bool IsHidden
    {
      get => this.isHidden;
      set => this.isHidden = value;
    }

    public bool IsLocked
    {
      get => this.isLocked;
      set => this.isLocked = value;
    }

    public void ApplyPair(string first, string second)
    {
    }

    public void NotifyChanged()
    {
    }

    public CellFormat5 Copy() => new CellFormat5()
    {
      fontName = this.fontName,
      text = this.text,
      color = this.color,
      isBold = this.isBold,
      isHidden = this.isHidden,
      isLocked = this.isLocked
    };
  }
}
