namespace GrapeCity.Documents.Excel.Expressions
{
    using System;
    using System.Globalization;

    /// <summary>
    /// The separators and number format formulas are read and written with, taken from a culture;
    /// Invariant is the file form (',' between list items, '.' before decimals).
    /// </summary>
    internal sealed class SyntaxTable : IFormatProvider
    {
        private static readonly SyntaxTable s_invariant = new SyntaxTable(CultureInfo.InvariantCulture);

        private readonly CultureInfo m_culture;

        public SyntaxTable(CultureInfo culture)
        {
            m_culture = culture;
        }

        public static SyntaxTable Invariant
        {
            get { return s_invariant; }
        }

        public NumberFormatInfo NumberFormat
        {
            get { return m_culture.NumberFormat; }
        }

        public TextInfo TextInfo
        {
            get { return m_culture.TextInfo; }
        }

        public object GetFormat(Type formatType)
        {
            return m_culture.GetFormat(formatType);
        }
    }
}
