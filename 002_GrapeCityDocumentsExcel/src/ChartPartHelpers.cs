using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Chart;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The conversions of the chart model's values into the chart part's elements that
    /// ChartStylePart makes: a boolean element (ToElement), a list of elements (n) and a boolean
    /// attribute that is left out at its default (ToText, FromBool); and the readings of boolean (ParseFlag)
    /// and whole number (ParseNumber) attributes the drawing readers take.
    /// </summary>
    internal static partial class BoolAttribute
    {
        /// <summary>
        /// The element of a boolean value ("1" or "0"); none for a value the model does not hold.
        /// </summary>
        public static ValueXml ToElement(BooleanValue value)
        {
            if (value == null)
            {
                return null;
            }
            return new ValueXml { b = value.c ? "1" : "0" };
        }

        /// <summary>
        /// The elements made of the model's items, in their order; none when the model holds no
        /// list, an empty list for an empty one.
        /// </summary>
        public static List<TOut> n<TOut, TIn>(IEnumerable<TIn> items, Func<TIn, TOut> convert)
        {
            if (items == null)
            {
                return null;
            }
            var list = new List<TOut>();
            foreach (TIn item in items)
            {
                list.Add(convert(item));
            }
            return list;
        }

        /// <summary>
        /// A boolean attribute's text ("1" or "0"), or null, which leaves the attribute out, when
        /// the text is the attribute's default.
        /// </summary>
        public static string ToText(bool value, string defaultText)
        {
            string text = value ? "1" : "0";
            return text == defaultText ? null : text;
        }

        /// <summary>ToText under the name the slicer cache part writes its flags by.</summary>
        public static string FromBool(bool value, string defaultText) => ToText(value, defaultText);

        /// <summary>
        /// A boolean attribute's value: "1", "t" or "true" (any case) are true, other texts false;
        /// a missing attribute takes the default (false when none is given).
        /// </summary>
        public static bool ParseFlag(string text, bool? defaultValue)
        {
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue ?? false;
            }
            string value = text.Trim();
            return value == "1" || string.Equals(value, "t", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A whole number or boolean attribute's value: a number in the invariant form, or a
        /// boolean text ("true"/"t" as 1, "false"/"f" as 0, as the controls' x14 flags are kept);
        /// a missing attribute, or one that is neither, takes the default.
        /// </summary>
        public static int? ParseNumber(string text, int? defaultValue)
        {
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue;
            }
            string value = text.Trim();
            int number;
            if (int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "t", StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }
            if (string.Equals(value, "false", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "f", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }
            return defaultValue;
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>The content of an extension that holds one flag (its value and whether it was written).</summary>
    internal class FlagExtensionContent
    {
        public BooleanValue Flag;
    }

    /// <summary>
    /// The chart's reference to its user shapes part (c:userShapes): the id of the relationship
    /// to the drawing part that holds them.
    /// </summary>
    internal class UserShapesReference
    {
        public string RelationshipId;
    }

    /// <summary>The content of an extension that holds one text (an id).</summary>
    internal class TextExtensionContent
    {
        public string Text;
    }
}
