using System.Xml.Serialization;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    /// <summary>
    /// No member carries XmlEnum, so XmlSerializer writes the names exactly, including underscores
    /// such as double_struck.
    /// </summary>
    [XmlType(Namespace = "http://schemas.openxmlformats.org/officeDocument/2006/math")]
    [XmlRoot(Namespace = "http://schemas.openxmlformats.org/officeDocument/2006/math", IsNullable = false)]
    internal enum MathFontStyle
    {
        roman,
        script,
        fraktur,
        double_struck,
        sans_serif,
        monospace,
    }
}
