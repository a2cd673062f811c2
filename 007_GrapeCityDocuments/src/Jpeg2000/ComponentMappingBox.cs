using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Component Mapping Box for indexed/palettized images.
	/// Maps codestream components to image channels.
	/// </summary>
	internal class ComponentMappingBox
	{
		private readonly List<ChannelMapping> channels = new List<ChannelMapping>();

		/// <summary>
		/// Component mapping entries
		/// </summary>
		public List<ChannelMapping> Channels => channels;

		/// <summary>
		/// Number of channels
		/// </summary>
		public int ChannelCount => Channels.Count;

		/// <summary>
		/// Add a mapping entry
		/// </summary>
		public void Add(ushort component, byte mappingType, byte paletteColumn)
		{
			// Entries stay in insertion order, and the list index is the channel number the
			// getters below take.
			Channels.Add(new ChannelMapping
			{
				Component = component,
				MappingType = mappingType,
				PaletteColumn = paletteColumn
			});
		}

		/// <summary>
		/// Get component index for a given channel.
		/// </summary>
		public ushort GetComponent(int channel)
		{
			// The channel must be a valid list index; otherwise List indexing throws
			// ArgumentOutOfRangeException.
			return Channels[channel].Component;
		}

		/// <summary>
		/// Get mapping type for a given channel.
		/// </summary>
		public byte GetComponentType(int channel)
		{
			return Channels[channel].MappingType;
		}

		/// <summary>
		/// Get palette column for a given channel (only valid when mapping type is 1).
		/// </summary>
		public byte GetPaletteColumn(int channel)
		{
			// Returns the stored byte even when the mapping type is 0, so callers should check the
			// type first.
			return Channels[channel].PaletteColumn;
		}

		/// <summary>
		/// Check if this is an indexed mapping (any entry has type 1).
		/// </summary>
		public bool HasPalette => Channels.Exists((ChannelMapping entry) => entry.MappingType == 1);

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder($"Component Mapping Box: {ChannelCount} channels");
			for (int i = 0; i < Channels.Count; i++)
			{
				ChannelMapping entry = Channels[i];
				sb.Append($"\n  Channel[{i}]: Component={entry.Component}, Type={entry.MappingType}");
				// The palette column is printed only for type 1, because it carries no meaning for
				// other types.
				if (entry.MappingType == 1)
				{
					sb.Append($", PaletteCol={entry.PaletteColumn}");
				}
			}
			return sb.ToString();
		}
	}
}
