/*
 * Decides whether a UTF-16 character is single or double width by looking it up in a 65,536-bit
 * table loaded from an embedded resource. Each subclass names the resource. The constructor reads
 * the table once per instance. GetCharWidth first maps NUL, surrogates and noncharacters to None,
 * and only then indexes the bitmap.
 */
using GrapeCity.Documents.Excel.Resources;
using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace GrapeCity.Documents.Excel
{
	internal abstract class BitmapCultureText : CultureTextInfo
	{
		private readonly BitArray _data;

		protected BitmapCultureText(TextInfo textInfo)
			: base(textInfo)
		{
			// ResourceName is read here in the base constructor, before any subclass constructor
			// body runs, so an override must not depend on subclass fields.
			_data = ReadData(ResourceName);
		}

		private static BitArray ReadData(string resourceName)
		{
			// 2048 ints of 32 bits give exactly 65,536 bits, one per char code. BitArray numbers
			// bit j of int i as index i*32+j. A shorter resource makes ReadInt32 throw
			// EndOfStreamException.
			int[] tmp = new int[2048];

			using (var stream = ResourceStore.OpenStream(resourceName))
			{
				using (var reader = new BinaryReader(stream))
				{
					for (int i = 0; i <= tmp.Length - 1; i++)
					{
						tmp[i] = reader.ReadInt32();
					}
				}
			}
			return new BitArray(tmp);
		}

		/// <summary>
		/// Resource内で作成したリソースのファイル名
		/// </summary>
		protected abstract string ResourceName { get; }

		public override CharWidth GetCharWidth(char wch)
		{
			var ch = Convert.ToInt32(wch);

			int ch1 = ch;
			if (ch1 == 0 ||
				(ch1 >= 0xD800 && ch1 <= 0xDFFF) || // surrogate
				(ch1 >= 0xFDD0 && ch1 <= 0xFDEF) || // noncharacter
				(ch1 >= 0xFFFE && ch1 <= 0xFFFF)) // noncharacter
			{
				return CharWidth.None;
			}

			return LookupWidth(ch, _data);
		}

		private static CharWidth LookupWidth(int c, BitArray table)
		{
			if (c >= 0 && c < 65536)
			{
				// A set bit means Double and a clear bit means Single.
				return table[c]
					? CharWidth.Double
					: CharWidth.Single;
			}

			return CharWidth.None;
		}
	}
}
