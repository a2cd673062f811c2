/*
 * Holds one chart item's id, name, text, formatting and visibility, and makes copies that do not
 * share formatting with the original.
 */
namespace GrapeCity.Documents.Excel.Drawing;

internal partial class ChartItem
{
    private int _id;
    private string _name;
    private string _text;
    private FormatOptions _format;
    private bool _visible;

    public ChartItem()
    {
    }

    public ChartItem(int id, string name, string text, FormatOptions format)
    {
        Id = id;
        Name = name;
        Text = text;
        Format = format;
    }

    public int Id
    {
        get => _id;
        set => _id = value;
    }

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public string Text
    {
        get => _text;
        set => _text = value;
    }

    public FormatOptions Format
    {
        get => _format;
        set => _format = value;
    }

    public bool Visible
    {
        get => _visible;
        set => _visible = value;
    }

    /// <summary>
    /// Copies the fields shallowly, then replaces Format with its own Clone so edits to the copy's
    /// formatting leave this item alone. Format must be non-null or the call throws.
    /// </summary>
    public ChartItem Clone()
    {
        ChartItem copy = (ChartItem)MemberwiseClone();
        copy.Format = Format.Clone();
        return copy;
    }
}
