using System.Collections.Generic;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// A list of items that is also read as a list of the interface they implement, so a model can
    /// hand out its own list as the public read-only one without copying it.
    /// </summary>
    internal class ListEx<T, I> : List<T>, IReadOnlyList<I> where T : I
    {
        I IReadOnlyList<I>.this[int index] => this[index];

        IEnumerator<I> IEnumerable<I>.GetEnumerator()
        {
            foreach (T item in this)
                yield return item;
        }
    }
}
