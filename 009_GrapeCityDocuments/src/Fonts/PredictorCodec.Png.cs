using System;

namespace GrapeCity.Documents.Fonts
{
  internal static partial class PredictorCodec
  {
    /// <summary>
    /// Undoes the PNG predictors (Predictor 10 to 15): each row starts with its filter type
    /// (0 none, 1 Sub, 2 Up, 3 Average, 4 Paeth), which is taken per row whatever Predictor says.
    /// A short last row is decoded as far as it goes; an unknown filter type leaves the row as it is.
    /// </summary>
    internal static unsafe byte[] DecodePng(byte[] data, int columns, int colors, int bitsPerComponent)
    {
      int rowLength = (columns * colors * bitsPerComponent + 7) / 8;
      if (rowLength <= 0)
        return data;
      int inputRow = rowLength + 1;
      int rows = (data.Length + inputRow - 1) / inputRow;
      byte[] result = new byte[rows * rowLength];
      int written = 0;
      fixed (byte* output = result)
      {
        byte* previous = null;
        for (int r = 0; r < rows; ++r)
        {
          int start = r * inputRow;
          int length = Math.Min(rowLength, data.Length - start - 1);
          if (length <= 0)
            break;
          byte* row = output + written;
          Buffer.BlockCopy(data, start + 1, result, written, length);
          switch (data[start])
          {
            case 1:
              PredictorCodec.ApplySub(row, length, colors, bitsPerComponent);
              break;
            case 2:
              PredictorCodec.ApplyUp(row, previous, length);
              break;
            case 3:
              PredictorCodec.ApplyAverage(row, previous, length, colors, bitsPerComponent);
              break;
            case 4:
              PredictorCodec.ApplyPaeth(row, previous, length, colors, bitsPerComponent);
              break;
          }
          written += length;
          previous = row;
        }
      }
      if (written != result.Length)
        Array.Resize(ref result, written);
      return result;
    }
  }
}
