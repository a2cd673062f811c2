using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Fonts
{
  internal abstract partial class CMapEncoding : PdfWrapperBase
  {
    /// <summary>True once the table was looked for (found or not), so a stream is read once.</summary>
    private protected bool CMapLoaded { get; set; }
  }
}
