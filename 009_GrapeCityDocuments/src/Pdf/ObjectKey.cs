using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Key of the document's ResourceHandlerMap: the PDF object a resource (a pattern read from a
    /// source document) was made from. Two keys are equal when they name the same object instance,
    /// so equal-looking dictionaries of different origins keep their own resources.
    /// </summary>
    internal readonly struct ObjectKey : System.IEquatable<ObjectKey>
    {
        public readonly object Source;

        public ObjectKey(object source)
        {
            Source = source;
        }

        public bool Equals(ObjectKey other) => ReferenceEquals(Source, other.Source);

        public override bool Equals(object obj) => obj is ObjectKey other && Equals(other);

        public override int GetHashCode() => Source == null ? 0 : RuntimeHelpers.GetHashCode(Source);
    }
}

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// The document's ObjectTracker field: nothing in the library creates one or reads it, and
    /// the document drops it (sets it to null) when it is cleared; it has no members of its own.
    /// </summary>
    internal sealed class ObjectTracker
    {
    }
}
