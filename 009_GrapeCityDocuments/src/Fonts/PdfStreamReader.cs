using System.IO;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Reads the objects of a PDF file: direct objects, and indirect objects ("N G obj ... endobj")
  /// with the position of their stream data.
  /// </summary>
  internal class PdfStreamReader : PdfTokenReader
  {
    public PdfStreamReader(Stream s) : base(s)
    {
    }

    /// <summary>The position of the stream (one after the byte under the reader).</summary>
    protected new long a => aa.Position;

    /// <summary>The file read.</summary>
    public Stream SourceStream => aa;

    /// <summary>
    /// The position of the file, saved and put back around reads when the file is also written
    /// (an incremental update saved into the stream the document was loaded from).
    /// </summary>
    public long StreamPosition
    {
      get => aa.Position;
      set => aa.Position = value;
    }

    /// <summary>
    /// Reads the object where the reader stands: an indirect object gives a PdfIndirectObject
    /// (for a stream, with the position of its data; the reader then stands after "endobj"),
    /// anything else the direct object.
    /// </summary>
    public IPdfObject c()
    {
      k();
      long start = aa.Position - 1;
      if (ab >= '0' && ab <= '9')
      {
        string first = p();
        k();
        if (ab >= '0' && ab <= '9' && y(first, out int number))
        {
          string second = p();
          k();
          if (y(second, out int gen) && o(CMapOperators.Obj) && c(ab))
            return ReadIndirectBody(new PdfObjID(number, gen));
        }
        v(start);
      }
      return hg();
    }

    private PdfIndirectObject ReadIndirectBody(PdfObjID id)
    {
      var saved = bgx;
      bgx = id;
      try
      {
        var value = hg();
        var result = new PdfIndirectObject(this, id, value);
        k();
        if (o(CMapOperators.StreamKeyword))
        {
          // The data starts after the end of line that follows the keyword (CR LF or LF; a lone
          // CR is taken too).
          if (ab == 13)
            ab = aa.ReadByte();
          long dataStart = ab == 10 ? aa.Position : aa.Position - 1;
          result.g = dataStart;
          SkipStreamData(result);
        }
        k();
        o(CMapOperators.EndObj);
        return result;
      }
      finally
      {
        bgx = saved;
      }
    }

    /// <summary>Moves past the data of a stream: by its direct Length when "endstream" stands there, else to the next "endstream".</summary>
    private void SkipStreamData(PdfIndirectObject obj)
    {
      if (obj.Dict.TryGetValue(PdfName.Std.Length, out var lengthObj) && lengthObj is IPdfNumber n && n.Number >= 0 && obj.g + (long) n.Number <= aa.Length)
      {
        v(obj.g + (long) n.Number);
        k();
        if (o(CMapOperators.EndStream))
        {
          obj.DataLength = (long) n.Number;
          return;
        }
      }
      aa.Seek(obj.g, SeekOrigin.Begin);
      long found = BitFlags.al(aa, out int index, new[] { CMapOperators.EndStream });
      if (found < 0)
      {
        aa.Seek(0, SeekOrigin.End);
        ab = -1;
        return;
      }
      // The end of line before "endstream" is no part of the data.
      long end = found;
      aa.Seek(end - 1, SeekOrigin.Begin);
      if (end > obj.g && aa.ReadByte() == 10)
        end--;
      aa.Seek(end - 1, SeekOrigin.Begin);
      if (end > obj.g && aa.ReadByte() == 13)
        end--;
      obj.DataLength = end - obj.g;
      v(found + CMapOperators.EndStream.Length);
    }
  }
}
