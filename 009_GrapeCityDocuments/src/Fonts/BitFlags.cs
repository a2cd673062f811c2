using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Small helpers of the PDF part: flag bits, swaps, byte comparisons and stream copies.
  /// </summary>
  internal static partial class BitFlags
  {
    /// <summary>An empty array of bytes, shared.</summary>
    internal static readonly byte[] EmptyBytes = Array.Empty<byte>();

    /// <summary>The ASCII bytes of the hexadecimal digits 0-9 and A-F.</summary>
    internal static readonly byte[] HexDigits = System.Text.Encoding.ASCII.GetBytes("0123456789ABCDEF");

    /// <summary>True when both arrays hold the same bytes (two nulls are equal).</summary>
    internal static bool AreEqual(byte[] x, byte[] y)
    {
      if (x == null || y == null)
        return x == y;
      return ((ReadOnlySpan<byte>)x).SequenceEqual(y);
    }

    /// <summary>True when any bit of mask is set in flags.</summary>
    internal static bool HasAny(int flags, int mask) => (flags & mask) != 0;

    /// <summary>Sets or clears the bits of mask.</summary>
    internal static void SetBits(ref int flags, int mask, bool value)
    {
      if (value)
        flags |= mask;
      else
        flags &= ~mask;
    }

    /// <summary>Swaps two values.</summary>
    internal static void Swap<T>(ref T a, ref T b)
    {
      T t = a;
      a = b;
      b = t;
    }

    /// <summary>True when count bytes of a from aOffset equal those of b from bOffset.</summary>
    internal static bool BytesEqual(byte[] a, int aOffset, byte[] b, int bOffset, int count)
    {
      if (aOffset < 0 || bOffset < 0 || aOffset + count > a.Length || bOffset + count > b.Length)
        return false;
      return new ReadOnlySpan<byte>(a, aOffset, count).SequenceEqual(new ReadOnlySpan<byte>(b, bOffset, count));
    }

    /// <summary>Copies up to length bytes (all when length is negative).</summary>
    internal static void CopyBytes(Stream input, Stream output, long length)
    {
      byte[] buffer = new byte[81920];
      long left = length < 0 ? long.MaxValue : length;
      while (left > 0)
      {
        int read = input.Read(buffer, 0, (int) Math.Min(buffer.Length, left));
        if (read <= 0)
          break;
        output.Write(buffer, 0, read);
        left -= read;
      }
    }

    /// <summary>
    /// Inflates Flate (zlib) data from input to output. The zlib header is skipped when present,
    /// and data after a damaged part (or a wrong checksum) is dropped rather than failing the whole
    /// stream, as readers do with such files; with nothing inflated the error is thrown.
    /// </summary>
    internal static void Inflate(Stream input, Stream output, bool closeInput)
    {
      try
      {
        int cmf = input.ReadByte();
        int flg = input.ReadByte();
        Stream source = input;
        if (cmf < 0 || flg < 0)
          return;
        if ((cmf & 15) != 8 || (cmf * 256 + flg) % 31 != 0)
        {
          // No zlib header: raw deflate data, read from its first byte.
          var raw = new MemoryStream();
          raw.WriteByte((byte) cmf);
          raw.WriteByte((byte) flg);
          input.CopyTo(raw);
          raw.Position = 0L;
          source = raw;
        }
        long start = output.Position;
        using (var inflater = new DeflateStream(source, CompressionMode.Decompress, true))
        {
          byte[] buffer = new byte[81920];
          try
          {
            int read;
            while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0)
              output.Write(buffer, 0, read);
          }
          catch (InvalidDataException)
          {
            if (output.Position == start)
              throw;
          }
        }
      }
      finally
      {
        if (closeInput)
          input.Dispose();
      }
    }

    /// <summary>
    /// Finds the first of the patterns at or after the stream position; returns its position and
    /// (in index) which pattern it is, or -1 when none is found. The stream is left after the match.
    /// </summary>
    internal static long FindFirst(Stream stream, out int index, byte[][] patterns)
    {
      int max = 0;
      foreach (var p in patterns)
        max = Math.Max(max, p.Length);
      var window = new List<byte>(max);
      long position = stream.Position;
      int b;
      while ((b = stream.ReadByte()) >= 0)
      {
        if (window.Count == max)
          window.RemoveAt(0);
        window.Add((byte) b);
        ++position;
        for (int i = 0; i < patterns.Length; i++)
        {
          var p = patterns[i];
          int n = p.Length;
          if (window.Count < n)
            continue;
          bool match = true;
          for (int k = 0; k < n && match; k++)
            match = window[window.Count - n + k] == p[k];
          if (match)
          {
            index = i;
            return position - n;
          }
        }
      }
      index = -1;
      return -1L;
    }

    /// <summary>Copies a stream from where it stands to its end; with closeInput the input is disposed after.</summary>
    internal static void CopyTo(Stream input, Stream output, bool closeInput)
    {
      try
      {
        input.CopyTo(output);
      }
      finally
      {
        if (closeInput)
          input.Dispose();
      }
    }

    /// <summary>The code points of a string (surrogate pairs joined).</summary>
    internal static int[] ToCodePoints(string s)
    {
      if (string.IsNullOrEmpty(s))
        return Array.Empty<int>();
      var result = new List<int>(s.Length);
      for (int i = 0; i < s.Length; i++)
      {
        if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
        {
          result.Add(char.ConvertToUtf32(s[i], s[i + 1]));
          ++i;
        }
        else
          result.Add(s[i]);
      }
      return result.ToArray();
    }

    /// <summary>The string of count code points from start.</summary>
    internal static string FromCodePoints(IList<int> codePoints, int start, int count)
    {
      var sb = new StringBuilder(count);
      for (int i = start; i < start + count && i < codePoints.Count; i++)
      {
        int cp = codePoints[i];
        if (cp >= 0x10000 && cp <= 0x10FFFF)
          sb.Append(char.ConvertFromUtf32(cp));
        else
          sb.Append((char) cp);
      }
      return sb.ToString();
    }
  }
}
