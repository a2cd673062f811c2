/*
 * Keeps relation parts as single items and as pairs, numbers their relationship ids in one pass,
 * and serves as an item source whose parts can be enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing;

internal class RelationCollection : IEnumerable<RelationPart>, IItemSource
{
    private List<RelationPart> _items = new List<RelationPart>();
    private List<Pair<RelationPart>> _pairs = new List<Pair<RelationPart>>();

    public List<RelationPart> Items
    {
        get => _items;
        set => _items = value;
    }

    public List<Pair<RelationPart>> Pairs
    {
        get => _pairs;
        set => _pairs = value;
    }

    /// <summary>
    /// Both members of a pair start from the same number, and next moves to the larger end, so the
    /// two get matching ids. For example, with next 3, First uses two (ends 5), Second uses one
    /// (ends 4), and next becomes 5. Single items follow in sequence, and the first unused number
    /// is returned.
    /// </summary>
    public int AssignIds(int next)
    {
        List<Pair<RelationPart>> pairs = Pairs;
        if (pairs != null)
        {
            foreach (Pair<RelationPart> pair in pairs)
            {
                int firstNext = next;
                int secondNext = next;
                RelationPart first = pair.First;
                if (first != null)
                    firstNext = first.AssignRelIds(firstNext);
                RelationPart second = pair.Second;
                if (second != null)
                    secondNext = second.AssignRelIds(secondNext);
                next = Math.Max(firstNext, secondNext);
            }
        }
        List<RelationPart> items = Items;
        if (items != null)
        {
            foreach (RelationPart item in items)
                next = item.AssignRelIds(next);
        }
        return next;
    }

    /// <summary>
    /// Yields the single items before each pair's First, and needs both lists non-null.
    /// </summary>
    public IEnumerator<RelationPart> GetEnumerator()
    {
        foreach (RelationPart item in Items)
            yield return item;
        foreach (Pair<RelationPart> pair in Pairs)
            yield return pair.First;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
