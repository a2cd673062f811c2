/*
 * Plain holder for a drawing's label, position, size and z-order; the setters store any value,
 * negative sizes included, without checks.
 */
namespace GrapeCity.Documents.Excel.Drawing;

internal class DrawingBounds
{
    private string _label;
    private double _left;
    private double _top;
    private double _width;
    private double _height;
    private int _zOrder;

    public string Label
    {
        get => _label;
        set => _label = value;
    }

    public double Left
    {
        get => _left;
        set => _left = value;
    }

    public double Top
    {
        get => _top;
        set => _top = value;
    }

    public double Width
    {
        get => _width;
        set => _width = value;
    }

    public double Height
    {
        get => _height;
        set => _height = value;
    }

    public int ZOrder
    {
        get => _zOrder;
        set => _zOrder = value;
    }
}
