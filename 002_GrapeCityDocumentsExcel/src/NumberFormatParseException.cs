using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A number format code that cannot be read (an exponent part that does not start with E, an
    /// ambiguous code): the number format parsers throw it and TEXT turns it into #VALUE!.
    /// </summary>
    internal class NumberFormatParseException : Exception
    {
        public NumberFormatParseException()
            : base("The number format code is not valid.")
        {
        }

        public NumberFormatParseException(Exception innerException)
            : base("The number format code is not valid.", innerException)
        {
        }
    }
}
