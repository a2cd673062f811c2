using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>A text constant of a template formula ("abc", or a table column item read as text): a its text.</summary>
    internal sealed class TextLiteral : Expression2
    {
        public string a;

        public TextLiteral(string text)
        {
            this.a = text;
        }

        public string Value => this.a;

        public override bool IsVolatile => false;

        public override void axf(FormulaWriter writer, FormulaContext2 context)
        {
            writer.e("\"" + (this.a ?? string.Empty).Replace("\"", "\"\"") + "\"");
        }
    }

    /// <summary>A number constant of a template formula: a its value.</summary>
    internal sealed class NumberLiteral : Expression2
    {
        public double a;

        public NumberLiteral(double number)
        {
            this.a = number;
        }

        public double Value => this.a;

        public override bool IsVolatile => false;

        public override void axf(FormulaWriter writer, FormulaContext2 context)
        {
            writer.e(this.a.ToString("R", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>A logical constant (TRUE/FALSE) of a template formula: a its value.</summary>
    internal sealed class LogicalLiteral : Expression2
    {
        public bool a;

        public LogicalLiteral(bool value)
        {
            this.a = value;
        }

        public bool Value => this.a;

        public override bool IsVolatile => false;

        public override void axf(FormulaWriter writer, FormulaContext2 context)
        {
            writer.e(this.a ? "TRUE" : "FALSE");
        }
    }

    /// <summary>An error constant (#N/A, #DIV/0!, ...) of a template formula: a the error (#REF! is read as an invalid reference instead).</summary>
    internal sealed class ErrorLiteral : Expression2
    {
        public CalcError a;

        public ErrorLiteral(CalcError error)
        {
            this.a = error;
        }

        public CalcError Value => this.a;

        public override bool IsVolatile => false;

        public override void axf(FormulaWriter writer, FormulaContext2 context)
        {
            writer.e(ErrorText(this.a));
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
    /// The template keyword null (k the one instance): a filter's "= null" / "&lt;&gt; null" asks for blank or
    /// non-blank values (the parser turns those into IsBlank filters), and nothing else may compare with it.
    /// </summary>
    internal sealed class NullLiteral : Expression2
    {
        public static readonly NullLiteral k = new NullLiteral();

        private NullLiteral()
        {
        }

        public override bool IsVolatile => false;

        public override void axf(FormulaWriter writer, FormulaContext2 context)
        {
            writer.e("null");
        }
    }

    /// <summary>
    /// A parenthesized part of a template formula: "(expr)" holds its one expression, "(a, , b)" its items
    /// (null for an empty one); Operands indexes them (the resolver reads the first).
    /// </summary>
    internal sealed class ParenthesizedExpression : Expression2
    {
        public new List<Expression2> Operands => this.l;

        public override void axf(FormulaWriter writer, FormulaContext2 context)
        {
            writer.e("(");
            for (int i = 0; i < this.l.Count; i++)
            {
                if (i > 0)
                {
                    writer.e(",");
                }
                if (this.l[i] != null)
                {
                    this.l[i].axf(writer, context);
                }
            }
            writer.e(")");
        }
    }

    /// <summary>
    /// A scoped name of a template formula (ds.Orders.Amount, 'My Source'.Name): its parts in order, unquoted
    /// (e; Path, NameParts and Names are the same list), FullName the parts joined by dots. The resolver reads it
    /// as a named range over those parts, bindings take the first part as the data source's table.
    /// </summary>
    internal sealed class NameReference : Expression2
    {
        public List<string> e;

        public NameReference(List<string> names)
        {
            this.e = names ?? new List<string>();
        }

        public List<string> Path => this.e;

        public List<string> NameParts => this.e;

        public List<string> Names => this.e;

        public string FullName => string.Join(".", this.e);

        public override bool IsVolatile => false;

        public override void axf(FormulaWriter writer, FormulaContext2 context)
        {
            for (int i = 0; i < this.e.Count; i++)
            {
                if (i > 0)
                {
                    writer.e(".");
                }
                writer.e(Quoted(this.e[i]));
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
