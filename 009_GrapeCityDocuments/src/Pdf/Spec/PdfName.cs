using System;
using System.Collections.Concurrent;
using System.Text;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// A PDF name (/Type). Names made through GetOrCreate are shared, names compare by their text.
    /// </summary>
    public sealed partial class PdfName : PdfObjectBase, IPdfName, IEquatable<PdfName>, IComparable<PdfName>
    {
        private static readonly ConcurrentDictionary<string, PdfName> s_Names = new ConcurrentDictionary<string, PdfName>(StringComparer.Ordinal);
        private static readonly UTF8Encoding s_Utf8Strict = new UTF8Encoding(false, true);

        private readonly string m_Value;
        private byte[] m_Bytes;

        public PdfName(string value)
        {
            m_Value = value ?? string.Empty;
        }

        /// <summary>
        /// Builds a name from the bytes read from a file (after #xx escapes are resolved).
        /// UTF-8 is tried first, bytes that are not valid UTF-8 are taken one to one.
        /// </summary>
        public PdfName(byte[] bytes)
        {
            m_Bytes = bytes ?? Array.Empty<byte>();
            try
            {
                m_Value = s_Utf8Strict.GetString(m_Bytes);
            }
            catch (DecoderFallbackException)
            {
                m_Value = Encoding.Latin1.GetString(m_Bytes);
            }
        }

        public static PdfName GetOrCreate(string value)
        {
            return s_Names.GetOrAdd(value ?? string.Empty, v => new PdfName(v));
        }

        public static PdfName GetOrCreate(byte[] bytes)
        {
            var n = new PdfName(bytes);
            return s_Names.GetOrAdd(n.m_Value, n);
        }

        public static bool IsNullOrEmpty(PdfName name) => (object)name == null || name.m_Value.Length == 0;

        PdfName IPdfName.Name => this;

        public PdfName Name => this;

        public string Value => m_Value;

        public string AsString() => m_Value;

        /// <summary>The bytes of the name as written in a file, without the slash and the escapes.</summary>
        public byte[] GetBytes()
        {
            if (m_Bytes == null)
                m_Bytes = Encoding.UTF8.GetBytes(m_Value);
            return m_Bytes;
        }

        public void WriteTo(PdfStreamWriterBase w) => w.WriteName(this);

        public override void Write(PdfStreamWriterBase w) => w.WriteName(this);

        public bool Equals(PdfName other) => (object)other != null && ((object)this == other || string.Equals(m_Value, other.m_Value, StringComparison.Ordinal));

        public override bool Equals(object obj) => Equals(obj as PdfName);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(m_Value);

        public int CompareTo(PdfName other) => (object)other == null ? 1 : string.CompareOrdinal(m_Value, other.m_Value);

        public static bool operator ==(PdfName a, PdfName b) => (object)a == null ? (object)b == null : a.Equals(b);

        public static bool operator !=(PdfName a, PdfName b) => !(a == b);

        public static implicit operator string(PdfName name) => name?.m_Value;

        public override string ToString() => "/" + m_Value;
    }
}
