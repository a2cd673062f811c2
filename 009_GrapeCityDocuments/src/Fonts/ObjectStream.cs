using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>One object of an object stream: its number and where its value starts in the decoded data.</summary>
  internal struct ObjectStreamEntry
  {
    /// <summary>The object number.</summary>
    public int Number;
    /// <summary>The offset of the value in the decoded data (First already added).</summary>
    public long Offset;
  }

  /// <summary>
  /// Reads the objects held in the decoded data of an object stream; references in them point
  /// to the document of the file reader.
  /// </summary>
  internal class ObjectStreamReader : PdfTokenReader
  {
    private readonly PdfTokenReader parser;

    public ObjectStreamReader(PdfTokenReader parser, Stream s) : base(s)
    {
      this.parser = parser;
    }

    public override EldeRaDocument Document => parser?.Document;
  }

  /// <summary>
  /// An object stream (/Type /ObjStm) of a loaded file: the table of the objects it holds and
  /// the reader of its decoded data.
  /// </summary>
  internal class ObjectStream
  {
    public readonly PdfIndirectObject Object;
    public readonly List<ObjectStreamEntry> Entries;
    private readonly ObjectStreamReader reader;

    public ObjectStream(PdfIndirectObject obj, List<ObjectStreamEntry> entries, ObjectStreamReader reader)
    {
      Object = obj;
      Entries = entries;
      this.reader = reader;
    }

    /// <summary>The index-th object, as an indirect object of its number (generation 0).</summary>
    public PdfIndirectObject ReadObject(int index)
    {
      var entry = Entries[index];
      reader.MoveTo(entry.Offset);
      var value = reader.ReadDirectObject();
      return new PdfIndirectObject(reader, new PdfObjID(entry.Number, 0), value);
    }
  }
}
