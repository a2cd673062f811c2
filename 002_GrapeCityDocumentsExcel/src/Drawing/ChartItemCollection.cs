/*
 * Presents chart items kept in two lists, one of pairs and one of single items, as one sequence,
 * and removes items from both lists by id. Either list may be null and is then skipped.
 */
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing;

internal class ChartItemCollection : IEnumerable<ChartItem>
{
    private IList<Pair<ChartItem>> _pairs;
    private IList<ChartItem> _items;

    public ChartItemCollection()
    {
    }

    public ChartItemCollection(IList<Pair<ChartItem>> pairs, IList<ChartItem> items)
    {
        Pairs = pairs;
        Items = items;
    }

    public IList<Pair<ChartItem>> Pairs
    {
        get => _pairs;
        set => _pairs = value;
    }

    public IList<ChartItem> Items
    {
        get => _items;
        set => _items = value;
    }

    /// <summary>
    /// Yields the First of each pair, then each single item; a pair's Second is never yielded.
    /// </summary>
    public IEnumerator<ChartItem> GetEnumerator()
    {
        IList<Pair<ChartItem>> pairs = Pairs;
        if (pairs != null)
        {
            foreach (Pair<ChartItem> pair in pairs)
                yield return pair.First;
        }
        IList<ChartItem> items = Items;
        if (items != null)
        {
            foreach (ChartItem item in items)
                yield return item;
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Walks each list from the end so RemoveAt does not shift items not yet checked. A pair is
    /// removed when its First has a listed id, whatever its Second holds.
    /// </summary>
    public void RemoveIds(HashSet<int> ids)
    {
        IList<Pair<ChartItem>> pairs = Pairs;
        if (pairs != null)
        {
            for (int i = pairs.Count - 1; i >= 0; i--)
            {
                ChartItem item = pairs[i].First;
                if (ids.Contains(item.Id))
                    pairs.RemoveAt(i);
            }
        }
        IList<ChartItem> items = Items;
        if (items != null)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                ChartItem item = items[i];
                if (ids.Contains(item.Id))
                    items.RemoveAt(i);
            }
        }
    }
}
