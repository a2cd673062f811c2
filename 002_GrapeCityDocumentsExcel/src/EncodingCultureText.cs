/*
 * Classifies character width by how many bytes the culture's ANSI code page needs to encode the
 * character: more than one byte is Double and exactly one is Single.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Excel
{
	internal class EncodingCultureText : CultureTextInfo
	{
		private readonly Encoding encoding;

		public EncodingCultureText(TextInfo textInfo)
			: base(textInfo)
		{
			// A code page that cannot be loaded is logged and the exception rethrown, so no
			// instance is ever created without an encoding.
			try
			{
				encoding = Encoding.GetEncoding(textInfo.ANSICodePage);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "To make multi-byte functions work, you need to register code page encoding for '{CultureName}' before using this product. See https://docs.microsoft.com/en-us/dotnet/api/system.text.codepagesencodingprovider for instructions.", textInfo.CultureName);
				throw;
			}
		}

		public override CharWidth GetCharWidth(char wch)
		{
			int ch = Convert.ToInt32(wch);
			// Applies the same NUL, surrogate and noncharacter filter as the bitmap lookup. This
			// also keeps lone surrogates away from the encoder.
			if (ch == 0 ||
				(ch >= 0xD800 && ch <= 0xDFFF) || // surrogate
				(ch >= 0xFDD0 && ch <= 0xFDEF) || // noncharacter
				(ch >= 0xFFFE && ch <= 0xFFFF)) // noncharacter
			{
				return CharWidth.None;
			}

			int byteCount = encoding.GetByteCount(Convert.ToString(wch));
			if (byteCount > 1)
			{
				return CharWidth.Double;
			}
			if (byteCount == 1)
			{
				return CharWidth.Single;
			}
			// A byte count of zero maps to None.
			return CharWidth.None;
		}
	}
}
