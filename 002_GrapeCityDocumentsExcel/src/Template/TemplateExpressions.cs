using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A call in a template formula: an Operator (with its one or two operands in OperandList) or a function
    /// by Name with its arguments in OperandList; AcceptsNull marks a call that may take a null literal.
    /// </summary>
    internal class FunctionCall : Expression2
    {
        public FunctionOperator Operator;
        public string Name;
        public bool AcceptsNull;

        public FunctionCall(FunctionOperator op)
        {
            this.Operator = op;
        }

        public FunctionCall(string name)
        {
            this.Name = name;
        }

        public bool IsOperator
        {
            get { return this.Operator != FunctionOperator.None; }
        }

        /// <summary>
        /// An operator between its operands (a prefix operator before its one operand, % after it),
        /// a function as name(arg,arg) with empty arguments left empty.
        /// </summary>
        public override void WriteFormula(FormulaWriter writer, FormulaContext2 context)
        {
            if (this.IsOperator)
            {
                string symbol = OperatorText(this.Operator);
                if (this.OperandList.Count == 1)
                {
                    if (this.Operator == FunctionOperator.Per)
                    {
                        Write(writer, this.OperandList[0], context);
                        writer.Append(symbol);
                    }
                    else
                    {
                        writer.Append(symbol);
                        Write(writer, this.OperandList[0], context);
                    }
                    return;
                }
                for (int i = 0; i < this.OperandList.Count; i++)
                {
                    if (i > 0)
                    {
                        writer.Append(symbol);
                    }
                    Write(writer, this.OperandList[i], context);
                }
                return;
            }
            writer.Append(this.Name);
            writer.Append("(");
            for (int i = 0; i < this.OperandList.Count; i++)
            {
                if (i > 0)
                {
                    writer.Append(",");
                }
                Write(writer, this.OperandList[i], context);
            }
            writer.Append(")");
        }

        private static void Write(FormulaWriter writer, Expression2 operand, FormulaContext2 context)
        {
            if (operand != null)
            {
                operand.WriteFormula(writer, context);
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
    /// A cell reference in a template formula: the Reference as written (with its sheet names) and
    /// the cell it names (Row, Column) in the template sheet.
    /// </summary>
    internal class CellReferenceOperand : Expression2
    {
        public CellReference Reference;
        private readonly int row;
        private readonly int column;

        public CellReferenceOperand(CellReference reference, int row, int column)
        {
            this.Reference = reference;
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

        public override void WriteFormula(FormulaWriter writer, FormulaContext2 context)
        {
            this.Reference.WriteTo(writer, null);
        }
    }

    /// <summary>
    /// Argument lists applied to an expression, x(1,,2)(3): the expression (Target) and its lists (ArgumentLists),
    /// empty slots null.
    /// </summary>
    internal class OperatorChain : Expression2
    {
        public Expression2 Target;
        public List<List<Expression2>> ArgumentLists = new List<List<Expression2>>();

        public override bool IsVolatile
        {
            get
            {
                if (this.Target != null && this.Target.IsVolatile)
                {
                    return true;
                }
                foreach (List<Expression2> items in this.ArgumentLists)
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

        public override void WriteFormula(FormulaWriter writer, FormulaContext2 context)
        {
            if (this.Target != null)
            {
                this.Target.WriteFormula(writer, context);
            }
            foreach (List<Expression2> items in this.ArgumentLists)
            {
                writer.Append("(");
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0)
                    {
                        writer.Append(",");
                    }
                    if (items[i] != null)
                    {
                        items[i].WriteFormula(writer, context);
                    }
                }
                writer.Append(")");
            }
        }
    }
}
