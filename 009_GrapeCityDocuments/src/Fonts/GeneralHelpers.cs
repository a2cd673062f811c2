using System;
using System.IO;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Byte-level helpers of the PDF file reader and writer.
  /// </summary>
  internal static partial class GeneralHelpers
  {
    /// <summary>
    /// The position of the last occurrence of pattern that ends before limit (the whole stream
    /// when limit is negative); -1 when there is none.
    /// </summary>
    internal static long LastIndexOfBytes(Stream stream, byte[] pattern, long limit)
    {
      long end = limit < 0 ? stream.Length : Math.Min(limit, stream.Length);
      const int chunk = 8192;
      var buffer = new byte[chunk + pattern.Length];
      long blockEnd = end;
      while (blockEnd > 0)
      {
        long blockStart = Math.Max(0, blockEnd - chunk);
        int count = (int) Math.Min(buffer.Length, end - blockStart);
        stream.Seek(blockStart, SeekOrigin.Begin);
        int read = 0;
        while (read < count)
        {
          int n = stream.Read(buffer, read, count - read);
          if (n <= 0)
            break;
          read += n;
        }
        for (int i = read - pattern.Length; i >= 0; i--)
        {
          if (buffer[i] == pattern[0] && BitFlags.BytesEqual(buffer, i, pattern, 0, pattern.Length))
            return blockStart + i;
        }
        blockEnd = blockStart;
      }
      return -1L;
    }

    /// <summary>Reads a big-endian unsigned number of width bytes (0 for width 0, -1 past the end).</summary>
    internal static long ReadBigEndianFromStream(Stream stream, int width)
    {
      long value = 0;
      for (int i = 0; i < width; i++)
      {
        int b = stream.ReadByte();
        if (b < 0)
          return -1L;
        value = (value << 8) | (uint) b;
      }
      return value;
    }

    internal static long ReadBigEndianFromArray(byte[] data, int offset, int width)
    {
      long value = 0;
      for (int i = 0; i < width && offset + i < data.Length; i++)
        value = (value << 8) | data[offset + i];
      return value;
    }

    /// <summary>Writes the low width bytes of value, most significant first.</summary>
    internal static void WriteBigEndian(Stream stream, long value, int width)
    {
      for (int i = width - 1; i >= 0; i--)
        stream.WriteByte((byte) (value >> (8 * i)));
    }

    /// <summary>The text of a name given with #xx escapes ("A#20B" is "A B"); bytes are read as UTF-8.</summary>
    internal static string UnescapeHexString(string text)
    {
      if (string.IsNullOrEmpty(text) || text.IndexOf('#') < 0)
        return text;
      var bytes = new System.Collections.Generic.List<byte>(text.Length);
      var chars = System.Text.Encoding.UTF8.GetBytes(text);
      for (int i = 0; i < chars.Length; i++)
      {
        int h1, h2;
        if (chars[i] == '#' && i + 2 < chars.Length && (h1 = AsciiHexFilter.HexValue(chars[i + 1])) >= 0 && (h2 = AsciiHexFilter.HexValue(chars[i + 2])) >= 0)
        {
          bytes.Add((byte) (h1 * 16 + h2));
          i += 2;
        }
        else
          bytes.Add(chars[i]);
      }
      return System.Text.Encoding.UTF8.GetString(bytes.ToArray());
    }

    /// <summary>The reader needs to seek in the file; a stream that cannot is refused.</summary>
    internal static void EnsureReadableOrSeekable(Stream stream)
    {
      if (stream == null || !stream.CanRead || !stream.CanSeek)
        throw new InvalidOperationException("The PDF stream must be readable and seekable.");
    }
  }
}
