using System.Text;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Keywords of PDF file syntax, as bytes, that the parser looks for.
  /// </summary>
  internal static partial class CMapOperators
  {
    /// <summary>The keywords around the sections of a CMap: bfchar (code to text), cidchar (code to CID), notdefchar.</summary>
    internal static readonly byte[] ak = Encoding.ASCII.GetBytes("beginbfchar");
    internal static readonly byte[] al = Encoding.ASCII.GetBytes("endbfchar");
    internal static readonly byte[] am = Encoding.ASCII.GetBytes("begincidchar");
    internal static readonly byte[] an = Encoding.ASCII.GetBytes("endcidchar");
    internal static readonly byte[] aq = Encoding.ASCII.GetBytes("beginnotdefchar");
    internal static readonly byte[] ar = Encoding.ASCII.GetBytes("endnotdefchar");
    /// <summary>"endstream" and the forms it takes after the data of a stream (after an end of line or a space).</summary>
    internal static readonly byte[] bc = Encoding.ASCII.GetBytes("endstream");
    internal static readonly byte[] bd = Encoding.ASCII.GetBytes("\r\nendstream");
    internal static readonly byte[] be = Encoding.ASCII.GetBytes("\nendstream");
    internal static readonly byte[] bf = Encoding.ASCII.GetBytes("\rendstream");
    internal static readonly byte[] bg = Encoding.ASCII.GetBytes(" endstream");
    /// <summary>"xref", the start of a cross-reference table.</summary>
    internal static readonly byte[] bl = Encoding.ASCII.GetBytes("xref");
    /// <summary>"endobj".</summary>
    internal static readonly byte[] bm = Encoding.ASCII.GetBytes("endobj");
    /// <summary>"%%EOF", and the one-percent form some writers use.</summary>
    internal static readonly byte[] bp = Encoding.ASCII.GetBytes("%%EOF");
    internal static readonly byte[] bq = Encoding.ASCII.GetBytes("%EOF");
    /// <summary>"startxref", and the misspelled form some writers use.</summary>
    internal static readonly byte[] br = Encoding.ASCII.GetBytes("startxref");
    internal static readonly byte[] bs = Encoding.ASCII.GetBytes("startref");
    /// <summary>"obj" and "stream", the keywords after the number of an indirect object and after the dictionary of a stream.</summary>
    internal static readonly byte[] Obj = Encoding.ASCII.GetBytes("obj");
    internal static readonly byte[] StreamKeyword = Encoding.ASCII.GetBytes("stream");
    /// <summary>"%PDF-", the file header before the version.</summary>
    internal static readonly byte[] bt = Encoding.ASCII.GetBytes("%PDF-");
  }
}
