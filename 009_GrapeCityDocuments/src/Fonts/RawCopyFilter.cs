/*
 * Copies length bytes through BitFlags.CopyBytes unchanged, serving as the decoder StreamFilter
 * registers for image encodings.
 */
using System.IO;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  internal class RawCopyFilter : StreamFilter
  {
    public static RawCopyFilter Instance = new RawCopyFilter();

    protected override bool Decode(Stream input, Stream output, int length, IPdfDict parms)
    {
      BitFlags.CopyBytes(input, output, (long) length);
      return true;
    }
  }
}
