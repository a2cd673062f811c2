using System;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Typed wrappers of the objects of dictionaries and arrays. A wrapper made for an entry
  /// takes the entry's place, so the entry gives the same wrapper each time and is written
  /// through it.
  /// </summary>
  internal static class PdfObjectHelper
  {
    /// <summary>
    /// The wrapper of the entry: the entry itself when it is one already; else the entry's object
    /// (followed through references) as TObj, wrapped by create and put in its place. Null when
    /// the entry is missing or of another type.
    /// </summary>
    public static TWrapper Get<TWrapper, TObj>(IPdfDict dict, PdfName key, EldeRaDocument doc, Func<EldeRaDocument, TObj, TWrapper> create)
      where TWrapper : class
      where TObj : class, IPdfObject
    {
      if (dict == null || !dict.Dict.TryGetValue(key, out var entry) || entry == null)
        return null;
      if (entry is TWrapper existing)
        return existing;
      if (!(entry.Resolve() is TObj value))
        return null;
      var wrapper = create(doc, value);
      if (wrapper is IPdfObject obj)
        dict.Dict[key] = obj;
      return wrapper;
    }

    /// <summary>The wrapper of the entry (see Get); when the entry is missing, a new wrapper put in its place.</summary>
    public static TWrapper GetOrCreate<TWrapper, TObj>(IPdfDict dict, PdfName key, EldeRaDocument doc, Func<TWrapper> createNew, Func<EldeRaDocument, TObj, TWrapper> load)
      where TWrapper : class
      where TObj : class, IPdfObject
    {
      var wrapper = Get(dict, key, doc, load);
      if (wrapper != null)
        return wrapper;
      wrapper = createNew();
      if (dict != null && wrapper is IPdfObject obj)
        dict.Dict[key] = obj;
      return wrapper;
    }

    /// <summary>The wrapper of an object (followed through references) as TObj; null when it is of another type.</summary>
    public static TWrapper GetDirectObject<TWrapper, TObj>(EldeRaDocument doc, IPdfObject obj, Func<EldeRaDocument, TObj, TWrapper> create)
      where TWrapper : class
      where TObj : class, IPdfObject
    {
      if (obj is TWrapper existing)
        return existing;
      return obj.Resolve() is TObj value ? create(doc, value) : null;
    }

    /// <summary>As GetDirectObject; a new wrapper is then given to initialize.</summary>
    public static TWrapper GetDirectObject<TWrapper, TObj>(EldeRaDocument doc, IPdfObject obj, Action<TWrapper> initialize, Func<EldeRaDocument, TObj, TWrapper> create)
      where TWrapper : class
      where TObj : class, IPdfObject
    {
      if (obj is TWrapper existing)
        return existing;
      var wrapper = obj.Resolve() is TObj value ? create(doc, value) : null;
      if (wrapper != null)
        initialize?.Invoke(wrapper);
      return wrapper;
    }

    /// <summary>The wrapper of an item of an array (see Get), put in the item's place.</summary>
    public static TWrapper GetItem<TWrapper, TObj>(IPdfArray array, int index, EldeRaDocument doc, Func<EldeRaDocument, TObj, TWrapper> create)
      where TWrapper : class
      where TObj : class, IPdfObject
    {
      var item = array?.GetItem(index);
      if (item == null)
        return null;
      if (item is TWrapper existing)
        return existing;
      if (!(item.Resolve() is TObj value))
        return null;
      var wrapper = create(doc, value);
      if (wrapper is IPdfObject obj)
        array.Array[index] = obj;
      return wrapper;
    }

    /// <summary>The count of items of an array entry (0 when missing; 1 for a single object where an array may stand).</summary>
    public static int GetArrayCount(IPdfDict dict, PdfName key, bool singleCounts)
    {
      if (dict == null || !dict.Dict.TryGetValue(key, out var entry))
        return 0;
      var value = entry.Resolve();
      // A collection wrapper standing in the entry counts its array.
      if (value is GrapeCity.Documents.Pdf.Wrappers.PdfWrapperBase wrapper)
        value = wrapper.PdfObject;
      if (value is IPdfArray array)
        return array.Array.Count;
      return value == null || value is IPdfNull || !singleCounts ? 0 : 1;
    }
  }
}
