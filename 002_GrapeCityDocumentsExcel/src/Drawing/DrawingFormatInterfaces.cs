using System.Drawing;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>A colour of a shape, chart or text: how it is given (RGB or theme colour) and its shade.</summary>
    public interface IColorFormat
    {
        SolidColorType ColorType { get; set; }

        Color RGB { get; set; }

        ThemeColor ObjectThemeColor { get; set; }

        double TintAndShade { get; set; }

        double Brightness { get; set; }
    }

    /// <summary>One colour stop of a gradient: its colour and its position (0 to 1).</summary>
    public interface IGradientStop
    {
        IColorFormat Color { get; }

        double Position { get; set; }

        /// <summary>How transparent the stop's colour is, from 0 (opaque) to 1 (clear).</summary>
        double Transparency { get; set; }
    }

    /// <summary>The colour stops of a gradient fill or line.</summary>
    public interface IGradientStops : System.Collections.Generic.IEnumerable<IGradientStop>
    {
        int Count { get; }

        IGradientStop this[int index] { get; }
    }

    /// <summary>The fill of a shape or chart element: solid, pattern or gradient, and its transparency.</summary>
    public interface IFillFormat
    {
        FillType Type { get; }

        IColorFormat Color { get; }

        IColorFormat PatternColor { get; }

        PatternType Pattern { get; }

        double GradientAngle { get; }

        GradientStyle GradientStyle { get; }

        int GradientVariant { get; }

        IGradientStops GradientStops { get; }

        double Transparency { get; set; }

        /// <summary>Whether the fill is drawn.</summary>
        bool Visible { get; }

        /// <summary>Makes the fill a solid fill of its colour.</summary>
        void Solid();
    }

    /// <summary>The font of a shape's or chart element's text.</summary>
    public interface IFontFormat
    {
        string Name { get; set; }

        double Size { get; set; }

        bool Bold { get; set; }

        bool Italic { get; set; }

        bool Strikethrough { get; set; }

        TextUnderlineType Underline { get; set; }

        IColorFormat Color { get; }

        /// <summary>The theme font (major or minor) the name follows, or none.</summary>
        ThemeFont ThemeFont { get; set; }
    }

    /// <summary>The fill and line of a chart element.</summary>
    public interface IChartFormat
    {
        IFillFormat Fill { get; }

        ILineFormat Line { get; }
    }
}

namespace GrapeCity.Documents.Excel
{
    using GrapeCity.Documents.Excel.Drawing;

    /// <summary>The outline of a shape or chart element: its colour, weight, dashes, joins and caps.</summary>
    public interface ILineFormat
    {
        FillType Type { get; }

        bool Visible { get; set; }

        IColorFormat Color { get; }

        IColorFormat PatternColor { get; }

        IGradientStops GradientStops { get; }

        double Weight { get; set; }

        LineStyle Style { get; set; }

        LineDashStyle DashStyle { get; set; }

        LineCapStyle CapStyle { get; set; }

        LineJoinStyle JoinStyle { get; set; }

        double Transparency { get; set; }
    }
}
