/*
 * Base for wrappers of a font's Encoding entry. Wrap chooses a wrapper from the raw PDF object, so
 * callers can ask any encoding for its glyph table.
 */
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Fonts
{
  internal abstract class EncodingBase : PdfWrapperBase
  {
    public abstract GlyphEncodingTable GetEncodingTable();

    /// <summary>
    /// WinAnsi, Standard and MacRoman names map to shared singletons when the object is a plain
    /// PdfName, and otherwise to wrappers that keep the original object. Dictionaries get
    /// EncodingDictionaryWrapper, and every other object, including any other name, falls through
    /// to ObjectWrapper.
    /// </summary>
    internal static EncodingBase Wrap(EldeRaDocument document, IPdfObject obj)
    {
      if (obj is IPdfName pdfName)
      {
        if (pdfName.Name == PdfName.Std.WinAnsiEncoding)
        {
          return pdfName is PdfName ? (EncodingBase) WinAnsiBase.WinAnsiName.Instance : (EncodingBase) new WinAnsiBase.WinAnsiObject((IPdfObject) pdfName);
        }
        if (pdfName.Name == PdfName.Std.StandardEncoding)
        {
          return pdfName is PdfName ? (EncodingBase) NamedEncodingBase.StandardEncodingWrapper.Instance : (EncodingBase) new NamedEncodingBase.EncodingObjectWrapper((IPdfObject) pdfName);
        }
        if (pdfName.Name == PdfName.Std.MacRomanEncoding)
        {
          return pdfName is PdfName ? (EncodingBase) EncodingBase2.MacRomanName.Instance : (EncodingBase) new EncodingBase2.EncodingObjectWrapper((IPdfObject) pdfName);
        }
      }
      else if (obj is IPdfDict pdfDict)
        return (EncodingBase) new EncodingDictionaryWrapper(pdfDict);
      return (EncodingBase) new ObjectWrapper(obj);
    }

    private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => (PdfWrapperBase) null;
  }
}
