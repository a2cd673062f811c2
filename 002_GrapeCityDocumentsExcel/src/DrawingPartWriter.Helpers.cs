using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The namespaces the drawing part writer writes its elements in (DrawingML main, the
    /// spreadsheet and chart drawings, markup compatibility, the 2010 drawing extensions and the two
    /// chart-ex namespaces) and the start of an element under a prefix and namespace.
    /// </summary>
    internal partial class DrawingPartWriter
    {
        internal const string ANamespaceUri = "http://schemas.openxmlformats.org/drawingml/2006/main";
        internal const string SpreadsheetDrawingNamespace = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";
        internal const string CdrNamespaceUri = "http://schemas.openxmlformats.org/drawingml/2006/chartDrawing";
        internal const string MarkupCompatibilityNamespace = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        internal const string A14Namespace = "http://schemas.microsoft.com/office/drawing/2010/main";
        internal const string ChartExCx1Namespace = "http://schemas.microsoft.com/office/drawing/2015/9/8/chartex";
        internal const string ChartExCx2Namespace = "http://schemas.microsoft.com/office/drawing/2015/10/21/chartex";

        /// <summary>
        /// Starts an element: under the prefix and namespace given (a null namespace takes the one
        /// the prefix is bound to), or unqualified when neither is given.
        /// </summary>
        internal static void WriteStartElement(XmlWriter writer, string prefix, string localName, string ns)
        {
            if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(ns))
            {
                writer.WriteStartElement(localName);
            }
            else
            {
                writer.WriteStartElement(prefix, localName, ns);
            }
        }
    }
}
