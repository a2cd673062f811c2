/*
 * Stores values under PropertyKey entries, reports a key's default until a value is set, and
 * serializes the set values to JSON that is cached until something changes. The bags form a tree:
 * a value that is an IParentNode gets this bag as its Parent, and each change clears this cache
 * and walks up so the enclosing bags rebuild theirs. BuildEntries builds the JSON, WriteJsonValue
 * writes it and Json caches it. Equality and hashing compare that JSON, while cloning and the two
 * merge methods copy values between bags of the same concrete type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal class PropertyBag : IParentNode, ICloneable, IJsonWritable
  {
    private Dictionary<PropertyKey, object> properties = new Dictionary<PropertyKey, object>();
    public static readonly object SyncRoot = new object();
    private string json;
    private bool replaceOnMerge;
    private IParentNode parent;
    private static readonly JsonWriterOptions WriterOptions = new JsonWriterOptions()
    {
      Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
    };

    public Dictionary<PropertyKey, object> Properties => this.properties;

    public bool HasProperties => this.properties.Count > 0;

    public bool ReplaceOnMerge
    {
      get => this.replaceOnMerge;
      set => this.replaceOnMerge = value;
    }

    public string Json
    {
      get
      {
        if (this.json == null)
          this.json = this.SerializeJson();
        return this.json;
      }
    }

    /// <summary>
    /// Clears this cache and the nearest enclosing bag's cache, which then continues upward.
    /// Non-bag nodes such as lists are skipped over. It continues even when this cache is already
    /// empty, since ancestors may have built their JSON without this one's.
    /// </summary>
    public void InvalidateCache()
    {
      this.json = null;
      for (IParentNode node = this.Parent; node != null; node = node.Parent)
      {
        if (node is PropertyBag bag)
        {
          bag.InvalidateCache();
          break;
        }
      }
    }

    public IParentNode Parent
    {
      get => this.parent;
      set => this.parent = value;
    }

    private void Adopt(object value)
    {
      if (value is IParentNode child)
        child.Parent = (IParentNode) this;
    }

    /// <summary>
    /// value == obj compares references, so passing the same object returns early without touching
    /// the cache. Setting an int such as 2 twice boxes two separate objects, so the value is still
    /// replaced and the cache cleared. The old child's Parent is cleared before the new value is
    /// adopted.
    /// </summary>
    public void SetValue(PropertyKey key, object value)
    {
      object obj;
      if (this.properties.TryGetValue(key, out obj))
      {
        if (value == obj)
          return;
        if (obj is IParentNode oldChild)
          oldChild.Parent = (IParentNode) null;
      }
      this.properties[key] = value;
      if (value is IParentNode newChild)
        newChild.Parent = (IParentNode) this;
      this.InvalidateCache();
    }

    /// <summary>
    /// The cache is cleared here, so Json no longer shows the removed key.
    /// </summary>
    public void RemoveValue(PropertyKey key)
    {
      if (!this.properties.ContainsKey(key))
        return;
      this.properties.Remove(key);
      this.InvalidateCache();
    }

    public bool HasValue(PropertyKey key) => this.properties.ContainsKey(key);

    /// <summary>
    /// The cast unboxes, so T must match the stored type exactly. An int stored under a double key
    /// throws InvalidCastException, and a stored null throws for a value-type T.
    /// </summary>
    public T GetValue<T>(PropertyKey key) => (T) this.ResolveValue(key);

    public object ResolveValue(PropertyKey key)
    {
      object obj;
      if (!this.properties.TryGetValue(key, out obj))
      {
        // A key whose instance type derives from ListValueBase is created on first read with a
        // parameterless constructor, then stored and adopted, so a read can add an entry. The
        // cache is not cleared here.
        if (!key.CreateOnAccess)
          return key.DefaultValue;
        object instance = Activator.CreateInstance(key.InstanceType);
        this.properties.Add(key, instance);
        this.Adopt(instance);
        return instance;
      }
      return obj;
    }

    public virtual object BuildEntries()
    {
      List<ValueTuple<string, object>> valueTupleList = new List<ValueTuple<string, object>>();
      foreach (KeyValuePair<PropertyKey, object> keyValuePair in this.properties)
      {
        // A value that implements the non-generic ICollection and has Count 0 is left out, as is a
        // nested bag whose entries come back null. Any other nested bag becomes its own sorted
        // entry list and is written as a nested object.
        if (!(keyValuePair.Value is System.Collections.ICollection collection) || collection.Count != 0)
        {
          object entryValue = keyValuePair.Value;
          if (keyValuePair.Value is PropertyBag bag)
          {
            entryValue = bag.BuildEntries();
            if (entryValue == null)
              continue;
          }
          valueTupleList.Add(new ValueTuple<string, object>(keyValuePair.Key.Name, entryValue));
        }
      }
      // Sorting by name makes the JSON independent of insertion order, which Equals and
      // GetHashCode depend on. With WrapText set to true and Indent set to 2, the result is
      // {"Indent":2,"WrapText":true}.
      valueTupleList.Sort((Comparison<ValueTuple<string, object>>) ((x, y) => x.Item1.CompareTo(y.Item1)));
      return (object) valueTupleList;
    }

    public virtual void WriteJson(ref Utf8JsonWriter writer)
    {
      object entries = this.BuildEntries();
      if (entries != null)
      {
        PropertyBag.WriteJsonValue(entries, ref writer);
      }
      else
      {
        // An override may return null, and an empty object is written in that case.
        writer.WriteStartObject();
        writer.WriteEndObject();
      }
    }

    public static void WriteJsonValue(object value, ref Utf8JsonWriter writer)
    {
      if (value == null)
      {
        writer.WriteNullValue();
      }
      else
      {
        // The checks run in this order: writers first, then name and value pairs as an object,
        // then strings. Strings come before the IEnumerable check so a string is not written as an
        // array of chars.
        if (value is IJsonWritable writable)
        {
          writable.WriteJson(ref writer);
        }
        else
        {
          if (value is IEnumerable<ValueTuple<string, object>> valueTuples)
          {
            writer.WriteStartObject();
            foreach (ValueTuple<string, object> valueTuple in valueTuples)
            {
              writer.WritePropertyName(valueTuple.Item1);
              PropertyBag.WriteJsonValue(valueTuple.Item2, ref writer);
            }
            writer.WriteEndObject();
          }
          else if (value is string str)
          {
            writer.WriteStringValue(str);
          }
          else
          {
            // Only int, uint, double, float and bool become JSON numbers or booleans. Enums are
            // written by name. Anything else, including long and decimal, falls to ToString and is
            // written as a string.
            if (value is System.Collections.IEnumerable enumerable)
            {
              writer.WriteStartArray();
              foreach (object item in enumerable)
                PropertyBag.WriteJsonValue(item, ref writer);
              writer.WriteEndArray();
            }
            else if (value is int intValue)
              writer.WriteNumberValue(intValue);
            else if (value is uint uintValue)
              writer.WriteNumberValue(uintValue);
            else if (value is double doubleValue)
              writer.WriteNumberValue(doubleValue);
            else if (value is float floatValue)
              writer.WriteNumberValue(floatValue);
            else if (value is bool flag)
              writer.WriteBooleanValue(flag);
            else if (value is Enum enumValue)
              writer.WriteStringValue(enumValue.ToString());
            else
              writer.WriteStringValue(value.ToString());
          }
        }
      }
    }

    public string SerializeJson()
    {
      MemoryStream memoryStream = new MemoryStream();
      Utf8JsonWriter writer = new Utf8JsonWriter((Stream) memoryStream, PropertyBag.WriterOptions);
      this.WriteJson(ref writer);
      // Flush pushes the buffered bytes into the stream, and the position is reset to 0 so the
      // reader starts at the beginning; without either step the string would come out empty or
      // short.
      writer.Flush();
      memoryStream.Position = 0L;
      return new StreamReader((Stream) memoryStream).ReadToEnd();
    }

    object ICloneable.Clone() => this.CloneProperties();

    /// <summary>
    /// The copy is created with Activator.CreateInstance of the concrete type, so subclasses need a
    /// parameterless constructor. ICloneable values are cloned and adopted; other values are shared
    /// and keep their existing Parent. ReplaceOnMerge, the Parent and the JSON cache are not
    /// carried over.
    /// </summary>
    public virtual object CloneProperties()
    {
      PropertyBag instance = Activator.CreateInstance(this.GetType()) as PropertyBag;
      foreach (KeyValuePair<PropertyKey, object> keyValuePair in this.properties)
      {
        object obj = null;
        if (keyValuePair.Value is ICloneable)
          obj = (keyValuePair.Value as ICloneable).Clone();
        else
          obj = keyValuePair.Value;
        instance.properties.Add(keyValuePair.Key, obj);
        if (keyValuePair.Value is ICloneable)
          instance.Adopt(obj);
      }
      return (object) instance;
    }

    /// <summary>
    /// Because the hash is the JSON's hash, changing a bag that is used as a key in a dictionary or
    /// set changes its hash.
    /// </summary>
    public override int GetHashCode() => this.Json.GetHashCode();

    public override bool Equals(object obj)
    {
      // The types must match exactly, so a subclass never equals its base type even when the JSON
      // is the same.
      return obj != null && !(obj.GetType() != this.GetType()) && (obj as PropertyBag).Json == this.Json;
    }

    /// <summary>
    /// Fills only keys that are absent or null in this bag, recursing into nested bags of the same
    /// type unless they are marked ReplaceOnMerge. Returns true if anything was added. Null source
    /// values are ignored, and a source of another type returns false. The cache is invalidated
    /// when anything was added.
    /// </summary>
    public bool MergeMissing(PropertyBag source, bool recursive = true)
    {
      if (source == null || source.GetType() != this.GetType())
        return false;
      bool flag = false;
      foreach (KeyValuePair<PropertyKey, object> keyValuePair in source.properties)
      {
        if (keyValuePair.Value != null)
        {
          // If this bag holds Indent 2 and the source holds Indent 5 and WrapText true, WrapText
          // is copied, Indent stays 2, and the method returns true.
          if (!this.properties.ContainsKey(keyValuePair.Key) || this.properties[keyValuePair.Key] == null)
          {
            if (keyValuePair.Value is ICloneable)
              this.properties[keyValuePair.Key] = (keyValuePair.Value as ICloneable).Clone();
            else
              this.properties[keyValuePair.Key] = keyValuePair.Value;
            flag = true;
            this.Adopt(this.properties[keyValuePair.Key]);
          }
          else
          {
            object current = this.properties[keyValuePair.Key];
            if (current is PropertyBag bag && !bag.ReplaceOnMerge && current.GetType() == keyValuePair.Value.GetType() && bag.MergeMissing(keyValuePair.Value as PropertyBag))
              flag = true;
          }
        }
      }
      if (flag)
        this.InvalidateCache();
      return flag;
    }

    /// <summary>
    /// Source values win. An absent or null local key takes the source value, even a null one. A
    /// null source value, or a value of a different type, replaces the local value. A nested bag of
    /// the same type that is not marked ReplaceOnMerge is merged recursively, and any other value
    /// is replaced. ICloneable values are cloned and adopted. A source of a different type returns
    /// false.
    /// </summary>
    public bool MergeOverwrite(PropertyBag source)
    {
      if (source == null || source.GetType() != this.GetType())
        return false;
      bool flag = false;
      foreach (KeyValuePair<PropertyKey, object> keyValuePair in source.properties)
      {
        if (!this.properties.ContainsKey(keyValuePair.Key) || this.properties[keyValuePair.Key] == null)
        {
          if (keyValuePair.Value is ICloneable)
            this.properties[keyValuePair.Key] = (keyValuePair.Value as ICloneable).Clone();
          else
            this.properties[keyValuePair.Key] = keyValuePair.Value;
          flag = true;
          this.Adopt(this.properties[keyValuePair.Key]);
        }
        else
        {
          object current = this.properties[keyValuePair.Key];
          if (keyValuePair.Value == null || current.GetType() != keyValuePair.Value.GetType())
          {
            if (keyValuePair.Value is ICloneable)
              this.properties[keyValuePair.Key] = (keyValuePair.Value as ICloneable).Clone();
            else
              this.properties[keyValuePair.Key] = keyValuePair.Value;
            flag = true;
            this.Adopt(this.properties[keyValuePair.Key]);
          }
          else if (current is PropertyBag bag && !bag.ReplaceOnMerge)
          {
            if (bag.MergeOverwrite(keyValuePair.Value as PropertyBag))
              flag = true;
          }
          else
          {
            // The value is replaced even when the two are equal, so merging Indent 2 into Indent 2
            // still returns true and clears the cache.
            if (keyValuePair.Value is ICloneable)
              this.properties[keyValuePair.Key] = (keyValuePair.Value as ICloneable).Clone();
            else
              this.properties[keyValuePair.Key] = keyValuePair.Value;
            flag = true;
            this.Adopt(this.properties[keyValuePair.Key]);
          }
        }
      }
      if (flag)
        this.InvalidateCache();
      return flag;
    }
  }
}
