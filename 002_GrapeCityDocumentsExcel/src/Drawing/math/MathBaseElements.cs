namespace GrapeCity.Documents.Excel.Drawing.math
{
    /// <summary>
    /// An accent over a base (m:acc): its properties (m:accPr) and the base (m:e), as
    /// ChartXmlReader.ReadAccent fills them.
    /// </summary>
    internal class AccentElement
    {
        public AccentProperties Properties { get; set; }

        public Shape2 Base { get; set; }
    }

    /// <summary>
    /// The accent's properties (m:accPr): its character (m:chr) and control run properties (m:ctrlPr).
    /// </summary>
    internal class AccentProperties
    {
        public Label2 Character { get; set; }

        public FillFormat ControlProperties { get; set; }
    }

    /// <summary>
    /// A bar over or under a base (m:bar): its properties (m:barPr) and the base (m:e).
    /// </summary>
    internal class BarElement
    {
        public BarProperties Properties { get; set; }

        public Shape2 Base { get; set; }
    }

    /// <summary>
    /// The bar's properties (m:barPr): its position (m:pos, top or bottom) and control run properties.
    /// </summary>
    internal class BarProperties
    {
        public MathPhantomHolder Position { get; set; }

        public FillFormat ControlProperties { get; set; }
    }

    /// <summary>
    /// A box around a base (m:box): its properties (m:boxPr, the operator and break settings) and the base.
    /// </summary>
    internal class BoxElement
    {
        public ShapeGeometry Properties { get; set; }

        public Shape2 Base { get; set; }
    }

    /// <summary>
    /// A border box around a base (m:borderBox): its properties (m:borderBoxPr) and the base.
    /// </summary>
    internal class BorderBoxElement
    {
        public BorderBoxProperties Properties { get; set; }

        public Shape2 Base { get; set; }
    }

    /// <summary>
    /// The border box's properties (m:borderBoxPr): which sides are hidden, which strike lines are
    /// drawn, and the control run properties.
    /// </summary>
    internal class BorderBoxProperties
    {
        public MathElementHolder HideTop { get; set; }

        public MathElementHolder HideBottom { get; set; }

        public MathElementHolder HideLeft { get; set; }

        public MathElementHolder HideRight { get; set; }

        public MathElementHolder StrikeHorizontal { get; set; }

        public MathElementHolder StrikeVertical { get; set; }

        public MathElementHolder StrikeBottomLeftToTopRight { get; set; }

        public MathElementHolder StrikeTopLeftToBottomRight { get; set; }

        public FillFormat ControlProperties { get; set; }
    }
}
