using System;

namespace GrapeCity.Documents.Jpeg2000
{
	/// <summary>
	/// Data Entry URL
	/// </summary>
	internal class DataEntryUrl
	{
		private byte version;

		/// <summary>
		/// Parsing fills exactly three bytes here. On write, missing bytes become 0 and extra bytes
		/// are dropped.
		/// </summary>
		private byte[] flags = new byte[3];

		private string url = string.Empty;

		/// <summary>
		/// Version flag
		/// </summary>
		public byte Version
		{
			get
			{
				return version;
			}
			set
			{
				version = value;
			}
		}

		/// <summary>
		/// Version flags
		/// </summary>
		public byte[] Flags
		{
			get
			{
				return flags;
			}
			set
			{
				flags = value;
			}
		}

		/// <summary>
		/// URL string (UTF-8, null-terminated)
		/// </summary>
		public string Url
		{
			get
			{
				return url;
			}
			set
			{
				url = value;
			}
		}

		public override string ToString()
		{
			return "Data Entry URL: " + Url;
		}
	}
}
