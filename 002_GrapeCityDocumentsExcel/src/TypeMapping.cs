using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// How a converter reads, writes and creates values of one type by reflection: its readable
    /// properties by name, and a creator that calls the given constructor with the values of the
    /// named properties in constructor order.
    /// </summary>
    internal sealed class TypeMapping
    {
        private readonly Type type;
        private readonly Dictionary<string, PropertyInfo> properties;
        private readonly Func<object[], object> creator;

        private TypeMapping(Type type, Dictionary<string, PropertyInfo> properties, Func<object[], object> creator)
        {
            this.type = type;
            this.properties = properties;
            this.creator = creator;
        }

        /// <summary>
        /// Maps the public instance properties of <paramref name="type"/>; the creator calls
        /// <paramref name="constructor"/>, whose parameters take the properties named in
        /// <paramref name="parameterNames"/>, in that order. An argument left null for a value-type
        /// parameter becomes that type's default.
        /// </summary>
        public static TypeMapping Create(Type type, ConstructorInfo constructor, string[] parameterNames)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (constructor == null)
                throw new ArgumentException("The type " + type + " has no constructor taking " + string.Join(", ", parameterNames) + ".", nameof(constructor));
            Dictionary<string, PropertyInfo> map = new Dictionary<string, PropertyInfo>(StringComparer.Ordinal);
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length == 0 && !map.ContainsKey(property.Name))
                    map.Add(property.Name, property);
            }
            ParameterInfo[] parameters = constructor.GetParameters();
            Func<object[], object> create = args =>
            {
                object[] values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    object value = args != null && i < args.Length ? args[i] : null;
                    Type parameterType = parameters[i].ParameterType;
                    if (value == null && parameterType.IsValueType && Nullable.GetUnderlyingType(parameterType) == null)
                        value = Activator.CreateInstance(parameterType);
                    values[i] = value;
                }
                return constructor.Invoke(values);
            };
            return new TypeMapping(type, map, create);
        }

        /// <summary>
        /// The declared type of the named property (what its value is read and written as).
        /// </summary>
        public Type GetProperty(string name)
        {
            return Find(name).PropertyType;
        }

        /// <summary>
        /// The value of the named property of <paramref name="target"/>.
        /// </summary>
        public object GetValue(object target, string name)
        {
            return Find(name).GetValue(target);
        }

        /// <summary>
        /// Creates an instance from constructor arguments given in the mapped order.
        /// </summary>
        public Func<object[], object> GetCreator()
        {
            return creator;
        }

        private PropertyInfo Find(string name)
        {
            PropertyInfo property;
            if (!properties.TryGetValue(name, out property))
                throw new ArgumentException("The type " + type + " has no property " + name + ".", nameof(name));
            return property;
        }
    }

    /// <summary>
    /// A thread-safe cache that builds each value once from its key with the given factory.
    /// </summary>
    internal sealed class TypeMappingCache<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, TValue> values = new ConcurrentDictionary<TKey, TValue>();
        private readonly Func<TKey, TValue> factory;

        public TypeMappingCache(Func<TKey, TValue> factory)
        {
            this.factory = factory;
        }

        public TValue Get(TKey key)
        {
            return values.GetOrAdd(key, factory);
        }
    }
}
