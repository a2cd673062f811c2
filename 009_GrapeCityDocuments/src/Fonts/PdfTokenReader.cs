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
  /// The byte under the reader is kept in ab, the stream stands one byte after it.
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
    protected internal Stream aa;
    /// <summary>The byte under the reader, -1 at the end of the data.</summary>
    protected int ab;
    /// <summary>The bytes of the last token.</summary>
    protected TokenBuffer ad = new TokenBuffer();
    /// <summary>The key of the dictionary entry whose value is read.</summary>
    protected PdfName ae;
    /// <summary>State bits of the reader (see PdfCrossRefParser).</summary>
    protected int af;
    /// <summary>The indirect object being read (strings of it are decrypted with its number).</summary>
    protected PdfObjID bgx;

    public PdfTokenReader(Stream s)
    {
      aa = s;
      ab = -1;
    }

    /// <summary>The document whose objects references point to.</summary>
    public virtual EldeRaDocument Document => null;

    #region character classes
    /// <summary>White space of PDF syntax: NUL, tab, line feed, form feed, carriage return, space.</summary>
    internal static bool d(byte b) => b == 32 || b == 10 || b == 13 || b == 9 || b == 12 || b == 0;

    /// <summary>True when the byte ends a regular token: white space, a delimiter or the end of the data.</summary>
    internal static bool c(int b) => b < 0 || d((byte) b) || Pdf.Writer.PdfStreamWriterBase.IsDelimiter(b);

    /// <summary>Parses a non-negative integer token (an object number, a count, a generation).</summary>
    internal static bool y(string token, out int value)
    {
      return int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>Parses a non-negative long token (a byte offset).</summary>
    internal static bool z(string token, out long value)
    {
      return long.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out value);
    }
    #endregion

    #region moving
    /// <summary>Moves the reader to a position of the data.</summary>
    public void v(long position)
    {
      aa.Seek(position, SeekOrigin.Begin);
      ab = aa.ReadByte();
    }

    /// <summary>Where the reader stands (the position of the byte under it; -1 at the end), for RestorePosition.</summary>
    internal long SavePosition() => ab < 0 ? -1L : aa.Position - 1;

    /// <summary>Puts the reader back where SavePosition found it.</summary>
    internal void RestorePosition(long position)
    {
      if (position < 0)
      {
        aa.Seek(0, SeekOrigin.End);
        ab = -1;
      }
      else
        v(position);
    }

    protected int Next()
    {
      ab = aa.ReadByte();
      return ab;
    }

    /// <summary>Skips white space; returns the byte reached.</summary>
    public int f()
    {
      while (ab >= 0 && d((byte) ab))
        ab = aa.ReadByte();
      return ab;
    }

    /// <summary>Skips white space and comments; returns the byte reached.</summary>
    public int k()
    {
      while (ab >= 0)
      {
        if (d((byte) ab))
          ab = aa.ReadByte();
        else if (ab == '%')
        {
          while (ab >= 0 && ab != 10 && ab != 13)
            ab = aa.ReadByte();
        }
        else
          break;
      }
      return ab;
    }

    /// <summary>Same as k: skips white space and comments.</summary>
    public int j() => k();

    public int l() => k();

    /// <summary>Skips spaces and tabs (not the end of the line); returns the byte reached.</summary>
    public int h()
    {
      while (ab == 32 || ab == 9 || ab == 0 || ab == 12)
        ab = aa.ReadByte();
      return ab;
    }

    /// <summary>Skips the rest of the line and its end.</summary>
    public void i()
    {
      while (ab >= 0 && ab != 10 && ab != 13)
        ab = aa.ReadByte();
      while (ab == 10 || ab == 13)
        ab = aa.ReadByte();
    }

    /// <summary>
    /// Reads a regular token where the reader stands (a delimiter alone is a token of one byte);
    /// "" at the end of the data.
    /// </summary>
    public string p()
    {
      ad.Length = 0;
      if (ab < 0)
        return string.Empty;
      if (c(ab))
      {
        ad.Add(ab);
        ab = aa.ReadByte();
        return ad.AsAscii();
      }
      while (!c(ab))
      {
        ad.Add(ab);
        ab = aa.ReadByte();
      }
      return ad.AsAscii();
    }

    /// <summary>Skips white space and comments and reads the next token.</summary>
    public string q()
    {
      k();
      return p();
    }

    /// <summary>Reads the next token as a non-negative long.</summary>
    public bool n(out long value)
    {
      return z(q(), out value);
    }

    /// <summary>
    /// True when the bytes where the reader stands are the keyword; the reader then stands after
    /// it, else it does not move.
    /// </summary>
    public bool o(byte[] keyword)
    {
      if (ab != keyword[0])
        return false;
      long start = aa.Position - 1;
      for (int i = 1; i < keyword.Length; i++)
      {
        if (aa.ReadByte() != keyword[i])
        {
          v(start);
          return false;
        }
      }
      ab = aa.ReadByte();
      return true;
    }
    #endregion

    #region objects
    /// <summary>
    /// Reads a dictionary whose "&lt;&lt;" the reader stands in (on its first or its second
    /// '&lt;', as the scan of a damaged file leaves it).
    /// </summary>
    public IPdfDict a()
    {
      k();
      if (ab != '<')
        throw new PdfException("A dictionary was expected.");
      ab = aa.ReadByte();
      if (ab == '<')
        ab = aa.ReadByte();
      return ReadDictBody();
    }

    /// <summary>Reads the next direct object; null at the end of the data or at a closing delimiter.</summary>
    public IPdfObject hg()
    {
      k();
      switch (ab)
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
            ab = aa.ReadByte();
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
      string token = p();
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
      long saved = aa.Position - 1;
      int savedByte = ab;
      k();
      if (ab >= '0' && ab <= '9')
      {
        string gen = p();
        k();
        if (ab == 'R' && y(gen, out int g))
        {
          ab = aa.ReadByte();
          if (c(ab))
            return CreateReference(new PdfObjID(objNumber, g));
        }
      }
      if (savedByte < 0)
      {
        aa.Seek(0, SeekOrigin.End);
        ab = -1;
      }
      else
        v(saved);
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
      ad.Length = 0;
      ab = aa.ReadByte();
      while (!c(ab))
      {
        if (ab == '#')
        {
          int h1 = AsciiHexFilter.HexValue(aa.ReadByte());
          int h2 = AsciiHexFilter.HexValue(aa.ReadByte());
          if (h1 >= 0 && h2 >= 0)
            ad.Add(h1 * 16 + h2);
        }
        else
          ad.Add(ab);
        ab = aa.ReadByte();
      }
      return PdfName.GetOrCreate(ad.ToArray());
    }

    private PdfArray ReadArray()
    {
      ab = aa.ReadByte();
      var array = new PdfArray();
      while (true)
      {
        k();
        if (ab < 0)
          break;
        if (ab == ']')
        {
          ab = aa.ReadByte();
          break;
        }
        var item = hg();
        if (item == null)
        {
          // A stray closing delimiter: skip it.
          ab = aa.ReadByte();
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
        k();
        if (ab < 0)
          break;
        if (ab == '>')
        {
          if (Next() == '>')
            ab = aa.ReadByte();
          break;
        }
        if (ab != '/')
        {
          // Not a key: skip the token and go on with the next entry.
          if (hg() == null)
            ab = aa.ReadByte();
          continue;
        }
        var key = ReadName();
        var saved = ae;
        ae = key;
        var value = hg();
        ae = saved;
        if (value == null)
          continue;
        if (value != PdfNull.Instance)
          dict.Dict[key] = value;
      }
      return dict;
    }

    private PdfString ReadLiteralString()
    {
      ad.Length = 0;
      int depth = 1;
      ab = aa.ReadByte();
      while (ab >= 0)
      {
        if (ab == '\\')
        {
          ab = aa.ReadByte();
          switch (ab)
          {
            case 'n': ad.Add(10); break;
            case 'r': ad.Add(13); break;
            case 't': ad.Add(9); break;
            case 'b': ad.Add(8); break;
            case 'f': ad.Add(12); break;
            case 13:
              // A backslash at the end of a line joins the lines.
              ab = aa.ReadByte();
              if (ab != 10)
                continue;
              break;
            case 10:
              break;
            case -1:
              continue;
            default:
              if (ab >= '0' && ab <= '7')
              {
                int code = ab - '0';
                for (int i = 0; i < 2; i++)
                {
                  ab = aa.ReadByte();
                  if (ab < '0' || ab > '7')
                    break;
                  code = code * 8 + (ab - '0');
                }
                ad.Add(code & 255);
                if (ab < '0' || ab > '7')
                  continue;
              }
              else
                ad.Add(ab);
              break;
          }
          ab = aa.ReadByte();
          continue;
        }
        if (ab == '(')
          depth++;
        else if (ab == ')' && --depth == 0)
        {
          ab = aa.ReadByte();
          break;
        }
        if (ab == 13)
        {
          // An end of line in a string reads as a line feed.
          ad.Add(10);
          ab = aa.ReadByte();
          if (ab == 10)
            ab = aa.ReadByte();
          continue;
        }
        ad.Add(ab);
        ab = aa.ReadByte();
      }
      return CreateDecryptedString();
    }

    private PdfString ReadHexString()
    {
      ad.Length = 0;
      int high = -1;
      while (ab >= 0 && ab != '>')
      {
        int digit = AsciiHexFilter.HexValue(ab);
        if (digit >= 0)
        {
          if (high < 0)
            high = digit;
          else
          {
            ad.Add(high * 16 + digit);
            high = -1;
          }
        }
        ab = aa.ReadByte();
      }
      if (high >= 0)
        ad.Add(high * 16);
      if (ab == '>')
        ab = aa.ReadByte();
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
      if (ab >= 0 && d((byte) ab))
        ab = aa.ReadByte();
      var data = new List<byte>();
      while (ab >= 0)
      {
        if (ab == 'E' && data.Count > 0 && d(data[data.Count - 1]))
        {
          long mark = aa.Position;
          int next = aa.ReadByte();
          int after = next == 'I' ? aa.ReadByte() : -2;
          if (next == 'I' && (after < 0 || c(after)))
          {
            data.RemoveAt(data.Count - 1);
            ab = after;
            return data.ToArray();
          }
          aa.Position = mark;
        }
        data.Add((byte) ab);
        ab = aa.ReadByte();
      }
      return data.ToArray();
    }

    /// <summary>The string of the bytes of the last token; a document reader decrypts it.</summary>
    protected virtual PdfString CreateDecryptedString() => new PdfString(ad.ToArray());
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
