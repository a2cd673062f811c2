using System;
using System.IO;
using System.IO.Compression;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>What gives the data of a stream made when it is written (a CMap, a font file).</summary>
  internal interface StreamSource
  {
    Stream OpenStream();
  }

  /// <summary>
  /// A stream object over data made in memory (a font file, a CMap): written compressed with
  /// Flate, read back decoded.
  /// </summary>
  internal sealed class FontDataSource : PdfStreamObjectBase
  {
    private readonly StreamSource source;
    private readonly byte[] data;

    public FontDataSource(StreamSource source) : base(new PdfDict())
    {
      this.source = source;
      Dict[PdfName.Std.Filter] = PdfName.Std.FlateDecode;
    }

    public FontDataSource(byte[] data) : base(new PdfDict())
    {
      this.data = data ?? Array.Empty<byte>();
      Dict[PdfName.Std.Filter] = PdfName.Std.FlateDecode;
    }

    public FontDataSource(Stream stream) : this(ReadAll(stream))
    {
    }

    private static byte[] ReadAll(Stream stream)
    {
      using (var ms = new MemoryStream())
      {
        if (stream != null)
        {
          if (stream.CanSeek)
            stream.Seek(0, SeekOrigin.Begin);
          stream.CopyTo(ms);
        }
        return ms.ToArray();
      }
    }

    /// <summary>The data compressed as the dictionary's Filter says.</summary>
    public override Stream GetRawStream()
    {
      var compressed = new MemoryStream();
      using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
      {
        if (source != null)
        {
          using (var s = source.OpenStream())
            s?.CopyTo(z);
        }
        else
          z.Write(data, 0, data.Length);
      }
      compressed.Position = 0;
      return compressed;
    }
  }
}
