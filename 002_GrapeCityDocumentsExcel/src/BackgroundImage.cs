using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The background image of a cell style (the cell type JSON's "backgroundImage"): its source,
    /// an image URL or data URL (f, Source). Two are equal when their sources are.
    /// </summary>
    internal sealed class BackgroundImage : IEquatable<BackgroundImage>
    {
        public string f;

        public string Source
        {
            get => f;
            set => f = value;
        }

        public bool Equals(BackgroundImage other)
        {
            return other != null && string.Equals(f, other.f, StringComparison.Ordinal);
        }

        public override bool Equals(object obj) => Equals(obj as BackgroundImage);

        public override int GetHashCode() => f == null ? 0 : StringComparer.Ordinal.GetHashCode(f);
    }

    /// <summary>
    /// Sets an image's source, as the sheet serializer does (SetSource(source)).
    /// </summary>
    internal static class BackgroundImageSource
    {
        public static void SetSource(this BackgroundImage image, string source)
        {
            image.Source = source;
        }
    }
}
