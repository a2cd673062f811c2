using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Plain holder for one metadata type record; every field is public and set directly, with no
	/// checks. (Another class than the rich value record CellRecord of RichValueReader.cs.)
	/// </summary>
	internal class MetadataRecord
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
