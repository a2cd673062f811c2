using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Reads an FDF file (form data): its objects one after the other, then the trailer's Root;
  /// references point to the objects of the file itself.
  /// </summary>
  internal sealed class FdfReader : PdfStreamReader
  {
    private readonly Dictionary<PdfObjID, IPdfObject> objects = new Dictionary<PdfObjID, IPdfObject>();

    public FdfReader(Stream s) : base(s)
    {
    }

    /// <summary>The catalog of the file (the trailer's Root), once Read succeeded.</summary>
    public IPdfDict Root { get; private set; }

    /// <summary>Reads the file; false when it has no trailer with a Root dictionary.</summary>
    public bool Read()
    {
      MoveTo(0L);
      IPdfObject rootRef = null;
      while (SkipWhiteSpaceAndComments() >= 0)
      {
        long start = SavePosition();
        if (TryMatchKeyword(Trailer))
        {
          if (ReadDirectObject() is IPdfDict trailer)
            trailer.Dict.TryGetValue(PdfName.Std.Root, out rootRef);
          break;
        }
        var obj = ReadAnyObject();
        if (obj is PdfIndirectObject io)
          objects[io.Id] = io.Value is PdfDict d ? new PdfDictObject(d) { ObjID = io.Id } : io.Value;
        else if (SavePosition() == start)
          ReadToken();
      }
      Root = rootRef.Resolve() as IPdfDict;
      return Root != null;
    }

    private static readonly byte[] Trailer = System.Text.Encoding.ASCII.GetBytes("trailer");

    protected override IPdfObject CreateReference(PdfObjID id) => new LocalRef(this, id);

    /// <summary>A reference to an object of the FDF file.</summary>
    private sealed class LocalRef : PdfObjectBase, IPdfRef
    {
      private readonly FdfReader reader;
      private readonly PdfObjID id;

      public LocalRef(FdfReader reader, PdfObjID id)
      {
        this.reader = reader;
        this.id = id;
      }

      public IPdfObject Ref => reader.objects.TryGetValue(id, out var obj) ? obj : null;

      public override PdfObjID ObjID
      {
        get => id;
        set { }
      }

      public override void Write(Pdf.Writer.PdfStreamWriterBase w)
      {
        var target = Ref;
        if (target == null)
          w.WriteNull();
        else
          w.Write(target);
      }
    }
  }
}
