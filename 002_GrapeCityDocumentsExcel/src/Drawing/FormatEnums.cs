namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The kinds of fill of a shape, a line or a chart element (IFillFormat.Type).</summary>
    public enum FillType
    {
        /// <summary>The application picks the fill.</summary>
        Automatic,
        /// <summary>One colour.</summary>
        Solid,
        /// <summary>A pattern of a fore and a back colour.</summary>
        Patterned,
        /// <summary>A gradient of stops.</summary>
        Gradient,
        /// <summary>A picture tiled as a texture.</summary>
        Textured,
        /// <summary>A picture stretched over the shape.</summary>
        Picture,
        /// <summary>The fill of the group the shape belongs to.</summary>
        Group,
    }

    /// <summary>The underlines of text in shapes (IFontFormat.Underline).</summary>
    public enum TextUnderlineType
    {
        None,
        Single,
        Double,
    }

    /// <summary>The compound kinds of a line (ILineFormat.Style): one stroke or two or three.</summary>
    public enum LineStyle
    {
        /// <summary>One stroke; the default.</summary>
        Single,
        /// <summary>Two thin strokes.</summary>
        ThinThin,
        /// <summary>A thin stroke and a thick one.</summary>
        ThinThick,
        /// <summary>A thick stroke and a thin one.</summary>
        ThickThin,
        /// <summary>A thick stroke between two thin ones.</summary>
        ThickBetweenThin,
    }

    /// <summary>The dash kinds of a line (ILineFormat.DashStyle).</summary>
    public enum LineDashStyle
    {
        Solid,
        SquareDot,
        RoundDot,
        Dash,
        DashDot,
        DashDotDot,
        LongDash,
        LongDashDot,
        LongDashDotDot,
        SysDash,
        SysDot,
        SysDashDot,
    }

    /// <summary>The ends of a line (ILineFormat.CapStyle).</summary>
    public enum LineCapStyle
    {
        Flat,
        Square,
        Round,
    }

    /// <summary>The corners of a line (ILineFormat.JoinStyle).</summary>
    public enum LineJoinStyle
    {
        Round,
        Bevel,
        Miter,
    }
}
