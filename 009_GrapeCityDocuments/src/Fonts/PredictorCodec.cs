/*
 * Undoes the TIFF and PNG row predictors named in a filter's decode parameters, and can also
 * encode rows with the PNG Up predictor. ApplyPredictor reads Predictor, Colors, BitsPerComponent
 * and Columns, defaulting them to 1, 1, 8 and 1, and picks the decoder. The row helpers work in
 * place and add each byte's prediction back modulo 256.
 */
using System;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  internal static partial class PredictorCodec
  {
    /// <summary>
    /// Each complete row is written as tag byte 2 followed by its byte differences from the source
    /// row above; the first row is copied unchanged. A trailing partial row is dropped, so length
    /// 10 with rowSize 4 yields two rows of 5 bytes.
    /// </summary>
    internal static unsafe byte[] EncodePngUpRows(byte[] data, int length, int rowSize)
    {
      byte[] result = new byte[length / rowSize * (rowSize + 1)];
      fixed (byte* source = data)
      {
        fixed (byte* target = result)
        {
          byte* end = source + length;
          byte* current = source;
          byte* output = target;
          *output = (byte) 2;
          ++output;
          Buffer.MemoryCopy((void*) current, (void*) output, (long) rowSize, (long) rowSize);
          current += rowSize;
          output += rowSize;
          byte* previous = source;
          while (current + rowSize <= end)
          {
            *output = (byte) 2;
            ++output;
            for (int i = 0; i < rowSize; ++i)
            {
              *output = (byte) (*current - *previous);
              ++output;
              ++current;
              ++previous;
            }
          }
        }
      }
      return result;
    }

    internal static byte[] ApplyPredictor(byte[] data, IPdfDict parms)
    {
      int predictor;
      if (!parms.TryGetInt(PdfName.Std.Predictor, out predictor))
        predictor = 1;
      int colors;
      if (!parms.TryGetInt(PdfName.Std.Colors, out colors))
        colors = 1;
      int bitsPerComponent;
      if (!parms.TryGetInt(PdfName.Std.BitsPerComponent, out bitsPerComponent))
        bitsPerComponent = 8;
      int columns;
      if (!parms.TryGetInt(PdfName.Std.Columns, out columns))
        columns = 1;
      // Predictor 1 and unrecognised values return the input array itself, not a copy.
      switch (predictor)
      {
        case 1:
          return data;
        case 2:
          return PredictorCodec.ApplyTiffPredictor(data, colors, columns);
        case 10:
        case 11:
        case 12:
        case 13:
        case 14:
        case 15:
          return PredictorCodec.DecodePng(data, columns, colors, bitsPerComponent);
        default:
          return data;
      }
    }

    /// <summary>
    /// Treats every byte as one component and ignores BitsPerComponent. In each full row, every
    /// byte from the second pixel on gains the byte one pixel to its left. With colors 3, bytes 3,
    /// 4 and 5 of a row gain bytes 0, 1 and 2.
    /// </summary>
    private static byte[] ApplyTiffPredictor(byte[] data, int colors, int columns)
    {
      int rows = data.Length / (columns * colors);
      for (int row = 0; row < rows; ++row)
      {
        int position = colors * (row * columns + 1);
        for (int i = colors; i < columns * colors; ++i)
        {
          data[position] = (byte) (data[position] + data[position - colors]);
          ++position;
        }
      }
      return data;
    }

    /// <summary>
    /// bytesPerPixel rounds partial bytes up, so 1-bit gray steps one byte and 3 colors of 8 bits
    /// step three. Bytes of the first pixel have no left neighbour and stay unchanged.
    /// </summary>
    private static unsafe void ApplySub(byte* row, int length, int colors, int bitsPerComponent)
    {
      int bytesPerPixel = (colors * bitsPerComponent + 7) / 8;
      for (int i = 0; i < length; ++i)
      {
        int left = i - bytesPerPixel;
        if (left >= 0)
          row[i] = (byte) (row[i] + row[left]);
      }
    }

    /// <summary>
    /// A null previous marks the first row, whose upper neighbours count as zero, so nothing
    /// changes.
    /// </summary>
    private static unsafe void ApplyUp(byte* row, byte* previous, int length)
    {
      if (previous == null)
        return;
      for (int i = 0; i < length; ++i)
        row[i] = (byte) (row[i] + previous[i]);
    }

    /// <summary>
    /// A missing left or upper byte counts as zero and the mean is floored, so left 7 and up 4 add
    /// 5.
    /// </summary>
    private static unsafe void ApplyAverage(byte* row, byte* previous, int length, int colors, int bitsPerComponent)
    {
      int bytesPerPixel = (colors * bitsPerComponent + 7) / 8;
      for (int i = 0; i < length; ++i)
      {
        int left = 0;
        int up = 0;
        int leftIndex = i - bytesPerPixel;
        if (leftIndex >= 0)
          left = row[leftIndex] & 255;
        if (previous != null)
          up = previous[i] & 255;
        row[i] = (byte) (row[i] + (byte) ((left + up) / 2));
      }
    }

    /// <summary>
    /// Adds whichever of left, up and upper-left lies closest to left + up - upperLeft, preferring
    /// left and then up on ties. For example, left 10, up 20 and upperLeft 15 give an estimate of
    /// 15 and choose upperLeft. In the first pixel only up can be nonzero, hence the separate loop.
    /// </summary>
    private static unsafe void ApplyPaeth(byte* row, byte* previous, int length, int colors, int bitsPerComponent)
    {
      int bytesPerPixel = (colors * bitsPerComponent + 7) / 8;
      if (previous != null)
      {
        for (int i = 0; i < bytesPerPixel; ++i)
          row[i] = (byte) (row[i] + previous[i]);
      }
      for (int i = bytesPerPixel; i < length; ++i)
      {
        int left = row[i - bytesPerPixel] & 255;
        int up;
        int upperLeft;
        if (previous == null)
        {
          up = 0;
          upperLeft = 0;
        }
        else
        {
          up = previous[i] & 255;
          upperLeft = previous[i - bytesPerPixel] & 255;
        }
        int estimate = left + up - upperLeft;
        int leftDistance = Math.Abs(estimate - left);
        int upDistance = Math.Abs(estimate - up);
        int upperLeftDistance = Math.Abs(estimate - upperLeft);
        int predicted;
        if (leftDistance <= upDistance && leftDistance <= upperLeftDistance)
          predicted = left;
        else
          predicted = upDistance <= upperLeftDistance ? up : upperLeft;
        row[i] = (byte) (row[i] + (byte) predicted);
      }
    }
  }
}
