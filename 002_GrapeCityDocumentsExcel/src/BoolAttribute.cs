namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The parts' flag and enum attributes as their readers take them (the other half of this
    /// class, with FromBool, ParseFlag, ParseNumber and the chart part's conversions, stands in
    /// src/ChartPartHelpers.cs).
    /// </summary>
    internal static partial class BoolAttribute
    {
        /// <summary>
        /// An attribute's flag: its text, or the default text when it is left out, read as "1" or
        /// "true" (the timeline cache reader's name).
        /// </summary>
        public static bool Parse(string text, string defaultText)
        {
            string value = text ?? defaultText;
            return value == "1" || value == "true";
        }

        /// <summary>
        /// An attribute's value as a member of the enum named by it (in any case); the default
        /// when the attribute is left out or names no member.
        /// </summary>
        public static T k<T>(string text, T defaultValue) where T : struct, System.Enum
        {
            T value;
            if (text != null && System.Enum.TryParse(text, true, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// An attribute's value as the enum member it names (as written); none when it is left
        /// out or names no member.
        /// </summary>
        public static T? l<T>(string text) where T : struct, System.Enum
        {
            T value;
            if (text != null && System.Enum.TryParse(text, false, out value))
            {
                return value;
            }
            return null;
        }
    }
}
