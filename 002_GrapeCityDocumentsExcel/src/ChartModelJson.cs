// The workbook JSON of a relative and an absolute user shape of a chart (c:relSizeAnchor, c:absSizeAnchor):
// ChartModelReader/ChartXmlWriter name them UserShape (UserShapeList.c) and UserShapeEntryModel (UserShapeList.d).
global using UserShape = GrapeCity.Documents.Excel.Drawing.OOModels.RelativeAnchor;
global using UserShapeEntryModel = GrapeCity.Documents.Excel.Drawing.OOModels.AbsoluteAnchor;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook JSON of the chart and drawing model parts that the chart writer and reader
    /// give no form of their own: a part is an object with one property per field of the model
    /// (its name the field's), values as JSON values (enums by name, byte arrays in base 64, lists
    /// as arrays), and a "$type" where the part is of a kind other than the field declares (a chart
    /// group, an axis, a fill). The reader makes the model back from that object, so what the
    /// writer writes reads back to the same model.
    /// </summary>
    internal static class ChartModelJson
    {
        private const string TypeProperty = "$type";

        private const int MaxDepth = 64;

        /// <summary>Writes a model part as the value the writer stands at (after a property name or in an array).</summary>
        public static void Write(JsonWriter2 writer, object model, Type declaredType)
        {
            JToken token = ToToken(model, declaredType, new HashSet<object>(ReferenceEqualityComparer.Instance), 0);
            if (writer.RequiresSeparator())
            {
                writer.WriteRaw(",");
            }
            writer.WriteRawValue(token.ToString(Formatting.None));
            writer.SetState(JsonWriteToken.EndWriteObject);
        }

        /// <summary>
        /// Reads a model part from the value the reader stands at, or from the value of the property
        /// name it stands at; the reader is left on the value's last token.
        /// </summary>
        public static T Read<T>(JsonTokenReader reader)
        {
            if (reader.TokenType == JsonToken.PropertyName || reader.TokenType == JsonToken.None)
            {
                reader.Read();
            }
            if (reader.TokenType == JsonToken.Null)
            {
                return default(T);
            }
            JToken token = JToken.ReadFrom(reader);
            return (T)FromToken(token, typeof(T), 0);
        }

        private static JToken ToToken(object value, Type declaredType, HashSet<object> seen, int depth)
        {
            if (value == null || depth > MaxDepth)
            {
                return JValue.CreateNull();
            }
            Type type = value.GetType();
            if (value is string text)
            {
                return new JValue(text);
            }
            if (type.IsEnum)
            {
                return new JValue(value.ToString());
            }
            if (type.IsPrimitive || value is decimal)
            {
                return new JValue(value);
            }
            if (value is byte[] bytes)
            {
                return new JValue(Convert.ToBase64String(bytes));
            }
            if (value is IDictionary dictionary)
            {
                JObject map = new JObject();
                foreach (DictionaryEntry entry in dictionary)
                {
                    map[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToToken(entry.Value, typeof(object), seen, depth + 1);
                }
                return map;
            }
            if (value is IEnumerable items && !(value is string))
            {
                Type elementType = ElementType(type);
                JArray array = new JArray();
                foreach (object item in items)
                {
                    array.Add(ToToken(item, elementType, seen, depth + 1));
                }
                return array;
            }
            if (!type.IsValueType && !seen.Add(value))
            {
                return JValue.CreateNull();
            }
            JObject result = new JObject();
            Type declared = Nullable.GetUnderlyingType(declaredType) ?? declaredType;
            if (type != declared)
            {
                result[TypeProperty] = type.FullName;
            }
            foreach (FieldInfo field in Fields(type))
            {
                object fieldValue = field.GetValue(value);
                if (fieldValue != null)
                {
                    result[field.Name] = ToToken(fieldValue, field.FieldType, seen, depth + 1);
                }
            }
            if (!type.IsValueType)
            {
                seen.Remove(value);
            }
            return result;
        }

        private static object FromToken(JToken token, Type type, int depth)
        {
            if (token == null || token.Type == JTokenType.Null || depth > MaxDepth)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return (string)token;
            }
            if (target.IsEnum)
            {
                return token.Type == JTokenType.String ? Enum.Parse(target, (string)token) : Enum.ToObject(target, (long)token);
            }
            if (target.IsPrimitive || target == typeof(decimal))
            {
                return Convert.ChangeType(((JValue)token).Value, target, CultureInfo.InvariantCulture);
            }
            if (target == typeof(byte[]))
            {
                return Convert.FromBase64String((string)token);
            }
            if (token is JObject obj && obj[TypeProperty] != null)
            {
                Type named = typeof(ChartModelJson).Assembly.GetType((string)obj[TypeProperty]);
                if (named != null && target.IsAssignableFrom(named))
                {
                    target = named;
                }
            }
            if (token is JArray array)
            {
                Type elementType = ElementType(target);
                if (target.IsArray)
                {
                    Array made = Array.CreateInstance(elementType, array.Count);
                    for (int i = 0; i < array.Count; i++)
                    {
                        made.SetValue(FromToken(array[i], elementType, depth + 1), i);
                    }
                    return made;
                }
                IList list = (IList)Create(target.IsInterface || target.IsAbstract ? typeof(List<>).MakeGenericType(elementType) : target);
                foreach (JToken item in array)
                {
                    list.Add(FromToken(item, elementType, depth + 1));
                }
                return list;
            }
            if (!(token is JObject fields))
            {
                return target == typeof(object) ? ((JValue)token).Value : null;
            }
            if (typeof(IDictionary).IsAssignableFrom(target))
            {
                IDictionary map = (IDictionary)Create(target);
                Type[] arguments = target.IsGenericType ? target.GetGenericArguments() : new[] { typeof(string), typeof(object) };
                foreach (JProperty property in fields.Properties())
                {
                    map[Convert.ChangeType(property.Name, arguments[0], CultureInfo.InvariantCulture)] = FromToken(property.Value, arguments[1], depth + 1);
                }
                return map;
            }
            if (target.IsAbstract || target.IsInterface || target == typeof(object))
            {
                return null;
            }
            object model = Create(target);
            foreach (FieldInfo field in Fields(target))
            {
                JToken value = fields[field.Name];
                if (value != null)
                {
                    field.SetValue(model, FromToken(value, field.FieldType, depth + 1));
                }
            }
            return model;
        }

        /// <summary>The fields a part is written with: its instance fields, public or not, the inherited ones too (a kind's own field first).</summary>
        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            HashSet<string> names = new HashSet<string>();
            for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    if (names.Add(field.Name))
                    {
                        yield return field;
                    }
                }
            }
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            foreach (Type face in type.GetInterfaces())
            {
                if (face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    return face.GetGenericArguments()[0];
                }
            }
            return typeof(object);
        }

        private static object Create(Type type)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
