using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using System.Drawing;
using GrapeCity.Documents.ColorSpaces;
using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf.Annotations
{
  /// <summary>
  /// Definition:  a non-markup annotation normally not displayed but used to pop up text in a window for viewing and editing.
  /// </summary>
  public class PopupAnnotation : AnnotationBase
  {
    /// <summary>
    /// Value of Open when the key is absent.
    /// </summary>
    internal const bool ShowByDefault = false;
    internal PopupAnnotation(IPdfDict dict) : base(dict)
    {
    }

    public PopupAnnotation() :
      base(PdfName.Std.Popup)
    {
    }

    private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
    {
      return new PopupAnnotation(null);
    }

    /// <summary>
    /// Gets the annotation for which the popup annotation is displayed.
    /// </summary>
    public MarkupAnnotation Parent
    {
      get
      {
        // Null when the referenced annotation is not a markup annotation.
        return PdfObjectHelper.Get<AnnotationBase, IPdfDict>(m_PdfObject, PdfName.Std.Parent, Doc, AnnotationBase.b) as MarkupAnnotation;
      }
      internal set
      {
        m_PdfObject.Set(PdfName.Std.Parent, value);
      }
    }

    /// <summary>
    /// Gets the value indicating whether the popup annotation is initially displayed open.
    /// </summary>
    public bool Open
    {
      get
      {
        return m_PdfObject.GetBool(PdfName.Std.Open, ShowByDefault);
      }
      set
      {
        // Writing the current value returns early and stores nothing.
        if (Open == value)
          return;
        m_PdfObject.SetBool(PdfName.Std.Open, value, ShowByDefault);
      }
    }

    public Color Color
    {
      get
      {
        return j();
      }
      set
      {
        k(value);
      }
    }
  }
}
