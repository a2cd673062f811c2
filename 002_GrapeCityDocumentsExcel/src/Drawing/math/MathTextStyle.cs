/*
 * Math text styles whose XmlEnum attributes make XmlSerializer read and write the short schema
 * values p, b, i and bi instead of the member names.
 */
using System.Xml.Serialization;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    [XmlType(Namespace = "http://schemas.openxmlformats.org/officeDocument/2006/math")]
    [XmlRoot(Namespace = "http://schemas.openxmlformats.org/officeDocument/2006/math", IsNullable = false)]
    internal enum MathTextStyle
    {
        [XmlEnum("p")]
        Plain,
        [XmlEnum("b")]
        Bold,
        [XmlEnum("i")]
        Italic,
        [XmlEnum("bi")]
        BoldItalic,
    }
}
