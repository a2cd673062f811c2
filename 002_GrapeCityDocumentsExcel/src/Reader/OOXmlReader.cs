/*
 * Parses a JSON stream into a tree of JsonObject, JsonArray and scalar values, then writes that
 * tree back out as compact JSON text on a GraphicData's DataChart. JsonStreamReader runs the
 * parser once and keeps only the serialized string, not the tree. JsonObject pairs an optional
 * name with a PropertyBag, and enumerating it yields the name under "n_" first, then the entries.
 * Serialization puts a comma after every value and trims the last one at each closing bracket and
 * at the very end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Reader
{
  internal class JsonStreamReader : JsonConverterBase
  {
    GraphicData _fmla;

    public JsonStreamReader(GraphicData fmla, LoadOptions options)
    {
      _fmla = fmla;
      Options = options;
    }

    public override void Read(Stream file)
    {
      using (var parser = JsonReaderFactory.Create(file))
      {
        parser.ExpandVal = true;

        parser.Read();

        JsonObject jo = parser.ReadObject() as JsonObject;

        _fmla.DataChart = new VmlDrawingModel()
        {
          Content = jo.ToString()
        };
      }
    }
  }

  internal class JsonObject : IEnumerable<KeyValuePair<string, object>>
  {
    string _obj_n;
    PropertyBag _array;

    public string Name => _obj_n;
    public PropertyBag Entries => _array;
    /// <summary>
    /// Null when there is no "c_" entry or its value is not a JsonArray.
    /// </summary>
    public JsonArray Items => Entries["c_"] as JsonArray;

    public JsonObject(string name, List<PropertyEntry> jsonData)
    {
      _obj_n = name;
      _array = new PropertyBag(jsonData);
    }

    /// <summary>
    /// AppendValue always leaves a trailing comma after the root value, so it is trimmed here; for
    /// example, an object with a=1 is built as {"a":1}, and returned as {"a":1}.
    /// </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      AppendValue(this, sb);

      string s = sb.ToString();

      if (s.EndsWith(",", StringComparison.Ordinal))
      {
        sb.Remove(sb.Length - 1, 1);
      }

      return sb.ToString();
    }

    /// <summary>
    /// Writes each value followed by a comma, recursing into containers. Any type not matched
    /// below, including null, is written as null.
    /// </summary>
    public void AppendValue(object item, StringBuilder sb)
    {
      if (item is string)
      {
        JsonStringBuilder.AppendEscape(sb, (string)item);
        sb.Append(',');
        return;
      }

      if (item is bool)
      {
        bool v = (bool)item;
        // bool.ToString gives "True" or "False", so it is lowercased to match the JSON literals.
        sb.Append(v.ToString().ToLowerInvariant()).Append(',');

        return;
      }

      if (item is int)
      {
        int v = (int)item;
        sb.Append(v).Append(',');

        return;
      }

      if (item is double)
      {
        double v = (double)item;
        // G17 with the invariant culture keeps enough digits to round-trip the double and always
        // uses a dot as the decimal separator.
        sb.Append(v.ToString("G17", CultureInfo.InvariantCulture)).Append(',');

        return;
      }

      if (item is JsonObject)
      {
        sb.Append('{');

        foreach (var kvp in (JsonObject)item)
        {
          sb.Append('"').Append(kvp.Key).Append('"').Append(':');
          AppendValue(kvp.Value, sb);
        }

        // For an empty object the last character is '{', so nothing is trimmed and {} results.
        if (sb.Length > 0 && sb[sb.Length - 1] == ',')
        {
          sb.Length--;
        }

        sb.Append("},");

        return;
      }

      if (item is JsonArray)
      {
        sb.Append('[');

        // Trace for the list 1, "x": '[' then 1, then "x", then the final comma is dropped and ],
        // is added, giving [1,"x"],
        foreach (var val in (JsonArray)item)
        {
          AppendValue(val, sb);
        }

        if (sb.Length > 0 && sb[sb.Length - 1] == ',')
        {
          sb.Length--;
        }

        sb.Append("],");

        return;
      }

      sb.Append("null").Append(',');
    }

    /// <summary>
    /// Name is emitted only when non-empty, and before the entries, which follow in list order.
    /// </summary>
    private IEnumerable<KeyValuePair<string, object>> GetProps()
    {
      if (!string.IsNullOrEmpty(Name))
      {
        yield return new KeyValuePair<string, object>("n_", Name);
      }

      foreach (PropertyEntry jd in Entries)
      {
        yield return new KeyValuePair<string, object>(jd.Name, jd.Value);
      }
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
    {
      return GetProps().GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }

  /// <summary>
  /// Keeps the same PropertyEntry instances in a list for order and a dictionary for lookup.
  /// </summary>
  internal class PropertyBag : IEnumerable<PropertyEntry>
  {
    List<PropertyEntry> _list;

    Dictionary<string, PropertyEntry> _dic;

    public int Count => _list.Count;

    /// <summary>
    /// On duplicate names the first entry wins in the dictionary, but all of them stay in the list.
    /// Enumeration therefore shows every duplicate, while the indexer returns the first. With null
    /// input the dictionary is never created.
    /// </summary>
    public PropertyBag(List<PropertyEntry> jsonData)
    {
      _list = jsonData;

      if (jsonData != null)
      {
        _dic = new Dictionary<string, PropertyEntry>();

        foreach (var jd in jsonData)
        {
          if (!_dic.ContainsKey(jd.Name))
          {
            _dic.Add(jd.Name, jd);
          }
        }
      }
    }

    public bool ContainsKey(string key)
    {
      return _dic.ContainsKey(key);
    }

    [System.Runtime.CompilerServices.IndexerName("Data")]
    public object this[string name]
    {
      get
      {
        // A missing key and a stored null value both come back as null.
        if (_dic.TryGetValue(name, out var kvp) && kvp != null)
        {
          return kvp.Value;
        }

        return null;
      }
    }

    /// <summary>
    /// Returns false and changes nothing when the name already exists.
    /// </summary>
    public bool Add(string name, object value)
    {
      if (!ContainsKey(name))
      {
        PropertyEntry kvp = new PropertyEntry()
        {
          Name = name,
          Value = value
        };

        _list.Add(kvp);
        _dic.Add(name, kvp);

        return true;
      }

      return false;
    }

    /// <summary>
    /// An existing entry is updated in place, so its position in the list is kept.
    /// </summary>
    public void Set(string key, object value)
    {
      if (_dic.TryGetValue(key, out var oldval))
      {
        oldval.Value = value;
      }
      else
      {
        PropertyEntry kvp = new PropertyEntry()
        {
          Name = key,
          Value = value
        };
        _list.Add(kvp);
        _dic.Add(key, kvp);
      }
    }

    public bool Remove(string key)
    {
      if (_dic.TryGetValue(key, out var oldval))
      {
        _dic.Remove(key);

        // Removes that exact instance, because PropertyEntry does not override Equals. Later
        // duplicates from the constructor stay in the list but are no longer reachable by key.
        return _list.Remove(oldval);
      }

      return false;
    }

    public IEnumerator<PropertyEntry> GetEnumerator()
    {
      return _list.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _list.GetEnumerator();
    }
  }

  /// <summary>
  /// Wraps the given list without copying, so later changes to that list show through.
  /// </summary>
  internal class JsonArray : IReadOnlyList<object>
  {
    List<object> _list;

    public object this[int index] => _list[index];

    public int Count => _list.Count;

    public JsonArray(List<object> list)
    {
      _list = list;
    }

    public IEnumerator<object> GetEnumerator()
    {
      return _list.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return _list.GetEnumerator();
    }
  }

  internal class PropertyEntry
  {
    string _key;
    object _value;


    public string Name
    {
      get => _key;
      set => _key = value;
    }

    public object Value
    {
      get => _value;
      set => _value = value;
    }

    public int AsInt => Convert.ToInt32(Value);

    /// <summary>
    /// The invariant culture means a string such as "1.5" converts the same under any current
    /// culture.
    /// </summary>
    public double AsDouble => Convert.ToDouble(Value, CultureInfo.InvariantCulture);

    public string AsString => Convert.ToString(Value);

    public bool AsBool => JsonHelper.IsTrue(Value);
  }
}
