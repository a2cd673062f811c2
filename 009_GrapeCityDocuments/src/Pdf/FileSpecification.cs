using System;
using System.IO;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// A file specification (/Type /Filespec): the name of a file and, for an attachment, the
    /// embedded file itself (EF /F).
    /// </summary>
    public class FileSpecification : PdfDictWrapper
    {
        public FileSpecification() : base(new PdfDictObject())
        {
            m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.Filespec);
        }

        /// <summary>A specification of an attached file with its data.</summary>
        public FileSpecification(string fileName, EmbeddedFileStream file) : this()
        {
            FileName = fileName;
            EmbeddedFile = file;
        }

        internal FileSpecification(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>
        /// The specification of an object read from a file: a dictionary, or a string naming the
        /// file; null for anything else.
        /// </summary>
        internal static FileSpecification Create(EldeRaDocument doc, IPdfObject obj)
        {
            var value = obj.Resolve();
            if (value is IPdfDict dict)
                return new FileSpecification(dict);
            if (value is IPdfString s)
            {
                var spec = new FileSpecification();
                spec.m_PdfObject.Set(PdfName.Std.F, new PdfString(s.Bytes));
                return spec;
            }
            return null;
        }

        /// <summary>The name of the file: the text name (UF) when there is one, else F.</summary>
        public string FileName
        {
            get => m_PdfObject.GetString(PdfName.Std.UF, null) ?? m_PdfObject.GetString(PdfName.Std.F, null);
            set
            {
                m_PdfObject.SetString(PdfName.Std.F, value);
                m_PdfObject.SetString(PdfName.Std.UF, value);
            }
        }

        public string Description
        {
            get => m_PdfObject.GetString(PdfName.Std.Desc, null);
            set => SetStringNotEmpty(PdfName.Std.Desc, value);
        }

        /// <summary>The relation of an associated file to what it is attached to (AFRelationship: Source, Data, Alternative...).</summary>
        public string Relationship
        {
            get => m_PdfObject.GetName(PdfName.Std.AFRelationship)?.AsString();
            set => m_PdfObject.SetName(PdfName.Std.AFRelationship, value);
        }

        /// <summary>The embedded file (EF /F); null for a reference to a file outside.</summary>
        public EmbeddedFileStream EmbeddedFile
        {
            get => PdfObjectHelper.Get<EmbeddedFileStream, PdfStreamObjectBase>(m_PdfObject.Get<IPdfDict>(PdfName.Std.EF), PdfName.Std.F, null, EmbeddedFileStream.FromStream);
            set => m_PdfObject.Set(PdfName.Std.EF, value == null ? null : new PdfDict(PdfName.Std.F, value));
        }
    }

    /// <summary>
    /// The data of an embedded file (/Type /EmbeddedFile), with its media type and dates.
    /// </summary>
    public class EmbeddedFileStream : PdfDictWrapper
    {
        /// <summary>A file of the given data, written compressed.</summary>
        public EmbeddedFileStream(byte[] data) : base(new FontDataSource(data))
        {
            m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.EmbeddedFile);
            ((PdfDict)m_PdfObject).EncryptionStreamType = EncryptionStreamType.EmbeddedFile;
            Params.SetInt(PdfName.Std.Size, data?.Length ?? 0);
        }

        private EmbeddedFileStream(PdfStreamObjectBase stream) : base(stream)
        {
        }

        internal static EmbeddedFileStream FromStream(EldeRaDocument doc, PdfStreamObjectBase stream) => new EmbeddedFileStream(stream);

        /// <summary>Reads a file's data.</summary>
        public static EmbeddedFileStream FromFile(string path) => new EmbeddedFileStream(File.ReadAllBytes(path));

        private IPdfDict Params
        {
            get
            {
                var p = m_PdfObject.Get<IPdfDict>(PdfName.Std.Params);
                if (p == null)
                {
                    p = new PdfDict();
                    m_PdfObject.Set(PdfName.Std.Params, p);
                }
                return p;
            }
        }

        /// <summary>The media type of the file (Subtype), such as text/xml.</summary>
        public string MimeType
        {
            get => m_PdfObject.GetName(PdfName.Std.Subtype)?.AsString();
            set => m_PdfObject.SetName(PdfName.Std.Subtype, value);
        }

        public PdfDateTime? CreationDate
        {
            get => m_PdfObject.Get<IPdfDict>(PdfName.Std.Params)?.GetPdfDateTime(PdfName.Std.CreationDate, null);
            set => Params.SetPdfDateTime(PdfName.Std.CreationDate, value, null);
        }

        public PdfDateTime? ModificationDate
        {
            get => m_PdfObject.Get<IPdfDict>(PdfName.Std.Params)?.GetPdfDateTime(PdfName.Std.ModDate, null);
            set => Params.SetPdfDateTime(PdfName.Std.ModDate, value, null);
        }

        /// <summary>The data of the file, decoded.</summary>
        public Stream GetStream() => GetPdfStream();
    }
}
