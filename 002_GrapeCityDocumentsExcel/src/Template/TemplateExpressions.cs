using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A call in a template formula: an operator (a, with its one or two operands in l) or a function
    /// by name (c) with its arguments in l; f marks a call that may take a null literal.
    /// </summary>
    internal class FunctionCall : Expression2
    {
        public FunctionOperator a;
        public string c;
        public bool f;

        public FunctionCall(FunctionOperator op)
        {
            this.a = op;
        }

        public FunctionCall(string name)
        {
            this.c = name;
        }

        public string Name
        {
            get { return this.c; }
        }

        public bool IsOperator
        {
            get { return this.a != FunctionOperator.None; }
        }

        /// <summary>
        /// An operator between its operands (a prefix operator before its one operand, % after it),
        /// a function as name(arg,arg) with empty arguments left empty.
        /// </summary>
        public override void axf(FormulaWriter writer, FormulaContext2 context)
        {
            if (this.IsOperator)
            {
                string symbol = OperatorText(this.a);
                if (this.l.Count == 1)
                {
                    if (this.a == FunctionOperator.Per)
                    {
                        Write(writer, this.l[0], context);
                        writer.e(symbol);
                    }
                    else
                    {
                        writer.e(symbol);
                        Write(writer, this.l[0], context);
                    }
                    return;
                }
                for (int i = 0; i < this.l.Count; i++)
                {
                    if (i > 0)
                    {
                        writer.e(symbol);
                    }
                    Write(writer, this.l[i], context);
                }
                return;
            }
            writer.e(this.c);
            writer.e("(");
            for (int i = 0; i < this.l.Count; i++)
            {
                if (i > 0)
                {
                    writer.e(",");
                }
                Write(writer, this.l[i], context);
            }
            writer.e(")");
        }

        private static void Write(FormulaWriter writer, Expression2 operand, FormulaContext2 context)
        {
            if (operand != null)
            {
                operand.axf(writer, context);
            }
        }

        /// <summary>The operator's text: the formula symbols, and the template keywords for and, or, not, like and regex.</summary>
        private static string OperatorText(FunctionOperator op)
        {
            switch (op)
            {
                case FunctionOperator.Add: return "+";
                case FunctionOperator.Sub: return "-";
                case FunctionOperator.Mul: return "*";
                case FunctionOperator.Div: return "/";
                case FunctionOperator.Exp: return "^";
                case FunctionOperator.Per: return "%";
                case FunctionOperator.Concat: return "&";
                case FunctionOperator.Range: return ":";
                case FunctionOperator.Union: return ",";
                case FunctionOperator.Intersect: return " ";
                case FunctionOperator.DynamicRange: return "#";
                case FunctionOperator.Single: return "@";
                case FunctionOperator.EqualTo: return "=";
                case FunctionOperator.NotEqualTo: return "<>";
                case FunctionOperator.LessThan: return "<";
                case FunctionOperator.LessThanOrEqualTo: return "<=";
                case FunctionOperator.GreaterThan: return ">";
                case FunctionOperator.GreaterThanOrEqualTo: return ">=";
                case FunctionOperator.And: return " and ";
                case FunctionOperator.Or: return " or ";
                case FunctionOperator.Not: return "not ";
                case FunctionOperator.Like: return " like ";
                case FunctionOperator.Regex: return " regex ";
                default: return string.Empty;
            }
        }
    }

    /// <summary>
    /// A cell reference in a template formula: the reference as written (l, with its sheet names) and
    /// the cell it names (Row, Column) in the template sheet.
    /// </summary>
    internal class CellReferenceOperand : Expression2
    {
        public new CellReference l;
        private readonly int row;
        private readonly int column;

        public CellReferenceOperand(CellReference reference, int row, int column)
        {
            this.l = reference;
            this.row = row;
            this.column = column;
        }

        public int Row
        {
            get { return this.row; }
        }

        public int Column
        {
            get { return this.column; }
        }

        public override void axf(FormulaWriter writer, FormulaContext2 context)
        {
            this.l.WriteTo(writer, null);
        }
    }

    /// <summary>
    /// Argument lists applied to an expression, x(1,,2)(3): the expression (a) and its lists (b),
    /// empty slots null.
    /// </summary>
    internal class OperatorChain : Expression2
    {
        public Expression2 a;
        public List<List<Expression2>> b = new List<List<Expression2>>();

        public override bool IsVolatile
        {
            get
            {
                if (this.a != null && this.a.IsVolatile)
                {
                    return true;
                }
                foreach (List<Expression2> items in this.b)
                {
                    foreach (Expression2 item in items)
                    {
                        if (item != null && item.IsVolatile)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public override void axf(FormulaWriter writer, FormulaContext2 context)
        {
            if (this.a != null)
            {
                this.a.axf(writer, context);
            }
            foreach (List<Expression2> items in this.b)
            {
                writer.e("(");
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0)
                    {
                        writer.e(",");
                    }
                    if (items[i] != null)
                    {
                        items[i].axf(writer, context);
                    }
                }
                writer.e(")");
            }
        }
    }
}
