using System;
using System.IO;
using System.IO.Compression;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Wrappers.Implementation
{
    /// <summary>
    /// A stream of validation data in the document security store: a DER certificate, OCSP
    /// response or CRL, stored Flate-compressed. GetData gives the bytes back as given.
    /// </summary>
    internal sealed class ValidationDataObject : PdfStreamObjectBase
    {
        private readonly byte[] m_Data;

        public ValidationDataObject(PdfDict dict, byte[] data)
            : base(dict)
        {
            m_Data = data ?? Array.Empty<byte>();
            Dict[PdfName.Std.Filter] = PdfName.Std.FlateDecode;
            Dict.Remove(PdfName.Std.DecodeParms);
        }

        public override Stream GetRawStream()
        {
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                z.Write(m_Data, 0, m_Data.Length);
            compressed.Seek(0, SeekOrigin.Begin);
            return compressed;
        }
    }
}
