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
    protected long Position => m_Stream.Position;

    /// <summary>The file read.</summary>
    public Stream SourceStream => m_Stream;

    /// <summary>
    /// The position of the file, saved and put back around reads when the file is also written
    /// (an incremental update saved into the stream the document was loaded from).
    /// </summary>
    public long StreamPosition
    {
      get => m_Stream.Position;
      set => m_Stream.Position = value;
    }

    /// <summary>
    /// Reads the object where the reader stands: an indirect object gives a PdfIndirectObject
    /// (for a stream, with the position of its data; the reader then stands after "endobj"),
    /// anything else the direct object.
    /// </summary>
    public IPdfObject ReadAnyObject()
    {
      SkipWhiteSpaceAndComments();
      long start = m_Stream.Position - 1;
      if (m_Current >= '0' && m_Current <= '9')
      {
        string first = ReadToken();
        SkipWhiteSpaceAndComments();
        if (m_Current >= '0' && m_Current <= '9' && TryParseInt(first, out int number))
        {
          string second = ReadToken();
          SkipWhiteSpaceAndComments();
          if (TryParseInt(second, out int gen) && TryMatchKeyword(CMapOperators.Obj) && EndsToken(m_Current))
            return ReadIndirectBody(new PdfObjID(number, gen));
        }
        MoveTo(start);
      }
      return ReadDirectObject();
    }

    private PdfIndirectObject ReadIndirectBody(PdfObjID id)
    {
      var saved = m_ObjectId;
      m_ObjectId = id;
      try
      {
        var value = ReadDirectObject();
        var result = new PdfIndirectObject(this, id, value);
        SkipWhiteSpaceAndComments();
        if (TryMatchKeyword(CMapOperators.StreamKeyword))
        {
          // The data starts after the end of line that follows the keyword (CR LF or LF; a lone
          // CR is taken too).
          if (m_Current == 13)
            m_Current = m_Stream.ReadByte();
          long dataStart = m_Current == 10 ? m_Stream.Position : m_Stream.Position - 1;
          result.DataOffset = dataStart;
          SkipStreamData(result);
        }
        SkipWhiteSpaceAndComments();
        TryMatchKeyword(CMapOperators.EndObj);
        return result;
      }
      finally
      {
        m_ObjectId = saved;
      }
    }

    /// <summary>Moves past the data of a stream: by its direct Length when "endstream" stands there, else to the next "endstream".</summary>
    private void SkipStreamData(PdfIndirectObject obj)
    {
      if (obj.Dict.TryGetValue(PdfName.Std.Length, out var lengthObj) && lengthObj is IPdfNumber n && n.Number >= 0 && obj.DataOffset + (long) n.Number <= m_Stream.Length)
      {
        MoveTo(obj.DataOffset + (long) n.Number);
        SkipWhiteSpaceAndComments();
        if (TryMatchKeyword(CMapOperators.EndStream))
        {
          obj.DataLength = (long) n.Number;
          return;
        }
      }
      m_Stream.Seek(obj.DataOffset, SeekOrigin.Begin);
      long found = BitFlags.FindFirst(m_Stream, out int index, new[] { CMapOperators.EndStream });
      if (found < 0)
      {
        m_Stream.Seek(0, SeekOrigin.End);
        m_Current = -1;
        return;
      }
      // The end of line before "endstream" is no part of the data.
      long end = found;
      m_Stream.Seek(end - 1, SeekOrigin.Begin);
      if (end > obj.DataOffset && m_Stream.ReadByte() == 10)
        end--;
      m_Stream.Seek(end - 1, SeekOrigin.Begin);
      if (end > obj.DataOffset && m_Stream.ReadByte() == 13)
        end--;
      obj.DataLength = end - obj.DataOffset;
      MoveTo(found + CMapOperators.EndStream.Length);
    }
  }
}
