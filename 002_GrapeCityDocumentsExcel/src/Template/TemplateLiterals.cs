using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>A text constant of a template formula ("abc", or a table column item read as text): Value its text.</summary>
    internal sealed class TextLiteral : Expression2
    {
        public string Value;

        public TextLiteral(string text)
        {
            this.Value = text;
        }

        public override bool IsVolatile => false;

        public override void WriteFormula(FormulaWriter writer, FormulaContext2 context)
        {
            writer.Append("\"" + (this.Value ?? string.Empty).Replace("\"", "\"\"") + "\"");
        }
    }

    /// <summary>A number constant of a template formula: Value its value.</summary>
    internal sealed class NumberLiteral : Expression2
    {
        public double Value;

        public NumberLiteral(double number)
        {
            this.Value = number;
        }

        public override bool IsVolatile => false;

        public override void WriteFormula(FormulaWriter writer, FormulaContext2 context)
        {
            writer.Append(this.Value.ToString("R", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>A logical constant (TRUE/FALSE) of a template formula: Value its value.</summary>
    internal sealed class LogicalLiteral : Expression2
    {
        public bool Value;

        public LogicalLiteral(bool value)
        {
            this.Value = value;
        }

        public override bool IsVolatile => false;

        public override void WriteFormula(FormulaWriter writer, FormulaContext2 context)
        {
            writer.Append(this.Value ? "TRUE" : "FALSE");
        }
    }

    /// <summary>An error constant (#N/A, #DIV/0!, ...) of a template formula: Value the error (#REF! is read as an invalid reference instead).</summary>
    internal sealed class ErrorLiteral : Expression2
    {
        public CalcError Value;

        public ErrorLiteral(CalcError error)
        {
            this.Value = error;
        }

        public override bool IsVolatile => false;

        public override void WriteFormula(FormulaWriter writer, FormulaContext2 context)
        {
            writer.Append(ErrorText(this.Value));
        }

        internal static string ErrorText(CalcError error)
        {
            switch (error)
            {
                case CalcError.Null: return "#NULL!";
                case CalcError.Div0: return "#DIV/0!";
                case CalcError.Value: return "#VALUE!";
                case CalcError.Ref: return "#REF!";
                case CalcError.Name: return "#NAME?";
                case CalcError.Num: return "#NUM!";
                case CalcError.NA: return "#N/A";
                case CalcError.GettingData: return "#GETTING_DATA";
                case CalcError.Spill: return "#SPILL!";
                case CalcError.Calc: return "#CALC!";
                case CalcError.Connect: return "#CONNECT!";
                case CalcError.Blocked: return "#BLOCKED!";
                case CalcError.Busy: return "#BUSY!";
                default: return string.Empty;
            }
        }
    }

    /// <summary>
    /// The template keyword null (Instance the one instance): a filter's "= null" / "&lt;&gt; null" asks for blank or
    /// non-blank values (the parser turns those into IsBlank filters), and nothing else may compare with it.
    /// </summary>
    internal sealed class NullLiteral : Expression2
    {
        public static readonly NullLiteral Instance = new NullLiteral();

        private NullLiteral()
        {
        }

        public override bool IsVolatile => false;

        public override void WriteFormula(FormulaWriter writer, FormulaContext2 context)
        {
            writer.Append("null");
        }
    }

    /// <summary>
    /// A parenthesized part of a template formula: "(expr)" holds its one expression, "(a, , b)" its items
    /// (null for an empty one); Operands indexes them (the resolver reads the first).
    /// </summary>
    internal sealed class ParenthesizedExpression : Expression2
    {
        public new List<Expression2> Operands => this.OperandList;

        public override void WriteFormula(FormulaWriter writer, FormulaContext2 context)
        {
            writer.Append("(");
            for (int i = 0; i < this.OperandList.Count; i++)
            {
                if (i > 0)
                {
                    writer.Append(",");
                }
                if (this.OperandList[i] != null)
                {
                    this.OperandList[i].WriteFormula(writer, context);
                }
            }
            writer.Append(")");
        }
    }

    /// <summary>
    /// A scoped name of a template formula (ds.Orders.Amount, 'My Source'.Name): its parts in order, unquoted
    /// (Path), FullName the parts joined by dots. The resolver reads it
    /// as a named range over those parts, bindings take the first part as the data source's table.
    /// </summary>
    internal sealed class NameReference : Expression2
    {
        public List<string> Path;

        public NameReference(List<string> names)
        {
            this.Path = names ?? new List<string>();
        }

        public string FullName => string.Join(".", this.Path);

        public override bool IsVolatile => false;

        public override void WriteFormula(FormulaWriter writer, FormulaContext2 context)
        {
            for (int i = 0; i < this.Path.Count; i++)
            {
                if (i > 0)
                {
                    writer.Append(".");
                }
                writer.Append(Quoted(this.Path[i]));
            }
        }

        /// <summary>A part as written: quoted when it is not a plain name (spaces, punctuation, a leading digit).</summary>
        private static string Quoted(string part)
        {
            if (string.IsNullOrEmpty(part))
            {
                return "''";
            }
            bool plain = char.IsLetter(part[0]) || part[0] == '_';
            foreach (char c in part)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_'))
                {
                    plain = false;
                    break;
                }
            }
            return plain ? part : "'" + part.Replace("'", "''") + "'";
        }
    }
}
