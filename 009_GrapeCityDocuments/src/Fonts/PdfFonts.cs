/*
 * Maps PDF font encoding objects to lookup tables between character codes and text.
 * GlyphEncodingTable holds 256-slot glyph-name and text arrays plus a name-to-code dictionary,
 * filled through Add. The single-byte encoding wrappers return shared static tables, and the
 * generic object wrapper returns none. CMapEncoding.Create picks a wrapper subclass from the
 * runtime type of the font's encoding object, and every lookup goes through GetCMapTable,
 * answering false with zeroed outputs when there is no table. Name-based CMaps look up their table
 * in the constructor, while DictCMap parses its stream on first request and caches the result,
 * including a failed load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text.CMap;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Fonts
{
  internal partial class GlyphEncodingTable
  {

    /// <summary>
    /// Every slot starts as ".notdef" in the constructor until Add assigns a real glyph name.
    /// </summary>
    public readonly string[] GlyphNames = new string[256];
    /// <summary>
    /// Add overwrites by name, so if one name is added for two codes, the later code wins.
    /// </summary>
    public readonly Dictionary<string, byte> CodeByName = new Dictionary<string, byte>();
    /// <summary>
    /// A null slot means the code has no text, and TryGetText then returns false.
    /// </summary>
    public readonly string[] TextByCode = new string[256];

    public GlyphEncodingTable()
    {
      for (int i = 0; i < 256; i++)
      {
        GlyphNames[i] = ".notdef";
        TextByCode[i] = null;
      }

      // Tab, LF and CR get text even though their glyph names stay ".notdef", so these control
      // codes convert both ways unless Add later overwrites them.
      TextByCode[9] = new string('\t', 1);
      TextByCode[10] = new string('\n', 1);
      TextByCode[13] = new string('\r', 1);
    }

    /// <summary>
    /// Text comes from GlyphCharMap, so a name missing from it clears the slot's text; for example,
    /// Add(9, "x") with "x" unmapped removes the preset tab.
    /// </summary>
    public void Add(byte code, string name)
    {
      GlyphNames[code] = name;
      CodeByName[name] = code;
      char c;
      if ( GlyphCharMap.TryGetValue( name, out c ))
        TextByCode[code] = new string(c, 1);
      else
        TextByCode[code] = null;
    }

    /// <summary>
    /// くーどとゆにこーどを変換する。
    /// </summary>
    /// <param name="code">くーど</param>
    /// <param name="unicode">変換された文字列。見つからなければnull。</param>
    public bool TryGetText(uint code, out string unicode)
    {
      // The code indexes the array directly, so it must be below 256; a larger value throws
      // IndexOutOfRangeException instead of returning false.
      unicode = TextByCode[code];
      return unicode != null;
    }

    public bool TryGetCode(string unicode, out uint code, out int nusedChars)
    {
      // A linear scan returns the lowest matching code; if "A" sits at both 65 and 200, the result
      // is 65. Every stored text is one character long, so longer input never matches and
      // nusedChars is 1 on success.
      for (int i = 0; i < 256; i++)
      {
        if (TextByCode[i] == unicode)
        {
          code = (uint)i;
          nusedChars = 1;
          return true;
        }
      }

      code = 0;
      nusedChars = 0;
      return false;
    }
  }

  internal abstract class EncodingBase2 : EncodingBase
  {
    public override GlyphEncodingTable GetEncodingTable()
    {
      // Each EncodingBase2 instance shares one static table, whatever PdfObject it wraps.
      return GlyphEncodingTable.Quaternary;
    }

    protected EncodingBase2()
    {
    }

    /// <summary>
    /// このクラスのインスタンスに対して参照取得をした場合は<see cref="PdfName.Std.MacRomanEncoding"/>を返す。
    /// </summary>
    internal class MacRomanName : EncodingBase2, IPdfName, IPdfObject
    {
      /// <summary>
      /// The private constructor leaves Instance as the only object of this type.
      /// </summary>
      private MacRomanName()
      {
      }

      /// <summary>
      /// Returning the singleton is enough because it holds only the standard name and no document
      /// state.
      /// </summary>
      internal override IPdfObject CloneForMerge(MergeDocumentsData mergeData)
      {
        return this;
      }

      public override IPdfObject PdfObject
      {
        get { return PdfName.Std.MacRomanEncoding; }
        // Assignments are ignored, so the wrapper always reports the standard name.
        internal set { }
      }

      PdfName IPdfName.Name { get { return PdfName.Std.MacRomanEncoding; } }

      public static readonly MacRomanName Instance = new MacRomanName();
    }

    internal class EncodingObjectWrapper : EncodingBase2
    {
      private IPdfObject _obj;
      public EncodingObjectWrapper(IPdfObject replica)
      {
        _obj = replica;
      }

      private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
      {
        // The new wrapper holds no object, and its PdfObject getter returns null until the
        // internal setter assigns one.
        return new EncodingObjectWrapper(null);
      }

      public override IPdfObject PdfObject
      {
        get { return _obj; }
        internal set { _obj = value; }
      }
    }
  }

  internal class ObjectWrapper : EncodingBase
  {
    private IPdfObject _obj;
    internal ObjectWrapper(IPdfObject replica)
    {
      _obj = replica;
    }

    private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
    {
      return new ObjectWrapper(null);
    }

    public override IPdfObject PdfObject
    {
      get { return _obj; }
      internal set { _obj = value; }
    }

    public override GlyphEncodingTable GetEncodingTable()
    {
      // Arbitrary encoding objects get no single-byte table, so callers must handle null.
      return null;
    }
  }

  internal abstract class WinAnsiBase : EncodingBase
  {
    public override GlyphEncodingTable GetEncodingTable()
    {
      // All WinAnsiBase instances share one static table, whatever object they wrap.
      return GlyphEncodingTable.Primary;
    }

    protected WinAnsiBase()
    {
    }

    /// <summary>
    /// このクラスのインスタンスに対して参照取得をした場合は<see cref="PdfName.Std.WinAnsiEncoding"/>を返す。
    /// </summary>
    internal class WinAnsiName : WinAnsiBase, IPdfName, IPdfObject
    {
      private WinAnsiName()
      {
      }

      internal override IPdfObject CloneForMerge(MergeDocumentsData mergeData)
      {
        return this;
      }

      public override IPdfObject PdfObject
      {
        get { return PdfName.Std.WinAnsiEncoding; }
        internal set { }
      }

      PdfName IPdfName.Name { get { return PdfName.Std.WinAnsiEncoding; } }

      public static readonly WinAnsiName Instance = new WinAnsiName();
    }

    internal class WinAnsiObject : WinAnsiBase
    {
      private IPdfObject _obj;
      public WinAnsiObject(IPdfObject replica)
      {
        _obj = replica;
      }

      private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
      {
        // Like the other object wrappers, the merge copy starts with a null object.
        return new WinAnsiObject(null);
      }

      public override IPdfObject PdfObject
      {
        get { return _obj; }
        internal set { _obj = value; }
      }
    }
  }

  /// <summary>
  /// CMapオブジェクトのラッパーを表す抽象クラス。
  /// </summary>
  internal abstract partial class CMapEncoding : PdfWrapperBase
  {
    /// <summary>
    /// These shared instances look up their tables once, when the static fields are initialized.
    /// </summary>
    public static readonly CMapEncoding IdentityH = new NameCMap(PdfName.Std.IdentityH);
    public static readonly CMapEncoding IdentityV = new NameCMap(PdfName.Std.IdentityV);
    /// <summary>
    /// The name wrappers set this in their constructors; DictCMap fills it lazily or from its table
    /// constructor.
    /// </summary>
    private protected CMapTable cmapTable;

    public abstract CMapTable GetCMapTable();

    /// <summary>
    /// PdfName is tested before PdfNameObject and IPdfDict, so a plain name never becomes a
    /// dictionary wrapper; anything else gets ObjectCMap, which has no table.
    /// </summary>
    internal static CMapEncoding Create(EldeRaDocument doc, IPdfObject obj)
    {
      {
        var name = obj as PdfName;
        if (name != null)
          return new NameCMap(name);
      }

      {
        var name = obj as PdfNameObject;
        if (name != null)
          return new NameObjectCMap(name);
      }

      {
        var name = obj as IPdfDict;
        if (name != null)
          return new DictCMap(name);
      }

      //とても珍しい場合
      return new ObjectCMap(obj);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryReadCode(PdfString pdfString, ref int startOffset, out uint unicode)
    {
      // Going through GetCMapTable lets DictCMap load its stream on the first read.
      CMapTable ctable = GetCMapTable();
      if (ctable != null)
        return ctable.CodeToUnicode(pdfString, ref startOffset, out unicode);
      // startOffset is passed by ref, so on failure the caller's position is reset to 0 rather
      // than left where it was.
      startOffset = 0;
      unicode = 0;
      return false;
    }

    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public bool TryGetCode( string unicode, out uint code, out int nusedChars )
    {
      CMapTable ctable = GetCMapTable();
      if ( ctable != null )
        return ctable.UnicodeToCode( unicode, out code, out nusedChars );
      code = 0;
      nusedChars = 0;
      return false;
    }


    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public bool TryGetText( uint cid, out string unicode )
    {
      CMapTable ctable = GetCMapTable();
      if ( ctable != null )
        return ctable.CodeToUnicode( cid, out unicode );
      unicode = null;
      return false;
    }

    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public bool TryGetCid( uint code0, out uint cid )
    {
      CMapTable ctable = GetCMapTable();
      if ( ctable != null )
        return ctable.CodeToCID( code0, out cid );
      cid = 0;
      return false;
    }

    /// <summary>
    /// With no table, the encoding counts as horizontal.
    /// </summary>
    public bool IsVertical
    {
      get
      {
        CMapTable table = GetCMapTable();
        return table != null && table.Vertical;
      }
    }

    protected CMapEncoding()
    {
    }

    /// <summary>
    /// <see cref="PdfName"/>によって指定された名前に対応するCMap。
    /// </summary>
    internal class NameCMap : CMapEncoding, IPdfName, IPdfObject
    {
      private PdfName _name;

      public NameCMap(PdfName name)
      {
        _name = name;
        cmapTable = CMapTable.Get(name); //キャッシュ化
      }

      private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
      {
        // Merging uses CloneForMerge, which returns this same wrapper, so merged documents share
        // it.
        return null;
      }

      internal override IPdfObject CloneForMerge(MergeDocumentsData mergeData)
      {
        return this;
      }

      public override IPdfObject PdfObject
      {
        get { return _name; }
        // The cast throws InvalidCastException for a non-PdfName, and cmapTable is not looked up
        // again, so it keeps the table found for the constructor's name.
        internal set { _name = (PdfName)value; }
      }

      public override CMapTable GetCMapTable()
      {
        return cmapTable;
      }

      PdfName IPdfName.Name { get { return _name; } }
    }

    /// <summary>
    /// <see cref="PdfNameObject"/>によって指定された名前に対応するCMap。
    /// </summary>
    internal class NameObjectCMap : CMapEncoding, IPdfName, IPdfObject
    {
      private PdfNameObject _sname;

      public NameObjectCMap(PdfNameObject name)
      {
        _sname = name;
        // The table is resolved from the wrapped object's PdfName, the same way NameCMap does it.
        cmapTable = CMapTable.Get(name.Name); //キャッシュ化
      }

      private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
      {
        // The clone starts with this name object and looks up the same table. The PdfObject setter
        // then replaces the name object.
        return new NameObjectCMap(_sname);
      }

      public override IPdfObject PdfObject
      {
        get { return _sname; }
        internal set { _sname = (PdfNameObject)value; }
      }

      public override CMapTable GetCMapTable()
      {
        return cmapTable;
      }

      PdfName IPdfName.Name { get { return _sname.Name; } }
    }

    /// <summary>
    /// PdfStrem（CMapオブジェクトで、名前でない）を包んだクラス。
    /// </summary>
    internal class DictCMap : CMapEncoding, IPdfDict, IPdfObject
    {
      private IPdfDict _stream;

      public DictCMap(IPdfDict stream)
      {
        _stream = stream;
      }

      /// <summary>
      /// Builds a CMap stream for an in-memory table and writes Type, CIDSystemInfo and CMapName
      /// into it. Setting CMapLoaded means GetCMapTable returns this table without parsing the
      /// stream.
      /// </summary>
      public DictCMap(CMapTable table)
      {
        _stream = new FontDataSource(new CMapStream(table));
        IPdfDictExt.SetSilent(_stream, PdfName.Std.Type, PdfName.Std.CMap);
        IPdfDictExt.SetSilent(_stream, PdfName.Std.CIDSystemInfo, table.CIDSystemInfo);
        IPdfDictExt.SetSilent(_stream, PdfName.Std.CMapName, table.CMapName);
        cmapTable = table;
        CMapLoaded = true;
      }

      private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
      {
        // The cast chooses the IPdfDict constructor, because a bare null would also fit the
        // CMapTable overload.
        return new DictCMap((IPdfDict)null);
      }

      public override IPdfObject PdfObject
      {
        get { return _stream; }
        internal set { _stream = (IPdfDict)value; }
      }

      public override CMapTable GetCMapTable()
      {
        if (!CMapLoaded)
        {
          // The flag is set before loading, so a failed or missing load is cached and later calls
          // return null without retrying.
          CMapLoaded = true;

          // A dictionary that is not a stream has no CMap data, so it yields no table.
          var stream = _stream as PdfStreamObjectBase;
          if (stream != null)
          {
            try
            {
              // Any exception while opening or parsing is caught below, and the table becomes
              // null.
              using (Stream s = stream.GetStream())
                cmapTable = CMapTable.Load(s);
            }
            catch
            {
              cmapTable = null;
            }
          }
          else
          {
            cmapTable = null;
          }
        }
        return cmapTable;
      }

      IDictionary<PdfName, IPdfObject> IPdfDict.Dict
      {
        // These members forward to the wrapped dictionary, so they throw NullReferenceException
        // while _stream is null.
        get { return _stream.Dict; }
      }

      bool IPdfDict.Changed
      {
        get { return _stream.Changed; }
        set { _stream.Changed = value; }
      }

      private class CMapStream : StreamSource
      {
        public readonly CMapTable Table;

        public CMapStream(CMapTable table)
        {
          Table = table;
        }

        public Stream OpenStream()
        {
          // Each call serializes the table into a new memory stream and rewinds it, so every
          // reader starts at the first byte.
          MemoryStream stream = new MemoryStream();
          Table.Save(stream);
          stream.Seek(0, SeekOrigin.Begin);
          return stream;
        }
      }
    }

    /// <summary>
    /// 名前・辞書以外のオブジェクトのラッパ。CMapは取得できない。
    /// </summary>
    internal class ObjectCMap : CMapEncoding
    {
      private IPdfObject _replica;
      public ObjectCMap(IPdfObject replica)
      {
        _replica = replica;
      }

      private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
      {
        return new ObjectCMap(null);
      }

      public override IPdfObject PdfObject
      {
        get { return _replica; }
        internal set { _replica = value; }
      }

      public override CMapTable GetCMapTable()
      {
        // Every lookup through this wrapper returns false, and IsVertical is false.
        return null;
      }
    }
  }
}
