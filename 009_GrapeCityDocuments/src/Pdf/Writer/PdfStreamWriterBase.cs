using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Writer
{
    /// <summary>
    /// Writes PDF syntax to a stream: names, numbers, strings, dictionaries, arrays and keywords,
    /// with a space between two tokens only where the syntax needs one.
    /// </summary>
    public class PdfStreamWriterBase
    {
        /// <summary>Digits of the longest long value (a place held for a number written later).</summary>
        public const int MaxLongDigits = 19;

        private static readonly byte[] s_Hex = Encoding.ASCII.GetBytes("0123456789ABCDEF");

        private readonly EldeRaDocument m_Doc;
        private Stream m_Stream;
        /// <summary>True when the last byte written ends a regular token, so the next one needs a space.</summary>
        private bool m_NeedSpace;

        public PdfStreamWriterBase(EldeRaDocument doc, Stream stream)
        {
            m_Doc = doc;
            m_Stream = stream;
        }

        public EldeRaDocument Doc => m_Doc;

        /// <summary>The encryption of what is written; by default the document's (null when it is not encrypted).</summary>
        private protected virtual Security.SecurityHandlerBase SecurityHandler => m_Doc?.Security.EncryptHandler;

        /// <summary>The stream written to; set to write a part into a buffer first.</summary>
        public Stream Stream
        {
            get => m_Stream;
            set
            {
                m_Stream = value;
                m_NeedSpace = false;
            }
        }

        public long GetPosition() => m_Stream.Position;

        public void Seek(long offset, SeekOrigin origin)
        {
            m_Stream.Seek(offset, origin);
            m_NeedSpace = false;
        }

        public void Flush() => m_Stream.Flush();

        #region raw output
        public void WriteByte(int b)
        {
            m_Stream.WriteByte((byte)b);
            m_NeedSpace = false;
        }

        public void Write(byte[] bytes)
        {
            m_Stream.Write(bytes, 0, bytes.Length);
            m_NeedSpace = false;
        }

        public void Write(byte[] bytes, int offset, int count)
        {
            m_Stream.Write(bytes, offset, count);
            m_NeedSpace = false;
        }

        /// <summary>Writes the text as it is (ASCII).</summary>
        public void Write(string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            m_Stream.Write(bytes, 0, bytes.Length);
            m_NeedSpace = false;
        }

        public void WriteLine(string text)
        {
            Write(text);
            WriteCRLF();
        }

        public void WriteCRLF()
        {
            m_Stream.WriteByte(13);
            m_Stream.WriteByte(10);
            m_NeedSpace = false;
        }

        public void WriteLF()
        {
            m_Stream.WriteByte(10);
            m_NeedSpace = false;
        }

        /// <summary>Ends the current line of a content stream.</summary>
        public void StartNewLine() => WriteLF();

        /// <summary>Writes a space when the previous token needs one before a regular token.</summary>
        private protected void Separate()
        {
            if (m_NeedSpace)
                m_Stream.WriteByte(32);
        }

        /// <summary>Writes a keyword or an operator (obj, R, re, Tf...).</summary>
        public void WriteKeyword(string keyword)
        {
            Separate();
            var bytes = Encoding.ASCII.GetBytes(keyword);
            m_Stream.Write(bytes, 0, bytes.Length);
            m_NeedSpace = true;
        }

        public void WriteOperator(byte[] op)
        {
            Separate();
            m_Stream.Write(op, 0, op.Length);
            m_NeedSpace = true;
        }
        #endregion

        #region values
        public void WriteNull() => WriteKeyword("null");

        public void WriteBool(bool value) => WriteKeyword(value ? "true" : "false");

        public void WriteInt(int value) => WriteLongValue(value);

        public void WriteIntValue(int value) => WriteLongValue(value);

        public void WriteLongValue(long value) => WriteKeyword(value.ToString(CultureInfo.InvariantCulture));

        public void WriteLong(long value) => WriteLongValue(value);

        /// <summary>A real number with up to the given count of decimals, never in exponent form.</summary>
        public void WriteFloat(float value, int decimals) => WriteKeyword(FormatReal(value, decimals));

        /// <summary>A real number with up to four decimals (the precision of page coordinates).</summary>
        public void WriteFloat(float value) => WriteKeyword(FormatReal(value, 4));

        public void WriteDoubleValue(double value) => WriteKeyword(FormatReal(value, 6));

        public static string FormatReal(double value, int decimals)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                value = 0;
            double rounded = Math.Round(value, Math.Max(0, Math.Min(decimals, 15)));
            if (rounded == 0)
                return "0";
            var s = rounded.ToString("F" + Math.Max(0, Math.Min(decimals, 15)), CultureInfo.InvariantCulture);
            if (s.IndexOf('.') >= 0)
                s = s.TrimEnd('0').TrimEnd('.');
            return s;
        }

        /// <summary>Writes /Name; bytes outside ! to ~, delimiters and # are written as #XX.</summary>
        public void WriteName(PdfName name)
        {
            Separate();
            m_Stream.WriteByte((byte)'/');
            foreach (var b in name.GetBytes())
            {
                if (b < 0x21 || b > 0x7E || b == '#' || IsDelimiter(b))
                {
                    m_Stream.WriteByte((byte)'#');
                    m_Stream.WriteByte(s_Hex[b >> 4]);
                    m_Stream.WriteByte(s_Hex[b & 15]);
                }
                else
                    m_Stream.WriteByte(b);
            }
            m_NeedSpace = true;
        }

        internal static bool IsDelimiter(int b)
        {
            switch (b)
            {
                case '(':
                case ')':
                case '<':
                case '>':
                case '[':
                case ']':
                case '{':
                case '}':
                case '/':
                case '%':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The bytes a string is written with; a document writer encrypts them.</summary>
        private protected virtual byte[] GetStringBytes(PdfString s) => s.Bytes;

        /// <summary>Writes (literal) or &lt;hex&gt; as the string's flags say.</summary>
        public void WriteString(PdfString s)
        {
            var bytes = GetStringBytes(s);
            if (s.IsHex)
                WriteHexString(bytes);
            else
                WriteLiteralString(bytes);
        }

        /// <summary>Writes &lt;hex&gt;, encrypted as a string of the current object when encrypt is true (a signature value is written as it is).</summary>
        public void WriteHexString(byte[] bytes, bool encrypt) => WriteHexString(encrypt ? GetStringBytes(new PdfString(bytes)) : bytes);

        public void WriteHexString(byte[] bytes)
        {
            m_Stream.WriteByte((byte)'<');
            foreach (var b in bytes)
            {
                m_Stream.WriteByte(s_Hex[b >> 4]);
                m_Stream.WriteByte(s_Hex[b & 15]);
            }
            m_Stream.WriteByte((byte)'>');
            m_NeedSpace = false;
        }

        public void WriteLiteralString(byte[] bytes)
        {
            m_Stream.WriteByte((byte)'(');
            foreach (var b in bytes)
            {
                switch (b)
                {
                    case (byte)'(':
                    case (byte)')':
                    case (byte)'\\':
                        m_Stream.WriteByte((byte)'\\');
                        m_Stream.WriteByte(b);
                        break;
                    case 13:
                        m_Stream.WriteByte((byte)'\\');
                        m_Stream.WriteByte((byte)'r');
                        break;
                    case 10:
                        m_Stream.WriteByte((byte)'\\');
                        m_Stream.WriteByte((byte)'n');
                        break;
                    default:
                        m_Stream.WriteByte(b);
                        break;
                }
            }
            m_Stream.WriteByte((byte)')');
            m_NeedSpace = false;
        }

        /// <summary>Writes "N G R" for an indirect object that already has its number.</summary>
        public virtual void WriteReference(IPdfObject obj)
        {
            var id = obj.ObjID;
            if (id.IsEmpty())
                throw new InvalidOperationException("An indirect object can be referenced only by a document writer.");
            WriteObjRef(id);
        }

        public virtual void WriteObjRef(PdfObjID id)
        {
            WriteLongValue(id.ID);
            WriteLongValue(id.Gen);
            WriteKeyword("R");
        }

        /// <summary>Writes the object where it is used (a reference for an indirect one).</summary>
        public virtual void Write(IPdfObject obj)
        {
            if (obj == null)
                WriteNull();
            else
                obj.Write(this);
        }

        internal void WriteValue(IPdfObject obj) => Write(obj);

        /// <summary>How many dictionaries and arrays are open (values written now stand inside one).</summary>
        private protected int NestingDepth { get; private set; }

        public void BeginDict()
        {
            m_Stream.WriteByte((byte)'<');
            m_Stream.WriteByte((byte)'<');
            m_NeedSpace = false;
            NestingDepth++;
        }

        public void EndDict()
        {
            m_Stream.WriteByte((byte)'>');
            m_Stream.WriteByte((byte)'>');
            m_NeedSpace = false;
            if (NestingDepth > 0)
                NestingDepth--;
        }

        public void BeginArray()
        {
            m_Stream.WriteByte((byte)'[');
            m_NeedSpace = false;
            NestingDepth++;
        }

        public void EndArray()
        {
            m_Stream.WriteByte((byte)']');
            m_NeedSpace = false;
            if (NestingDepth > 0)
                NestingDepth--;
        }

        /// <summary>Opens an entry whose value (an array) follows.</summary>
        public void BeginArrayEntry(PdfName key)
        {
            WriteName(key);
            BeginArray();
        }

        public void EndArrayEntry() => EndArray();

        public void BeginEntry(PdfName key) => WriteName(key);

        public void EndEntry()
        {
        }

        /// <summary>Writes one entry of a dictionary; a null or empty value (an empty wrapper) is left out.</summary>
        public virtual void AddDictEntry(PdfName key, IPdfObject value)
        {
            if (value == null || value.Empty)
                return;
            BeginEntry(key);
            Write(value);
            EndEntry();
        }

        public void AddDictEntry(PdfName key, int value)
        {
            BeginEntry(key);
            WriteLongValue(value);
        }

        public void AddDictEntry(PdfName key, long value)
        {
            BeginEntry(key);
            WriteLongValue(value);
        }

        public void AddDictEntry(PdfName key, int[] values)
        {
            BeginEntry(key);
            BeginArray();
            foreach (var v in values)
                WriteLongValue(v);
            EndArray();
        }

        public void AddDictEntry(PdfName key, IEnumerable<int> values)
        {
            BeginEntry(key);
            BeginArray();
            foreach (var v in values)
                WriteLongValue(v);
            EndArray();
        }

        public void AddDictEntryObjRef(PdfName key, int objNumber)
        {
            BeginEntry(key);
            WriteObjRef(new PdfObjID(objNumber, 0));
        }

        public void AddDictEntryObjRef(PdfName key, PdfObjID id)
        {
            BeginEntry(key);
            WriteObjRef(id);
        }

        public void AddDictEntryStringNotEmpty(PdfName key, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            BeginEntry(key);
            WriteString(PdfString.FromString(value));
        }

        /// <summary>Writes the entries of a dictionary, but for the keys given.</summary>
        public void AddDictEntries(IPdfDict dict, params PdfName[] excluded)
        {
            foreach (var kv in dict.Dict)
            {
                if (excluded != null && System.Array.IndexOf(excluded, kv.Key) >= 0)
                    continue;
                AddDictEntry(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Writes a key and reserves room for its value, filled in later at the returned position
        /// (spaces until then): a signature's ByteRange and Contents.
        /// </summary>
        public void AddDictEntryPlaceHolder(PdfName key, int length, out long position)
        {
            BeginEntry(key);
            m_Stream.WriteByte(32);
            position = m_Stream.Position;
            for (int i = 0; i < length; i++)
                m_Stream.WriteByte(32);
            m_NeedSpace = false;
        }

        public void WriteDict(IDictionary<PdfName, IPdfObject> dict)
        {
            BeginDict();
            foreach (var kv in dict)
                AddDictEntry(kv.Key, kv.Value);
            EndDict();
        }

        public void WriteArray(IList<IPdfObject> items)
        {
            BeginArray();
            foreach (var item in items)
                Write(item);
            EndArray();
        }
        #endregion
    }
}
