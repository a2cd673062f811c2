using System;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>The PDF/A level a document is written to.</summary>
    public enum PdfAConformanceLevel
    {
        None,
        /// <summary>The same as None.</summary>
        NA = None,
        /// <summary>The same as None.</summary>
        Disabled = None,
        PdfA1a,
        PdfA1b,
        PdfA2a,
        PdfA2b,
        PdfA2u,
        PdfA3a,
        PdfA3b,
        PdfA3u,
        PdfA4,
        PdfA4e,
        PdfA4f,
    }

    /// <summary>How a document is saved.</summary>
    public enum SaveMode
    {
        /// <summary>A full save, or the way the document was loaded.</summary>
        Default,
        FullSave,
        /// <summary>The changes appended to the loaded file.</summary>
        IncrementalUpdate,
        /// <summary>Arranged for reading page by page over a network.</summary>
        Linearized,
    }

    /// <summary>What is done with the streams of a loaded file when it is saved.</summary>
    public enum PdfStreamHandling
    {
        /// <summary>Written as they are stored.</summary>
        Copy,
        /// <summary>Compressed again where that makes them smaller.</summary>
        MinimizeSize,
    }

    /// <summary>Whether objects are written into object streams.</summary>
    public enum UseObjectStreams
    {
        None,
        Single,
        Multiple,
    }

    /// <summary>How the document opens (the catalog's PageMode); the names are the PDF names.</summary>
    public enum PageMode
    {
        Unset = -1,
        UseNone,
        UseOutlines,
        UseThumbs,
        FullScreen,
        UseOC,
        UseAttachments,
    }

    /// <summary>How pages are laid out when the document opens (the catalog's PageLayout).</summary>
    public enum PageLayout
    {
        SinglePage,
        OneColumn,
        TwoColumnLeft,
        TwoColumnRight,
        TwoPageLeft,
        TwoPageRight,
    }

    /// <summary>How fonts are embedded when a document is saved.</summary>
    public enum FontEmbedMode
    {
        /// <summary>No font is embedded.</summary>
        NotEmbed,
        /// <summary>The same as NotEmbed.</summary>
        NoEmbedding = NotEmbed,
        /// <summary>The glyphs used are embedded.</summary>
        EmbedSubset,
        /// <summary>The glyphs used, but for fonts of form fields, which are embedded whole.</summary>
        EmbedSubsetNoForms,
        /// <summary>Every font is embedded whole.</summary>
        EmbedFullFont,
        /// <summary>The same as EmbedFullFont.</summary>
        EmbedAll = EmbedFullFont,
    }

    /// <summary>The PDF font type fonts are written as.</summary>
    public enum PdfFontFormat
    {
        /// <summary>A composite font with two-byte codes.</summary>
        Type0,
        /// <summary>A composite font with the Identity encoding.</summary>
        Type0Identity,
        /// <summary>One-byte codes while the glyphs used fit, two-byte codes after.</summary>
        Type0AutoOneByteEncoding,
    }

    /// <summary>How a document is saved: the mode, the stream handling and the object streams.</summary>
    public class SavePdfOptions
    {
        public static SavePdfOptions Default => new SavePdfOptions(SaveMode.Default, PdfStreamHandling.Copy, UseObjectStreams.None);

        public SavePdfOptions(SaveMode mode, PdfStreamHandling streamHandling, UseObjectStreams useObjectStreams)
        {
            Mode = mode;
            PdfStreamHandling = streamHandling;
            UseObjectStreams = useObjectStreams;
        }

        public SaveMode Mode { get; set; }

        public PdfStreamHandling PdfStreamHandling { get; set; }

        public UseObjectStreams UseObjectStreams { get; set; }
    }

    /// <summary>How images are written.</summary>
    public class ImageOptions
    {
        private const int DefaultJpegQuality = 75;
        private int m_JpegQuality = DefaultJpegQuality;

        /// <summary>The quality (1 to 100) of images compressed as JPEG.</summary>
        public int JpegQuality
        {
            get => m_JpegQuality;
            set => m_JpegQuality = Math.Max(1, Math.Min(100, value));
        }

        public void Reset() => m_JpegQuality = DefaultJpegQuality;

        public void AssignFrom(ImageOptions source)
        {
            if (source != null)
                m_JpegQuality = source.m_JpegQuality;
        }
    }

    /// <summary>
    /// The document information dictionary (the trailer's Info): title, author and the other
    /// entries readers show, and the dates of the document.
    /// </summary>
    public class DocumentInfo : PdfDictWrapper
    {
        public DocumentInfo() : base(new PdfDictObject())
        {
        }

        internal DocumentInfo(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>The information read from a file.</summary>
        internal static DocumentInfo Create(EldeRaDocument doc, IPdfDict dict) => new DocumentInfo(dict);

        public string Title
        {
            get => this.GetString(PdfName.Std.Title, null);
            set => SetStringNotEmpty(PdfName.Std.Title, value);
        }

        public string Author
        {
            get => this.GetString(PdfName.Std.Author, null);
            set => SetStringNotEmpty(PdfName.Std.Author, value);
        }

        public string Subject
        {
            get => this.GetString(PdfName.Std.Subject, null);
            set => SetStringNotEmpty(PdfName.Std.Subject, value);
        }

        public string Keywords
        {
            get => this.GetString(PdfName.Std.Keywords, null);
            set => SetStringNotEmpty(PdfName.Std.Keywords, value);
        }

        public string Creator
        {
            get => this.GetString(PdfName.Std.Creator, null);
            set => SetStringNotEmpty(PdfName.Std.Creator, value);
        }

        public string Producer
        {
            get => this.GetString(PdfName.Std.Producer, null);
            set => SetStringNotEmpty(PdfName.Std.Producer, value);
        }

        public PdfDateTime? CreationDate
        {
            get => GetPdfDateTime(PdfName.Std.CreationDate);
            set => SetPdfDateTime(PdfName.Std.CreationDate, value);
        }

        public PdfDateTime? ModifyDate
        {
            get => GetPdfDateTime(PdfName.Std.ModDate);
            set => SetPdfDateTime(PdfName.Std.ModDate, value);
        }
    }
}
