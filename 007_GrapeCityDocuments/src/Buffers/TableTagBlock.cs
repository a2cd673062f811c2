/*
 * Holds one font table's raw bytes with its tag and writes them into a font stream, recording the
 * tag, start offset and byte length in a caller's list.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Buffers
{
  internal class TableTagBlock : TagWriterBase
  {
    internal byte[] Data => data;

    readonly byte[] data;
    readonly TableTag tag;

    internal TableTagBlock(byte[] bs, TableTag t)
    {
      data = bs;
      tag = t;
    }

    internal unsafe TableTagBlock(byte* bs, int length, TableTag t)
    {
      data = ByteArrayCopier.CopyFromPointer(bs, length);
      tag = t;
    }

    internal void WriteTo(FontWriter writer, List<TableTagRecord> overwriteInfo)
    {
      var o = new TableTagRecord { Tag = tag, Offset = writer.Position };

      writer.WriteByteArray(Data);

      // Size is taken before padding, so it excludes the alignment bytes added next.
      o.Size = writer.Position - o.Offset;
      overwriteInfo.Add(o);

      writer.PadToWordBoundary();
    }
  }
}
