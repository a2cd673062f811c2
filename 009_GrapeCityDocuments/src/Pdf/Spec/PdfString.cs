/*
 * Stores a PDF string as raw bytes, with flags for hex output, for writing without encryption and
 * for still-encrypted bytes, and converts between those bytes and .NET text. Reading text first
 * checks for a UTF-16BE or UTF-8 byte order mark and otherwise maps each byte through
 * PDFDocEncoding. Writing text builds the reverse map once and falls back to UTF-16BE with its
 * mark when any character has no single-byte code. Equality and hashing use the bytes alone and
 * ignore Flags. The security handlers set and clear the Encrypted flag, and SetBytes clears it
 * when decrypted bytes are put in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Spec
{
    [Flags]
    public enum PdfStringFlags
    {
        None = 0,
        /// <summary>Written as &lt;hex&gt; rather than (literal).</summary>
        HexFormat = 1,
        /// <summary>Written as is even when the document is encrypted.</summary>
        NotEncrypt = 2,
        /// <summary>The bytes are still encrypted as read from the file.</summary>
        Encrypted = 4,
    }

    /// <summary>
    /// A PDF string: bytes that are text in PDFDocEncoding, or UTF-16BE after a byte order mark,
    /// or binary data (identifiers, encryption keys).
    /// </summary>
    public sealed class PdfString : PdfObjectBase, IPdfString, IEquatable<PdfString>
    {
        /// <summary>
        /// Indexed by byte minus 0x80 and covering 0x80 to 0xA0; bytes outside this table and the
        /// low one decode to the character of the same value.
        /// </summary>
        private static readonly char[] s_DocEncodingHigh =
        {
            '\u2022', '\u2020', '\u2021', '\u2026', '\u2014', '\u2013', '\u0192', '\u2044',
            '\u2039', '\u203A', '\u2212', '\u2030', '\u201E', '\u201C', '\u201D', '\u2018',
            '\u2019', '\u201A', '\u2122', '\uFB01', '\uFB02', '\u0141', '\u0152', '\u0160',
            '\u0178', '\u017D', '\u0131', '\u0142', '\u0153', '\u0161', '\u017E', '\uFFFD',
            '\u20AC',
        };
        private static readonly char[] s_DocEncodingLow = { '\u02D8', '\u02C7', '\u02C6', '\u02D9', '\u02DD', '\u02DB', '\u02DA', '\u02DC' };
        /// <summary>
        /// Built on the first call to Encode and kept for later calls.
        /// </summary>
        private static Dictionary<char, byte> s_DocEncodingReverse;

        /// <summary>
        /// Shares the empty array, so Count is 0 and AsString gives an empty string.
        /// </summary>
        public static readonly PdfString Empty = new PdfString(Array.Empty<byte>());
        public static readonly PdfString Identity = FromString("Identity");
        public static readonly PdfString Adobe = FromString("Adobe");
        public static readonly PdfString sRGB = FromString("sRGB");


        private byte[] m_Bytes;
        public PdfStringFlags Flags;

        public PdfString(byte[] bytes)
        {
            // A null array becomes empty; any other array is kept, not copied, so later changes to
            // it show in this string.
            m_Bytes = bytes ?? Array.Empty<byte>();
        }

        public PdfString(byte[] bytes, PdfStringFlags flags)
        {
            m_Bytes = bytes ?? Array.Empty<byte>();
            Flags = flags;
        }

        public PdfString(byte[] buffer, int offset, int count)
        {
            // Unlike the other constructors this one copies, taking count bytes from offset, and
            // Flags start as None.
            m_Bytes = new byte[count];
            Buffer.BlockCopy(buffer, offset, m_Bytes, 0, count);
        }

        public PdfString(string text)
        {
            m_Bytes = Encode(text);
        }

        public static PdfString FromString(string text) => new PdfString(Encode(text));

        public byte[] Bytes => m_Bytes;

        /// <summary>Replaces the bytes (a string decrypted where it was read).</summary>
        internal void SetBytes(byte[] bytes)
        {
            m_Bytes = bytes ?? Array.Empty<byte>();
            Flags &= ~PdfStringFlags.Encrypted;
        }

        public int Count => m_Bytes.Length;

        /// <summary>Gets a byte of the string.</summary>
        public byte this[int index] => m_Bytes[index];

        public bool IsHex => (Flags & PdfStringFlags.HexFormat) != 0;

        /// <summary>
        /// Text strings are PDFDocEncoding unless they start with a byte order mark
        /// (FE FF for UTF-16BE, EF BB BF for UTF-8).
        /// </summary>
        public string AsString()
        {
            var b = m_Bytes;
            if (b.Length >= 2 && b[0] == 0xFE && b[1] == 0xFF)
                return Encoding.BigEndianUnicode.GetString(b, 2, (b.Length - 2) & ~1);
            if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
                return Encoding.UTF8.GetString(b, 3, b.Length - 3);
            // With no mark there is one character per byte, so the text has as many characters as
            // the string has bytes.
            var chars = new char[b.Length];
            for (int i = 0; i < b.Length; i++)
                chars[i] = DecodeDocByte(b[i]);
            return new string(chars);
        }

        private static char DecodeDocByte(byte c)
        {
            if (c >= 0x18 && c <= 0x1F)
                return s_DocEncodingLow[c - 0x18];
            if (c >= 0x80 && c <= 0xA0)
                return s_DocEncodingHigh[c - 0x80];
            return (char)c;
        }

        /// <summary>
        /// PDFDocEncoding when every character has a code there, else UTF-16BE with its mark.
        /// </summary>
        public static byte[] Encode(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Array.Empty<byte>();
            var reverse = s_DocEncodingReverse;
            if (reverse == null)
            {
                reverse = new Dictionary<char, byte>();
                for (int i = 0; i < 256; i++)
                {
                    char ch = DecodeDocByte((byte)i);
                    if (ch != '\uFFFD' && !reverse.ContainsKey(ch))
                        reverse.Add(ch, (byte)i);
                }
                s_DocEncodingReverse = reverse;
            }
            var result = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                // The first character without a code abandons the partly filled result.
                if (!reverse.TryGetValue(text[i], out result[i]))
                {
                    // The whole text is re-encoded, not just the rest: three BMP characters, one
                    // of them without a code, give 2 + 6 = 8 bytes.
                    var utf16 = Encoding.BigEndianUnicode.GetBytes(text);
                    var withMark = new byte[utf16.Length + 2];
                    withMark[0] = 0xFE;
                    withMark[1] = 0xFF;
                    Buffer.BlockCopy(utf16, 0, withMark, 2, utf16.Length);
                    return withMark;
                }
            }
            // Each character became one byte, e.g. Abc gives 41 62 63.
            return result;
        }

        public override void Write(PdfStreamWriterBase w) => w.WriteString(this);

        public bool Equals(PdfString other)
        {
            if ((object)other == null)
                return false;
            // Flags take no part, so a hex and a literal string with the same bytes are equal;
            // GetHashCode agrees by hashing the same bytes.
            return ((ReadOnlySpan<byte>)m_Bytes).SequenceEqual(other.m_Bytes);
        }

        public override bool Equals(object obj) => Equals(obj as PdfString);

        public override int GetHashCode()
        {
            var h = new HashCode();
            h.AddBytes(m_Bytes);
            return h.ToHashCode();
        }

        /// <summary>
        /// Binary strings also go through AsString, so identifiers print as decoded characters.
        /// </summary>
        public override string ToString() => AsString();
    }
}
