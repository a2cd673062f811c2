using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>The document-level scripts (the JavaScript name tree of the Names dictionary).</summary>
  internal sealed class JavaScriptTree : NameTreeView<ActionJavaScript>
  {
    private JavaScriptTree(EldeRaDocument doc, IPdfDict dict)
      : base(doc, dict, (d, obj) => obj is IPdfDict action ? ActionJavaScript.Create(d, action) : null)
    {
    }

    /// <summary>The tree stored under key in the Names dictionary, put there when missing.</summary>
    internal static JavaScriptTree GetOrCreate(EldeRaDocument doc, IPdfDict names, PdfName key)
    {
      return GetOrCreate(doc, names, key, (d, dict) => new JavaScriptTree(d, dict));
    }
  }
}

namespace GrapeCity.Documents.Fonts
{
  /// <summary>The files attached to the document (the EmbeddedFiles name tree of the Names dictionary).</summary>
  internal sealed class EmbeddedFileTree : NameTreeView<GrapeCity.Documents.Pdf.FileSpecification>
  {
    private EmbeddedFileTree(GrapeCity.Documents.Pdf.EldeRaDocument doc, GrapeCity.Documents.Pdf.Spec.IPdfDict dict)
      : base(doc, dict, GrapeCity.Documents.Pdf.FileSpecification.Create)
    {
    }

    /// <summary>The tree stored under key in the Names dictionary, put there when missing.</summary>
    internal static EmbeddedFileTree GetOrCreate(GrapeCity.Documents.Pdf.EldeRaDocument doc, GrapeCity.Documents.Pdf.Spec.IPdfDict names, GrapeCity.Documents.Pdf.Spec.PdfName key)
    {
      return GetOrCreate(doc, names, key, (d, dict) => new EmbeddedFileTree(d, dict));
    }
  }
}
