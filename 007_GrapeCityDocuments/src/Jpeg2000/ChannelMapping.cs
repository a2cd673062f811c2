namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Component Mapping Entry
	/// </summary>
	internal class ChannelMapping
	{
		private ushort component;

		private byte mappingType;

		private byte paletteColumn;

		/// <summary>
		/// Component index in codestream
		/// </summary>
		public ushort Component
		{
			get
			{
				return component;
			}
			set
			{
				component = value;
			}
		}

		/// <summary>
		/// Mapping type: 0 = direct, 1 = palette mapping
		/// </summary>
		public byte MappingType
		{
			get
			{
				return mappingType;
			}
			// No check is made here, so any byte is kept, but only type 1 is treated as palette
			// mapping by HasPalette and ToString.
			set
			{
				mappingType = value;
			}
		}

		/// <summary>
		/// Palette column index (only valid when MTYP = 1)
		/// </summary>
		public byte PaletteColumn
		{
			get
			{
				return paletteColumn;
			}
			set
			{
				paletteColumn = value;
			}
		}
	}
}
