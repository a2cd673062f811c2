/*
 * A StreamWriter whose FormatProvider is the provider given at construction, so formattable values
 * written through it use that provider instead of the current culture.
 */
using System;
using System.IO;
using System.Text;

namespace GrapeCity.Documents.Excel;

internal class FormattedStreamWriter : StreamWriter
{
	private readonly IFormatProvider formatProvider;

	public override IFormatProvider FormatProvider => formatProvider;

	public FormattedStreamWriter(IFormatProvider provider, Stream stream, Encoding encoding, int bufferSize, bool leaveOpen)
		: base(stream, encoding, bufferSize, leaveOpen)
	{
		formatProvider = provider;
	}
}
