using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Small helpers over collections and streams.
  /// </summary>
  internal static class CollectionUtil
  {
    /// <summary>Copies every entry of source into target (an entry of the same key is replaced).</summary>
    internal static void CopyEntries<TKey, TValue>(IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
    {
      foreach (var kv in source)
        target[kv.Key] = kv.Value;
    }

    /// <summary>The index of the first item that matches; -1 when none does.</summary>
    internal static int IndexOfFirst<T>(IEnumerable<T> items, Func<T, bool> match)
    {
      int index = 0;
      foreach (var item in items)
      {
        if (match(item))
          return index;
        index++;
      }
      return -1;
    }

    /// <summary>The index of the first item that matches; -1 when none does.</summary>
    internal static int FindIndex<T>(IList<T> items, Predicate<T> match)
    {
      for (int i = 0; i < items.Count; i++)
        if (match(items[i]))
          return i;
      return -1;
    }

    /// <summary>Writes a byte count times.</summary>
    internal static void WriteRepeated(Stream stream, byte value, int count)
    {
      for (int i = 0; i < count; i++)
        stream.WriteByte(value);
    }
  }
}
