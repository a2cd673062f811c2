using System;
using System.IO;
using System.Security;
using System.Text;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Fonts
{
  internal static partial class GeneralHelpers
  {
    /// <summary>The bytes as upper-case hexadecimal digits, two a byte (an empty string for null).</summary>
    internal static string ToHexString(byte[] bytes)
    {
      if (bytes == null || bytes.Length == 0)
        return string.Empty;
      var sb = new StringBuilder(bytes.Length * 2);
      foreach (byte b in bytes)
        sb.Append(b.ToString("X2"));
      return sb.ToString();
    }

    /// <summary>
    /// A rich text value as an XHTML document: text that already is one (an XML declaration or a
    /// body element first) is kept as it is; plain text becomes a paragraph of a body.
    /// </summary>
    internal static string WrapXmlBody(string richText)
    {
      if (richText == null)
        return null;
      string trimmed = richText.TrimStart();
      if (trimmed.StartsWith("<?xml", StringComparison.Ordinal) || trimmed.StartsWith("<body", StringComparison.Ordinal))
        return richText;
      return "<?xml version=\"1.0\"?><body xmlns=\"http://www.w3.org/1999/xhtml\" xmlns:xfa=\"http://www.xfa.org/schema/xfa-data/1.0/\" xfa:spec=\"2.0.2\"><p>"
        + SecurityElement.Escape(richText) + "</p></body>";
    }

    /// <summary>An empty bitmap, to be given its size (and reused) by the page renderer.</summary>
    internal static GcBitmap CreateBitmap() => new GcBitmap();
  }

  internal static partial class BitFlags
  {
    /// <summary>Copies a stream from its current position to another stream; closes the source when asked.</summary>
    internal static void CopyStream(Stream source, Stream target, bool closeSource)
    {
      try
      {
        source.CopyTo(target);
      }
      finally
      {
        if (closeSource)
          source.Dispose();
      }
    }
  }
}
