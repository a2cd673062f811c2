/*
 * Describes a named property: its default value, the type of its values, and the type that owns
 * it. Define builds a key and registers it in a static table keyed by owner type and lowercased
 * name, so GetKeysForType can later list the keys for each owner. Keys whose value type derives
 * from ListValueBase are marked CreateOnAccess, which makes PropertyBag create the value on first
 * read.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal partial class PropertyKey
  {
    private static Dictionary<Type, Dictionary<string, PropertyKey>> keysByType = new Dictionary<Type, Dictionary<string, PropertyKey>>();
    private string name;
    private Type instanceType;
    private Type ownerType;
    private object defaultValue;
    private bool createOnAccess;

    public PropertyKey(string name, object defaultValue, Type instanceType, Type ownerType)
    {
      this.Name = name;
      this.DefaultValue = defaultValue;
      this.InstanceType = instanceType;
      this.OwnerType = ownerType;
      if (!typeof (ListValueBase).IsAssignableFrom(instanceType))
        return;
      this.CreateOnAccess = true;
    }

    public string Name
    {
      get => this.name;
      set => this.name = value;
    }

    public Type InstanceType
    {
      get => this.instanceType;
      set => this.instanceType = value;
    }

    public Type OwnerType
    {
      get => this.ownerType;
      set => this.ownerType = value;
    }

    public object DefaultValue
    {
      get => this.defaultValue;
      set => this.defaultValue = value;
    }

    public bool CreateOnAccess
    {
      get => this.createOnAccess;
      set => this.createOnAccess = value;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an owner type that has no registered key.
    /// </summary>
    public static Dictionary<string, PropertyKey> GetKeysForType(Type ownerType) => PropertyKey.keysByType[ownerType];

    public static PropertyKey Define(string name, object defaultValue, Type instanceType, Type ownerType)
    {
      PropertyKey key = new PropertyKey(name, defaultValue, instanceType, ownerType);
      PropertyKey.RegisterKey(key);
      return key;
    }

    public static void RegisterKey(PropertyKey key)
    {
      Dictionary<string, PropertyKey> dictionary;
      if (!PropertyKey.keysByType.TryGetValue(key.OwnerType, out dictionary))
      {
        dictionary = new Dictionary<string, PropertyKey>();
        PropertyKey.keysByType[key.OwnerType] = dictionary;
      }
      // The table is keyed by the lowercased name, so "HAlignment" is stored as "halignment" while
      // Name keeps its original case for JSON. A second name that differs only in case makes Add
      // throw.
      dictionary.Add(key.Name.ToLowerInvariant(), key);
    }
  }
}
