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

    /// <summary>
    /// The options a template is processed with, read from the workbook's template settings: each
    /// option is a workbook-level name "TemplateOptions.&lt;option&gt;" whose text is "True" or
    /// "False" (as the workbook keeps PaginationMode, ClassicMode and PaginateByPaperSize); an
    /// option the workbook does not name keeps its default (styles kept, formulas rewritten).
    /// </summary>
    internal static class ParserOptionsFactory
    {
        private const string Prefix = "TemplateOptions.";

        public static ParserOptions Create(ICalcEngine settings)
        {
            ParserOptions options = new ParserOptions();
            options.Layout = ParserOptions.LayoutKind.Sheet;
            options.ParserMode = ParserMode.Default;
            options.ShiftMode = CellShiftMode.Cells;
            options.PreserveStyles = Read(settings, "PreserveStyles", true);
            options.ProcessFormulas = Read(settings, "ProcessFormulas", true);
            options.KeepTemplateSheets = Read(settings, "KeepTemplateSheets", false);
            options.IncludeAllCells = Read(settings, "IncludeAllCells", false);
            options.PreserveLayout = Read(settings, "PreserveLayout", false);
            options.SkipRegionStyles = Read(settings, "SkipRegionStyles", false);
            options.ExpandFormulas = Read(settings, "ExpandFormulas", false);
            options.CollapseEmptyContainers = Read(settings, "CollapseEmptyContainers", false);
            options.UseCellMap = Read(settings, "UseCellMap", false);
            options.AllowCellEdit = Read(settings, "AllowCellEdit", false);
            if (Read(settings, "EntireRowColumn", false))
            {
                options.ShiftMode = CellShiftMode.EntireRowColumn;
            }
            if (Read(settings, "ExcelMode", false))
            {
                options.ParserMode = ParserMode.Excel;
            }
            if (Read(settings, "DocumentLayout", false))
            {
                options.Layout = ParserOptions.LayoutKind.Document;
            }
            return options;
        }

        private static bool Read(ICalcEngine settings, string name, bool defaultValue)
        {
            CellFormat5 option = settings == null ? null : settings.FindCustomProperty(Prefix + name);
            if (option == null || option.Text == null)
            {
                return defaultValue;
            }
            if ("True".Equals(option.Text, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if ("False".Equals(option.Text, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return defaultValue;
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
