namespace GrapeCity.Documents.Fonts
{
  internal partial class GlyphEncodingTable
  {
    /// <summary>
    /// Fills the shared tables: WinAnsi (Primary), Standard (Secondary), MacRoman (Quaternary),
    /// the codes of the standard Latin fonts (Quinary) and the Symbol font's (Senary); GlyphCharMap
    /// gives the text of their glyph names.
    /// </summary>
    static GlyphEncodingTable()
    {
      GlyphCharMap = StandardEncodings.CreateGlyphCharMap();
      Primary = GlyphEncodingTable.FromNames(StandardEncodings.WinAnsi);
      Secondary = GlyphEncodingTable.FromNames(StandardEncodings.Standard);
      Quaternary = GlyphEncodingTable.FromNames(StandardEncodings.MacRoman);
      Quinary = GlyphEncodingTable.FromNames(StandardEncodings.StandardLatin);
      Senary = GlyphEncodingTable.FromNames(StandardEncodings.Symbol);
    }

    private static GlyphEncodingTable FromNames(string[] names)
    {
      GlyphEncodingTable table = new GlyphEncodingTable();
      for (int code = 0; code < names.Length; code++)
      {
        if (names[code] != null)
          table.Add((byte) code, names[code]);
      }
      return table;
    }
  }
}
