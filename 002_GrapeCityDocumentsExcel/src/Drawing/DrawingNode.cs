using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing;

internal class DrawingNode : DrawingShape
{
    private object _drawingGroup;
    private int _rowIndex;
    private int _formulaText;

    public DrawingNode(IDrawingHost sheet)
        : base(sheet)
    {
    }

    /// <summary>An empty shape of this kind on a sheet; a copy loads its model into it.</summary>
    public override Shape2 CopyTo(IDrawingHost host)
    {
        return new DrawingNode(host);
    }

    public object DrawingGroup
    {
        get => _drawingGroup;
        set => _drawingGroup = value;
    }

    public int RowIndex
    {
        get => _rowIndex;
        set => _rowIndex = value;
    }

    public int FormulaText
    {
        get => _formulaText;
        set => _formulaText = value;
    }

    /// <summary>
    /// Only shape (sp) nodes are loaded; any other node returns with nothing changed. A missing body or
    /// transform reaches the loaders as null rather than stopping the load.
    /// </summary>
    internal override void OnFormulaLoaded(GroupNode node, RenderContext context)
    {
        ShapeBody shape = node as ShapeBody;
        if (shape == null) return;
        BodyModel body = shape.NonVisualShape?.Body;
        LoadNonVisualProperties(body);
        LoadTransform(shape.l?.q);
    }
}
