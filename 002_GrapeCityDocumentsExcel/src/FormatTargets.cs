namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An auto filter column as the format accessors (its interior, for a colour filter) reach it:
    /// its own names for the IFormatTarget operations are GetStyle, ApplyStyle and ClearTarget.
    /// </summary>
    internal partial class Filter2
    {
        CellFormat4 IFormatTarget.GetFormat() => this.GetStyle();

        void IFormatTarget.ApplyFormat(CellFormat4 format, bool update) => this.ApplyStyle(format, update);

        void IFormatTarget.ClearEdges(BorderSides sides) => this.ClearTarget(sides);
    }

    /// <summary>
    /// The label options of a range as the format accessors (its font) reach them: their own names
    /// for the IFormatTarget operations are GetStyle, ApplyStyle and ClearTarget.
    /// </summary>
    internal partial class LabelOptions
    {
        CellFormat4 IFormatTarget.GetFormat() => this.GetStyle();

        void IFormatTarget.ApplyFormat(CellFormat4 format, bool update) => this.ApplyStyle(format, update);

        void IFormatTarget.ClearEdges(BorderSides sides) => this.ClearTarget(sides);
    }
}
