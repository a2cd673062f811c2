/*
 * Encodings referred to by name. Every one of them reports GlyphEncodingTable.Secondary as its
 * table, whatever the name. StandardEncodingWrapper is one shared instance standing for the
 * StandardEncoding name, and EncodingObjectWrapper keeps the PDF object it was given.
 */
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Fonts
{
  internal abstract class NamedEncodingBase : EncodingBase
  {
    public override GlyphEncodingTable GetEncodingTable() => GlyphEncodingTable.Secondary;

    protected NamedEncodingBase()
    {
    }

    internal class StandardEncodingWrapper : NamedEncodingBase, IPdfName, IPdfObject
    {
      public static readonly StandardEncodingWrapper Instance = new StandardEncodingWrapper();

      private StandardEncodingWrapper()
      {
      }

      /// <summary>
      /// The shared instance is returned as it is when documents merge, and its PdfObject setter
      /// ignores writes.
      /// </summary>
      internal override IPdfObject CloneForMerge(MergeDocumentsData data) => (IPdfObject) this;

      public override IPdfObject PdfObject
      {
        get => (IPdfObject) PdfName.Std.StandardEncoding;
        internal set
        {
        }
      }

      PdfName IPdfName.Name => PdfName.Std.StandardEncoding;
    }

    internal class EncodingObjectWrapper : NamedEncodingBase
    {
      private IPdfObject pdfObject;

      public EncodingObjectWrapper(IPdfObject pdfObject) => this.pdfObject = pdfObject;

      private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => (PdfWrapperBase) new NamedEncodingBase.EncodingObjectWrapper((IPdfObject) null);

      public override IPdfObject PdfObject
      {
        get => this.pdfObject;
        internal set => this.pdfObject = value;
      }
    }
  }
}
