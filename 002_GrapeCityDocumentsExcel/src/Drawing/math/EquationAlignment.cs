/*
 * Equation alignment, centered or match, bound by XmlType and XmlRoot to the Office math XML
 * namespace for XmlSerializer.
 */
using System.Xml.Serialization;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    [XmlType(Namespace = "http://schemas.openxmlformats.org/officeDocument/2006/math")]
    [XmlRoot(Namespace = "http://schemas.openxmlformats.org/officeDocument/2006/math", IsNullable = false)]
    internal enum EquationAlignment
    {
        centered,
        match,
    }
}
