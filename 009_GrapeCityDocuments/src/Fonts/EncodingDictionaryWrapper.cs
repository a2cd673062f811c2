/*
 * Wraps an Encoding dictionary and resolves it into a 256-entry glyph table: the base encoding's
 * table is copied first and then overridden by the Differences array. The table is built once and
 * cached. SetTable installs a table directly, and SetDifference updates that table and the
 * Differences array together so that the written PDF and the cached table agree.
 */
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using System.Collections.Generic;

namespace GrapeCity.Documents.Fonts
{
  internal class EncodingDictionaryWrapper : EncodingBase, IPdfDict, IPdfObject
  {
    private IPdfDict dict;
    private GlyphEncodingTable table;

    internal EncodingDictionaryWrapper(IPdfDict dict) => this.dict = dict;

    internal EncodingDictionaryWrapper()
      : this((IPdfDict) new PdfDict())
    {
    }

    private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => (PdfWrapperBase) new EncodingDictionaryWrapper((IPdfDict) null);

    /// <summary>
    /// Needs a table first, from SetTable or GetEncodingTable. Each call appends a new code/name
    /// pair, so setting codes 65 and 66 writes [65 /A 66 /B] rather than a single run.
    /// </summary>
    internal void SetDifference(byte code, string glyphName)
    {
      this.table.Add(code, glyphName);
      if (!(this.dict.Get<IPdfArray>(PdfName.Std.Differences, true) is IPdfArray differences))
      {
        differences = (IPdfArray) new PdfArray();
        this.dict.Set(PdfName.Std.Differences, differences);
      }
      differences.Add(new PdfNumber((int) code));
      differences.Add(PdfName.GetOrCreate(glyphName));
    }

    /// <summary>
    /// Replaces the cache, so a later GetEncodingTable returns this table without reading the
    /// dictionary.
    /// </summary>
    internal void SetTable(GlyphEncodingTable table) => this.table = table;

    public override IPdfObject PdfObject
    {
      get => this.dict;
      internal set => this.dict = (IPdfDict) value;
    }

    public EncodingBase BaseEncoding
    {
      get
      {
        return PdfObjectHelper.Get<EncodingBase, IPdfObject>(this.dict, PdfName.Std.BaseEncoding, null, new System.Func<EldeRaDocument, IPdfObject, EncodingBase>(EncodingBase.Wrap));
      }
      set => this.dict.Set(PdfName.Std.BaseEncoding, (IPdfObject) value);
    }

    public bool HasDifferences()
    {
      IPdfArray differences;
      return this.dict.TryGet<IPdfArray>(PdfName.Std.Differences, out differences, true) && differences.Count() > 0;
    }

    public override GlyphEncodingTable GetEncodingTable()
    {
      if (this.table == null)
      {
        this.table = new GlyphEncodingTable();
        EncodingBase baseEncoding = this.BaseEncoding;
        // Without a BaseEncoding entry, the StandardEncoding table is the starting point.
        GlyphEncodingTable baseTable = baseEncoding == null ? NamedEncodingBase.StandardEncodingWrapper.Instance.GetEncodingTable() : baseEncoding.GetEncodingTable();
        for (int index = 0; index < 256; ++index)
        {
          this.table.TextByCode[index] = baseTable.TextByCode[index];
          this.table.GlyphNames[index] = baseTable.GlyphNames[index];
        }
        CollectionUtil.CopyEntries<string, byte>(this.table.CodeByName, baseTable.CodeByName);
        IPdfArray differences;
        // Differences is a run list: a number sets the next code, and each following name takes
        // consecutive codes, so [32 /space /exclam 65 /A] maps codes 32, 33 and 65. If the array
        // starts with a name, that element is consumed and the names after it are numbered from 0.
        // Any other non-number stops parsing.
        if (this.dict.TryGet<IPdfArray>(PdfName.Std.Differences, out differences, true))
        {
          int count = differences.Count();
          int index = 0;
          while (index < count)
          {
            int startCode;
            if (!differences.TryGetInt(index, out startCode, true))
            {
              if (index != 0 || !differences.TryGet<PdfName>(index, out PdfName _, true))
                break;
              startCode = 0;
            }
            ++index;
            int startIndex = index;
            for (; index < count; ++index)
            {
              IPdfName pdfName = differences.Get<IPdfName>(index, true);
              if (pdfName == null)
                break;
              int code = startCode + index - startIndex;
              string glyphName = pdfName.AsString();
              this.table.Add((byte) code, glyphName);
            }
          }
        }
      }
      return this.table;
    }

    IDictionary<PdfName, IPdfObject> IPdfDict.Dict => this.dict.Dict;

    bool IPdfDict.Changed
    {
      get => this.dict.Changed;
      set => this.dict.Changed = value;
    }
  }
}
