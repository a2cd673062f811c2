/*
 * Horizontal positions left, center and right, placed by XmlType and XmlRoot in the Office math
 * XML namespace, serialized by their member names.
 */
using System.Xml.Serialization;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    [XmlType(Namespace = "http://schemas.openxmlformats.org/officeDocument/2006/math")]
    [XmlRoot(Namespace = "http://schemas.openxmlformats.org/officeDocument/2006/math", IsNullable = false)]
    internal enum HorizontalPosition
    {
        left,
        center,
        right,
    }
}
