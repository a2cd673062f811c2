using System.Collections.Generic;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// A list of items of a class that implements the public interface I, so a model can hand out
    /// its own list as the public read-only list of I without copying it (IReadOnlyList is
    /// covariant: a cast of this list to IReadOnlyList&lt;I&gt; holds).
    /// </summary>
    internal class ListEx<T, I> : List<T> where T : class, I
    {
    }
}
