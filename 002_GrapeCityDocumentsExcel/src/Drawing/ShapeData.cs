/*
 * Holds a picture's position, anchor style and bytes. Path receives a relationship id string from
 * RelationPart.AssignRelIds when Bytes is non-null.
 */
namespace GrapeCity.Documents.Excel.Drawing;

internal class ShapeData
{
    private int? _index;
    private string _path;
    private int? _row;
    private int? _column;
    private ControlAnchor _style;
    private byte[] _bytes;

    public int? Index
    {
        get => _index;
        set => _index = value;
    }

    public string Path
    {
        get => _path;
        set => _path = value;
    }

    /// <summary>
    /// Row and Column are nullable, so an unset position stays null.
    /// </summary>
    public int? Row
    {
        get => _row;
        set => _row = value;
    }

    public int? Column
    {
        get => _column;
        set => _column = value;
    }

    public ControlAnchor Style
    {
        get => _style;
        set => _style = value;
    }

    public byte[] Bytes
    {
        get => _bytes;
        set => _bytes = value;
    }
}
