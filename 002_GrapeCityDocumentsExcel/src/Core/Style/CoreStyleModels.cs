namespace GrapeCity.Documents.Excel.Core.Style
{
    /// <summary>
    /// One string of the metadata part's string table (&lt;metadataStrings&gt;&lt;s v="..."/&gt;):
    /// its Value (null: the element carries no v attribute). The metadata writer writes the
    /// table's items in order; the metadata records point at them by position.
    /// </summary>
    internal sealed class SharedStringItem
    {
        public string Value;
    }

    /// <summary>
    /// A cell style as a style bundle of the binary package lists it (RichValueReader.cs StyleBundle.Styles).
    /// No member of it is read or written by the code.
    /// </summary>
    internal sealed class CellStyle
    {
    }
}
