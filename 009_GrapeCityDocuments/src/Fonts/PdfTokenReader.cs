using System.Globalization;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Reads the tokens and objects of PDF syntax from a stream.
  /// </summary>
  internal partial class PdfTokenReader
  {
    /// <summary>White space of PDF syntax: NUL, tab, line feed, form feed, carriage return, space.</summary>
    internal static bool d(byte b) => b == 32 || b == 10 || b == 13 || b == 9 || b == 12 || b == 0;

    /// <summary>True when the byte ends a regular token: white space, a delimiter or the end of the data.</summary>
    internal static bool c(int b) => b < 0 || d((byte) b) || Pdf.Writer.PdfStreamWriterBase.IsDelimiter(b);

    /// <summary>Parses a non-negative integer token (an object number, a count, a generation).</summary>
    internal static bool y(string token, out int value)
    {
      return int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>Parses a non-negative long token (a byte offset).</summary>
    internal static bool z(string token, out long value)
    {
      return long.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out value);
    }
  }
}
