/*
 * Wraps a PDF output intent dictionary and exposes its subtype (the S entry), its condition
 * strings and its destination ICC profile as properties that read and write the dictionary entries
 * directly. A static constructor loads an embedded sRGB ICC profile once, and CreateSRgb uses it
 * to build a ready sRGB intent. Create builds an intent from strings supplied by the caller and an
 * ICC stream. Every intent made by the public constructor starts with Type OutputIntent and
 * subtype GTS_PDFA1, and PrepareForWrite adds a missing Type to intents read from a file.
 */
using System;
using System.IO;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Graphics.ColorSpaces;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf
{
  [System.ComponentModel.EditorBrowsable]
  public class OutputIntent:PdfDictWrapper
	{
    #region object model

    /// <summary>
    /// Known values for the S entry, which can be assigned to Subtype.
    /// </summary>
    public static string GTS_PDFX = "GTS_PDFX";
    public static string GTS_PDFA1 = "GTS_PDFA1";
    public static string ISO_PDFE1 = "ISO_PDFE1";
    /// <summary>
    /// Raw bytes of the embedded sRGB profile, filled by the static constructor and read by
    /// CreateSRgb.
    /// </summary>
    static byte[] _sRGBIcc;

    OutputIntent(IPdfDict dict) : base(dict)
    {
    }

    #endregion

    #region static
    /// <summary>
    /// Item factory for OutputIntentCollection; the document argument is not used here.
    /// </summary>
    internal static OutputIntent Wrap(EldeRaDocument doc, IPdfDict dict)
    {
      return new OutputIntent(dict);
    }

    /// <summary>
    /// Runs once before the type is first used, so the profile bytes are present before any
    /// CreateSRgb call.
    /// </summary>
    static OutputIntent()
    {
      using (Stream stream = typeof(EldeRaDocument).Assembly.GetManifestResourceStream("sRGB.icm"))
      {
        // The buffer is sized to the full stream length, so the whole resource is read into it.
        _sRGBIcc = new byte[stream.Length];
        stream.Read(_sRGBIcc, 0, _sRGBIcc.Length);
      }
    }

#endregion

    #region ctor
    public OutputIntent() : this(new PdfDict())
    {
      m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.OutputIntent);

      // Every intent built this way starts as a PDF/A intent; another subtype is set afterwards
      // through Subtype.
      m_PdfObject.Set(PdfName.Std.S, PdfName.Std.GTS_PDFA1);
    }

    /// <summary>Before a (linearized) save: an intent read from a file that lacks its Type gets it.</summary>
    internal void PrepareForWrite()
    {
      if (!m_PdfObject.ContainsKey(PdfName.Std.Type))
        m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.OutputIntent);
    }

    private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
    {
      throw new InvalidOperationException();
    }


    #endregion

    internal static OutputIntent CreateSRgb()
    {
      var intent = new OutputIntent();
      intent.Set(PdfName.Std.S, PdfName.Std.GTS_PDFA1);
      // The identifier is the sRGB string, and the destination profile wraps the embedded sRGB
      // bytes.
      intent.Set(PdfName.Std.OutputConditionIdentifier, PdfString.sRGB);
      intent.Set(PdfName.Std.DestOutputProfile, new ICCProfile(_sRGBIcc, 3));
      return intent;
    }

    #region properties
    public string Subtype
    {
      get { return m_PdfObject.GetName(PdfName.Std.S); }
      set
      {
        // Assigning the current value returns early and leaves the dictionary unchanged; the other
        // string setters below follow the same pattern.
        if (Subtype == value)
          return;
        m_PdfObject.SetName(PdfName.Std.S, value);
      }
    }

    public string OutputCondition
    {
      get { return m_PdfObject.GetString(PdfName.Std.OutputCondition); }
      set
      {
        if (OutputCondition == value)
          return;
        m_PdfObject.SetStringNotEmpty(PdfName.Std.OutputCondition, value);
      }
    }

    public string OutputConditionIdentifier
    {
      get { return m_PdfObject.GetString(PdfName.Std.OutputConditionIdentifier); }
      set
      {
        if (OutputConditionIdentifier == value)
          return;
        m_PdfObject.SetStringNotEmpty(PdfName.Std.OutputConditionIdentifier, value);
      }
    }

    public string RegistryName
    {
      get { return m_PdfObject.GetString(PdfName.Std.RegistryName); }
      set
      {
        if (RegistryName == value)
          return;
        m_PdfObject.SetStringNotEmpty(PdfName.Std.RegistryName, value);
      }
    }

    public string Info
    {
      get
      {
        return m_PdfObject.GetString(PdfName.Std.Info);
      }
      set
      {
        if (Info == value)
          return;
        m_PdfObject.SetStringNotEmpty(PdfName.Std.Info, value);
      }
    }

    public GrapeCity.Documents.Pdf.Graphics.ColorSpaces.ICCProfile DestOutputProfile
    {
      get
      {
        // Reads DestOutputProfile as a stream object and converts it with
        // ICCProfile.FromPdfObject, passing null as the fallback.
        return PdfObjectHelper.Get<ICCProfile, PdfStreamObjectBase>(m_PdfObject, PdfName.Std.DestOutputProfile, null, ICCProfile.FromPdfObject);
      }
      set
      {
        // Unlike the string setters, this one has no equality check, so the entry is replaced on
        // every assignment.
        m_PdfObject.Set(PdfName.Std.DestOutputProfile, value);
      }
    }
    #endregion

    public static OutputIntent Create(string outputConditionIdentifier, string outputCondition, string registryName, string info, Stream iccMetadata)
    {
      // The ICC stream is required, and it must parse into a profile: a null result from
      // ICCProfile.Create becomes an ArgumentException. The strings then go through the property
      // setters above.
      if (iccMetadata == null)
        throw new ArgumentNullException("iccMetadata");
      ICCProfile icc = ICCProfile.Create(iccMetadata);
      if (icc == null)
        throw new ArgumentException(Strings.OutputIntentIccPreconditionFalse);
      return new OutputIntent() {
        OutputConditionIdentifier = outputConditionIdentifier,
        OutputCondition = outputCondition,
        RegistryName = registryName,
        Info = info,
        DestOutputProfile = icc
      };
    }

  }

}
