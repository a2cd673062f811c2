using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Reads a content stream (of a page, a form XObject, a Type 3 glyph, an appearance) as a
    /// sequence of operators, each with the operands that come before it. Operands are PDF
    /// objects (numbers, names, strings, arrays, dictionaries, booleans, null); any other bare
    /// word is an operator. Inline images (BI ... ID data EI) are read whole.
    /// </summary>
    internal class ContentSource
    {
        private readonly Stream m_Stream;
        private readonly long m_Start;
        private int m_Peeked = -2;

        /// <summary>
        /// Initializes a reader of a content stream; with suppressErrors, syntax errors end
        /// nothing: the bad bytes are skipped.
        /// </summary>
        public ContentSource(EldeRaDocument doc, Stream stream, bool suppressErrors)
        {
            Document = doc;
            m_Stream = stream ?? Stream.Null;
            m_Start = m_Stream.CanSeek ? m_Stream.Position : 0;
            SuppressErrors = suppressErrors;
        }

        /// <summary>Gets the document the content belongs to.</summary>
        public EldeRaDocument Document { get; }

        /// <summary>Gets whether syntax errors are skipped instead of thrown.</summary>
        public bool SuppressErrors { get; }

        /// <summary>Starts reading again from the beginning of the content.</summary>
        public void Reset()
        {
            if (m_Stream.CanSeek)
                m_Stream.Position = m_Start;
            m_Peeked = -2;
        }

        #region bytes

        private int Peek()
        {
            if (m_Peeked == -2)
                m_Peeked = m_Stream.ReadByte();
            return m_Peeked;
        }

        private int Next()
        {
            int b = Peek();
            m_Peeked = -2;
            return b;
        }

        internal static bool IsWhite(int b) => b == 0 || b == 9 || b == 10 || b == 12 || b == 13 || b == 32;

        internal static bool IsDelimiter(int b) =>
            b == '(' || b == ')' || b == '<' || b == '>' || b == '[' || b == ']' || b == '{' || b == '}' || b == '/' || b == '%';

        private void SkipWhiteAndComments()
        {
            while (true)
            {
                int b = Peek();
                if (IsWhite(b))
                {
                    Next();
                }
                else if (b == '%')
                {
                    while (b != -1 && b != 10 && b != 13)
                        b = Next();
                }
                else
                    return;
            }
        }

        private string ReadRegular()
        {
            var sb = new StringBuilder();
            while (true)
            {
                int b = Peek();
                if (b == -1 || IsWhite(b) || IsDelimiter(b))
                    break;
                sb.Append((char)Next());
            }
            return sb.ToString();
        }

        #endregion

        #region tokens

        /// <summary>A token: an object, an operator, or the end of an array or dictionary.</summary>
        private struct Token
        {
            public IPdfObject Object;
            public string Operator;
            public char Close;
        }

        private Exception SyntaxError(string what) => new InvalidDataException("Content stream syntax error: " + what + ".");

        /// <summary>Reads the next token; false at the end of the content.</summary>
        private bool ReadToken(out Token token)
        {
            token = default;
            while (true)
            {
                SkipWhiteAndComments();
                int b = Peek();
                if (b == -1)
                    return false;
                switch (b)
                {
                    case '/':
                        Next();
                        token.Object = ReadName();
                        return true;
                    case '(':
                        Next();
                        token.Object = ReadLiteralString();
                        return true;
                    case '<':
                        Next();
                        if (Peek() == '<')
                        {
                            Next();
                            token.Object = ReadDict();
                            return true;
                        }
                        token.Object = ReadHexString();
                        return true;
                    case '[':
                        Next();
                        token.Object = ReadArray();
                        return true;
                    case ']':
                        Next();
                        token.Close = ']';
                        return true;
                    case '>':
                        Next();
                        if (Peek() == '>')
                        {
                            Next();
                            token.Close = '>';
                            return true;
                        }
                        if (!SuppressErrors)
                            throw SyntaxError("unexpected '>'");
                        continue;
                    case ')':
                    case '{':
                    case '}':
                        Next();
                        if (!SuppressErrors)
                            throw SyntaxError("unexpected '" + (char)b + "'");
                        continue;
                }
                string word = ReadRegular();
                if (word.Length == 0)
                {
                    // A byte that starts no token (cannot happen with the delimiters above).
                    Next();
                    continue;
                }
                if (TryParseNumber(word, out var number))
                    token.Object = number;
                else if (word == "true")
                    token.Object = PdfBool.True;
                else if (word == "false")
                    token.Object = PdfBool.False;
                else if (word == "null")
                    token.Object = PdfNull.Instance;
                else
                    token.Operator = word;
                return true;
            }
        }

        private static bool TryParseNumber(string word, out IPdfObject number)
        {
            number = null;
            char c = word[0];
            if (!(char.IsDigit(c) || c == '+' || c == '-' || c == '.'))
                return false;
            if (word.IndexOf('.') < 0 && int.TryParse(word, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int i))
            {
                number = new PdfNumber(i);
                return true;
            }
            if (double.TryParse(word, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double d))
            {
                number = new PdfNumber(d);
                return true;
            }
            // A sign alone, or a number with two signs ("--5"), as some writers leave: read as 0.
            if (word.Trim('+', '-', '.').Length == 0 || word.StartsWith("--") || word.StartsWith("+-"))
            {
                number = new PdfNumber(0);
                return true;
            }
            return false;
        }

        private static int HexValue(int b)
        {
            if (b >= '0' && b <= '9') return b - '0';
            if (b >= 'a' && b <= 'f') return b - 'a' + 10;
            if (b >= 'A' && b <= 'F') return b - 'A' + 10;
            return -1;
        }

        private PdfName ReadName()
        {
            var bytes = new List<byte>();
            while (true)
            {
                int b = Peek();
                if (b == -1 || IsWhite(b) || IsDelimiter(b))
                    break;
                Next();
                // #xx stands for the byte with that hex code.
                if (b == '#')
                {
                    int h1 = HexValue(Peek());
                    if (h1 >= 0)
                    {
                        Next();
                        int h2 = HexValue(Peek());
                        if (h2 >= 0)
                        {
                            Next();
                            bytes.Add((byte)(h1 * 16 + h2));
                            continue;
                        }
                        bytes.Add((byte)'#');
                        bytes.Add((byte)"0123456789ABCDEF"[h1]);
                        continue;
                    }
                }
                bytes.Add((byte)b);
            }
            return PdfName.GetOrCreate(bytes.ToArray());
        }

        private PdfString ReadLiteralString()
        {
            var bytes = new List<byte>();
            int depth = 1;
            while (true)
            {
                int b = Next();
                if (b == -1)
                {
                    if (!SuppressErrors)
                        throw SyntaxError("unterminated string");
                    break;
                }
                if (b == '(')
                    depth++;
                else if (b == ')')
                {
                    if (--depth == 0)
                        break;
                }
                else if (b == '\\')
                {
                    b = Next();
                    switch (b)
                    {
                        case 'n': bytes.Add(10); continue;
                        case 'r': bytes.Add(13); continue;
                        case 't': bytes.Add(9); continue;
                        case 'b': bytes.Add(8); continue;
                        case 'f': bytes.Add(12); continue;
                        case 13:
                            // A backslash at the end of a line continues the string.
                            if (Peek() == 10)
                                Next();
                            continue;
                        case 10:
                            continue;
                        case -1:
                            continue;
                    }
                    if (b >= '0' && b <= '7')
                    {
                        // Up to three octal digits.
                        int v = b - '0';
                        for (int i = 0; i < 2 && Peek() >= '0' && Peek() <= '7'; i++)
                            v = v * 8 + (Next() - '0');
                        bytes.Add((byte)v);
                        continue;
                    }
                    // \( \) \\ and any other escaped byte stand for the byte itself.
                }
                else if (b == 13)
                {
                    // An end of line in a string is read as a line feed.
                    if (Peek() == 10)
                        Next();
                    b = 10;
                }
                bytes.Add((byte)b);
            }
            return new PdfString(bytes.ToArray());
        }

        private PdfString ReadHexString()
        {
            var bytes = new List<byte>();
            int high = -1;
            while (true)
            {
                int b = Next();
                if (b == -1 || b == '>')
                    break;
                int v = HexValue(b);
                if (v < 0)
                    continue;
                if (high < 0)
                    high = v;
                else
                {
                    bytes.Add((byte)(high * 16 + v));
                    high = -1;
                }
            }
            // An odd last digit is followed by an assumed 0.
            if (high >= 0)
                bytes.Add((byte)(high * 16));
            return new PdfString(bytes.ToArray(), PdfStringFlags.HexFormat);
        }

        private PdfArray ReadArray()
        {
            var array = new PdfArray();
            while (ReadToken(out var t))
            {
                if (t.Close == ']')
                    return array;
                if (t.Object != null)
                    array.Add(t.Object);
                else if (t.Close != 0 || t.Operator != null)
                {
                    // An operator or '>>' inside an array.
                    if (!SuppressErrors)
                        throw SyntaxError("unexpected token in an array");
                }
            }
            if (!SuppressErrors)
                throw SyntaxError("unterminated array");
            return array;
        }

        private PdfDict ReadDict()
        {
            var dict = new PdfDict();
            PdfName key = null;
            while (ReadToken(out var t))
            {
                if (t.Close == '>')
                    return dict;
                if (key == null)
                {
                    key = t.Object as PdfName;
                    if (key == null && !SuppressErrors)
                        throw SyntaxError("a dictionary key is no name");
                    continue;
                }
                if (t.Object != null)
                    dict.Set(key, t.Object);
                else if (!SuppressErrors)
                    throw SyntaxError("unexpected token in a dictionary");
                key = null;
            }
            if (!SuppressErrors)
                throw SyntaxError("unterminated dictionary");
            return dict;
        }

        #endregion

        #region operators

        /// <summary>
        /// Reads the next operator and its operands (the list is cleared first). Returns false at
        /// the end of the content; operands left without an operator there are dropped.
        /// </summary>
        public bool ReadOperator(List<IPdfObject> operands, out string op)
        {
            operands.Clear();
            while (ReadToken(out var t))
            {
                if (t.Operator != null)
                {
                    op = t.Operator;
                    return true;
                }
                if (t.Object != null)
                    operands.Add(t.Object);
                else if (!SuppressErrors)
                    throw SyntaxError("unexpected '" + (t.Close == ']' ? "]" : ">>") + "'");
            }
            op = null;
            return false;
        }

        /// <summary>
        /// Reads an inline image after its BI operator: the entries up to ID, then the data up to
        /// the EI that stands alone after white space.
        /// </summary>
        public bool ReadInlineImage(out PdfDict dict, out byte[] data)
        {
            dict = new PdfDict();
            data = Array.Empty<byte>();
            PdfName key = null;
            while (true)
            {
                if (!ReadToken(out var t))
                    return false;
                if (t.Operator == "ID")
                    break;
                if (key == null)
                {
                    key = t.Object as PdfName;
                    continue;
                }
                if (t.Object != null)
                    dict.Set(key, t.Object);
                else if (t.Operator != null)
                    dict.Set(key, PdfName.GetOrCreate(t.Operator));
                key = null;
            }
            // One white-space byte follows ID; the data starts after it.
            if (IsWhite(Peek()))
                Next();
            var bytes = new List<byte>();
            while (true)
            {
                int b = Next();
                if (b == -1)
                    break;
                bytes.Add((byte)b);
                int n = bytes.Count;
                // White space, E, I, then white space or the end: the data ended before the white space.
                if (n >= 3 && bytes[n - 1] == 'I' && bytes[n - 2] == 'E' && IsWhite(bytes[n - 3]))
                {
                    int after = Peek();
                    if (after == -1 || IsWhite(after) || IsDelimiter(after))
                    {
                        bytes.RemoveRange(n - 3, 3);
                        data = bytes.ToArray();
                        return true;
                    }
                }
            }
            data = bytes.ToArray();
            return !SuppressErrors ? throw SyntaxError("inline image without EI") : true;
        }

        #endregion
    }
}
