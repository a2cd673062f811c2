using System;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Represents a single JP2 box.
	/// JP2 uses ISO BMFF-derived box structure.
	/// </summary>
	internal class Box
	{
		private int boxType;

		/// <summary>
		/// The payload starts empty rather than null, so a new box has a zero-length payload.
		/// </summary>
		private byte[] payload = Array.Empty<byte>();

		/// <summary>
		/// Box type (4-character code)
		/// </summary>
		public int BoxType
		{
			get
			{
				return boxType;
			}
			set
			{
				boxType = value;
			}
		}

		/// <summary>
		/// Box data (after the header)
		/// </summary>
		public byte[] Payload
		{
			get
			{
				return payload;
			}
			set
			{
				payload = value;
			}
		}

		/// <summary>
		/// Get box type as string (e.g., "ftyp", "jp2h", "ihdr")
		/// </summary>
		public string TypeName => new string(new char[4]
		{
			(char)((BoxType >> 24) & 0xFF),
			(char)((BoxType >> 16) & 0xFF),
			(char)((BoxType >> 8) & 0xFF),
			(char)(BoxType & 0xFF)
		});

		/// <summary>
		/// Payload can still be set to null, and that case prints as 0 bytes.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Box '{0}' ({1} bytes)", TypeName, Payload?.Length ?? 0);
		}
	}
}
