using System.Text;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Keywords of PDF file syntax, as bytes, that the parser looks for.
  /// </summary>
  internal static partial class CMapOperators
  {
    /// <summary>The keywords around the sections of a CMap: bfchar (code to text), cidchar (code to CID), notdefchar.</summary>
    internal static readonly byte[] BeginBfChar = Encoding.ASCII.GetBytes("beginbfchar");
    internal static readonly byte[] EndBfChar = Encoding.ASCII.GetBytes("endbfchar");
    internal static readonly byte[] BeginCidChar = Encoding.ASCII.GetBytes("begincidchar");
    internal static readonly byte[] EndCidChar = Encoding.ASCII.GetBytes("endcidchar");
    internal static readonly byte[] BeginNotdefChar = Encoding.ASCII.GetBytes("beginnotdefchar");
    internal static readonly byte[] EndNotdefChar = Encoding.ASCII.GetBytes("endnotdefchar");
    /// <summary>"endstream" and the forms it takes after the data of a stream (after an end of line or a space).</summary>
    internal static readonly byte[] EndStream = Encoding.ASCII.GetBytes("endstream");
    internal static readonly byte[] CrLfEndStream = Encoding.ASCII.GetBytes("\r\nendstream");
    internal static readonly byte[] LfEndStream = Encoding.ASCII.GetBytes("\nendstream");
    internal static readonly byte[] CrEndStream = Encoding.ASCII.GetBytes("\rendstream");
    internal static readonly byte[] SpaceEndStream = Encoding.ASCII.GetBytes(" endstream");
    /// <summary>"xref", the start of a cross-reference table.</summary>
    internal static readonly byte[] Xref = Encoding.ASCII.GetBytes("xref");
    /// <summary>"endobj".</summary>
    internal static readonly byte[] EndObj = Encoding.ASCII.GetBytes("endobj");
    /// <summary>"%%EOF", and the one-percent form some writers use.</summary>
    internal static readonly byte[] Eof = Encoding.ASCII.GetBytes("%%EOF");
    internal static readonly byte[] ShortEof = Encoding.ASCII.GetBytes("%EOF");
    /// <summary>"startxref", and the misspelled form some writers use.</summary>
    internal static readonly byte[] StartXref = Encoding.ASCII.GetBytes("startxref");
    internal static readonly byte[] StartRef = Encoding.ASCII.GetBytes("startref");
    /// <summary>"obj" and "stream", the keywords after the number of an indirect object and after the dictionary of a stream.</summary>
    internal static readonly byte[] Obj = Encoding.ASCII.GetBytes("obj");
    internal static readonly byte[] StreamKeyword = Encoding.ASCII.GetBytes("stream");
    /// <summary>"%PDF-", the file header before the version.</summary>
    internal static readonly byte[] PdfHeader = Encoding.ASCII.GetBytes("%PDF-");
  }
}
