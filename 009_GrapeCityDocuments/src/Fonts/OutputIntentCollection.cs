/*
 * Exposes a PDF object holding output intent dictionaries as a typed collection whose items are
 * built by OutputIntent.Wrap. Wrap builds the collection from the object itself, and WrapFromDict
 * builds it from the value under a key of a dictionary, passing Wrap as the factory. Merging this
 * collection into another document is not supported.
 */
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using System;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Fonts
{
  internal class OutputIntentCollection : PdfCollection<GrapeCity.Documents.Pdf.OutputIntent>
	{
		#region static

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static OutputIntentCollection Wrap(
      EldeRaDocument doc, IPdfObject pdfObject, bool forceDirectChildren)
    {
      return Create<OutputIntentCollection, GrapeCity.Documents.Pdf.OutputIntent, IPdfDict>(
        doc, pdfObject, forceDirectChildren, false, false, GrapeCity.Documents.Pdf.OutputIntent.Wrap);
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static OutputIntentCollection WrapFromDict(EldeRaDocument doc, IPdfDict dictObj, 
      PdfName key, bool forceDirectChildren)
    {
      // Wrap is passed as the factory, so both entry points produce the same collection type from
      // the same item factory.
      return Create<OutputIntentCollection>(doc, dictObj, key, forceDirectChildren, Wrap);
    }


    #endregion

    #region PdfWrapperBase
    private protected override PdfCollection<GrapeCity.Documents.Pdf.OutputIntent> CreateForMerge(
      MergeDocumentsData mergeData)
    {
      // Any merge that reaches this collection fails with InvalidOperationException.
      throw new InvalidOperationException();
    }

    #endregion
  }

}
