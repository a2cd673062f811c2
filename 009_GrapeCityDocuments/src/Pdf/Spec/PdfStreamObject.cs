using System;
using System.IO;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// The data of a stream opened for reading: decoded by every filter but an image filter,
    /// which is named (with its parameters) for the image decoder.
    /// </summary>
    public sealed class PdfStreamInfo : IDisposable
    {
        public PdfStreamInfo(PdfName imageFilter, IPdfDict imageFilterDecodeParams, bool isEncrypted, IPdfDict cryptParams, Stream stream, long length)
        {
            ImageFilter = imageFilter;
            ImageFilterDecodeParams = imageFilterDecodeParams;
            IsEncrypted = isEncrypted;
            CryptParams = cryptParams;
            Stream = stream;
            Length = length;
        }

        public PdfName ImageFilter { get; }

        public IPdfDict ImageFilterDecodeParams { get; }

        /// <summary>True when the chain starts with a Crypt filter.</summary>
        public bool IsEncrypted { get; }

        public IPdfDict CryptParams { get; }

        public Stream Stream { get; }

        /// <summary>The length of the encoded data.</summary>
        public long Length { get; }

        public void Dispose() => Stream?.Dispose();
    }

    /// <summary>
    /// A stream object: a dictionary and data encoded by the filters it names.
    /// </summary>
    public abstract class PdfStreamObjectBase : PdfDictObject
    {
        private protected PdfStreamObjectBase(PdfDict dict)
            : base(dict)
        {
        }

        /// <summary>The data as stored (encoded), from its start.</summary>
        public abstract Stream GetRawStream();

        /// <summary>The data with the filters applied but an image filter; null when a filter fails.</summary>
        public PdfStreamInfo GetStreamInfo()
        {
            var raw = GetRawStream();
            if (raw == null)
                return null;
            long length = raw.Length;
            var decoded = StreamFilter.DecodeStream(raw, (int)length, this, out var imageFilter, out var imageParms, out var encrypted, out var cryptParms);
            if (decoded == null)
            {
                raw.Dispose();
                return null;
            }
            if (decoded != raw)
                raw.Dispose();
            decoded.Seek(0, SeekOrigin.Begin);
            return new PdfStreamInfo(imageFilter, imageParms, encrypted, cryptParms, decoded, length);
        }

        public PdfStreamInfo GetDecodedStreamInfo() => GetStreamInfo();

        /// <summary>The decoded data (see GetStreamInfo); null when a filter fails.</summary>
        public Stream GetStream() => GetStreamInfo()?.Stream;

        public Stream GetDecodedStream() => GetStream();

        /// <summary>The decoded data as bytes; null when a filter fails.</summary>
        public byte[] GetData()
        {
            using (var s = GetStream())
            {
                if (s == null)
                    return null;
                using (var ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>The dictionary with the Length of the data, and the data as stored.</summary>
        public override void WriteIndirectObject(PdfDocStreamWriter w)
        {
            byte[] data;
            using (var raw = GetRawStream())
            using (var ms = new MemoryStream())
            {
                raw?.CopyTo(ms);
                data = ms.ToArray();
            }
            var type = Dict.Get<PdfName>(PdfName.Std.Type) == PdfName.Std.Metadata ? EncryptionStreamType.Metadata : EncryptionStreamType.Default;
            data = w.EncryptStreamData(data, type);
            w.BeginDict();
            foreach (var kv in Dict)
            {
                if (kv.Key != PdfName.Std.Length)
                    w.AddDictEntry(kv.Key, kv.Value);
            }
            w.AddDictEntry(PdfName.Std.Length, data.Length);
            w.EndDict();
            w.WriteStreamData(data);
        }
    }
}
