using System;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Names the element a custom document property of this format is written as (vt:bool, vt:i4...).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    internal sealed class VariantTypeNameAttribute : Attribute
    {
        internal VariantTypeNameAttribute(string name)
        {
            Name = name;
        }

        /// <summary>The local name of the variant type element; empty where the format has none of its own.</summary>
        internal string Name { get; }
    }
}
