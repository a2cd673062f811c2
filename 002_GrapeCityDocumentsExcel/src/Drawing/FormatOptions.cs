/*
 * Carries formatting settings for a chart item: nullable index, span, offset, length and depth
 * values, a caption and tag, an anchor style and raw data bytes. ChartItem.Clone relies on Clone
 * here so that each copy gets its own style.
 */
namespace GrapeCity.Documents.Excel.Drawing;

internal partial class FormatOptions
{
    /// <summary>
    /// The int? fields keep an unset value as null, apart from an explicit zero.
    /// </summary>
    private int? _startIndex;
    private int? _endIndex;
    private int? _rowSpan;
    private int? _columnSpan;
    private int? _offset;
    private int? _length;
    private int? _depth;
    private string _caption;
    private string _tag;
    private ControlAnchor _style;
    private byte[] _data;

    public FormatOptions()
    {
    }

    /// <summary>
    /// Data is not among the parameters and stays null after this constructor.
    /// </summary>
    public FormatOptions(int? startIndex, int? endIndex, int? rowSpan, int? columnSpan, int? offset, int? length, int? depth, string caption, string tag, ControlAnchor style)
    {
        StartIndex = startIndex;
        EndIndex = endIndex;
        RowSpan = rowSpan;
        ColumnSpan = columnSpan;
        Offset = offset;
        Length = length;
        Depth = depth;
        Caption = caption;
        Tag = tag;
        Style = style;
    }

    public int? StartIndex
    {
        get => _startIndex;
        set => _startIndex = value;
    }

    public int? EndIndex
    {
        get => _endIndex;
        set => _endIndex = value;
    }

    public int? RowSpan
    {
        get => _rowSpan;
        set => _rowSpan = value;
    }

    public int? ColumnSpan
    {
        get => _columnSpan;
        set => _columnSpan = value;
    }

    public int? Offset
    {
        get => _offset;
        set => _offset = value;
    }

    public int? Length
    {
        get => _length;
        set => _length = value;
    }

    public int? Depth
    {
        get => _depth;
        set => _depth = value;
    }

    public string Caption
    {
        get => _caption;
        set => _caption = value;
    }

    public string Tag
    {
        get => _tag;
        set => _tag = value;
    }

    public ControlAnchor Style
    {
        get => _style;
        set => _style = value;
    }

    public byte[] Data
    {
        get => _data;
        set => _data = value;
    }

    /// <summary>
    /// MemberwiseClone copies the nullable ints and the string references, and the copy shares the
    /// same Data array. Only Style is cloned anew, so it must be non-null.
    /// </summary>
    public FormatOptions Clone()
    {
        FormatOptions copy = (FormatOptions)MemberwiseClone();
        copy.Style = Style.Clone();
        return copy;
    }
}
