using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Reads and writes the table directory of TrueType/OpenType font files, for embedding: a
  /// table's data, one font out of a collection, and a subset with the unused outlines emptied.
  /// </summary>
  internal static class SfntData
  {
    private struct TableRecord
    {
      public string Tag;
      public int Offset;
      public int Length;
    }

    private static uint U32(byte[] d, int o) => (uint) (d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]);

    private static int U16(byte[] d, int o) => d[o] << 8 | d[o + 1];

    private static void Put32(byte[] d, int o, uint v)
    {
      d[o] = (byte) (v >> 24);
      d[o + 1] = (byte) (v >> 16);
      d[o + 2] = (byte) (v >> 8);
      d[o + 3] = (byte) v;
    }

    private static void Put16(byte[] d, int o, int v)
    {
      d[o] = (byte) (v >> 8);
      d[o + 1] = (byte) v;
    }

    private static List<TableRecord> ReadDirectory(byte[] data, int start)
    {
      var tables = new List<TableRecord>();
      int count = U16(data, start + 4);
      for (int i = 0; i < count; i++)
      {
        int r = start + 12 + 16 * i;
        tables.Add(new TableRecord
        {
          Tag = new string(new[] { (char) data[r], (char) data[r + 1], (char) data[r + 2], (char) data[r + 3] }),
          Offset = (int) U32(data, r + 8),
          Length = (int) U32(data, r + 12)
        });
      }
      return tables;
    }

    private static bool IsCollection(byte[] data) => data.Length >= 12 && data[0] == (byte) 't' && data[1] == (byte) 't' && data[2] == (byte) 'c' && data[3] == (byte) 'f';

    /// <summary>Gets the data of the font's file (from memory, or read from its path).</summary>
    internal static byte[] GetFontFile(GrapeCity.Documents.Text.Font font)
    {
      if (font.FontData != null)
        return font.FontData;
      if (!string.IsNullOrEmpty(font.FontPath) && File.Exists(font.FontPath))
        return File.ReadAllBytes(font.FontPath);
      throw new InvalidOperationException("The data of the font " + font.FullFontName + " cannot be read.");
    }

    /// <summary>Gets a copy of a table's data (of the first font of a collection), or null.</summary>
    internal static byte[] GetTable(byte[] data, string tag)
    {
      if (data == null || data.Length < 12)
        return null;
      int start = IsCollection(data) ? (int) U32(data, 12) : 0;
      foreach (TableRecord t in ReadDirectory(data, start))
      {
        if (t.Tag == tag && t.Offset + t.Length <= data.Length)
        {
          var result = new byte[t.Length];
          Buffer.BlockCopy(data, t.Offset, result, 0, t.Length);
          return result;
        }
      }
      return null;
    }

    /// <summary>
    /// The file of one font: the data itself, or for a collection the font of it whose full name
    /// is the font's, written as a file of its own.
    /// </summary>
    internal static byte[] ToSingleFont(byte[] data, GrapeCity.Documents.Text.Font font)
    {
      if (data == null)
        data = GetFontFile(font);
      if (!IsCollection(data))
        return data;
      int count = (int) U32(data, 8);
      byte[] first = null;
      for (int i = 0; i < count; i++)
      {
        var tables = ReadDirectory(data, (int) U32(data, 12 + 4 * i));
        byte[] single = Write(data, (int) U32(data, 12 + 4 * i), tables, null);
        if (first == null)
          first = single;
        var candidate = GrapeCity.Documents.Text.Font.FromArray(single);
        if (candidate != null && candidate.FullFontName == font.FullFontName)
          return single;
      }
      return first;
    }

    /// <summary>
    /// A TrueType font with the outlines of the glyphs not in used (and not parts of the composite
    /// glyphs in it) removed: glyf holds only the glyphs kept, loca points the others at empty
    /// data. Fonts without glyf/loca (CFF outlines) are returned as they are.
    /// </summary>
    internal static byte[] Subset(byte[] data, HashSet<int> used)
    {
      var tables = ReadDirectory(data, 0);
      int headIndex = tables.FindIndex(t => t.Tag == "head");
      int locaIndex = tables.FindIndex(t => t.Tag == "loca");
      int glyfIndex = tables.FindIndex(t => t.Tag == "glyf");
      int maxpIndex = tables.FindIndex(t => t.Tag == "maxp");
      if (headIndex < 0 || locaIndex < 0 || glyfIndex < 0 || maxpIndex < 0)
        return data;
      bool longLoca = U16(data, tables[headIndex].Offset + 50) != 0;
      int numGlyphs = U16(data, tables[maxpIndex].Offset + 4);
      int locaStart = tables[locaIndex].Offset;
      int glyfStart = tables[glyfIndex].Offset;
      int[] offsets = new int[numGlyphs + 1];
      for (int i = 0; i <= numGlyphs; i++)
        offsets[i] = longLoca ? (int) U32(data, locaStart + 4 * i) : U16(data, locaStart + 2 * i) * 2;

      // The components of composite glyphs are kept with them.
      var keep = new HashSet<int>();
      var pending = new Stack<int>(used);
      while (pending.Count > 0)
      {
        int g = pending.Pop();
        if (g < 0 || g >= numGlyphs || !keep.Add(g))
          continue;
        int o = glyfStart + offsets[g];
        int length = offsets[g + 1] - offsets[g];
        if (length < 10 || (short) U16(data, o) >= 0)
          continue;
        int p = o + 10;
        int flags;
        do
        {
          flags = U16(data, p);
          pending.Push(U16(data, p + 2));
          p += 4 + ((flags & 1) != 0 ? 4 : 2);
          if ((flags & 8) != 0)
            p += 2;
          else if ((flags & 0x40) != 0)
            p += 4;
          else if ((flags & 0x80) != 0)
            p += 8;
        }
        while ((flags & 0x20) != 0 && p < o + length);
      }

      var glyf = new MemoryStream();
      byte[] loca = new byte[(numGlyphs + 1) * 4];
      for (int g = 0; g < numGlyphs; g++)
      {
        Put32(loca, 4 * g, (uint) glyf.Length);
        if (keep.Contains(g))
        {
          int length = offsets[g + 1] - offsets[g];
          glyf.Write(data, glyfStart + offsets[g], length);
          while ((glyf.Length & 3) != 0)
            glyf.WriteByte(0);
        }
      }
      Put32(loca, 4 * numGlyphs, (uint) glyf.Length);

      var replaced = new Dictionary<string, byte[]>
      {
        { "glyf", glyf.ToArray() },
        { "loca", loca },
      };
      // head: long loca offsets from now on.
      byte[] head = new byte[tables[headIndex].Length];
      Buffer.BlockCopy(data, tables[headIndex].Offset, head, 0, head.Length);
      Put16(head, 50, 1);
      Put32(head, 8, 0);
      replaced["head"] = head;
      // Tables a PDF reader does not use for drawing are left out.
      tables.RemoveAll(t => t.Tag == "GSUB" || t.Tag == "GPOS" || t.Tag == "GDEF" || t.Tag == "DSIG" || t.Tag == "kern" || t.Tag == "hdmx" || t.Tag == "VDMX" || t.Tag == "LTSH");
      return Write(data, 0, tables, replaced);
    }

    /// <summary>Writes a font file of the tables (their data from data, or from replaced).</summary>
    private static byte[] Write(byte[] data, int start, List<TableRecord> tables, Dictionary<string, byte[]> replaced)
    {
      tables.Sort((x, y) => string.CompareOrdinal(x.Tag, y.Tag));
      int count = tables.Count;
      int headerLength = 12 + 16 * count;
      var bodies = new List<byte[]>();
      int total = headerLength;
      foreach (TableRecord t in tables)
      {
        byte[] body;
        if (replaced == null || !replaced.TryGetValue(t.Tag, out body))
        {
          body = new byte[t.Length];
          Buffer.BlockCopy(data, t.Offset, body, 0, t.Length);
        }
        bodies.Add(body);
        total += (body.Length + 3) & ~3;
      }
      byte[] result = new byte[total];
      Buffer.BlockCopy(data, start, result, 0, 4);
      Put16(result, 4, count);
      int entrySelector = 0;
      while ((2 << entrySelector) <= count)
        entrySelector++;
      int searchRange = (1 << entrySelector) * 16;
      Put16(result, 6, searchRange);
      Put16(result, 8, entrySelector);
      Put16(result, 10, count * 16 - searchRange);
      int offset = headerLength;
      for (int i = 0; i < count; i++)
      {
        byte[] body = bodies[i];
        int r = 12 + 16 * i;
        for (int k = 0; k < 4; k++)
          result[r + k] = (byte) tables[i].Tag[k];
        Buffer.BlockCopy(body, 0, result, offset, body.Length);
        uint sum = 0;
        for (int k = 0; k < body.Length; k += 4)
        {
          uint word = 0;
          for (int b = 0; b < 4; b++)
            word = word << 8 | (k + b < body.Length ? body[k + b] : (byte) 0);
          sum += word;
        }
        Put32(result, r + 4, sum);
        Put32(result, r + 8, (uint) offset);
        Put32(result, r + 12, (uint) body.Length);
        offset += (body.Length + 3) & ~3;
      }
      return result;
    }
  }
}
