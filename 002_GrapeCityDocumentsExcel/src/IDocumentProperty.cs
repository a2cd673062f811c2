namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A document property of a workbook (built in or custom): its name, value and type, and for
    /// a property linked to the content of a cell, the link's source.
    /// </summary>
    public interface IDocumentProperty
    {
        string Name { get; }

        object Value { get; set; }

        PropertyType Type { get; }

        bool LinkToContent { get; }

        string LinkSource { get; }
    }
}
