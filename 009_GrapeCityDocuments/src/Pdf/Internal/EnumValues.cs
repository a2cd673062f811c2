namespace GrapeCity.Documents.Pdf.Internal
{
    /// <summary>
    /// Reads entries that hold one of a fixed set of values, where a missing entry stands for a
    /// default.
    /// </summary>
    internal static class EnumValues
    {
        /// <summary>Gets the value of an entry, or the default when the entry is not given.</summary>
        public static T GetEnumValue<T>(this T? value, T defaultValue) where T : struct => value ?? defaultValue;
    }
}
