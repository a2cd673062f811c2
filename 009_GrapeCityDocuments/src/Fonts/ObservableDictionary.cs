/*
 * Wraps a Dictionary so that every change goes through a virtual method that calls OnChanged,
 * while reads go straight to the inner dictionary. BeginUpdate and EndUpdate nest through a depth
 * counter. A change made inside a batch only sets a pending flag, and Changed is raised once when
 * the outermost EndUpdate runs, and only if something changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// A dictionary whose changes go through overridable methods (AddItem, SetItem, RemoveItem,
  /// ClearItems) and raise Changed, once for a batch between BeginUpdate and EndUpdate.
  /// </summary>
  internal class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
  {
    protected readonly Dictionary<TKey, TValue> m_Items;
    /// <summary>State bits of derived dictionaries.</summary>
    protected int m_Flags;
    private int m_UpdateDepth;
    private bool m_ChangedInUpdate;

    public ObservableDictionary()
    {
      m_Items = new Dictionary<TKey, TValue>();
    }

    public ObservableDictionary(IEqualityComparer<TKey> comparer)
    {
      m_Items = new Dictionary<TKey, TValue>(comparer);
    }

    /// <summary>Raised after a change (after the last EndUpdate for a batch).</summary>
    public event EventHandler Changed;

    public void BeginUpdate() => m_UpdateDepth++;

    /// <summary>
    /// An EndUpdate without a matching BeginUpdate is ignored. For example, BeginUpdate,
    /// BeginUpdate, Add, EndUpdate raises nothing because the depth is still 1; the second
    /// EndUpdate raises Changed once and clears the flag.
    /// </summary>
    public void EndUpdate()
    {
      if (m_UpdateDepth > 0 && --m_UpdateDepth == 0 && m_ChangedInUpdate)
      {
        m_ChangedInUpdate = false;
        Changed?.Invoke(this, EventArgs.Empty);
      }
    }

    protected void OnChanged()
    {
      if (m_UpdateDepth > 0)
        m_ChangedInUpdate = true;
      else
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key before OnChanged runs, so a failed add raises
    /// nothing.
    /// </summary>
    protected virtual void AddItem(TKey key, TValue value)
    {
      m_Items.Add(key, value);
      OnChanged();
    }

    /// <summary>
    /// Raises Changed even when the key already held an equal value.
    /// </summary>
    protected virtual void SetItem(TKey key, TValue value)
    {
      m_Items[key] = value;
      OnChanged();
    }

    /// <summary>
    /// Removing a missing key returns false and raises nothing.
    /// </summary>
    protected virtual bool RemoveItem(TKey key)
    {
      if (!m_Items.Remove(key))
        return false;
      OnChanged();
      return true;
    }

    /// <summary>
    /// Raises Changed even when the dictionary was already empty.
    /// </summary>
    protected virtual void ClearItems()
    {
      m_Items.Clear();
      OnChanged();
    }

    public TValue this[TKey key]
    {
      get => m_Items[key];
      set => SetItem(key, value);
    }

    /// <summary>
    /// Keys and Values are the inner dictionary's read-only views, so they reflect later changes.
    /// </summary>
    public ICollection<TKey> Keys => m_Items.Keys;

    public ICollection<TValue> Values => m_Items.Values;

    public int Count => m_Items.Count;

    public bool IsReadOnly => false;

    public void Add(TKey key, TValue value) => AddItem(key, value);

    public void Add(KeyValuePair<TKey, TValue> item) => AddItem(item.Key, item.Value);

    public bool Remove(TKey key) => RemoveItem(key);

    /// <summary>
    /// Removes only when both the key and the value match, using the inner dictionary's pair
    /// comparison.
    /// </summary>
    public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && RemoveItem(item.Key);

    public void Clear() => ClearItems();

    public bool ContainsKey(TKey key) => m_Items.ContainsKey(key);

    public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>) m_Items).Contains(item);

    public bool TryGetValue(TKey key, out TValue value) => m_Items.TryGetValue(key, out value);

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>) m_Items).CopyTo(array, arrayIndex);

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => m_Items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => m_Items.GetEnumerator();
  }
}
