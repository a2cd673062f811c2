using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One key of a rich value structure (the k element): its name (a, n attribute) and its value
    /// type (b, t attribute; null means a number). Keys are equal when name and type are.
    /// </summary>
    internal class RichValueKey2 : IEquatable<RichValueKey2>
    {
        public string a;
        public string b;

        public RichValueKey2()
        {
        }

        public RichValueKey2(string name, string type)
        {
            a = name;
            b = type;
        }

        public string Name => a;

        public string Type => b;

        public bool Equals(RichValueKey2 other)
        {
            return other != null && string.Equals(a, other.a, StringComparison.Ordinal) && string.Equals(b, other.b, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RichValueKey2);
        }

        public override int GetHashCode()
        {
            return (a == null ? 0 : StringComparer.Ordinal.GetHashCode(a)) * 31 + (b == null ? 0 : StringComparer.Ordinal.GetHashCode(b));
        }
    }

    /// <summary>
    /// One array of the rich data arrays part (the a element): Rows = its rows (r), Columns = its columns
    /// (c), Values = its values in row order. An array read without r or c has one row or column.
    /// </summary>
    internal class RichArrayDescriptor
    {
        public int Rows = 1;
        public int Columns = 1;
        public List<RichArrayItem> Values;

        public RichArrayDescriptor()
        {
            Values = new List<RichArrayItem>();
        }

        /// <summary>
        /// An array of one row of the given number of values.
        /// </summary>
        public RichArrayDescriptor(int count)
        {
            Rows = 1;
            Columns = count;
            Values = new List<RichArrayItem>(count);
        }
    }

    /// <summary>
    /// One value of a rich data array (the v element of an a element): a = its type (t attribute:
    /// "d" a number, "s" a text, "b" a logical, "e" an error, "r" a rich value, "a" an array;
    /// null means a number), b = its text.
    /// </summary>
    internal class RichArrayItem
    {
        public string a;
        public string b;

        public RichArrayItem()
        {
        }

        public RichArrayItem(string type, string value)
        {
            a = type;
            b = value;
        }

        public string Type => a;

        public string Value => b;
    }

    /// <summary>
    /// One property (key) of a rich value type as the rich value reader builds it from the types
    /// part: d = its name, e = the kind of value it holds (its t attribute), f = whether it is
    /// shown (false for the hidden keys, whose names start with '_' or '%'). A value keeps its
    /// property values keyed by these (CellValue2.f).
    /// </summary>
    internal class CustomProperty2
    {
        public string d;
        public RichDataKind e;
        public bool f = true;

        public string Name => d;

        public RichDataKind Kind => e;

        public bool IsVisible => f;
    }

    /// <summary>
    /// A rich value type (structure) of the rich value types part: Name = its name, IsPropertyBag = whether it is
    /// a property bag type, Properties = its properties in value order.
    /// </summary>
    internal class DescriptorDefinition
    {
        public string Name;
        public bool IsPropertyBag;
        public List<CustomProperty2> Properties = new List<CustomProperty2>();

        public DescriptorDefinition(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// A rich value record of the rich data part (a linked entity, a property bag, ...): Descriptor = its
    /// type (the DescriptorDefinition it was made from, whose Name names it, e.g.
    /// "_linkedentity2core"), Label = its label, Values = its property values keyed by the type's properties.
    /// </summary>
    internal class RichValueRecord
    {
        public DescriptorDefinition Descriptor;
        public string Label;
        public Dictionary<CustomProperty2, object> Values = new Dictionary<CustomProperty2, object>();

        public RichValueRecord(DescriptorDefinition descriptor)
        {
            Descriptor = descriptor;
        }

        /// <summary>The property of the type named name and its value; false when the type has no such property.</summary>
        public bool TryGetProperty(string name, out CustomProperty2 property, out object value)
        {
            property = null;
            value = null;
            if (Descriptor == null)
            {
                return false;
            }
            foreach (CustomProperty2 candidate in Descriptor.Properties)
            {
                if (string.Equals(candidate.d, name, System.StringComparison.Ordinal))
                {
                    property = candidate;
                    Values.TryGetValue(candidate, out value);
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A future metadata type of the metadata part: its name and its keys.
    /// </summary>
    internal class MetadataExtension
    {
        private readonly string name;
        private readonly List<MetadataEntry> entries;

        public MetadataExtension(string name, List<MetadataEntry> entries)
        {
            this.name = name;
            this.entries = entries ?? new List<MetadataEntry>();
        }

        /// <summary>
        /// A deep copy: the same name, with each key cloned.
        /// </summary>
        public MetadataExtension Clone()
        {
            List<MetadataEntry> copy = new List<MetadataEntry>(entries.Count);
            foreach (MetadataEntry entry in entries)
                copy.Add(entry.Clone());
            return new MetadataExtension(name, copy);
        }
    }
}
