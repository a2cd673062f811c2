using System;

namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// Names an enumeration member as it is written in a field switch; a member may have a second,
    /// older spelling that is read too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    internal sealed class FieldNameAttribute : Attribute
    {
        internal FieldNameAttribute(string primaryValue, string secondaryValue = null)
        {
            PrimaryValue = primaryValue;
            SecondaryValue = secondaryValue;
        }

        /// <summary>The spelling written out.</summary>
        internal string PrimaryValue { get; }

        /// <summary>Another spelling that is read, or null.</summary>
        internal string SecondaryValue { get; }
    }
}
