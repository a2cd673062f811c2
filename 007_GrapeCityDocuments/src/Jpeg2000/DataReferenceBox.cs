/*
 * Reads and writes a list of URL entries stored as a 16-bit count followed by child boxes, each
 * holding a version byte, three flag bytes and a UTF-8 URL with a trailing zero. Parse walks the
 * boxes from BoxIO.ReadBoxes, keeps URL-type boxes up to the count and skips others; ToBytes
 * writes the count from Entries and then one box per entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Data Reference Box (dtbl) container
	/// </summary>
	internal class DataReferenceBox
	{
		private readonly List<DataEntryUrl> entries = new List<DataEntryUrl>();

		/// <summary>
		/// Data entries
		/// </summary>
		public List<DataEntryUrl> Entries => entries;

		/// <summary>
		/// Add a data URL.
		/// </summary>
		public DataReferenceBox AddUrl(string url)
		{
			Entries.Add(new DataEntryUrl
			{
				Url = url
			});
			return this;
		}

		/// <summary>
		/// Create a data reference box from bytes.
		/// </summary>
		public static DataReferenceBox Parse(byte[] data)
		{
			DataReferenceBox dbox = new DataReferenceBox();
			// Fewer than two bytes cannot hold the count, so an empty box is returned instead of
			// reading past the array.
			if (data.Length < 2)
			{
				return dbox;
			}
			ushort count = BoxIO.ReadUInt16(data, 0);
			List<Box> boxes = BoxIO.ReadBoxes(data, 2, data.Length);
			int currentIndex = 0;
			foreach (Box box in boxes)
			{
				// Stops once count URL boxes are collected; boxes of other types do not advance
				// currentIndex. Example: count 1 with two URL boxes yields one entry.
				if (currentIndex >= count)
				{
					break;
				}
				if (box.BoxType == 1970433056)
				{
					DataEntryUrl entry = new DataEntryUrl();
					byte[] payload = box.Payload;
					// A payload shorter than four bytes still adds an entry, keeping the default
					// version, flags and empty Url.
					if (payload.Length >= 4)
					{
						entry.Version = payload[0];
						entry.Flags = new byte[3]
						{
							payload[1],
							payload[2],
							payload[3]
						};
						byte[] strBytes = ((payload.Length > 4) ? new byte[payload.Length - 4] : Array.Empty<byte>());
						if (strBytes.Length != 0)
						{
							Array.Copy(payload, 4, strBytes, 0, strBytes.Length);
						}
						// TrimEnd drops the terminating zero that ToBytes appends.
						entry.Url = Encoding.UTF8.GetString(strBytes).TrimEnd('\0');
					}
					dbox.Entries.Add(entry);
					currentIndex++;
				}
			}
			return dbox;
		}

		/// <summary>
		/// Convert to bytes.
		/// </summary>
		public byte[] ToBytes()
		{
			List<byte> result = new List<byte>();
			BoxIO.WriteUInt16(result, (ushort)Entries.Count);
			foreach (DataEntryUrl entry in Entries)
			{
				byte[] urlBytes = Encoding.UTF8.GetBytes(entry.Url ?? string.Empty);
				// Missing flag bytes are written as zero, so each entry header is always four
				// bytes.
				List<byte> data = new List<byte>(urlBytes.Length + 5)
				{
					entry.Version,
					((entry.Flags.Length != 0) ? entry.Flags[0] : ((byte)0)),
					((entry.Flags.Length > 1) ? entry.Flags[1] : ((byte)0)),
					((entry.Flags.Length > 2) ? entry.Flags[2] : ((byte)0))
				};
				data.AddRange(urlBytes);
				data.Add(0);
				BoxIO.WriteBox(result, 1970433056, data.ToArray());
			}
			return result.ToArray();
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Data Reference Box: {0} URL(s)", Entries.Count);
		}
	}
}
