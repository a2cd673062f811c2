namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The names the JSON pivot parts (PivotCacheElements.cs: the cache definition, its records, the shared items)
    /// write beside their own literals, the same names PivotXmlWriter writes in the xlsx pivot parts:
    /// d the namespace declaration (XmlNames' xmlns) with a the namespaces of the cache definition's
    /// root (the main and the relationships namespace), e an item's value (v), f a volatile item's
    /// flag (f), g a list's count and h a cache record (r).
    /// </summary>
    internal static class PivotNames
    {
        public static readonly string[] a = new string[]
        {
            "http://schemas.openxmlformats.org/spreadsheetml/2006/main",
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships"
        };

        public static string d => XmlNames.XmlnsAttribute;

        public const string e = "v";

        public const string f = "f";

        public const string g = "count";

        public const string h = "r";
    }
}
