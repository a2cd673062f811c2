namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A conditional format as the format accessors (font, interior, borders) reach it: its own
    /// names for the four IFormatTarget operations are CloneStyle, MergeStyle, ApplyStyleTo and
    /// ResolveColor.
    /// </summary>
    internal partial class FormatConditionBase
    {
        CellFormat4 IFormatTarget.GetFormat() => this.CloneStyle();

        void IFormatTarget.ApplyFormat(CellFormat4 format, bool update) => this.MergeStyle(format, update);

        void IFormatTarget.ClearEdges(BorderSides sides) => this.ApplyStyleTo(sides);

        ColorValue IFormatTarget.ToColor(ThemeColor2 color) => this.ResolveColor(color);
    }
}
