/*
 * Expands run-length encoded data, counting every header, literal and repeated-value byte against
 * length. A header of 128 or the end of input ends decoding with success.
 */
using System;
using System.IO;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  internal class RunLengthFilter : StreamFilter
  {
    public static RunLengthFilter Instance = new RunLengthFilter();

    protected override bool Decode(Stream input, Stream output, int length, IPdfDict parms)
    {
      output.SetLength(0L);
      byte[] buffer = new byte[128];
      int consumed = 0;
      while (consumed < length)
      {
        int header = input.ReadByte();
        ++consumed;
        switch (header)
        {
          case -1:
          case 128:
            return true;
          default:
            // Headers 0 to 127 copy header + 1 literal bytes, cut short at length. Higher headers
            // repeat the next byte 257 - header times, so 253 gives four copies. Both cases fit
            // the 128-byte buffer.
            if (header <= 127)
            {
              int read = input.Read(buffer, 0, Math.Min(header + 1, length - consumed));
              consumed += read;
              output.Write(buffer, 0, read);
              continue;
            }
            int value = input.ReadByte();
            ++consumed;
            if (value == -1)
              return true;
            int count = 257 - header;
            for (int i = 0; i < count; ++i)
              buffer[i] = (byte) value;
            output.Write(buffer, 0, count);
            continue;
        }
      }
      return true;
    }
  }
}
