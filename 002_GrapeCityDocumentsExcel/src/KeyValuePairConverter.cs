/*
 * Converts KeyValuePair values, including nullable ones, to and from JSON objects with a key
 * property and a value property. A per-type mapping is built once through reflection and then
 * cached. It supplies the two properties and the two-argument constructor, so reading builds the
 * pair only after every property has been consumed.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel;
internal class KeyValuePairConverter : JsonConverterBase
{
	private const string sKey = "Key";

	private const string sValue = "Value";

	private static readonly TypeMappingCache<Type, TypeMapping> s_mappingCache = new TypeMappingCache<Type, TypeMapping>(CreateMapping);

	/// <summary>
	/// Uses the closed pair type's two generic arguments to find the constructor that takes the key
	/// and then the value.
	/// </summary>
	private static TypeMapping CreateMapping(Type type)
	{
		Type[] genericArguments = type.GetGenericArguments();
		Type propertyType = genericArguments[0];
		Type propertyType2 = genericArguments[1];
		return TypeMapping.Create(type, type.GetConstructor(new Type[2] { propertyType, propertyType2 }), new string[2] { "Key", "Value" });
	}

	public override void WriteValue(JsonWriter writer, object value, SerializerContext context)
	{
		TypeMapping mapping = s_mappingCache.Get(value.GetType());
		// If the context's contract resolver is a NameResolver, it chooses the written property
		// names; otherwise the literal names are used.
		NameResolver nameResolver = context.ContractResolver as NameResolver;
		writer.WriteStartObject();
		writer.WritePropertyName((nameResolver != null) ? nameResolver.ResolvePropertyName("Key") : "Key");
		context.Serialize(writer, mapping.GetValue(value, "Key"), mapping.GetProperty("Key"));
		writer.WritePropertyName((nameResolver != null) ? nameResolver.ResolvePropertyName("Value") : "Value");
		context.Serialize(writer, mapping.GetValue(value, "Value"), mapping.GetProperty("Value"));
		writer.WriteEndObject();
	}

	public override object ReadValue(JsonTokenStream reader, Type objectType, object existingValue, SerializerContext context)
	{
		// A JSON null is accepted only for a nullable target, where it yields null.
		if (reader.TokenType == JsonTokenType2.Null)
		{
			if (!IsNullableType.IsNullable(objectType))
			{
				throw ConversionException.Create(reader, "Cannot convert null value to KeyValuePair.");
			}
			return null;
		}
		object key = null;
		object value = null;
		reader.Read();
		// The cache is keyed by the underlying pair type, not by the Nullable wrapper.
		Type type = (IsNullableType.IsNullable(objectType) ? Nullable.GetUnderlyingType(objectType) : objectType);
		TypeMapping mapping = s_mappingCache.Get(type);
		while (reader.TokenType == JsonTokenType2.PropertyName)
		{
			string name = reader.Value.ToString();
			// Names match case-insensitively and in any order, and unknown properties are skipped.
			// The Read after each property moves to the next name or to the closing token, which
			// ends the loop.
			if (string.Equals(name, "Key", StringComparison.OrdinalIgnoreCase))
			{
				reader.Read();
				key = context.Deserialize(reader, mapping.GetProperty("Key"));
			}
			else if (string.Equals(name, "Value", StringComparison.OrdinalIgnoreCase))
			{
				reader.Read();
				value = context.Deserialize(reader, mapping.GetProperty("Value"));
			}
			else
			{
				reader.Skip();
			}
			reader.Read();
		}
		// A property missing from the JSON passes null for that constructor argument.
		return mapping.GetCreator().Invoke(new object[2] { key, value });
	}

	public override bool CanConvert(Type type)
	{
		Type underlyingType = (IsNullableType.IsNullable(type) ? Nullable.GetUnderlyingType(type) : type);
		// Open definitions such as KeyValuePair<,> itself are rejected; only closed types match.
		if (!TypeHelper.IsGenericType(underlyingType) || TypeHelper.IsTypeGenericDefinition(underlyingType))
		{
			return false;
		}
		return underlyingType.GetGenericTypeDefinition() == typeof(KeyValuePair<, >);
	}
}
