namespace GrapeCity.Documents.Excel
{
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The core properties (docProps/core.xml) the document keeps in its extended properties:
    /// cp:contentStatus, dc:language and cp:version, as the properties part's reader and writer
    /// and the built-in document properties (ContentStatus, Language, DocumentVersion) name them.
    /// </summary>
    internal static class DocumentPartNames
    {
        extension(SpreadsheetDocument document)
        {
            public string DocumentStatus { get => document.ExtendedProperty1; set => document.ExtendedProperty1 = value; }

            public string LanguageName { get => document.ExtendedProperty2; set => document.ExtendedProperty2 = value; }

            public string DocumentVersion { get => document.ExtendedProperty3; set => document.ExtendedProperty3 = value; }
        }
    }
}
