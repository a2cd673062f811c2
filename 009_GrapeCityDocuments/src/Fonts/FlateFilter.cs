/*
 * Decompresses Flate-encoded input of at most length bytes into output. When decode parameters are
 * present, the inflated bytes first pass through PredictorCodec.ApplyPredictor. Any exception is
 * logged as a warning through EldeRaDocument.ParserLog and reported as a false result instead of
 * being thrown.
 */
using System;
using System.IO;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Log;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  internal class FlateFilter : StreamFilter
  {
    public static FlateFilter Instance = new FlateFilter();

    /// <summary>
    /// Returns true with nothing written when length is zero or negative. Returns false only when
    /// LengthLimitedStream.Create gives null.
    /// </summary>
    private bool CopyData(Stream input, Stream output, int length)
    {
      if (length <= 0)
        return true;
      using (LengthLimitedStream limited = LengthLimitedStream.Create(input, length))
      {
        if (limited == null)
          return false;
        BitFlags.Inflate((Stream) limited, output, false);
        return true;
      }
    }

    protected override bool Decode(Stream input, Stream output, int length, IPdfDict parms)
    {
      output.SetLength(0L);
      try
      {
        // A predictor works on the whole inflated buffer, so only this path inflates into an
        // intermediate MemoryStream first. An empty dict counts as no parameters and takes the
        // direct path.
        if (parms != null && parms.Count() > 0)
        {
          using (MemoryStream buffer = new MemoryStream())
          {
            if (!this.CopyData(input, (Stream) buffer, length))
              return false;
            byte[] data = buffer.ToArray();
            byte[] decoded = PredictorCodec.ApplyPredictor(data, parms);
            output.Write(decoded, 0, decoded.Length);
            return true;
          }
        }
        else
          return this.CopyData(input, output, length);
      }
      catch (Exception ex)
      {
        EldeRaDocument.ParserLog?.AddItem(new LogEntryException(LogEntrySeverity.Warning, Strings.bo, ex));
      }
      return false;
    }
  }
}
