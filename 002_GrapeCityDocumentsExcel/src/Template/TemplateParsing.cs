using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Reads a template cell: the text around its expression "{{...}}" (Text before it, Label after
    /// it), the expression itself (ResultType) and its option list (Tokens, the "(E=H, C=ds.Group)"
    /// that may end the expression); or a formula cell's formula as the workbook parses it
    /// (Context), which the processor rewrites to the expanded ranges.
    /// </summary>
    internal class TemplateExpressionParser
    {
        private const string Open = "{{";
        private const string Close = "}}";

        private readonly ParserOptions options;

        public TemplateExpressionParser(ParserOptions options)
        {
            this.options = options;
        }

        /// <summary>The cell text's template expression; null when the text holds no "{{...}}".</summary>
        public ParsedExpression ParseTemplate(string text, ParseState state)
        {
            if (text == null)
            {
                return null;
            }
            int open = text.IndexOf(Open, StringComparison.Ordinal);
            if (open < 0)
            {
                return null;
            }
            int close = text.IndexOf(Close, open + Open.Length, StringComparison.Ordinal);
            if (close < 0)
            {
                return null;
            }
            ParsedExpression parsed = new ParsedExpression();
            parsed.Text = open > 0 ? text.Substring(0, open) : null;
            parsed.Label = close + Close.Length < text.Length ? text.Substring(close + Close.Length) : null;
            string expression = text.Substring(open + Open.Length, close - open - Open.Length).Trim();
            if (expression.Length == 0)
            {
                return parsed;
            }
            TemplateParser parser = new TemplateParser(this.options);
            int bracket;
            IList<ExpressionToken> tokens = parser.ParseArguments(expression, state, out bracket);
            if (tokens != null && bracket > 0)
            {
                parsed.Tokens = tokens;
                expression = expression.Substring(0, bracket);
            }
            parsed.ResultType = parser.Parse(expression, state);
            return parsed;
        }

        /// <summary>A formula cell's formula ("=..."), parsed as the workbook parses formulas; null when it does not parse.</summary>
        public ParsedExpression ParseFormula(string formula, ParseState state)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return null;
            }
            string text = formula[0] == '=' ? formula.Substring(1) : formula;
            FormulaArrayContext context;
            try
            {
                context = new FormulaParser().Parse(text, state);
            }
            catch (InvalidFormulaException)
            {
                return null;
            }
            if (context == null)
            {
                return null;
            }
            ParsedExpression parsed = new ParsedExpression();
            parsed.Context = context;
            return parsed;
        }
    }

    internal static class ParserOptionsFactory
    {
        /// <summary>
        /// The template options of a workbook: the sheet layout, the default parser mode, cells shifted (not whole rows or
        /// columns), styles kept and formulas rewritten to the expanded ranges. The workbook's own TemplateOptions names
        /// (PaginationMode, ClassicMode, DebugMode, PaginateByPaperSize) are read where the processor reads them.
        /// </summary>
        public static ParserOptions Create(ICalcEngine settings)
        {
            ParserOptions options = new ParserOptions();
            options.Layout = ParserOptions.LayoutKind.Sheet;
            options.ParserMode = ParserMode.Default;
            options.ShiftMode = CellShiftMode.Cells;
            options.PreserveStyles = true;
            options.ProcessFormulas = true;
            return options;
        }
    }

    /// <summary>A template run that only parses: it gets the template's report tree (Root) and writes nothing.</summary>
    internal class TemplateParseResult
    {
        public ReportNode Root { get; set; }
    }

    /// <summary>Sheet names the template's output takes without clashing with the workbook's other sheets.</summary>
    internal static class SheetNameHelper
    {
        private const int MaxLength = 31;

        /// <summary>
        /// The name itself when no other sheet of the sheet's workbook has it, else the name with
        /// the first free " (n)" from 2 on, the name cut so that the whole fits 31 characters.
        /// </summary>
        public static string MakeUnique(string name, Worksheet3 sheet)
        {
            IWorkbook2 workbook = sheet.Workbook;
            if (!IsTaken(workbook, name, sheet))
            {
                return name;
            }
            for (int n = 2; ; n++)
            {
                string suffix = " (" + n.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
                string stem = name.Length + suffix.Length > MaxLength ? name.Substring(0, MaxLength - suffix.Length) : name;
                string candidate = stem + suffix;
                if (!IsTaken(workbook, candidate, sheet))
                {
                    return candidate;
                }
            }
        }

        private static bool IsTaken(IWorkbook2 workbook, string name, Worksheet3 sheet)
        {
            foreach (Worksheet3 other in workbook.Worksheets)
            {
                if (!object.ReferenceEquals(other, sheet) && string.Equals(other.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
