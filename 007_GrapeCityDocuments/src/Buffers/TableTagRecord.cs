/*
 * Describes one table by tag, id, offset, size and level; sorting orders records by numeric tag
 * value.
 */
using System;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Buffers
{
  internal class TableTagRecord : IComparable<TableTagRecord>
  {
    internal TableTag Tag;
    internal uint Id;
    internal int Offset, Size, Level;

    public int CompareTo(TableTagRecord other)
    {
      return (int)Tag - (int)other.Tag;
    }
  }
}
