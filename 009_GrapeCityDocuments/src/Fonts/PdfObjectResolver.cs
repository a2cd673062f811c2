using System;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Makes typed wrappers of objects read from a file.
  /// </summary>
  internal static partial class PdfObjectResolver
  {
    /// <summary>The wrapper of an object followed through references; null when the object is missing or of another type.</summary>
    internal static TWrapper GetWrapper<TWrapper, TObj>(EldeRaDocument doc, IPdfObject obj, Func<EldeRaDocument, TObj, TWrapper> create)
      where TWrapper : class
      where TObj : class, IPdfObject
    {
      return obj.ResolveAs<TObj>() is TObj value ? create(doc, value) : null;
    }
  }
}
