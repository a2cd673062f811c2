/*
 * Wraps a PDF annotation dictionary of subtype 3D and exposes its parts as properties. The 3D data
 * sits under 3DD, the default view under 3DV, and the activation settings in a 3DA sub-dictionary
 * that GetActivationDict creates only when a setter needs it. Getters therefore return null or
 * false when 3DA is missing and never add it. The visible appearance is either a light gray box
 * from UpdateAppearance or a preview image from SetPreviewAppearance. GetDefaultView resolves the
 * view through Model3DStream.ResolveDefaultView, passing two callbacks that read views from the
 * attached stream.
 */
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using System;
using System.Drawing;
using System.IO;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.ColorSpaces;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Pdf.Annotations
{
  public class Model3DAnnotation : AnnotationBase
  {
    internal Model3DAnnotation(IPdfDict dict) : base(dict)
    {
    }

    /// <summary>
    /// Setting both conditions goes through GetActivationDict(true), so every annotation made with
    /// this constructor starts with a 3DA dictionary that holds A and D.
    /// </summary>
    public Model3DAnnotation() :
      base(PdfName.Std._3D)
    {
      ActivationCondition = Model3DActivationCondition.UserAction;
      DeactivationCondition = Model3DDeactivationCondition.UserAction;
    }

    private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
    {
      return new Model3DAnnotation(null);
    }

    internal override void UpdateAppearance()
    {
      var appearance = GetAppearanceXObject();
      if (appearance == null)
      {
        appearance = CreateBorderXObject();
        SetAppearanceXObject(appearance);
      }
      else
      {
        // An existing appearance is reused: it is resized to the current Rect at the origin and
        // its content is cleared, so the rectangle below is not drawn over older content.
        var rc = Rect;
        appearance.Bounds = new RectangleF(0, 0, rc.Width, rc.Height);
        appearance.SetContent(null, false);
      }
      // Both branches end here, so the appearance is always repainted as a single
      // LightGray/Transparent rectangle over its whole bounds.
      GcGraphicsExt.DrawRect(appearance.Graphics, appearance.Bounds, System.Drawing.Color.Transparent, 0, System.Drawing.Color.LightGray);
    }

    /// <summary>
    /// The create flag decides whether a missing 3DA is added. Getters pass false and get null.
    /// Setters pass true, and the new dictionary is stored on the annotation before it is returned.
    /// </summary>
    private IPdfDict GetActivationDict(bool create)
    {
      if (!m_PdfObject.TryGet(PdfName.Std._3DA, out IPdfDict dict, true))
      {
        if (!create)
          return null;
        dict = new PdfDict();
        m_PdfObject.Set(PdfName.Std._3DA, dict);
      }
      return dict;
    }

    public Model3DView GetDefaultView()
    {
      // The two callbacks let the default view be resolved from the views of the 3D stream when
      // 3DV does not settle it directly.
      return Model3DStream.ResolveDefaultView(Doc, m_PdfObject, PdfName.Std._3DV, GetStreamViews, GetStreamDefaultView);
    }

    public void SetDefaultView(Model3DView value)
    {
      m_PdfObject.Set(PdfName.Std._3DV, value);
    }

    public void SetDefaultView(int value)
    {
      // Negative indexes are rejected. Both overloads write the same 3DV key, so the last call
      // wins.
      if (value < 0)
        throw new ArgumentException(nameof(value));
      m_PdfObject.Set(PdfName.Std._3DV, PdfNumber.GetOrCreate(value));
    }

    public void Set3DContent(Stream stream, IPdfName format)
    {
      if (stream == null)
        throw new ArgumentNullException(nameof(stream));
      // Replaces whatever 3DD held before with a new stream built from the given data and format.
      Stream = new Model3DStream(stream, format);
    }

    public Stream Get3DContent(out IPdfName format)
    {
      var s = Stream;
      // With no 3DD stream, both the result and the format are null.
      if (s == null)
      {
        format = null;
        return null;
      }

      format = s.Format;
      return s.GetPdfStream();
    }

    public Stream Get3DContent()
    {
      IPdfName format;
      // Convenience overload that drops the format.
      return Get3DContent(out format);
    }

    /// <summary>
    /// Sets in Annotation Appearance Stream the image to be shown in unsupported consumers.
    /// </summary>
    public void SetPreviewAppearance(IImage previewImage)
    {
      // A new form the size of Rect is built each time, and the image is stretched to fill it. The
      // change is announced only when SetAppearanceXObject returns true.
      var rc = Rect;
      var xoAppearance = new FormXObject(Doc, new RectangleF(0, 0, rc.Width, rc.Height));
      xoAppearance.Graphics.DrawImage(previewImage, xoAppearance.Bounds, null, ImageAlign.StretchImage, 1f);
      if (SetAppearanceXObject(xoAppearance))
        NotifyAppearanceChanged();
    }

    /// <summary>
    /// Gets the <see cref="Model3DStream"/> that is mapped from <see cref="PdfName.Std._3DD"/> key.
    /// </summary>
    public Model3DStream Stream
    {
      get
      {
        // 3DD can resolve to one of three things: an existing Model3DStream wrapper, a raw stream
        // object, or some other dictionary. For a raw stream the wrapper is built from the
        // annotation's own 3DD entry. For another dictionary, the 3DD key inside that dictionary
        // is read.
        var dict = ((IPdfDict)this).Get<IPdfDict>(PdfName.Std._3DD, true);
        if (dict == null)
          return null;
        if (dict is Model3DStream w)
          return w;
        if (dict is PdfStreamObjectBase)
          return PdfObjectHelper.Get<Model3DStream, PdfStreamObjectBase>(m_PdfObject, PdfName.Std._3DD, Doc, Model3DStream.FromStream);
        return PdfObjectHelper.Get<Model3DStream, PdfStreamObjectBase>(dict, PdfName.Std._3DD, Doc, Model3DStream.FromStream);
      }
      set
      {
        m_PdfObject.Set(PdfName.Std._3DD, value);
      }
    }

    public IPdfName ActivationCondition
    {
      get
      {
        var dict = GetActivationDict(false);
        if (dict == null)
          return null;
        // A is read from 3DA. The result is null when 3DA is missing or has no A.
        return dict.Get<IPdfName>(PdfName.Std.A, true);
      }
      set
      {
        var dict = GetActivationDict(true);
        dict.Set(PdfName.Std.A, value);
      }
    }

    public IPdfName DeactivationCondition
    {
      get
      {
        var dict = GetActivationDict(false);
        if (dict == null)
          return null;
        // Same pattern as ActivationCondition, using the D key.
        return dict.Get<IPdfName>(PdfName.Std.D, true);
      }
      set
      {
        var dict = GetActivationDict(true);
        dict.Set(PdfName.Std.D, value);
      }
    }

    public IPdfName PresentationStyle
    {
      get
      {
        var dict = GetActivationDict(false);
        if (dict == null)
          return null;
        // Same pattern, using the Style key.
        return dict.Get<IPdfName>(PdfName.Std.Style, true);
      }
      set
      {
        var dict = GetActivationDict(true);
        dict.Set(PdfName.Std.Style, value);
      }
    }

    public bool ShowToolbar
    {
      get
      {
        var dict = GetActivationDict(false);
        // The default depends on 3DA. If 3DA is missing the result is false, but if 3DA exists
        // without TB the result is true.
        if (dict == null)
          return false;
        return dict.GetBool(PdfName.Std.TB, true);
      }
      set
      {
        // Assigning the value already read returns early. So setting false on an annotation
        // without 3DA does not create 3DA.
        if (value == ShowToolbar)
          return;

        var dict = GetActivationDict(true);
        dict.SetBool(PdfName.Std.TB, value, true);
      }
    }

    public bool Transparent
    {
      get
      {
        var dict = GetActivationDict(false);
        if (dict == null)
          return false;
        // Defaults to false whether 3DA or the key is missing. The early return in the setter
        // likewise keeps false from creating 3DA.
        return dict.GetBool(PdfName.Std.Transparent, false);
      }
      set
      {
        if (value == Transparent)
          return;

        var dict = GetActivationDict(true);
        dict.SetBool(PdfName.Std.Transparent, value, false);
      }
    }

    private Model3DViewCollection GetStreamViews()
    {
      var stream = Stream;
      // Returns null both when there is no stream and when the stream has no views.
      if (stream == null || !stream.HasViews)
        return null;
      return stream.Views;
    }

    private Model3DView GetStreamDefaultView()
    {
      // Returns null when no stream is attached.
      return Stream?.GetDefaultView();
    }
  }
}
