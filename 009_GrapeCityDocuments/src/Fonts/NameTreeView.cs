using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// A name tree of the document (named destinations, embedded files, scripts): its entries by
  /// key, read from the whole tree (Names and Kids) and written back as one leaf of sorted
  /// Names when it changed.
  /// </summary>
  internal abstract class NameTreeView<T> : PdfDictWrapper where T : class
  {
    private readonly EldeRaDocument doc;
    private bool changed;

    /// <summary>The entries by key.</summary>
    public readonly ObservableDictionary<PdfString, T> ByKey = new ObservableDictionary<PdfString, T>();

    private protected NameTreeView(EldeRaDocument doc, IPdfDict dict, Func<EldeRaDocument, IPdfObject, T> wrap)
      : base(dict ?? new PdfDictObject())
    {
      this.doc = doc;
      if (dict != null)
        Read(dict, wrap, new HashSet<IPdfDict>());
      ByKey.Changed += (s, e) => changed = true;
      ByText = new StringKeys(ByKey);
    }

    public EldeRaDocument Document => doc;

    /// <summary>The entries by key as text.</summary>
    public readonly IDictionary<string, T> ByText;

    public IDictionary<string, T> Entries => ByText;

    internal override bool Empty => ByKey.Count == 0;

    private void Read(IPdfDict node, Func<EldeRaDocument, IPdfObject, T> wrap, HashSet<IPdfDict> visited)
    {
      if (!visited.Add(node))
        return;
      if (node.Get<IPdfArray>(PdfName.Std.Names) is IPdfArray names)
      {
        for (int i = 0; i + 1 < names.Array.Count; i += 2)
        {
          var key = names.Array[i].Resolve() as PdfString;
          var value = names.Array[i + 1];
          if (key == null || value == null)
            continue;
          var item = value as T ?? wrap(doc, value.Resolve() ?? value);
          if (item != null)
            ByKey.Add(key, item);
        }
      }
      if (node.Get<IPdfArray>(PdfName.Std.Kids) is IPdfArray kids)
      {
        foreach (var kid in kids.Array)
        {
          if (kid.Resolve() is IPdfDict kidDict)
            Read(kidDict, wrap, visited);
        }
      }
    }

    /// <summary>Marks the tree changed after entries were changed in place.</summary>
    public void MarkChanged() => changed = true;

    /// <summary>Writes the entries into the tree's dictionary (one leaf, keys in byte order) when they changed.</summary>
    public void PrepareTree()
    {
      if (!changed)
        return;
      changed = false;
      var names = new PdfArray(ByKey.Count * 2);
      foreach (var kv in ByKey.OrderBy(kv => kv.Key.Bytes, ByteOrder.Instance))
      {
        names.Array.Add(kv.Key);
        names.Array.Add(kv.Value as IPdfObject ?? PdfNull.Instance);
      }
      m_PdfObject.Dict.Clear();
      if (ByKey.Count > 0)
        m_PdfObject.Set(PdfName.Std.Names, names);
      m_PdfObject.Changed = true;
    }

    /// <summary>Writes the entries into the dictionary before a save (see PrepareTree).</summary>
    internal void PrepareToWrite() => PrepareTree();

    /// <summary>The tree stored under key in the parent dictionary, put there when it is missing.</summary>
    private protected static TTree GetOrCreate<TTree>(EldeRaDocument doc, IPdfDict parent, PdfName key, Func<EldeRaDocument, IPdfDict, TTree> create)
      where TTree : NameTreeView<T>
    {
      return PdfObjectHelper.GetOrCreate<TTree, IPdfDict>(parent, key, doc, () => create(doc, null), create);
    }

    private sealed class ByteOrder : IComparer<byte[]>
    {
      public static readonly ByteOrder Instance = new ByteOrder();

      public int Compare(byte[] x, byte[] y) => ((ReadOnlySpan<byte>) x).SequenceCompareTo(y);
    }

    /// <summary>The entries with the keys as text (PDF text strings).</summary>
    private sealed class StringKeys : IDictionary<string, T>
    {
      private readonly ObservableDictionary<PdfString, T> items;

      public StringKeys(ObservableDictionary<PdfString, T> items) => this.items = items;

      private static PdfString Key(string key) => PdfString.FromString(key);

      public T this[string key]
      {
        get => items[Key(key)];
        set => items[Key(key)] = value;
      }

      public ICollection<string> Keys => items.Keys.Select(k => k.AsString()).ToList();

      public ICollection<T> Values => items.Values;

      public int Count => items.Count;

      public bool IsReadOnly => false;

      public void Add(string key, T value) => items.Add(Key(key), value);

      public void Add(KeyValuePair<string, T> item) => items.Add(Key(item.Key), item.Value);

      public void Clear() => items.Clear();

      public bool Contains(KeyValuePair<string, T> item) => items.TryGetValue(Key(item.Key), out var v) && EqualityComparer<T>.Default.Equals(v, item.Value);

      public bool ContainsKey(string key) => items.ContainsKey(Key(key));

      public void CopyTo(KeyValuePair<string, T>[] array, int arrayIndex)
      {
        foreach (var kv in this)
          array[arrayIndex++] = kv;
      }

      public bool Remove(string key) => items.Remove(Key(key));

      public bool Remove(KeyValuePair<string, T> item) => Contains(item) && items.Remove(Key(item.Key));

      public bool TryGetValue(string key, out T value) => items.TryGetValue(Key(key), out value);

      public IEnumerator<KeyValuePair<string, T>> GetEnumerator() => items.Select(kv => new KeyValuePair<string, T>(kv.Key.AsString(), kv.Value)).GetEnumerator();

      IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
  }
}
