namespace GrapeCity.Documents.Excel
{
    internal partial class ChartXmlReader
    {
        /// <summary>
        /// The namespace of the equation (OfficeMath) elements the text readers take (m:oMath,
        /// m:oMathPara and their parts), as the equation model's classes declare it.
        /// </summary>
        internal const string MathNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/math";
    }
}
