using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The fill and line parsers ThemeXmlReader reads the format scheme's fill, background fill and
    /// line styles with (fillStyleLst, bgFillStyleLst, lnStyleLst): the chart part reader's reads
    /// of the same DrawingML elements, which end on the element's end tag as the scheme's loop wants.
    /// </summary>
    internal partial class ShapeXmlParser
    {
        public static AxisLineFormat ParseNoFill(XmlReader reader) => ChartXmlReader.ReadNoFill(reader);

        public static ColorReference ParseSolidFill(XmlReader reader) => ChartXmlReader.ReadSolidFill(reader);

        public static GradientFillProperties ParseGradientFill(XmlReader reader) => ChartXmlReader.ReadGradientFill(reader);

        public static BlipFill ParseBlipFill(XmlReader reader) => ChartXmlReader.ReadBlipFill(reader);

        public static GradientFillModel ParsePatternFill(XmlReader reader) => ChartXmlReader.ReadPatternFill(reader);

        public static GroupFill ParseGroupFill(XmlReader reader) => ChartXmlReader.ReadGroupFill(reader);

        public static AxisStyleSettings ParseLine(XmlReader reader) => ChartXmlReader.ReadLineProperties(reader);
    }
}
