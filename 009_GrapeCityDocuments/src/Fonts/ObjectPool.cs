using System.Collections.Generic;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// An entry of the cross-reference data of a loaded file: the object's number and the section
  /// (1 for the newest cross-reference section, higher for older ones, 0 for a rebuilt table).
  /// </summary>
  internal class ObjectSlot
  {
    public PdfObjID Id;
    public int Section;

    /// <summary>The object of the entry; null for a free entry.</summary>
    public virtual IPdfObject GetObject() => null;
  }

  /// <summary>An object number marked free ("f") in the cross-reference data.</summary>
  internal sealed class FreeObjectSlot : ObjectSlot
  {
  }

  /// <summary>
  /// An object in use: where it is (a byte offset, or an object stream and the index in it) and,
  /// once read, its value.
  /// </summary>
  internal class IndirectObjectRef : ObjectSlot
  {
    private readonly ObjectPool pool;
    private bool loading;
    public long Offset = -1;
    public ObjectStream Stream;
    public int StreamIndex = -1;
    public IPdfObject Value;
    /// <summary>The object the value was copied from, whose number the value keeps.</summary>
    public IPdfObject Source;

    public IndirectObjectRef(ObjectPool pool)
    {
      this.pool = pool;
    }

    public override IPdfObject GetObject() => Resolve();

    /// <summary>The value, read from the file on first use (null while it is being read, against loops).</summary>
    public IPdfObject Resolve()
    {
      if (Value == null && !loading)
      {
        loading = true;
        try
        {
          Value = pool.Load(this);
        }
        finally
        {
          loading = false;
        }
      }
      return Value;
    }
  }

  /// <summary>
  /// The objects of a document by number, filled from the cross-reference data of the file and
  /// read on demand.
  /// </summary>
  internal class ObjectPool
  {
    private readonly EldeRaDocument doc;
    private readonly List<ObjectSlot> slots = new List<ObjectSlot>();

    public ObjectPool(EldeRaDocument doc)
    {
      this.doc = doc;
    }

    private PdfStreamReader reader;

    /// <summary>The reader of the loaded file that objects are read with (the document's parser unless set).</summary>
    public PdfStreamReader Reader
    {
      get => reader ?? doc?.incrementalState;
      set => reader = value;
    }

    /// <summary>The highest object number in the pool.</summary>
    public int MaxNumber => slots.Count - 1;

    /// <summary>The entry of an object number (null when there is none).</summary>
    public ObjectSlot GetSlot(int number) => number >= 0 && number < slots.Count ? slots[number] : null;

    public ObjectSlot FindByIndex(int number) => GetSlot(number);

    /// <summary>The entry of an object when its generation matches.</summary>
    public ObjectSlot Find(PdfObjID id)
    {
      var slot = GetSlot(id.ID);
      return slot != null && slot.Id.Gen == id.Gen ? slot : null;
    }

    /// <summary>An entry replaces an older one: one of an older section, or any of a rebuilt table.</summary>
    private bool CanSet(int section, int number)
    {
      var existing = GetSlot(number);
      return existing == null || section == 0 || existing.Section > section;
    }

    private void Put(int number, ObjectSlot slot)
    {
      while (slots.Count <= number)
        slots.Add(null);
      slots[number] = slot;
    }

    /// <summary>Registers an object in use at a byte offset.</summary>
    public void AddInUse(int section, int number, int gen, long offset)
    {
      if (number < 0 || !CanSet(section, number))
        return;
      Put(number, new IndirectObjectRef(this) { Id = new PdfObjID(number, gen), Section = section, Offset = offset });
    }

    /// <summary>Registers a free object number.</summary>
    public void AddFree(int section, int number, int gen, long offset)
    {
      if (number < 0 || !CanSet(section, number))
        return;
      Put(number, new FreeObjectSlot { Id = new PdfObjID(number, gen), Section = section });
    }

    /// <summary>Registers the index-th object of an object stream.</summary>
    public void AddInStream(int section, ObjectStream stream, int index)
    {
      if (stream == null || index < 0 || index >= stream.Entries.Count)
        return;
      int number = stream.Entries[index].Number;
      if (!CanSet(section, number))
        return;
      Put(number, new IndirectObjectRef(this) { Id = new PdfObjID(number, 0), Section = section, Stream = stream, StreamIndex = index });
    }

    /// <summary>Gives a new object the next free number.</summary>
    public IndirectObjectRef AddNew(IPdfObject obj)
    {
      int number = slots.Count == 0 ? 1 : slots.Count;
      var slot = new IndirectObjectRef(this) { Id = new PdfObjID(number, 0), Value = obj };
      Put(number, slot);
      obj.ObjID = slot.Id;
      return slot;
    }

    public void Clear() => slots.Clear();

    /// <summary>
    /// The only cross-reference table of the file starts at object first: when the objects at
    /// its offsets carry other numbers (a table numbered from 1 where it should start at 0), the
    /// entries are moved to the numbers the objects have.
    /// </summary>
    public void RenumberFromOffsets(int first)
    {
      var r = Reader;
      if (r == null || !(GetSlot(first) is IndirectObjectRef slot) || slot.Offset < 0)
        return;
      long saved = r.SavePosition();
      r.MoveTo(slot.Offset);
      int shift = PdfTokenReader.TryParseInt(r.NextToken(), out int actual) ? actual - first : 0;
      r.RestorePosition(saved);
      if (shift == 0 || first + shift < 0)
        return;
      var moved = new List<ObjectSlot>();
      foreach (var s in slots)
      {
        if (s == null)
          continue;
        s.Id = new PdfObjID(s.Id.ID + shift, s.Id.Gen);
        moved.Add(s);
      }
      slots.Clear();
      foreach (var s in moved)
        if (s.Id.ID >= 0)
          Put(s.Id.ID, s);
    }

    /// <summary>
    /// Reads the object of an entry: a dictionary becomes a PdfDictObject, a stream a
    /// StreamBuffer over the file's data, a name a PdfNameObject, any other value a PdfIndirectValue.
    /// </summary>
    internal IPdfObject Load(IndirectObjectRef slot)
    {
      IPdfObject raw;
      if (slot.Stream != null)
        raw = slot.Stream.ReadObject(slot.StreamIndex);
      else
      {
        var reader = Reader;
        if (reader == null || slot.Offset < 0)
          return null;
        long saved = reader.SavePosition();
        reader.MoveTo(slot.Offset);
        raw = reader.ReadAnyObject();
        reader.RestorePosition(saved);
      }
      var value = raw is PdfIndirectObject io ? Convert(io) : raw;
      if (value != null)
      {
        value.WasLoaded = true;
        if (value.Indirect)
          value.ObjID = slot.Id;
      }
      return value;
    }

    private IPdfObject Convert(PdfIndirectObject io)
    {
      if (io.IsStream)
      {
        var buffer = new StreamBuffer(io.Value as PdfDict) { ObjID = io.Id };
        if (Reader is PdfCrossRefParser parser)
          parser.LoadStreamContent(io, buffer, false);
        else
        {
          buffer.SourceFile = io.Reader.m_Stream;
          buffer.FileOffset = io.DataOffset;
          buffer.FileLength = io.DataLength;
        }
        return buffer;
      }
      if (io.Value is PdfDict dict)
        return new PdfDictObject(dict);
      if (io.Value is PdfName name)
        return new PdfNameObject(name);
      if (io.Value == null || io.Value is PdfNull || io.Value is PdfKeyword)
        return io.Value;
      return new PdfIndirectValue(io.Value);
    }
  }
}
