namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook's default timeline style name (the fourth of the table style table's default
    /// names, after vl table, vm slicer, vn pivot table) under the letter the PDF export reads it by
    /// when a timeline's own style is not in the workbook.
    /// </summary>
    internal partial interface INamedStyles
    {
        string vo { get => QuaternaryName; set => QuaternaryName = value; }
    }
}
