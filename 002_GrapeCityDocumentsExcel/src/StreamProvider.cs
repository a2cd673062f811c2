/*
 * Defines one process-wide stream opener: a subclass sets Current, and OpenStream maps a path to a
 * stream.
 */
using System.IO;

namespace GrapeCity.Documents.Excel
{
  internal abstract class StreamProvider
  {
    private static StreamProvider current;

    public static StreamProvider Current
    {
      get => StreamProvider.current;
      protected set => StreamProvider.current = value;
    }

    public abstract Stream OpenStream(string path);
  }
}
