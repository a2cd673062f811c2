/*
 * Maps keys to values through weak references, so the map keeps neither keys nor values alive.
 * Entries sit in a list, and each lookup scans it, comparing keys by reference identity. Entries
 * whose key or value has been collected are dropped only when Count or Add runs.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
  internal class WeakKeyDictionary<TKey, TValue> where TKey : class where TValue : class
  {
    private readonly List<WeakKeyDictionary<TKey, TValue>.WeakEntry> entries = new List<WeakKeyDictionary<TKey, TValue>.WeakEntry>();

    public TValue this[TKey key]
    {
      get
      {
        // Keys are matched by reference, not by Equals; a missing key, or an entry whose value was
        // collected, yields null.
        foreach (WeakKeyDictionary<TKey, TValue>.WeakEntry entry in this.entries)
        {
          if ((object) entry.Key == (object) key)
            return entry.Value;
        }
        return default (TValue);
      }
      set
      {
        // An existing key gets a new weak reference to the value in place; otherwise the pair goes
        // through Add.
        foreach (WeakKeyDictionary<TKey, TValue>.WeakEntry entry in this.entries)
        {
          if ((object) entry.Key == (object) key)
          {
            entry.Value = value;
            return;
          }
        }
        this.Add(key, value);
      }
    }

    public int Count
    {
      get
      {
        this.RemoveDeadEntries();
        return this.entries.Count;
      }
    }

    /// <summary>
    /// A null value can't be told apart from a missing key, so both give false.
    /// </summary>
    public bool TryGetValue(TKey key, out TValue value)
    {
      value = this[key];
      return (object) value != null;
    }

    public void Add(TKey key, TValue value)
    {
      // Dead entries are purged first, so a key whose value was collected can be added again; a
      // key with a live value throws ArgumentException.
      this.RemoveDeadEntries();
      if (this.ContainsKey(key))
        throw new ArgumentException(LocalizedMessages.ExceptionCoreKeyExist);
      this.entries.Add(new WeakKeyDictionary<TKey, TValue>.WeakEntry(key, value));
    }

    public void Clear() => this.entries.Clear();

    public bool ContainsKey(TKey key) => (object) this[key] != null;

    /// <summary>
    /// Removes only the first entry whose key is the same object.
    /// </summary>
    public bool Remove(TKey key)
    {
      foreach (WeakKeyDictionary<TKey, TValue>.WeakEntry entry in this.entries)
      {
        if ((object) entry.Key == (object) key)
          return this.entries.Remove(entry);
      }
      return false;
    }

    private void RemoveDeadEntries()
    {
      int index = 0;
      while (index < this.entries.Count)
      {
        if (this.entries[index].IsAlive)
          ++index;
        else
          this.entries.RemoveAt(index);
      }
    }

    private sealed class WeakEntry
    {
      private readonly WeakReference keyReference;
      private WeakReference valueReference;

      /// <summary>
      /// An entry counts as dead once either its key or its value has been collected.
      /// </summary>
      public bool IsAlive
      {
        get
        {
          return this.keyReference.IsAlive && this.valueReference.IsAlive;
        }
      }

      public TKey Key
      {
        get
        {
          return !this.keyReference.IsAlive ? default (TKey) : this.keyReference.Target as TKey;
        }
      }

      public TValue Value
      {
        get
        {
          return !this.valueReference.IsAlive ? default (TValue) : this.valueReference.Target as TValue;
        }
        set
        {
          this.valueReference = new WeakReference((object) value);
        }
      }

      public WeakEntry(TKey key, TValue value)
      {
        this.keyReference = new WeakReference((object) key);
        this.valueReference = new WeakReference((object) value);
      }
    }
  }
}
