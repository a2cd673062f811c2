/*
 * Turns a JSON array into a nested object[] of cell values. Deserialize takes either the
 * JsonTokenReader that SerializerFactory already opened or a new one over the given text, and
 * hands it to ReadArray. ReadArray walks the tokens: nested arrays recurse, and nested objects are
 * captured as text and sent back through SerializerFactory to pick their own serializer. Every
 * other token is stored after NormalizeNumber. One unrecognised object anywhere in the tree makes
 * the whole result null, and serialization is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class ArrayJsonSerializer : IJsonSerializer
    {
        /// <summary>
        /// Set by SerializerFactory to the reader it opened over the same text; Deserialize clears
        /// it after use.
        /// </summary>
        private JsonTokenReader reader;

        public ArrayJsonSerializer(JsonTokenReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Collects elements until the EndArray whose nz equals the value saved on entry. isValid
        /// is shared by all recursion levels; once it is false, every level returns null.
        /// </summary>
        private object ReadArray(JsonTokenReader tokenReader, ref bool isValid)
        {
            List<object> list = new List<object>();
            int objectLevel = tokenReader.nz;
            while (tokenReader.abq())
            {
                if (tokenReader.nw == JsonTokenType2.EndArray && objectLevel == tokenReader.nz)
                {
                    break;
                }

                switch (tokenReader.nw)
                {
                    case JsonTokenType2.StartObject:
                        {
                            string json = SheetSerializer.ReadJsonString(tokenReader, false);
                            // The object is re-read from its own text with asArray false, so the
                            // factory chooses by its property names. Getting
                            // NullJsonSerializer.Instance back means nothing recognised the
                            // object, and the whole array is rejected.
                            IJsonSerializer jsonSerializer = new SerializerFactory().CreateSerializer(json, false);
                            if (jsonSerializer == NullJsonSerializer.Instance)
                            {
                                isValid = false;
                                return null;
                            }

                            object o = jsonSerializer.Deserialize(json);
                            list.Add(o);
                            break;
                        }
                    case JsonTokenType2.StartArray:
                        // Nested arrays become nested object[] elements, so [1,[2]] gives
                        // object[]{1.0, object[]{2.0}} when the reader yields the numbers as
                        // integers.
                        list.Add(ReadArray(tokenReader, ref isValid));
                        if (!isValid)
                            return null;
                        break;
                    default:
                        {
                            object value = tokenReader.nx;
                            value = NormalizeNumber(value);
                            list.Add(value);
                            break;
                        }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Makes numeric primitives doubles so callers see one numeric type. TypeCode SByte through
        /// Decimal, except Double itself, is converted with the invariant culture: a boxed long 7
        /// becomes 7.0 and a decimal 2.5m becomes 2.5. Strings, booleans, null and other values
        /// pass through unchanged.
        /// </summary>
        private static object NormalizeNumber(object value)
        {
            if (value != null)
            {
                TypeCode typeCode = Convert.GetTypeCode(value);
                if (typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal && typeCode != TypeCode.Double)
                {
                    value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
            }
            return value;
        }

        public object Deserialize(string json)
        {
            if (reader == null)
            {
                reader = new JsonTokenReader(new StringReader(json));
            }

            bool isValid = true;
            reader.abq();
            object obj = this.ReadArray(reader, ref isValid);
            // Dropping the reader means a second Deserialize call on this instance builds a new
            // reader from its own json argument instead of reusing the consumed one.
            reader = null;
            if (isValid)
                return obj;
            return null;
        }

        /// <summary>
        /// Only reading is supported; any Serialize call throws.
        /// </summary>
        public string Serialize(object value)
        {
            throw new NotSupportedException();
        }
    }
}
