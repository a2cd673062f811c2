using System.IO;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// ASCII85Decode: groups of five characters from ! to u give four bytes, z gives four zeros,
  /// ~&gt; ends the data; white space is skipped. A last group of n characters gives n-1 bytes.
  /// </summary>
  internal class Ascii85Filter : StreamFilter
  {
    public static readonly Ascii85Filter Instance = new Ascii85Filter();

    protected override bool Decode(Stream input, Stream output, int length, IPdfDict parms)
    {
      output.SetLength(0L);
      uint value = 0;
      int count = 0;
      for (int i = 0; i < length; i++)
      {
        int c = input.ReadByte();
        if (c < 0 || c == '~')
          break;
        if (PdfTokenReader.IsWhiteSpace((byte) c))
          continue;
        if (c == 'z' && count == 0)
        {
          output.Write(new byte[4], 0, 4);
          continue;
        }
        if (c < '!' || c > 'u')
          return false;
        value = value * 85 + (uint) (c - '!');
        if (++count == 5)
        {
          output.WriteByte((byte) (value >> 24));
          output.WriteByte((byte) (value >> 16));
          output.WriteByte((byte) (value >> 8));
          output.WriteByte((byte) value);
          value = 0;
          count = 0;
        }
      }
      if (count > 1)
      {
        for (int k = count; k < 5; k++)
          value = value * 85 + 84;
        for (int k = 0; k < count - 1; k++)
          output.WriteByte((byte) (value >> (24 - 8 * k)));
      }
      return true;
    }
  }

  /// <summary>
  /// ASCIIHexDecode: pairs of hex digits give bytes, white space is skipped, &gt; ends the data,
  /// and an odd last digit counts as followed by 0.
  /// </summary>
  internal class AsciiHexFilter : StreamFilter
  {
    public static readonly AsciiHexFilter Instance = new AsciiHexFilter();

    protected override bool Decode(Stream input, Stream output, int length, IPdfDict parms)
    {
      output.SetLength(0L);
      int high = -1;
      for (int i = 0; i < length; i++)
      {
        int c = input.ReadByte();
        if (c < 0 || c == '>')
          break;
        if (PdfTokenReader.IsWhiteSpace((byte) c))
          continue;
        int digit = HexValue(c);
        if (digit < 0)
          return false;
        if (high < 0)
          high = digit;
        else
        {
          output.WriteByte((byte) (high * 16 + digit));
          high = -1;
        }
      }
      if (high >= 0)
        output.WriteByte((byte) (high * 16));
      return true;
    }

    internal static int HexValue(int c)
    {
      if (c >= '0' && c <= '9')
        return c - '0';
      if (c >= 'a' && c <= 'f')
        return c - 'a' + 10;
      if (c >= 'A' && c <= 'F')
        return c - 'A' + 10;
      return -1;
    }
  }
}
