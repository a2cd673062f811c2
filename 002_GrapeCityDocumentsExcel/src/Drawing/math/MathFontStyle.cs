using System.Xml.Serialization;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    /// <summary>
    /// Members with underscores carry XmlEnum, so XmlSerializer writes the schema's hyphenated values
    /// such as double-struck.
    /// </summary>
    [XmlType(Namespace = "http://schemas.openxmlformats.org/officeDocument/2006/math")]
    [XmlRoot(Namespace = "http://schemas.openxmlformats.org/officeDocument/2006/math", IsNullable = false)]
    internal enum MathFontStyle
    {
        roman,
        script,
        fraktur,
        [XmlEnum("double-struck")]
        double_struck,
        [XmlEnum("sans-serif")]
        sans_serif,
        monospace,
    }
}
