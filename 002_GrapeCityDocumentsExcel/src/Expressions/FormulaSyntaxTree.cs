namespace GrapeCity.Documents.Excel.Expressions
{
    /// <summary>
    /// The syntax tree of a formula written in A1 style, e.g. Sheet1!A1:B3 or SUM(A1,2)*3.
    /// </summary>
    public sealed class FormulaSyntaxTree
    {
        public FormulaSyntaxTree(SyntaxNode root)
        {
            Root = root;
        }

        /// <summary>
        /// Gets the root node of the tree.
        /// </summary>
        public SyntaxNode Root { get; }

        /// <summary>
        /// Parses the formula (without its leading '='); invalid text throws.
        /// </summary>
        public static FormulaSyntaxTree Parse(string formula)
        {
            ParsedFormula parsed = new FormulaParser().Parse(formula, new ParseContext());
            if (parsed == null)
            {
                throw new InvalidFormulaException(formula);
            }
            return new FormulaSyntaxTree(parsed.Root);
        }

        /// <summary>
        /// Writes the tree back to formula text.
        /// </summary>
        public override string ToString()
        {
            return new FormulaParser().Format(new ParsedFormula(Root), new UnParseContext());
        }
    }
}
