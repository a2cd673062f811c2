namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A colour of a conditional format or a sparkline group (a data bar's fill or border, a
    /// criterion's colour, a series' colour): by palette index, by theme colour, and its tint or
    /// shade (from -1, darker, to 1, lighter).
    /// </summary>
    public interface IFormatColor
    {
        /// <summary>The colour itself.</summary>
        System.Drawing.Color Color { get; set; }

        int ColorIndex { get; set; }

        ThemeColor ThemeColor { get; set; }

        double TintAndShade { get; set; }
    }
}
