namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// The JSON parts' boolean attributes, written "1" or "0" and left out at their default.
    /// </summary>
    internal static partial class BoolAttribute
    {
        /// <summary>
        /// A flag as its attribute text: "1" or "0", or none when it equals the attribute's
        /// default (given as its text).
        /// </summary>
        public static string FromBool(bool value, string defaultText)
        {
            string text = value ? "1" : "0";
            return text == defaultText ? null : text;
        }

        /// <summary>
        /// An attribute's flag: its text, or the default text when it is left out, read as "1" or
        /// "true".
        /// </summary>
        public static bool h(string text, string defaultText)
        {
            string value = text ?? defaultText;
            return value == "1" || value == "true";
        }

        /// <summary>
        /// An attribute's flag when it has one ("1"/"true" or "0"/"false"); the default when it is
        /// left out.
        /// </summary>
        public static bool? j(string text, bool? defaultValue)
        {
            if (text == null)
            {
                return defaultValue;
            }
            return text == "1" || text == "true";
        }

        /// <summary>
        /// An attribute's flag, as h reads it (the timeline cache reader's name).
        /// </summary>
        public static bool Parse(string text, string defaultText)
        {
            return h(text, defaultText);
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
