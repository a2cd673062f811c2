/*
 * Holds one field switch, which is a code character and an optional rich-text argument, and writes
 * it back as switch text; ConvertValue throws NotSupportedException unless a subclass overrides
 * it.
 */
using System;
using System.Text;

using GrapeCity.Documents.Word;
using System.Linq;
using System.Globalization;

namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// 欄位開關
    /// </summary>
    internal class FieldSwitch
    {
        readonly char code;
        InlineRichText result;

        public FieldSwitch(char code) => this.code = code;

        public FieldSwitch(char code, InlineRichText result)
        {
            // Lowercases the code using the current culture, while the one-argument constructor
            // keeps the case as given.
            this.code = code.ToString().ToLower().First();
            this.Result = result;
        }

        /// <summary>
        /// 開關號
        /// </summary>
        public char Code => this.code;
        public InlineRichText Result
        {
            get => this.result;
            set => this.result = value;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.Append($"\\{this.Code}");

            string text = this.Result?.Text;
            if (!string.IsNullOrEmpty(text))
            {
                // A quote inside the argument gets a backslash before it, and an argument
                // containing a space is wrapped in quotes, e.g. code f with text a b gives \f "a
                // b".
                string escaped = text.Replace("\"", "\\\"");
                if (escaped.Contains(" ")) escaped = $"\"{escaped}\"";
                builder.Append($" {escaped}");
            }

            return builder.ToString();
        }

        public virtual object ConvertValue(object value, CultureInfo culture) => throw new NotSupportedException();
    }
}
