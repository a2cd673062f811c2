namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A token of a template formula as the template tokenizer makes it and the template parser reads
    /// it (their files name it FormulaToken, the calculation engine's token of the same shape under the
    /// template's kinds): its Kind, its Value or flags (an operator's code, a reference's flags),
    /// where it starts and ends in the text (Start, End) and its Length, the Row and Column a reference
    /// names; whether it is a reference (IsReference) or a name (IsName); whether it is an operator
    /// (IsOperator: the arithmetic, text, comparison, range, union, intersection, dot, percent, spill and
    /// implicit intersection operators), one that stands between two operands (IsBinaryOperator: all but
    /// percent, spill and implicit intersection), or one that may stand before its operand
    /// (IsPrefixOperator: plus, minus, implicit intersection), and how tightly an operator binds
    /// (Precedence: a higher value first).
    /// </summary>
    internal class TemplateToken
    {
        public TokenKind Kind;

        public int Value;

        public int Start;

        public int End;

        public int Row;

        public int Column;

        public TemplateToken()
        {
        }

        /// <summary>A token of the kind and value from start, length characters long.</summary>
        public TemplateToken(TokenKind kind, int value, int start, int length)
        {
            this.Kind = kind;
            this.Value = value;
            this.Start = start;
            this.End = start + length;
        }

        /// <summary>A reference token that also gives the row and column it names.</summary>
        public TemplateToken(TokenKind kind, int value, int start, int length, int row, int column)
            : this(kind, value, start, length)
        {
            this.Row = row;
            this.Column = column;
        }

        public int Length => this.End - this.Start;

        public bool IsReference => this.Kind == TokenKind.Reference;

        public bool IsName => this.Kind == TokenKind.Name;

        public bool IsOperator => this.Kind >= TokenKind.Add && this.Kind <= TokenKind.GreaterThanOrEqualTo;

        public bool IsBinaryOperator => this.IsOperator && this.Kind != TokenKind.Per && this.Kind != TokenKind.DynamicRange && this.Kind != TokenKind.Single;

        public bool IsPrefixOperator => this.Kind == TokenKind.Add || this.Kind == TokenKind.Sub || this.Kind == TokenKind.Single;

        public int Precedence
        {
            get
            {
                switch (this.Kind)
                {
                    case TokenKind.Concat:
                        return 1;
                    case TokenKind.Add:
                    case TokenKind.Sub:
                        return 2;
                    case TokenKind.Mul:
                    case TokenKind.Div:
                        return 3;
                    case TokenKind.Exp:
                        return 4;
                    case TokenKind.Per:
                        return 5;
                    case TokenKind.Union:
                        return 6;
                    case TokenKind.Intersect:
                        return 7;
                    case TokenKind.Range:
                        return 8;
                    case TokenKind.DynamicRange:
                        return 9;
                    case TokenKind.Single:
                        return 10;
                    case TokenKind.Dot:
                        return 11;
                    default:
                        // The comparisons bind loosest.
                        return 0;
                }
            }
        }
    }
}
