/*
 * Writes rich value records, rich arrays, property bags and property-bag arrays into a
 * RichValueTable and returns each entry's position, which other entries store as a decimal string
 * to refer to it. GetEntityIndex is the entry point. Property values recurse through GetProperty
 * and GetValue, so nested records and lists become their own entries and are replaced by their
 * indices. Every writer caches positions per object, appends new entries at the end of the
 * matching list, and shares type definitions through EnsureType. Linked-entity-2 records get a
 * core block at once and are queued, and ProcessQueue later writes their regular block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal sealed class RichValueSerializer
    {
        /// <summary>
        /// Receives every block, type, property bag and array this serializer writes.
        /// </summary>
        private readonly RichValueTable visualValuePart;
        /// <summary>
        /// Each record map caches the position already given to a record, so a record seen again
        /// returns its first index instead of adding a new entry.
        /// </summary>
        private readonly Dictionary<RichValueRecord, int> valueBlockIndices = new Dictionary<RichValueRecord, int>();
        /// <summary>
        /// List keys use the list type's own equality, so with List&lt;object&gt; two lists of
        /// equal content still get separate entries.
        /// </summary>
        private readonly Dictionary<IList<object>, int> rvArrayIndices = new Dictionary<IList<object>, int>();
        private readonly Dictionary<IList<object>, int> pbArrayIndices = new Dictionary<IList<object>, int>();
        private readonly Dictionary<RichValueRecord, int> pbIndices = new Dictionary<RichValueRecord, int>();
        private readonly Dictionary<RichValueRecord, int> linkedEntityValueIndices = new Dictionary<RichValueRecord, int>();
        /// <summary>
        /// Linked-entity-2 values waiting for their regular block; being a set, it holds each value
        /// once.
        /// </summary>
        private readonly HashSet<RichValueRecord> queue = new HashSet<RichValueRecord>();
        /// <summary>
        /// Values whose regular block has already been written, which therefore must not be queued
        /// again.
        /// </summary>
        private readonly HashSet<RichValueRecord> ignoredLinkedEntityValues = new HashSet<RichValueRecord>();

        internal RichValueSerializer(RichValueTable visualValuePart)
        {
            this.visualValuePart = visualValuePart;
        }

        internal int GetEntityIndex(RichValueRecord value)
        {
            // A null value or descriptor returns -1 without writing anything or draining the
            // queue.
            if (value == null || value.Descriptor == null) return -1;

            int index;
            if (string.Equals("_linkedentity2core", value.Descriptor.Name))
            {
                // The core block is appended first, so the returned index is the core block's.
                // Regular blocks for queued values are appended after it.
                index = GetLinkedEntity2CoreValueIndex(value);
            }
            else if (string.Equals("_linkedentitycore", value.Descriptor.Name))
            {
                // A core linked entity is written as its regular block followed by a _linkedentity
                // wrapper that points to it, and the wrapper's index is returned. The wrapper is
                // not cached, so each call appends a new one.
                var i = GetRegularValueIndex(value);
                index = GetLinkedEntityRegularValueIndex(i);
            }
            else
            {
                index = GetRegularValueIndex(value);
            }
            // The queue is drained only here, after a value of any kind, so a linked-entity-2
            // value nested in any value gets its regular block.
            ProcessQueue();

            return index;
        }

        /// <summary>
        /// Builds the property strings in descriptor order before appending the block, so nested
        /// values are written first and get smaller indices than their parent. A property missing
        /// from Values is written as empty text for scalar kinds and as -1 for a nested record or
        /// list.
        /// </summary>
        private int GetRegularValueIndex(RichValueRecord value)
        {
            if (value == null) return -1;

            int index;
            if (valueBlockIndices.TryGetValue(value, out index))
            {
                return index;
            }

            var props = new List<string>();
            foreach (CustomProperty2 prop in value.Descriptor.Properties)
            {
                value.Values.TryGetValue(prop, out var v);
                props.Add(GetProperty(prop.e, v));
            }

            // The block refers to its type by position in job, and EnsureType makes all blocks of
            // the same type share that position.
            var metadataValueBlock = new CellRecord(EnsureType(GetType(value.Descriptor), visualValuePart.job));
            metadataValueBlock.Label = value.Label;
            foreach (var prop in props)
            {
                metadataValueBlock.Values.Add(prop);
            }

            // Count taken before Add is the zero-based position of the new block.
            index = visualValuePart.Cells.Count;
            visualValuePart.Cells.Add(metadataValueBlock);
            valueBlockIndices.Add(value, index);
            return index;
        }

        /// <summary>
        /// Works like GetRegularValueIndex, but writes to PropertyBagRefs and registers types in
        /// ReferenceTypes, creating both lists on first use.
        /// </summary>
        private int GetPropertyBagIndex(RichValueRecord value)
        {
            if (value == null) return -1;

            int index;
            if (pbIndices.TryGetValue(value, out index))
            {
                return index;
            }

            if (visualValuePart.ReferenceTypes == null) visualValuePart.ReferenceTypes = new List<ValueDescriptor>();
            if (visualValuePart.PropertyBagRefs == null) visualValuePart.PropertyBagRefs = new List<StringListRecord>();

            var props = new List<string>();
            foreach (CustomProperty2 prop in value.Descriptor.Properties)
            {
                value.Values.TryGetValue(prop, out var v);
                props.Add(GetProperty(prop.e, v));
            }

            var propertyBag = new StringListRecord(EnsureType(GetType(value.Descriptor), visualValuePart.ReferenceTypes));
            foreach (var prop in props)
            {
                propertyBag.Strings.Add(prop);
            }

            index = visualValuePart.PropertyBagRefs.Count;
            visualValuePart.PropertyBagRefs.Add(propertyBag);

            pbIndices.Add(value, index);
            return index;
        }

        /// <summary>
        /// Each item is tagged with a type code from GetTypeName and its text from GetValue. Nested
        /// records and arrays are written before this array is appended.
        /// </summary>
        private int GetRichArrayIndex(IList<object> rvArray)
        {
            if (rvArray == null) return -1;

            int index;
            if (rvArrayIndices.TryGetValue(rvArray, out index))
            {
                return index;
            }

            if (visualValuePart.RichValues == null) visualValuePart.RichValues = new List<RichArrayDescriptor>();

            var values = new List<RichArrayItem>();
            foreach (var o in rvArray)
            {
                var t = GetTypeName(o);
                values.Add(new RichArrayItem(t, GetValue(t, o)));
            }

            var rvData = new RichArrayDescriptor(rvArray.Count);
            foreach (var value in values)
            {
                rvData.Values.Add(value);
            }

            index = visualValuePart.RichValues.Count;
            visualValuePart.RichValues.Add(rvData);

            rvArrayIndices.Add(rvArray, index);
            return index;
        }

        private int GetPropertyBagArrayIndex(IList<object> pbArray)
        {
            if (pbArray == null) return -1;

            int index;
            if (pbArrayIndices.TryGetValue(pbArray, out index))
            {
                return index;
            }

            if (visualValuePart.ArrayValues == null) visualValuePart.ArrayValues = new List<List<ArrayItem>>();
            var propertyBags = new List<ArrayItem>();
            // Unlike the other writers, this one records the slot and its cache entry before
            // resolving the items. A list reached again while its own items are being written
            // therefore returns this index.
            index = visualValuePart.ArrayValues.Count;
            visualValuePart.ArrayValues.Add(propertyBags);

            pbArrayIndices.Add(pbArray, index);

            foreach (var pb in pbArray)
            {
                var t = GetTypeName(pb);
                propertyBags.Add(new ArrayItem(t, GetValue(t, pb)));
            }

            return index;
        }

        /// <summary>
        /// Always uses the fixed five-property _linkedentity2 type, whatever the record's own
        /// descriptor says. A property the record lacks is written as an empty string through
        /// GetPropertyValue.
        /// </summary>
        private int GetLinkedEntity2CoreValueIndex(RichValueRecord value)
        {
            int index;
            if (linkedEntityValueIndices.TryGetValue(value, out index))
            {
                return index;
            }

            // Linked entity type definition
            var type = new ValueDescriptor("_linkedentity2")
            {
                Properties = {
                    new PropertyDescriptor("%EntityServiceId", "i"),
                    new PropertyDescriptor("_DisplayString", "s"),
                    new PropertyDescriptor("%EntityId", "s"),
                    new PropertyDescriptor("%EntityCulture", "s"),
                    new PropertyDescriptor("_Icon", "s")
                }
            };

            var metadataValueBlock = new CellRecord(EnsureType(type, visualValuePart.job));
            metadataValueBlock.Values.Add(GetCoreValueString(GetPropertyValue(value, "%EntityServiceId")));
            metadataValueBlock.Values.Add(GetCoreValueString(GetPropertyValue(value, "_DisplayString")));
            metadataValueBlock.Values.Add(GetCoreValueString(GetPropertyValue(value, "%EntityId")));
            metadataValueBlock.Values.Add(GetCoreValueString(GetPropertyValue(value, "%EntityCulture")));
            metadataValueBlock.Values.Add(GetCoreValueString(GetPropertyValue(value, "_Icon")));

            index = visualValuePart.Cells.Count;
            visualValuePart.Cells.Add(metadataValueBlock);

            linkedEntityValueIndices.Add(value, index);

            // Queued for the regular block that ProcessQueue adds later, unless that block was
            // already written.
            if (!ignoredLinkedEntityValues.Contains(value)) queue.Add(value);

            return index;
        }

        private int GetLinkedEntityRegularValueIndex(int regularValueIndex)
        {
            var type = new ValueDescriptor("_linkedentity")
            {
                Properties = { new PropertyDescriptor("%cvi", "r") }
            };

            var metadataValueBlock = new CellRecord(EnsureType(type, visualValuePart.job));
            // The invariant culture keeps the index as plain digits, so index 3 is written as "3".
            metadataValueBlock.Values.Add(regularValueIndex.ToString(CultureInfo.InvariantCulture));

            var index = visualValuePart.Cells.Count;
            visualValuePart.Cells.Add(metadataValueBlock);

            return index;
        }

        /// <summary>
        /// Writing a regular block can queue further linked-entity-2 values found in its
        /// properties, so the loop runs until the set stays empty. Marking each value afterward
        /// keeps it from being queued or written twice.
        /// </summary>
        private void ProcessQueue()
        {
            while (queue.Count > 0)
            {
                var value = queue.First();
                queue.Remove(value);

                if (!ignoredLinkedEntityValues.Contains(value))
                {
                    GetRegularValueIndex(value);
                    ignoredLinkedEntityValues.Add(value);
                }
            }
        }

        /// <summary>
        /// Scalar kinds and unknown kinds become text, and structured kinds become the index of the
        /// entry written for them. A value of the wrong runtime type becomes null through the as
        /// cast and yields "-1".
        /// </summary>
        private string GetProperty(RichDataKind type, object value)
        {
            switch (type)
            {
                case RichDataKind.RealNumber:
                case RichDataKind.Integer:
                case RichDataKind.String:
                case RichDataKind.Boolean:
                case RichDataKind.CalcError:
                    return GetCoreValueString(value);
                case RichDataKind.RichValue:
                    return GetMetadataValueIndex(value as RichValueRecord).ToString(CultureInfo.InvariantCulture);
                case RichDataKind.PropertyBag:
                    return GetPropertyBagIndex(value as RichValueRecord).ToString(CultureInfo.InvariantCulture);
                case RichDataKind.RichArray:
                    return GetRichArrayIndex(value as IList<object>).ToString(CultureInfo.InvariantCulture);
                case RichDataKind.PropertyBagArray:
                    return GetPropertyBagArrayIndex(value as IList<object>).ToString(CultureInfo.InvariantCulture);
                default:
                    return GetCoreValueString(value);
            }
        }

        private string GetValue(string type, object value)
        {
            if ("r".Equals(type))
            {
                return GetMetadataValueIndex(value as RichValueRecord).ToString(CultureInfo.InvariantCulture);
            }
            else if ("spb".Equals(type))
            {
                return GetPropertyBagIndex(value as RichValueRecord).ToString(CultureInfo.InvariantCulture);
            }
            else if ("a".Equals(type))
            {
                return GetRichArrayIndex(value as IList<object>).ToString(CultureInfo.InvariantCulture);
            }
            else if ("spba".Equals(type))
            {
                return GetPropertyBagArrayIndex(value as IList<object>).ToString(CultureInfo.InvariantCulture);
            }
            return GetCoreValueString(value);
        }

        /// <summary>
        /// Linked-entity-2 values skip GetEntityIndex, so their regular block waits for the queue.
        /// Other records go through GetEntityIndex, which gives a nested _linkedentitycore its
        /// wrapper.
        /// </summary>
        private int GetMetadataValueIndex(RichValueRecord value)
        {
            if (value == null) return -1;
            if (value.Descriptor != null && string.Equals("_linkedentity2core", value.Descriptor.Name))
            {
                return GetLinkedEntity2CoreValueIndex(value);
            }
            return GetEntityIndex(value);
        }

        /// <summary>
        /// Checks run in order, so a record with a property-bag descriptor is "spb" and any other
        /// record is "r". Anything unmatched, null included, falls back to "d", and GetValue then
        /// writes null as an empty string.
        /// </summary>
        private static string GetTypeName(object value)
        {
            if (value is int) return "i";
            if (value is double) return "d";
            if (value is bool)  return "b";
            if (value is CalcError) return "e";
            if (value is string) return "s";
            var richValue = value as RichValueRecord;
            if (richValue != null)
            {
                if (richValue.Descriptor != null && richValue.Descriptor.IsPropertyBag)
                {
                    return "spb";
                }
                return "r";
            }
            if (value is IList<object>) return "a";
            return "d";
        }
        
        private static object GetPropertyValue(RichValueRecord value, string propertyName)
        {
            if (value != null && value.TryGetProperty(propertyName, out _, out var v))
            {
                return v;
            }
            return string.Empty;
        }

        /// <summary>
        /// bool is handled before IFormattable because it would otherwise fall through to ToString
        /// and give "True" rather than "1". Formattable values use the invariant culture, so 1.5 is
        /// written as "1.5" under any current culture.
        /// </summary>
        private static string GetCoreValueString(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value is bool)
            {
                var bValue = (bool)value;
                return bValue ? "1" : "0";
            }
            // Errors are tested before IFormattable so they always take ErrorText.a's text.
            if (value is CalcError)
            {
                var eValue = (CalcError)value;
                return ErrorText.a(eValue);
            }
            var formattable = value as IFormattable;
            if (formattable != null)
            {
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        /// <summary>
        /// Rebuilds the descriptor as a ValueDescriptor so that EnsureType can match it against
        /// types already stored.
        /// </summary>
        private static ValueDescriptor GetType(DescriptorDefinition type)
        {
            // Type name
            var t = new ValueDescriptor(type.Name);

            // Property names and types
            foreach (CustomProperty2 prop in type.Properties)
            {
                t.Properties.Add(new PropertyDescriptor(prop.d, GetType(prop.e)));
            }

            return t;
        }

        private static string GetType(RichDataKind name)
        {
            switch (name)
            {
                case RichDataKind.RealNumber: return "d";
                case RichDataKind.Integer: return "i";
                case RichDataKind.String: return "s";
                case RichDataKind.Boolean: return "b";
                case RichDataKind.CalcError: return "e";
                case RichDataKind.RichValue: return "r";
                case RichDataKind.RichArray: return "a";
                case RichDataKind.PropertyBag: return "spb";
                case RichDataKind.PropertyBagArray: return "spba";
                default:
                    // Any other kind stops serialization of the whole value with this exception.
                    throw new NotSupportedException("Unsupported rich data property type: " + name.ToString());
            }
        }

        /// <summary>
        /// Linear search by Equals: with types [A, B], a type equal to B returns 1, while a new
        /// type C is appended and returns 2.
        /// </summary>
        private static int EnsureType(ValueDescriptor type, List<ValueDescriptor> types)
        {
            var index = types.FindIndex(s => s.Equals(type));
            if (index < 0)
            {
                types.Add(type);
                index = types.Count - 1;
            }
            return index;
        }
    }
}
