using System.IO;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// The CIDToGIDMap of a CIDFontType2 font: /Identity (a CID is its glyph id), or a stream of
  /// two-byte glyph ids indexed by CID.
  /// </summary>
  internal sealed class CidGlyphMap
  {
    /// <summary>The Identity map.</summary>
    public static readonly CidGlyphMap Identity = new CidGlyphMap(null);

    private readonly byte[] map;

    private CidGlyphMap(byte[] map) => this.map = map;

    /// <summary>The entry's value: the name Identity, or a stream of the map.</summary>
    public IPdfObject PdfObject => this.map == null ? (IPdfObject) PdfName.Std.Identity : new FontDataSource(this.map);

    /// <summary>Reads the map of an entry; null when there is none (the CIDs are then the glyph ids).</summary>
    internal static CidGlyphMap Read(IPdfObject entry)
    {
      entry = entry?.Resolve();
      if (entry == null)
        return null;
      if (entry is PdfName name)
        return name == PdfName.Std.Identity ? CidGlyphMap.Identity : null;
      if (entry is PdfStreamObjectBase stream)
      {
        using (Stream s = stream.GetStream())
        {
          if (s == null)
            return null;
          var ms = new MemoryStream();
          s.CopyTo(ms);
          return new CidGlyphMap(ms.ToArray());
        }
      }
      return null;
    }

    /// <summary>The glyph id of a CID (0 for a CID past the end of the map).</summary>
    public ushort GetGlyphId(uint cid)
    {
      if (this.map == null)
        return (ushort) cid;
      long i = 2L * cid;
      if (i + 1 >= this.map.Length)
        return 0;
      return (ushort) (this.map[i] << 8 | this.map[i + 1]);
    }
  }
}
