using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Reads the style text a template cell gives in place ("wordWrap: true; textIndent: 2; ..."):
    /// each "name: value" (or "name=value") pair, separated by semicolons, sets the cell style
    /// property of that name (any case) to the value, read as the property's type (a number, a
    /// logical, an enum name or number, a text). A name the style has no property for, or a value
    /// that does not read as its type, is left out.
    /// </summary>
    internal class CellStyleParser
    {
        public CellFormat2 Parse(string text)
        {
            CellFormat2 style = new CellFormat2();
            if (string.IsNullOrWhiteSpace(text))
            {
                return style;
            }
            Dictionary<string, PropertyKey> keys = PropertyKey.GetKeysForType(typeof(CellFormat2));
            foreach (string part in text.Split(';'))
            {
                int separator = part.IndexOfAny(new[] { ':', '=' });
                if (separator <= 0)
                {
                    continue;
                }
                string name = part.Substring(0, separator).Trim().ToLowerInvariant();
                string value = part.Substring(separator + 1).Trim().Trim('"', '\'');
                PropertyKey key;
                object converted;
                if (keys.TryGetValue(name, out key) && TryConvert(value, key.InstanceType, out converted))
                {
                    style.SetValue(key, converted);
                }
            }
            return style;
        }

        private static bool TryConvert(string value, Type type, out object result)
        {
            result = null;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                result = value;
                return true;
            }
            if (target == typeof(bool))
            {
                bool flag;
                if (bool.TryParse(value, out flag))
                {
                    result = flag;
                    return true;
                }
                return false;
            }
            if (target.IsEnum)
            {
                try
                {
                    result = Enum.Parse(target, value, true);
                    return Enum.IsDefined(target, result) || char.IsDigit(value[0]) || value[0] == '-';
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            double number;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return false;
            }
            if (target == typeof(double))
            {
                result = number;
                return true;
            }
            if (target == typeof(int) && number == Math.Floor(number) && number >= int.MinValue && number <= int.MaxValue)
            {
                result = (int)number;
                return true;
            }
            return false;
        }
    }
}
