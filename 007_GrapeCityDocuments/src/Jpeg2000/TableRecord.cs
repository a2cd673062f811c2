/*
 * Keeps one tagged table's raw bytes and writes them through a FontWriter, recording each table's
 * tag, offset and length as a TableEntry; entries order by tag value.
 */
using GrapeCity.Documents.Text;
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Jpeg2000
{
	internal class TableRecord : ITableRecord
	{
		private readonly TableTag tag;

		private readonly byte[] data;

		internal byte[] Data
		{
			get
			{
				return this.data;
			}
		}

		internal TableRecord(byte[] bytes, TableTag tableTag)
		{
			this.data = bytes;
			this.tag = tableTag;
		}

		internal unsafe TableRecord(byte* bytes, int length, TableTag tableTag)
		{
			this.data = FlagUtil.k(bytes, length);
			this.tag = tableTag;
		}

		internal void Write(FontWriter fontWriter, List<TableEntry> entries)
		{
			TableEntry entry = new TableEntry
			{
				Tag = this.tag,
				Offset = fontWriter.l_
			};
			fontWriter.u(this.Data);
			// Length is the change in fontWriter.l_ across the write: for an offset of 100 and 36
			// data bytes, l_ becomes 136 and Length is 36.
			entry.Length = fontWriter.l_ - entry.Offset;
			entries.Add(entry);
			// Called after Length is taken, so anything g writes is not counted in this entry.
			fontWriter.g();
		}
	}
	internal class TableEntry : IComparable<TableEntry>
	{
		internal TableTag Tag;

		internal uint Checksum;

		internal int Offset;

		internal int Length;

		internal int Sequence;

		public int CompareTo(TableEntry other)
		{
			// Sorts entries in ascending tag order.
			return (int)this.Tag - (int)other.Tag;
		}
	}
}
