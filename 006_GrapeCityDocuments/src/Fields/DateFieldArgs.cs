/*
 * Holds the options of a field whose code name is passed to the base as "TIME": a date/time
 * picture from the '@' switch and a culture. Each falls back to the current culture when unset.
 * Parsing clears both, reads the '@' switch text, then lets the base class parse the rest. Writing
 * emits the '@' switch only when a picture was set or parsed.
 */
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Fields;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Fields
{
    internal class DateFieldArgs : FieldFormatOptions
    {
        private string _format;
        private CultureInfo _cultureInfo;

        internal DateFieldArgs(DocumentBase docBase) : base("TIME", docBase)
        {
        }

        internal DateFieldArgs(SimpleField field) : base("TIME", field)
        {
        }

        internal DateFieldArgs(ComplexField field) : base("TIME", field)
        {
        }

        internal DateFieldArgs(IDocumentPart efd) : base("TIME", efd)
        {
        }

        /// <summary>
        /// Формат даты. Используется при прямом создании поля. Если идет конвертация из строки, то вытаскивается из строки
        /// </summary>
        public string Format
        {
            get
            {
                // With no picture set or parsed, the current culture's short time pattern is
                // returned, so the result follows whichever culture is current at read time.
                return _format ?? CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            }
            set
            {
                _format = value;
            }
        }

        public CultureInfo Culture
        {
            get
            {
                return _cultureInfo ?? CultureInfo.CurrentCulture;
            }
            set
            {
                _cultureInfo = value;
            }
        }


        internal override bool IsSwitchChar(char switchChar)
        {
            // '@' is accepted on top of the base class's switch characters, so the picture switch
            // is recognised while the field code is parsed.
            if (switchChar == SwitchChars.Preview)
            {
                return true;
            }

            return base.IsSwitchChar(switchChar);
        }

        private protected override void ParseFieldCode(IDocumentPart fcContext)
        {
            // Both values are cleared first so that a picture from an earlier parse does not
            // survive when the new code has no '@' switch; the culture then falls back to the
            // current culture.
            _cultureInfo = null;
            _format = null;

            foreach (FieldSwitch rs in fcContext.Formatting)
            {
                if (rs.Code == SwitchChars.Preview)
                {
                    // If several '@' switches appear, the last one wins; a switch without a result
                    // gives null, which falls back to the default pattern.
                    _format = rs.Result?.Text;
                }
            }

            base.ParseFieldCode(fcContext);
        }

        private protected override void AppendSwitches(StringBuilder sb)
        {
            // The fallback pattern from Format is never written here; only an explicitly set or
            // parsed picture is emitted.
            if (_format != null)
            {
                sb.Append(FieldCodeText.SwitchWithValue(SwitchChars.Preview, _format, false, false));
            }
        }

        internal class SwitchChars
        {
            public const char Preview = '@';
        }
    }
}
