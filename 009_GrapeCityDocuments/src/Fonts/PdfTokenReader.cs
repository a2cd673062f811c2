using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Log;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Reads the tokens and direct objects of PDF syntax from a stream: numbers, names, strings,
  /// arrays, dictionaries, true/false/null and references ("N G R").
  /// The byte under the reader is kept in m_Current, the stream stands one byte after it.
  /// </summary>
  internal partial class PdfTokenReader
  {
    /// <summary>A growing byte buffer for the token being read.</summary>
    internal sealed class TokenBuffer
    {
      public byte[] Buffer = new byte[256];
      public int Length;

      public void Add(int b)
      {
        if (Length == Buffer.Length)
          Array.Resize(ref Buffer, Buffer.Length * 2);
        Buffer[Length++] = (byte) b;
      }

      public byte[] ToArray()
      {
        var result = new byte[Length];
        System.Buffer.BlockCopy(Buffer, 0, result, 0, Length);
        return result;
      }

      public string AsAscii() => Encoding.Latin1.GetString(Buffer, 0, Length);
    }

    /// <summary>The data read.</summary>
    protected internal Stream m_Stream;
    /// <summary>The byte under the reader, -1 at the end of the data.</summary>
    protected int m_Current;
    /// <summary>The bytes of the last token.</summary>
    protected TokenBuffer m_Token = new TokenBuffer();
    /// <summary>The key of the dictionary entry whose value is read.</summary>
    protected PdfName m_Key;
    /// <summary>State bits of the reader (see PdfCrossRefParser).</summary>
    protected int m_State;
    /// <summary>The indirect object being read (strings of it are decrypted with its number).</summary>
    protected PdfObjID m_ObjectId;

    public PdfTokenReader(Stream s)
    {
      m_Stream = s;
      m_Current = -1;
    }

    /// <summary>The document whose objects references point to.</summary>
    public virtual EldeRaDocument Document => null;

    #region character classes
    /// <summary>White space of PDF syntax: NUL, tab, line feed, form feed, carriage return, space.</summary>
    internal static bool IsWhiteSpace(byte b) => b == 32 || b == 10 || b == 13 || b == 9 || b == 12 || b == 0;

    /// <summary>True when the byte ends a regular token: white space, a delimiter or the end of the data.</summary>
    internal static bool EndsToken(int b) => b < 0 || IsWhiteSpace((byte) b) || Pdf.Writer.PdfStreamWriterBase.IsDelimiter(b);

    /// <summary>Parses a non-negative integer token (an object number, a count, a generation).</summary>
    internal static bool TryParseInt(string token, out int value)
    {
      return int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>Parses a non-negative long token (a byte offset).</summary>
    internal static bool TryParseLong(string token, out long value)
    {
      return long.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out value);
    }
    #endregion

    #region moving
    /// <summary>Moves the reader to a position of the data.</summary>
    public void MoveTo(long position)
    {
      m_Stream.Seek(position, SeekOrigin.Begin);
      m_Current = m_Stream.ReadByte();
    }

    /// <summary>Where the reader stands (the position of the byte under it; -1 at the end), for RestorePosition.</summary>
    internal long SavePosition() => m_Current < 0 ? -1L : m_Stream.Position - 1;

    /// <summary>Puts the reader back where SavePosition found it.</summary>
    internal void RestorePosition(long position)
    {
      if (position < 0)
      {
        m_Stream.Seek(0, SeekOrigin.End);
        m_Current = -1;
      }
      else
        MoveTo(position);
    }

    protected int Next()
    {
      m_Current = m_Stream.ReadByte();
      return m_Current;
    }

    /// <summary>Skips white space; returns the byte reached.</summary>
    public int SkipWhiteSpace()
    {
      while (m_Current >= 0 && IsWhiteSpace((byte) m_Current))
        m_Current = m_Stream.ReadByte();
      return m_Current;
    }

    /// <summary>Skips white space and comments; returns the byte reached.</summary>
    public int SkipWhiteSpaceAndComments()
    {
      while (m_Current >= 0)
      {
        if (IsWhiteSpace((byte) m_Current))
          m_Current = m_Stream.ReadByte();
        else if (m_Current == '%')
        {
          while (m_Current >= 0 && m_Current != 10 && m_Current != 13)
            m_Current = m_Stream.ReadByte();
        }
        else
          break;
      }
      return m_Current;
    }

    /// <summary>Same as SkipWhiteSpaceAndComments: skips white space and comments.</summary>
    public int j() => SkipWhiteSpaceAndComments();

    public int l() => SkipWhiteSpaceAndComments();

    /// <summary>Skips spaces and tabs (not the end of the line); returns the byte reached.</summary>
    public int SkipSpaces()
    {
      while (m_Current == 32 || m_Current == 9 || m_Current == 0 || m_Current == 12)
        m_Current = m_Stream.ReadByte();
      return m_Current;
    }

    /// <summary>Skips the rest of the line and its end.</summary>
    public void SkipLine()
    {
      while (m_Current >= 0 && m_Current != 10 && m_Current != 13)
        m_Current = m_Stream.ReadByte();
      while (m_Current == 10 || m_Current == 13)
        m_Current = m_Stream.ReadByte();
    }

    /// <summary>
    /// Reads a regular token where the reader stands (a delimiter alone is a token of one byte);
    /// "" at the end of the data.
    /// </summary>
    public string ReadToken()
    {
      m_Token.Length = 0;
      if (m_Current < 0)
        return string.Empty;
      if (EndsToken(m_Current))
      {
        m_Token.Add(m_Current);
        m_Current = m_Stream.ReadByte();
        return m_Token.AsAscii();
      }
      while (!EndsToken(m_Current))
      {
        m_Token.Add(m_Current);
        m_Current = m_Stream.ReadByte();
      }
      return m_Token.AsAscii();
    }

    /// <summary>Skips white space and comments and reads the next token.</summary>
    public string NextToken()
    {
      SkipWhiteSpaceAndComments();
      return ReadToken();
    }

    /// <summary>Reads the next token as a non-negative long.</summary>
    public bool TryReadLong(out long value)
    {
      return TryParseLong(NextToken(), out value);
    }

    /// <summary>
    /// True when the bytes where the reader stands are the keyword; the reader then stands after
    /// it, else it does not move.
    /// </summary>
    public bool TryMatchKeyword(byte[] keyword)
    {
      if (m_Current != keyword[0])
        return false;
      long start = m_Stream.Position - 1;
      for (int i = 1; i < keyword.Length; i++)
      {
        if (m_Stream.ReadByte() != keyword[i])
        {
          MoveTo(start);
          return false;
        }
      }
      m_Current = m_Stream.ReadByte();
      return true;
    }
    #endregion

    #region objects
    /// <summary>
    /// Reads a dictionary whose "&lt;&lt;" the reader stands in (on its first or its second
    /// '&lt;', as the scan of a damaged file leaves it).
    /// </summary>
    public IPdfDict ReadDict()
    {
      SkipWhiteSpaceAndComments();
      if (m_Current != '<')
        throw new PdfException("A dictionary was expected.");
      m_Current = m_Stream.ReadByte();
      if (m_Current == '<')
        m_Current = m_Stream.ReadByte();
      return ReadDictBody();
    }

    /// <summary>Reads the next direct object; null at the end of the data or at a closing delimiter.</summary>
    public IPdfObject ReadDirectObject()
    {
      SkipWhiteSpaceAndComments();
      switch (m_Current)
      {
        case -1:
          return null;
        case '/':
          return ReadName();
        case '(':
          return ReadLiteralString();
        case '[':
          return ReadArray();
        case '<':
          if (Next() == '<')
          {
            m_Current = m_Stream.ReadByte();
            return ReadDictBody();
          }
          return ReadHexString();
        case ']':
        case '>':
        case ')':
        case '}':
        case '{':
          return null;
      }
      string token = ReadToken();
      switch (token)
      {
        case "true":
          return PdfBool.True;
        case "false":
          return PdfBool.False;
        case "null":
          return PdfNull.Instance;
      }
      if (TryParseNumber(token, out var number, out bool isInteger))
      {
        if (isInteger && number >= 0 && number <= int.MaxValue)
        {
          var reference = TryReadReference((int) number);
          if (reference != null)
            return reference;
        }
        return isInteger ? new PdfNumber((long) number) : new PdfNumber(number);
      }
      return new PdfKeyword(token);
    }

    /// <summary>After an integer: when "G R" follows, the reference; else the reader goes back.</summary>
    private IPdfObject TryReadReference(int objNumber)
    {
      long saved = m_Stream.Position - 1;
      int savedByte = m_Current;
      SkipWhiteSpaceAndComments();
      if (m_Current >= '0' && m_Current <= '9')
      {
        string gen = ReadToken();
        SkipWhiteSpaceAndComments();
        if (m_Current == 'R' && TryParseInt(gen, out int g))
        {
          m_Current = m_Stream.ReadByte();
          if (EndsToken(m_Current))
            return CreateReference(new PdfObjID(objNumber, g));
        }
      }
      if (savedByte < 0)
      {
        m_Stream.Seek(0, SeekOrigin.End);
        m_Current = -1;
      }
      else
        MoveTo(saved);
      return null;
    }

    /// <summary>A reference to an object of the document.</summary>
    protected virtual IPdfObject CreateReference(PdfObjID id) => new PdfRef(Document, id);

    internal static bool TryParseNumber(string token, out double value, out bool isInteger)
    {
      isInteger = token.IndexOf('.') < 0;
      if (token.Length == 0 || !(char.IsDigit(token[0]) || token[0] == '-' || token[0] == '+' || token[0] == '.'))
      {
        value = 0;
        return false;
      }
      if (double.TryParse(token, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
        return true;
      // Writers put out "--5" or "5-" now and then; readers take the number.
      var trimmed = token.Trim('-', '+');
      bool negative = token.StartsWith("-", StringComparison.Ordinal);
      if (double.TryParse(trimmed, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
      {
        if (negative)
          value = -value;
        return true;
      }
      return false;
    }

    private PdfName ReadName()
    {
      m_Token.Length = 0;
      m_Current = m_Stream.ReadByte();
      while (!EndsToken(m_Current))
      {
        if (m_Current == '#')
        {
          int h1 = AsciiHexFilter.HexValue(m_Stream.ReadByte());
          int h2 = AsciiHexFilter.HexValue(m_Stream.ReadByte());
          if (h1 >= 0 && h2 >= 0)
            m_Token.Add(h1 * 16 + h2);
        }
        else
          m_Token.Add(m_Current);
        m_Current = m_Stream.ReadByte();
      }
      return PdfName.GetOrCreate(m_Token.ToArray());
    }

    private PdfArray ReadArray()
    {
      m_Current = m_Stream.ReadByte();
      var array = new PdfArray();
      while (true)
      {
        SkipWhiteSpaceAndComments();
        if (m_Current < 0)
          break;
        if (m_Current == ']')
        {
          m_Current = m_Stream.ReadByte();
          break;
        }
        var item = ReadDirectObject();
        if (item == null)
        {
          // A stray closing delimiter: skip it.
          m_Current = m_Stream.ReadByte();
          continue;
        }
        array.Array.Add(item);
      }
      return array;
    }

    private PdfDict ReadDictBody()
    {
      var dict = new PdfDict();
      while (true)
      {
        SkipWhiteSpaceAndComments();
        if (m_Current < 0)
          break;
        if (m_Current == '>')
        {
          if (Next() == '>')
            m_Current = m_Stream.ReadByte();
          break;
        }
        if (m_Current != '/')
        {
          // Not a key: skip the token and go on with the next entry.
          if (ReadDirectObject() == null)
            m_Current = m_Stream.ReadByte();
          continue;
        }
        var key = ReadName();
        var saved = m_Key;
        m_Key = key;
        var value = ReadDirectObject();
        m_Key = saved;
        if (value == null)
          continue;
        if (value != PdfNull.Instance)
          dict.Dict[key] = value;
      }
      return dict;
    }

    private PdfString ReadLiteralString()
    {
      m_Token.Length = 0;
      int depth = 1;
      m_Current = m_Stream.ReadByte();
      while (m_Current >= 0)
      {
        if (m_Current == '\\')
        {
          m_Current = m_Stream.ReadByte();
          switch (m_Current)
          {
            case 'n': m_Token.Add(10); break;
            case 'r': m_Token.Add(13); break;
            case 't': m_Token.Add(9); break;
            case 'b': m_Token.Add(8); break;
            case 'f': m_Token.Add(12); break;
            case 13:
              // A backslash at the end of a line joins the lines.
              m_Current = m_Stream.ReadByte();
              if (m_Current != 10)
                continue;
              break;
            case 10:
              break;
            case -1:
              continue;
            default:
              if (m_Current >= '0' && m_Current <= '7')
              {
                int code = m_Current - '0';
                for (int i = 0; i < 2; i++)
                {
                  m_Current = m_Stream.ReadByte();
                  if (m_Current < '0' || m_Current > '7')
                    break;
                  code = code * 8 + (m_Current - '0');
                }
                m_Token.Add(code & 255);
                if (m_Current < '0' || m_Current > '7')
                  continue;
              }
              else
                m_Token.Add(m_Current);
              break;
          }
          m_Current = m_Stream.ReadByte();
          continue;
        }
        if (m_Current == '(')
          depth++;
        else if (m_Current == ')' && --depth == 0)
        {
          m_Current = m_Stream.ReadByte();
          break;
        }
        if (m_Current == 13)
        {
          // An end of line in a string reads as a line feed.
          m_Token.Add(10);
          m_Current = m_Stream.ReadByte();
          if (m_Current == 10)
            m_Current = m_Stream.ReadByte();
          continue;
        }
        m_Token.Add(m_Current);
        m_Current = m_Stream.ReadByte();
      }
      return CreateDecryptedString();
    }

    private PdfString ReadHexString()
    {
      m_Token.Length = 0;
      int high = -1;
      while (m_Current >= 0 && m_Current != '>')
      {
        int digit = AsciiHexFilter.HexValue(m_Current);
        if (digit >= 0)
        {
          if (high < 0)
            high = digit;
          else
          {
            m_Token.Add(high * 16 + digit);
            high = -1;
          }
        }
        m_Current = m_Stream.ReadByte();
      }
      if (high >= 0)
        m_Token.Add(high * 16);
      if (m_Current == '>')
        m_Current = m_Stream.ReadByte();
      var s = CreateDecryptedString();
      s.Flags |= PdfStringFlags.HexFormat;
      return s;
    }

    /// <summary>
    /// Reads the data of an inline image, the reader standing after the ID operator: one white
    /// space byte, then the bytes up to "EI" that stands between white space (or at the end);
    /// the reader then stands after EI.
    /// </summary>
    public byte[] ReadInlineImageData()
    {
      if (m_Current >= 0 && IsWhiteSpace((byte) m_Current))
        m_Current = m_Stream.ReadByte();
      var data = new List<byte>();
      while (m_Current >= 0)
      {
        if (m_Current == 'E' && data.Count > 0 && IsWhiteSpace(data[data.Count - 1]))
        {
          long mark = m_Stream.Position;
          int next = m_Stream.ReadByte();
          int after = next == 'I' ? m_Stream.ReadByte() : -2;
          if (next == 'I' && (after < 0 || EndsToken(after)))
          {
            data.RemoveAt(data.Count - 1);
            m_Current = after;
            return data.ToArray();
          }
          m_Stream.Position = mark;
        }
        data.Add((byte) m_Current);
        m_Current = m_Stream.ReadByte();
      }
      return data.ToArray();
    }

    /// <summary>The string of the bytes of the last token; a document reader decrypts it.</summary>
    protected virtual PdfString CreateDecryptedString() => new PdfString(m_Token.ToArray());
    #endregion
  }

  /// <summary>
  /// A word of the syntax that is no value (an operator of a content stream, "obj", "stream"...).
  /// </summary>
  internal sealed class PdfKeyword : PdfObjectBase
  {
    public PdfKeyword(string keyword)
    {
      Keyword = keyword;
    }

    public string Keyword { get; }

    public override void Write(Pdf.Writer.PdfStreamWriterBase w) => w.WriteKeyword(Keyword);

    public override string ToString() => Keyword;
  }
}
