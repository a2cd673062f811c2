/*
 * Keeps two lookup tables for a workbook: a string table that stores each distinct text once with
 * its position while counting every use, and a style collection that maps each style's name to its
 * position. The string table is filled by Add or by Read, which clears it first and then loads
 * counts and strings in the order Write emits them. The style collection keeps its name map in
 * step by overriding the insert, replace, remove and clear hooks of Collection.
 */
using C1.Excel;

internal class SharedStringTable
{
    /// <summary>
    /// Counts every Add call, duplicates included, so it can exceed Count.
    /// </summary>
    internal int ReferenceCount;
    System.Collections.Generic.Dictionary<string, int> stringIndex;
    System.Collections.Generic.List<string> strings;

    C1XLBook book;

    SharedStringTable()
    {
        stringIndex = new System.Collections.Generic.Dictionary<string, int>();
        strings = new System.Collections.Generic.List<string>();
        ReferenceCount = 0;
    }
    public SharedStringTable(C1XLBook book)
        : this()
    {

        this.book = book;
    }

    public int Count
    {
        get { return strings.Count; }
    }

    public int TotalCount
    {
        get { return ReferenceCount; }
    }
    public string this[int index]
    {
        get { return strings[index]; }
    }

    public void Reset()
    {
        ReferenceCount = 0;
        strings.Clear();
        stringIndex.Clear();
    }
    /// <summary>
    /// Adding "a", "b", "a" gives Count 2, TotalCount 3 and IndexOf("a") 0, since a repeat only
    /// raises the counter.
    /// </summary>
    public void Add(string text)
    {
        ReferenceCount++;
        if (!stringIndex.ContainsKey(text))
        {
            stringIndex.Add(text, Count);
            strings.Add(text);
        }
    }
    /// <summary>
    /// Throws KeyNotFoundException for text that was never added or read.
    /// </summary>
    public int IndexOf(string text)
    {
        return stringIndex[text];
    }
    internal void Read(BiffReader reader)
    {
        this.Reset();
        ReferenceCount = reader.h();
        for (int i = 0, count = reader.h(); i < count; i++)
        {
            string id = reader.p(book);
            stringIndex[id] = Count;
            strings.Add(id);
        }
    }
    internal void Write(BiffWriter writer)
    {
        writer.a(RecordType.h);
        // The total use count goes before the distinct count, the order Read reads them in.
        writer.g(ReferenceCount);
        writer.g(Count);
        for (int i = 0; i < Count; i++)
        {
            writer.m(book, this[i]);
        }
        writer.b();
    }
}

internal class StyleCollection : System.Collections.ObjectModel.Collection<XLStyle>
{
    System.Collections.Generic.Dictionary<string, int> nameIndex;
    internal StyleCollection():base()
    {
        nameIndex = new System.Collections.Generic.Dictionary<string, int>();
    }
    /// <summary>
    /// Returns -1 when no style has this name.
    /// </summary>
    public int IndexOfName(string name)
    {
        if(nameIndex.ContainsKey(name))
        {
            return nameIndex[name];
        }
        return -1;
    }

    protected override void InsertItem(int index, XLStyle item)
    {
        string name = item.ax; 
        base.InsertItem(index,item);
        if (!nameIndex.ContainsKey(name))
        {
            nameIndex.Add(name, index);
        }
    }
    protected override void SetItem(int index, XLStyle item)
    {
        string name = Items[index].ax;
        if (nameIndex.ContainsKey(name))
        {
            nameIndex.Remove(name);
        }
        base.SetItem(index, item);
        nameIndex.Add(item.ax, index);
    }
    protected override void RemoveItem(int index)
    {
        string name = Items[index].ax;
        base.RemoveItem(index);
        if (nameIndex.ContainsKey(name))
        {
            nameIndex.Remove(name);
        }
        // Keys are copied first because changing values while enumerating the dictionary would
        // break the enumerator; entries after the removed slot move down one, so removing index 1
        // turns a stored 2 into 1.
        foreach (string key in new System.Collections.Generic.List<string>(nameIndex.Keys))
        {
            if (nameIndex[key] > index)
            {
                nameIndex[key]--;
            }
        }
    }
    protected override void ClearItems()
    {
        base.ClearItems();
        nameIndex.Clear();
    }
}
