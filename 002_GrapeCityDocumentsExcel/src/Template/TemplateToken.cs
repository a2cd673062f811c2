namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A token of a template formula as the template tokenizer makes it and the template parser reads
    /// it (their files name it FormulaToken, the calculation engine's token of the same shape under the
    /// template's kinds): its kind (a), its value or flags (b: an operator's code, a reference's flags),
    /// where it starts and ends in the text (c, d) and its length (g), the row and column a reference
    /// names (e, f); whether it is a reference (i) or a name (j); whether it is an operator (m: the
    /// arithmetic, text, comparison, range, union, intersection, dot, percent, spill and implicit
    /// intersection operators), one that stands between two operands (n: all but percent, spill and
    /// implicit intersection), or one that may stand before its operand (q: plus, minus, implicit
    /// intersection), and how tightly an operator binds (p: a higher value first).
    /// </summary>
    internal class TemplateToken
    {
        public TokenKind a;

        public int b;

        public int c;

        public int d;

        public int e;

        public int f;

        public TemplateToken()
        {
        }

        /// <summary>A token of the kind and value from start, length characters long.</summary>
        public TemplateToken(TokenKind kind, int value, int start, int length)
        {
            this.a = kind;
            this.b = value;
            this.c = start;
            this.d = start + length;
        }

        /// <summary>A reference token that also gives the row and column it names.</summary>
        public TemplateToken(TokenKind kind, int value, int start, int length, int row, int column)
            : this(kind, value, start, length)
        {
            this.e = row;
            this.f = column;
        }

        public int g => this.d - this.c;

        public bool i => this.a == TokenKind.Reference;

        public bool j => this.a == TokenKind.Name;

        public bool m => this.a >= TokenKind.Add && this.a <= TokenKind.GreaterThanOrEqualTo;

        public bool n => this.m && this.a != TokenKind.Per && this.a != TokenKind.DynamicRange && this.a != TokenKind.Single;

        public bool q => this.a == TokenKind.Add || this.a == TokenKind.Sub || this.a == TokenKind.Single;

        public int p
        {
            get
            {
                switch (this.a)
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
