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
    /// A stream object: a dictionary and data encoded by the filters it names. It stands alone
    /// in the file (indirect); where it is used, a reference is written.
    /// </summary>
    public abstract class PdfStreamObjectBase : PdfDict
    {
        private protected PdfStreamObjectBase(PdfDict dict)
            : base(dict)
        {
            if (dict != null)
                EncryptionStreamType = dict.EncryptionStreamType;
        }

        public override bool Indirect => true;

        public override void Write(PdfStreamWriterBase w) => w.WriteReference(this);

        /// <summary>A copy for another document holds the data as stored.</summary>
        public override IPdfObject CloneForMerge(MergeDocumentsData data)
        {
            if (data.TryGetMapped(this, out var mapped))
                return mapped;
            byte[] bytes;
            using (var raw = GetRawStream())
            using (var ms = new MemoryStream())
            {
                raw?.CopyTo(ms);
                bytes = ms.ToArray();
            }
            var copy = new StreamBuffer(new PdfDict()) { Data = bytes };
            data.RegisterMapping(this, copy);
            foreach (var kv in (PdfDict)CloneDict(data))
                copy.Dict[kv.Key] = kv.Value;
            copy.EncryptionStreamType = EncryptionStreamType;
            return copy;
        }

        /// <summary>The data as stored (encoded), from its start.</summary>
        public abstract Stream GetRawStream();

        /// <summary>
        /// A dictionary object in place of this stream for a wrapper that writes new data itself
        /// (ContentStream.SetContent): the entries but those of the data (Length, Filter,
        /// DecodeParms).
        /// </summary>
        internal PdfDictObject CreateNew()
        {
            var dict = new PdfDict();
            foreach (var kv in Dict)
            {
                if (kv.Key != PdfName.Std.Length && kv.Key != PdfName.Std.Filter && kv.Key != PdfName.Std.DecodeParms)
                    dict.Dict[kv.Key] = kv.Value;
            }
            return new PdfDictObject(dict);
        }

        /// <summary>
        /// Replaces the data with plain (unfiltered) bytes: the Filter and DecodeParms entries go.
        /// Works on streams read from a file (StreamBuffer) and made in memory (StreamPdfObject);
        /// other streams build their data themselves.
        /// </summary>
        internal void SetPlainData(byte[] data)
        {
            data ??= Array.Empty<byte>();
            if (this is StreamBuffer loaded)
                loaded.SetData(data);
            else if (this is StreamPdfObject made)
                made.SetData(new MemoryStream(data, false));
            else
                throw new NotSupportedException("The data of a " + GetType().Name + " cannot be replaced.");
            Dict.Remove(PdfName.Std.Filter);
            Dict.Remove(PdfName.Std.DecodeParms);
        }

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
            var type = this.Get<PdfName>(PdfName.Std.Type) == PdfName.Std.Metadata ? EncryptionStreamType.Metadata : EncryptionStreamType;
            w.BeginObj(ObjID, false);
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
            w.EndObj();
        }
    }

    /// <summary>
    /// What a stream object can hold in place of data (the XMP model of the metadata): it
    /// builds the data when the stream is read or written.
    /// </summary>
    public interface PdfStreamContent
    {
        Stream BuildXmpStream();
    }

    /// <summary>
    /// A stream object made in memory: its data, or the content object that builds it.
    /// The data is written as given (the dictionary names its filters, none by default).
    /// </summary>
    public class StreamPdfObject : PdfStreamObjectBase
    {
        private byte[] m_Data;

        public StreamPdfObject()
            : base(new PdfDict())
        {
            m_Data = Array.Empty<byte>();
        }

        /// <summary>A stream of the data of the given stream (read from its start).</summary>
        public StreamPdfObject(Stream stream)
            : base(new PdfDict())
        {
            SetData(stream);
        }

        /// <summary>A stream whose data the content object builds (the XMP model of the metadata).</summary>
        public StreamPdfObject(PdfStreamContent impl)
            : base(new PdfDict())
        {
            Impl = impl;
        }

        internal StreamPdfObject(PdfDict dict, PdfStreamContent impl)
            : base(dict)
        {
            Impl = impl;
        }

        /// <summary>The content object that builds the data; null when the data is kept.</summary>
        public PdfStreamContent Impl { get; set; }

        /// <summary>Keeps the data of a stream (read from its start), in place of any content object.</summary>
        public void SetData(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                if (stream != null)
                {
                    if (stream.CanSeek)
                        stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(ms);
                }
                m_Data = ms.ToArray();
            }
            Impl = null;
            Changed = true;
        }

        public override Stream GetRawStream()
        {
            if (Impl != null)
                return Impl.BuildXmpStream();
            return new MemoryStream(m_Data ?? Array.Empty<byte>(), false);
        }
    }
}
