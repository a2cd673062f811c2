using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Palette Box for indexed/palettized images.
	/// Contains RGB or other component values for each entry in the palette.
	/// </summary>
	internal class PaletteBox
	{
		/// <summary>
		/// Number of entries in the palette (1-1024)
		/// </summary>
		public int EntryCount { get; set; }

		/// <summary>
		/// Number of columns (components per entry, 1-255)
		/// </summary>
		public int ColumnCount { get; set; }

		/// <summary>
		/// Bit depth and sign for each column.
		/// </summary>
		public short[] BitDepths { get; set; }

		/// <summary>
		/// Component values, indexed by entry and then by column.
		/// </summary>
		public int[][] Entries { get; set; }

		/// <summary>
		/// Check if the component at given column index is signed.
		/// </summary>
		public bool IsComponentSigned(int column)
		{
			// Bit 7 of the depth value is the sign flag. Because the short is masked, any bits
			// above bit 7 are ignored.
			return ((BitDepths[column] & 0x80) != 0);
		}

		/// <summary>
		/// Get the bit depth for the component at given column index.
		/// </summary>
		public int GetBitDepth(int column)
		{
			// The low seven bits hold the depth minus one, so 0x07 gives an 8-bit unsigned column
			// and 0x87 gives an 8-bit signed one.
			return (BitDepths[column] & 0x7F) + 1;
		}

		/// <summary>
		/// Get component value at (entryIndex, columnIndex).
		/// </summary>
		public int GetEntry(int entryIndex, int columnIndex)
		{
			return Entries[entryIndex][columnIndex];
		}

		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < ColumnCount; i++)
			{
				if (i > 0)
				{
					result.Append(", ");
				}
				// Each column prints as its depth followed by S or U, for example "8U, 8U, 8U".
				result.Append($"{GetBitDepth(i)}{((IsComponentSigned(i)) ? "S" : "U")}");
			}
			return string.Format("Palette Box: {0} entries, {1} columns, depths=[{2}]", EntryCount, ColumnCount, result);
		}
	}
}
