using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Plain holder for one cell record; every field is public and set directly, with no checks.
	/// </summary>
	internal class CellRecord
	{
		public int Index;

		public string Name;

		public int Width;

		public int Height;

		public byte[] Data;

		public byte[] Checksum;

		public bool IsHidden;

		public bool IsLocked;

		public bool IsVisible;

		public bool IsDirty;

		public List<IndexRecordRef> Children = new List<IndexRecordRef>();
	}
}
