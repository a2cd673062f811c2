/*
 * Decodes LZW data whose codes are 9 to 12 bits wide and read most-significant bit first. Codes
 * below 256 are literal bytes, 256 resets the table, 257 ends decoding, and higher codes name
 * table strings. Each table string is stored as a prefix code plus one suffix byte with its total
 * length, and ReadCode feeds the table one code at a time.
 */
using System;
using System.IO;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  internal class LzwFilter : StreamFilter
  {
    private const int TableSize = 4096;
    public static LzwFilter Instance = new LzwFilter();

    /// <summary>
    /// Leftover bits sit in the low bitCount bits of bitBuffer. With width 9 and an empty buffer,
    /// two bytes are read, bitCount is left at 7 and the top 9 of the 16 bits are returned. Bits
    /// shifted out of the int are never needed, because bitCount stays below width plus 8.
    /// </summary>
    private bool ReadCode(Stream input, int width, out int code, ref int bitCount, ref int bitBuffer)
    {
      while (bitCount < width)
      {
        int value = input.ReadByte();
        if (value == -1)
        {
          code = 0;
          return false;
        }
        bitBuffer = bitBuffer << 8 | value;
        bitCount += 8;
      }
      bitCount -= width;
      code = bitBuffer >> bitCount & (1 << width) - 1;
      return true;
    }

    protected override bool Decode(Stream input, Stream output, int length, IPdfDict parms)
    {
      byte[] suffixes = new byte[LzwFilter.TableSize];
      ushort[] lengths = new ushort[LzwFilter.TableSize];
      ushort[] prefixes = new ushort[LzwFilter.TableSize];
      byte[] current = new byte[LzwFilter.TableSize];
      output.SetLength(0L);
      // An earlyChange of 1, the default, widens codes one table entry sooner than 0 does.
      int earlyChange = 1;
      if (parms != null)
        earlyChange = parms.GetInt(PdfName.Std.EarlyChange, 1);
      for (int index = 0; index < 256; ++index)
      {
        suffixes[index] = (byte) index;
        lengths[index] = (ushort) 1;
      }
      int codeWidth = 9;
      int nextCode = 258;
      int currentLength = 0;
      int previousCode = 0;
      int bitCount = 0;
      int bitBuffer = 0;
      // length bounds the number of codes read, not bytes. A truncated input stops the loop early
      // and still returns true.
      for (int step = 0; step < length; ++step)
      {
        bool hasPrevious = currentLength > 0;
        int code;
        if (!this.ReadCode(input, codeWidth, out code, ref bitCount, ref bitBuffer))
          break;
        if (code < 256)
        {
          current[0] = (byte) code;
          currentLength = 1;
        }
        else if (code >= 258)
        {
          if (code < nextCode)
          {
            currentLength = (int) lengths[code];
            int position = code;
            for (int i = currentLength - 1; i >= 0; --i)
            {
              current[i] = suffixes[position];
              position = (int) prefixes[position];
            }
          }
          else
          {
            // A code not yet in the table stands for the previous string plus that string's own
            // first byte; current still holds the previous string at this point.
            if (currentLength >= LzwFilter.TableSize)
              break;
            current[currentLength++] = current[0];
          }
        }
        else if (code == 256)
        {
          codeWidth = 9;
          nextCode = 258;
          currentLength = 0;
          continue;
        }
        else
          break;
        // The first code after a reset adds no entry, since there is no previous string. Once 4096
        // entries exist, the table and the code width stay fixed.
        if (hasPrevious && nextCode < LzwFilter.TableSize)
        {
          prefixes[nextCode] = (ushort) previousCode;
          lengths[nextCode] = (ushort) (lengths[previousCode] + 1);
          suffixes[nextCode] = current[0];
          ++nextCode;
          // The width changes only when nextCode plus earlyChange is a power of two, and dividing
          // by ln 2 makes the log base 2. With earlyChange 1 and nextCode 511, the value 512 gives
          // (int)(9 + 0.5) + 1 = 10 bits. The width is capped at 12.
          codeWidth = (nextCode + earlyChange & nextCode + earlyChange - 1) != 0 ? codeWidth : Math.Min((int) (Math.Log((double) (nextCode + earlyChange)) / 0.6931471805599453 + 0.5) + 1, 12);
        }
        previousCode = code;
        output.Write(current, 0, currentLength);
      }
      return true;
    }
  }
}
