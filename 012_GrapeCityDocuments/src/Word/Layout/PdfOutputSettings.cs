using System.ComponentModel;
using System.Drawing;
using System.IO.Compression;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Security;

namespace GrapeCity.Documents.Word.Layout
{
  /// <summary>
  /// Settings for the PDF file created by <see cref="BrabeVelLayout.Save(string, PdfOutputSettings)"/>.
  /// </summary>
  public class PdfOutputSettings
  {
    /// <summary>
    /// Compression level used for streams that are not already compressed. Default is <see cref="System.IO.Compression.CompressionLevel.Optimal"/>.
    /// </summary>
    public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.Optimal;

    /// <summary>
    /// PDF/A conformance level. Default <see cref="PdfAConformanceLevel.NA"/> is for non-standard PDF documents.
    /// </summary>
    public PdfAConformanceLevel ConformanceLevel { get; set; } = PdfAConformanceLevel.NA;

    /// <summary>
    /// Document Information dictionary: metadata such as the document's title, author, producer, etc.
    /// </summary>
    public DocumentInfo DocumentInfo { get; set; } = new DocumentInfo();

    /// <summary>
    /// Options for printing images to PDF.
    /// </summary>
    public ImageOptions ImageOptions { get; set; } = new ImageOptions();

    /// <summary>
    /// If true, the PDF document will be saved in linearized form (also known as 'Fast Web View')
    /// so that it can be efficiently downloaded over the Internet.
    /// </summary>
    public bool Linearized { get; set; }

    /// <summary>
    /// PDF document metadata, stored as XML in PDF as described in ISO 16684 standard.
    /// </summary>
    public Metadata Metadata { get; set; } = new Metadata();

    /// <summary>
    /// PDF version: "1.4", "1.5", "1.6" or "1.7".
    /// </summary>
    public string PdfVersion { get; set; }

    /// <summary>
    /// Color of the background of the PDF pages.
    /// </summary>
    public Color BackColor { get; set; } = Color.White;

    /// <summary>
    /// A <see cref="SecurityHandlerBase"/> instance that controls PDF security features such as
    /// setting password, permissions, preventing copying of content,
    /// accessibility, and others.
    /// If not null, and <see cref="StandardSecurityHandler.UserPassword"/> and/or <see cref="StandardSecurityHandler.OwnerPassword"/>
    /// of the handler are not null, the output file will be encrypted.
    /// </summary>

    public SecurityHandlerBase SecurityHandler { get; set; }

    /// <summary>
    /// Creates an encryption handler, assigns it to <see cref="SecurityHandler"/>, and returns it.
    /// </summary>
    /// <param name="password">The password to be used as the user and owner password in the encryption handler.</param>
    /// <returns>An encryption handler.</returns>
    public StandardSecurityHandlerRev6 CreateSecurityHandler(string password = null)
    {
      var sh = new StandardSecurityHandlerRev6();
      if (password != null)
      {
        sh.UserPassword = password;
        sh.OwnerPassword = password;
      }
      this.SecurityHandler = sh;
      return sh;
    }

    /// <summary>
    /// Shared instance used when callers pass no settings; changing its properties affects every
    /// later save that relies on it.
    /// </summary>
    internal static readonly PdfOutputSettings Default = new PdfOutputSettings();

    /// <summary>
    /// Used to apply settings to PDF returned by the Save methods.
    /// </summary>
    internal void ApplyTo(EldeRaDocument pdf)
    {
      pdf.CompressionLevel = CompressionLevel;
      if (DocumentInfo != null)
        pdf.DocumentInfo = DocumentInfo;
      if (ImageOptions != null)
        pdf.ImageOptions.AssignFrom(ImageOptions);
      if (Metadata != null)
        pdf.Metadata = Metadata;
      if (SecurityHandler != null)
        pdf.Security.EncryptHandler = SecurityHandler;
      // NA means no PDF/A conformance, so the document's own conformance level is only overwritten
      // for a real PDF/A level.
      if (ConformanceLevel != PdfAConformanceLevel.NA)
        pdf.ConformanceLevel = this.ConformanceLevel;
      pdf.PdfVersion = PdfVersion;
      // Test mode replaces everything that normally changes per save (file ID, creator, producer
      // and all dates) with fixed values so output files compare byte for byte.
      if (TestMode)
      {
        pdf.FileID = new FileID
        {
          PermanentID = _id,
          ChangingID = _id
        };

        var info = pdf.DocumentInfo;
        var meta = pdf.Metadata;
        info.Creator = "BrabeVelLayout";
        info.CreationDate = _pdfDate;
        info.ModifyDate = _pdfDate;
        meta.CreateDate = _date;
        meta.ModifyDate = _date;
        meta.MetadataDate = _date;
        meta.Producer = "Test";
      }
    }

    /// <summary>
    /// Fixed file identifier and timestamp used only in test mode; the same bytes serve as both the
    /// permanent and the changing ID.
    /// </summary>
    private static readonly byte[] _id = { 0x46, 0xd0, 0x86, 0x82, 0x40, 0x97, 0xe4, 0xa3, 0x95, 0xcf, 0xff, 0x46, 0x69, 0x9c, 0x73, 0xc4 };
    private static readonly System.DateTime _date = new System.DateTime(1961, 4, 0xc, 6, 7, 0, System.DateTimeKind.Utc);
    private static readonly PdfDateTime _pdfDate = new PdfDateTime(_date);

    /// <summary>
    /// Results in PDF documents that do not have anything that varies from one
    /// test run to the next. This is useful when creating test snapshots.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool TestMode { get; set; }
  }
}
