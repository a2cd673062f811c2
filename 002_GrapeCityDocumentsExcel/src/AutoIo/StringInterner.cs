// The converters' context of the JSON parts is the reading context the part readers share.
global using ConverterContext = GrapeCity.Documents.Excel.AutoIo.ReaderContext;

using System;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// The value converter of the JSON parts for values that stay what they are (texts): ToJson
    /// writes the value as it is, FromJson and Intern read it back as one shared instance per
    /// text (equal texts of a part, such as names and kinds repeated on many items, are kept
    /// once). Default is the converter the readers and writers use.
    /// </summary>
    internal sealed class StringInterner<TValue, TJson, TContext>
    {
        public static readonly StringInterner<TValue, TJson, TContext> Default = new StringInterner<TValue, TJson, TContext>();

        /// <summary>Default, under the letter the timeline cache reader uses.</summary>
        public static StringInterner<TValue, TJson, TContext> b => Default;

        public TJson ToJson(TValue value)
        {
            return (TJson)(object)value;
        }

        public TValue FromJson(TJson value)
        {
            return this.Intern((TValue)(object)value);
        }

        /// <summary>Intern, under the letter the timeline cache reader uses.</summary>
        public TValue azp(TValue value) => this.Intern(value);

        public TValue Intern(TValue value)
        {
            string text = value as string;
            return text == null ? value : (TValue)(object)string.Intern(text);
        }
    }
}
