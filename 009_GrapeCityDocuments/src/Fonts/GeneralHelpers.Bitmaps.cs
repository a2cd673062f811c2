namespace GrapeCity.Documents.Fonts
{
  internal static partial class GeneralHelpers
  {
    /// <summary>
    /// Makes a bitmap of the given size in pixels (all pixels 0, transparent black); opaque tells
    /// that no pixel will have alpha below 255.
    /// </summary>
    internal static GrapeCity.Documents.Imaging.GcBitmap CreateSizedBitmap(int width, int height, bool opaque)
    {
      return new GrapeCity.Documents.Imaging.GcBitmap(width, height, opaque);
    }
  }
}
