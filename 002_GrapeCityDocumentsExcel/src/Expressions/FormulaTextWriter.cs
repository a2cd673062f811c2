namespace GrapeCity.Documents.Excel.Expressions
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// The text a formula is written into. The text is kept as written; the base cell given when it
    /// is read back is the one the relative references were already written against.
    /// </summary>
    internal sealed class FormulaWriter2
    {
        private readonly StringBuilder m_builder = new StringBuilder();

        internal StringBuilder Builder
        {
            get { return m_builder; }
        }

        public string ToString(int baseRow, int baseColumn)
        {
            return m_builder.ToString();
        }

        public override string ToString()
        {
            return m_builder.ToString();
        }
    }

    /// <summary>
    /// Writes the parts of a formula (constants, operators, arrays) into a FormulaWriter2 with the
    /// separators of a syntax table.
    /// </summary>
    internal sealed class Writer
    {
        private readonly FormulaWriter2 m_target;
        private readonly SyntaxTable m_syntax;

        public Writer(FormulaWriter2 target, SyntaxTable syntax)
        {
            m_target = target;
            m_syntax = syntax ?? SyntaxTable.Invariant;
        }

        public StringBuilder GetStringBuilder()
        {
            return m_target.Builder;
        }

        public void WriteString(string text)
        {
            m_target.Builder.Append(text);
        }

        /// <summary>
        /// Doubles the quotes inside the text, e.g. a"b is written "a""b".
        /// </summary>
        public void WriteQuotedString(string text)
        {
            m_target.Builder.Append('"').Append(text.Replace("\"", "\"\"")).Append('"');
        }

        public void WriteError(CalcError error)
        {
            m_target.Builder.Append(CalcErrors.GetErrorText(error));
        }

        public void WriteLogical(bool value)
        {
            m_target.Builder.Append(value ? "TRUE" : "FALSE");
        }

        /// <summary>
        /// The shortest text that reads back as the same number, with the table's decimal
        /// separator.
        /// </summary>
        public void WriteDouble(double value)
        {
            m_target.Builder.Append(value.ToString("R", m_syntax.NumberFormat));
        }

        /// <summary>
        /// Columns are separated by the list separator and rows by ';', e.g. {1,2;3,4}.
        /// </summary>
        public void WriteObjectArray(object[,] elements)
        {
            string columnSeparator = m_syntax.TextInfo.ListSeparator;
            for (int row = 0; row < elements.GetLength(0); row++)
            {
                if (row > 0)
                {
                    m_target.Builder.Append(';');
                }
                for (int column = 0; column < elements.GetLength(1); column++)
                {
                    if (column > 0)
                    {
                        m_target.Builder.Append(columnSeparator);
                    }
                    object value = elements[row, column];
                    if (value is string)
                    {
                        WriteQuotedString((string)value);
                    }
                    else if (value is bool)
                    {
                        WriteLogical((bool)value);
                    }
                    else if (value is CalcError)
                    {
                        WriteError((CalcError)value);
                    }
                    else
                    {
                        WriteDouble(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        public void WriteOperatorKind(OperatorKind kind)
        {
            m_target.Builder.Append(GetOperatorText(kind));
        }

        internal static string GetOperatorText(OperatorKind kind)
        {
            switch (kind)
            {
                case OperatorKind.Addition: return "+";
                case OperatorKind.Subtraction: return "-";
                case OperatorKind.Multiply: return "*";
                case OperatorKind.Division: return "/";
                case OperatorKind.Exponent: return "^";
                case OperatorKind.Percentage: return "%";
                case OperatorKind.Concatenate: return "&";
                case OperatorKind.Range: return ":";
                case OperatorKind.Union: return ",";
                case OperatorKind.Intersection: return " ";
                case OperatorKind.Spill: return "#";
                case OperatorKind.Single: return "@";
                case OperatorKind.Equality: return "=";
                case OperatorKind.Inequality: return "<>";
                case OperatorKind.LessThan: return "<";
                case OperatorKind.LessThanOrEqual: return "<=";
                case OperatorKind.GreaterThan: return ">";
                case OperatorKind.GreaterThanOrEqual: return ">=";
                case OperatorKind.Dot: return ".";
                default: throw new InvalidOperationException("OperatorKind = " + kind.ToString());
            }
        }
    }

    /// <summary>
    /// A parsed formula: the root of its syntax tree.
    /// </summary>
    internal sealed class ParsedFormula
    {
        public ParsedFormula(SyntaxNode root)
        {
            Root = root;
        }

        public SyntaxNode Root { get; }
    }
}
