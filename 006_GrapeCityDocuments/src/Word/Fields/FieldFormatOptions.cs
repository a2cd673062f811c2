/*
 * Holds the \# number picture and the \* format arguments of a field code, and writes them back as
 * code text. Building from a field, or calling Load, runs the virtual ParseFieldCode; derived
 * options override it to read their own arguments and then call this base version. ToString writes
 * the field id, then the AppendSwitches hook, then the format switches, and Save stores that
 * string as the field code. Each \* argument is matched against three lookups built once from
 * FieldNameAttribute names, and FormatValue applies the parsed settings to a value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word.Fields
{

    public class FieldFormatOptions : BaseFieldOptions, IFieldOptions
    {
        internal class SwitchSymbols
        {
            public const char NumberSwitch = '#';
            public const char FormatSwitch = '*';
        }

        /// <summary>
        /// Map attribute names to enum values. The NumberStyle map is case-sensitive; the other two
        /// ignore case.
        /// </summary>
        static readonly Dictionary<string, NumberStyle> numberStyleLookup;
        static readonly Dictionary<string, StringStyle> stringStyleLookup;
        static readonly Dictionary<string, ResultFormat> resultFormatLookup;

        static FieldFormatOptions()
        {
            numberStyleLookup = BuildLookup<NumberStyle>(false);
            stringStyleLookup = BuildLookup<StringStyle>(true);
            resultFormatLookup = BuildLookup<ResultFormat>(true);
        }

        string _id;
        /// <summary>
        /// ParseFieldCode resets this field directly but assigns a parsed style through the
        /// NumberStyle setter. As a result, a \* argument that maps to Bullet throws while parsing.
        /// </summary>
        NumberStyle _numberStyle = NumberStyle.None;

        /// <summary>
        /// Creates <see cref="FieldFormatOptions"/>.
        /// </summary>
        /// <param name="fieldId">The field type id.</param>
        /// <param name="doc">The Document.</param>
        internal FieldFormatOptions(string fieldId, DocumentBase doc)
        {
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));

            _id = fieldId;
        }

        internal FieldFormatOptions(string fieldId, SimpleField field)
            : base(field)
        {
            if (field.Document == null)
                throw new ArgumentNullException(nameof(field.Document));

            _id = fieldId;
            // ParseFieldCode is virtual, so a derived override runs here, before the derived
            // constructor body.
            Load(field);
        }

        internal FieldFormatOptions(string fieldId, ComplexField field)
            : base(field)
        {
            if (field.Document == null)
                throw new ArgumentNullException(nameof(field.Document));

            _id = fieldId;
            Load(field);
        }

        internal FieldFormatOptions(string fieldId, IDocumentPart field)
            : base(field)
        {
            if (field.Document == null)
                throw new ArgumentNullException(nameof(field.Document));

            _id = fieldId;
            ParseFieldCode(field);
        }

        public void Load(SimpleField field)
        {
            // Cleared first because ParseFieldCode keeps any ErrorResource already set; otherwise
            // an error from the previous parse would survive a reload.
            errMsgs = null;
            ParseFieldCode(field);
        }

        public void Load(ComplexField field)
        {
            errMsgs = null;
            ParseFieldCode(field);
        }

        /// <summary>
        /// Saves the field format options to the specified field.
        /// </summary>
        /// <param name="field">The field to save options to.</param>
        public virtual void Save(SimpleField field)
        {
            field.Code = this.ToString();
        }

        /// <summary>
        /// Saves the field format options to the specified field.
        /// </summary>
        /// <param name="field">The field to save options to.</param>
        public virtual void Save(ComplexField field)
        {
            field.Code = this.ToString();
        }

        /// <summary>
        /// Gets or sets the numeric format string.
        /// </summary>
        public string NumberFormat { get; set; }

        /// <summary>
        /// Gets or sets the number style.
        /// </summary>
        /// <exception cref="BulletListPropertyException">Value is <see cref="Word.NumberStyle.Bullet"/>.</exception>
        public NumberStyle NumberStyle
        {
            get { return _numberStyle; }
            set
            {
                if (value == NumberStyle.Bullet)
                    throw new BulletListPropertyException();

                _numberStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets the character case.
        /// </summary>
        public StringStyle StringStyle { get; set; }

        /// <summary>
        /// Gets or sets the format used for displaying the field results.
        /// </summary>
        public ResultFormat ResultFormat { get; set; }

        /// <summary>
        /// Returns the field string description
        /// </summary>
        /// <returns><see langword="string"/> value</returns>
        public override string ToString()
        {
            // Example: id PAGE with NumberFormat 0.00 gives ` PAGE \# "0.00" `, because the
            // picture is always quoted. Custom number style is never written. When GetCodeText
            // finds no name, the \* switch is written without an argument.
            StringBuilder sb = new StringBuilder();
            sb.Append(' ');
            sb.Append(_id);
            AppendSwitches(sb);

            if (!string.IsNullOrWhiteSpace(NumberFormat))
                sb.Append(FieldCodeText.SwitchWithValue(SwitchSymbols.NumberSwitch, NumberFormat, true));

            if (_numberStyle != NumberStyle.None && _numberStyle != NumberStyle.Custom)
                sb.Append(FieldCodeText.SwitchWithValue(SwitchSymbols.FormatSwitch, GetCodeText(_numberStyle)));

            if (StringStyle != StringStyle.None)
                sb.Append(FieldCodeText.SwitchWithValue(SwitchSymbols.FormatSwitch, GetCodeText(StringStyle)));

            if (ResultFormat != ResultFormat.None)
                sb.Append(FieldCodeText.SwitchWithValue(SwitchSymbols.FormatSwitch, GetCodeText(ResultFormat)));

            sb.Append(' ');
            return sb.ToString();
        }

        /// <summary>
        /// Returns true for the two switches handled here; derived options answer for their own
        /// switches and fall back to this.
        /// </summary>
        internal override bool IsSwitchChar(char @switch)
        {
            switch (@switch)
            {
                case SwitchSymbols.NumberSwitch:
                case SwitchSymbols.FormatSwitch:
                    return true;

                default:
                    return false;
            }
        }

        string errMsgs;

        /// <summary>
        /// Error message produced while parsing the field code.
        /// </summary>
        internal string ErrorResource
        {
            get { return errMsgs; }
            private protected set { errMsgs = value; }
        }

        internal object FormatValue(object obj, System.Globalization.CultureInfo culture)
        {
            if (!string.IsNullOrWhiteSpace(NumberFormat) && NumberStyle == NumberStyle.None)
                obj = new GrapeCity.Documents.Fields.NumberFormat(NumberFormat, culture).Format(Convert.ToDouble(obj));

            if (NumberStyle != NumberStyle.None && _numberStyle != NumberStyle.Custom)
            {
                Func<string, System.Globalization.CultureInfo, object> func = StyleFormatters.FormatHandler(NumberStyle);
                obj = func != null ? func(obj.ToString(), culture) : obj;
            }

            if (StringStyle != StringStyle.None)
            {
                Func<string, System.Globalization.CultureInfo, object> func = StyleFormatters.FormatHandler(StringStyle);
                obj = func != null ? func(obj.ToString(), culture) : obj;
            }

            return obj;
        }

        private protected virtual void ParseFieldCode(IDocumentPart instr)
        {
            NumberFormat = null;
            StringStyle = StringStyle.None;
            ResultFormat = ResultFormat.None;
            _numberStyle = NumberStyle.None;
            if (instr == null)
                return;

            string errMsgs = null;
            // hadStar is set by each \# and hadBar by each \*; together they check the order and
            // count of \# switches.
            bool hadBar = false, hadStar = false;
            foreach (FieldSwitch pi in instr.Formatting)
            {
                // A second \# sets StrFldsErr and a \# after any \* sets BarErr, each overwriting
                // an earlier message, and neither changes NumberFormat. So \# "0" \# "00" keeps 0.
                // A picture that is taken is stored without Unescape.
                if (pi.Code == SwitchSymbols.NumberSwitch)
                {
                    var arg = pi.Result?.Text;

                    if (hadStar)
                    {
                        errMsgs = FieldMessages.StrFldsErr;
                    }
                    else if (hadBar)
                    {
                        errMsgs = FieldMessages.BarErr;
                    }
                    else if (string.IsNullOrWhiteSpace(arg))
                    {
                        errMsgs = errMsgs ?? FieldMessages.InstrErr;
                    }
                    else
                    {
                        NumberFormat = arg;
                    }

                    hadStar = true;
                }
                else if (pi.Code == SwitchSymbols.FormatSwitch)
                {
                    string arg = pi.Result?.Text;
                    if (string.IsNullOrWhiteSpace(arg))
                    {
                        errMsgs = errMsgs ?? FieldMessages.InstrErr;
                    }
                    else
                    {
                        // Each argument is tried as a ResultFormat, then a StringStyle, then a
                        // NumberStyle, so a name found in several lookups takes the first. A later
                        // \* of the same kind replaces an earlier one.
                        if (TryFormat<ResultFormat>(arg, resultFormatLookup, true, out var resultFormat))
                        {
                            ResultFormat = resultFormat;
                        }
                        else if (TryFormat<StringStyle>(arg, stringStyleLookup, true, out var stringStyle))
                        {
                            StringStyle = stringStyle;
                        }
                        else if (TryFormat<NumberStyle>(arg, numberStyleLookup, false, out var numberStyle))
                        {
                            NumberStyle = numberStyle;
                        }
                        else
                        {
                            errMsgs = errMsgs ?? FieldMessages.SwitchErr;
                        }
                    }

                    hadBar = true;
                }
            }

            // An error set earlier, such as by a derived override before it calls this method,
            // takes precedence over one found here.
            ErrorResource = ErrorResource ?? errMsgs;
        }

        private protected virtual void AppendSwitches(StringBuilder sb)
        {
        }

        private protected bool HasFormatting
        {
            // True under the same conditions that make ToString write a \# or \* switch.
            get { return !string.IsNullOrWhiteSpace(NumberFormat) || ResultFormat != ResultFormat.None || StringStyle != StringStyle.None || (_numberStyle != NumberStyle.None && _numberStyle != NumberStyle.Custom); }
        }

        /// <summary>
        /// Primary names are added first. Secondary names are added only where no primary name has
        /// the same key, so if one value's primary name is X and another's secondary name is X, X
        /// maps to the first. Within each set the first value from Enum.GetValues keeps a
        /// duplicated key, and values without the attribute are left out.
        /// </summary>
        static Dictionary<string, TEnum> BuildLookup<TEnum>(bool ignoreCase) where TEnum : Enum
        {
            Dictionary<string, TEnum> dict1 = !ignoreCase ? new Dictionary<string, TEnum>() : new Dictionary<string, TEnum>(StringComparer.InvariantCultureIgnoreCase);
            Dictionary<string, TEnum> dict2 = new Dictionary<string, TEnum>(dict1.Comparer);
            TypeInfo typeInfo = typeof(TEnum).GetTypeInfo();
            foreach (TEnum enumValue in Enum.GetValues(typeof(TEnum)))
            {
                FieldNameAttribute attr = typeInfo.GetMember(enumValue.ToString())[0].GetCustomAttribute<FieldNameAttribute>();
                if (attr != null)
                {
                    if (!dict1.ContainsKey(attr.PrimaryValue))
                        dict1.Add(attr.PrimaryValue, enumValue);

                    if (attr.SecondaryValue != null && !dict2.ContainsKey(attr.SecondaryValue))
                        dict2.Add(attr.SecondaryValue, enumValue);
                }
            }

            // If both dictionaries have same key, primary takes precedence
            foreach (var kvp in dict2)
            {
                if (!dict1.ContainsKey(kvp.Key))
                    dict1.Add(kvp.Key, kvp.Value);
            }
            return dict1;
        }

        /// <summary>
        /// Null or empty text fails with the default value. The case-sensitive path folds the whole
        /// text to the case of its first character: "aBc" becomes "abc" and "Abc" becomes "ABC".
        /// </summary>
        static bool TryFormat<TEnum>(string value, Dictionary<string, TEnum> dict, bool ignoreCase, out TEnum enumValue) where TEnum : Enum
        {
            if (string.IsNullOrEmpty(value))
            {
                enumValue = default;
                return false;
            }

            if (ignoreCase)
            {
                return dict.TryGetValue(value, out enumValue);
            }

            value = char.IsUpper(value[0]) ? value.ToUpperInvariant() : value.ToLowerInvariant();
            return dict.TryGetValue(value, out enumValue);
        }

        /// <summary>
        /// Returns the primary name, or null when the enum value has no FieldNameAttribute.
        /// </summary>
        static string GetCodeText<TEnum>(TEnum enumValue) where TEnum : Enum
        {
            MemberInfo member = enumValue.GetType().GetMember(enumValue.ToString())[0];
            FieldNameAttribute attr = member.GetCustomAttribute<FieldNameAttribute>();
            return attr?.PrimaryValue;
        }
    }
}
