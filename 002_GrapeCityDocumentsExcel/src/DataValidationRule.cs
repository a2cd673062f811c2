using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>Which of a validation rule's two formulas.</summary>
    internal enum FormulaIndex
    {
        Formula1,
        Formula2,
    }

    /// <summary>
    /// How a data validation marks an invalid cell (its highlight): where the mark stands, its
    /// shape, colour (red by default) and image.
    /// </summary>
    internal class HighlightStyle
    {
        public CornerAnchor Position;

        public ShapeKind Type;

        public string Color;

        public string Image;
    }

    /// <summary>
    /// A data validation rule of a sheet (a &lt;dataValidation&gt;): the cells it applies to (k),
    /// its type and operator, input method mode (o), whether blanks pass (p), whether the
    /// error message (q) and the input message (r) show, whether the in-cell list is hidden (s),
    /// the error style (t), error title (u) and message (v), prompt title (w) and prompt (x), and
    /// its two formulas or values (ai_, aj_), each kept relative to the rule's first cell. The
    /// readable names are the same fields.
    /// </summary>
    internal class DataValidationRule : IValueRow
    {
        public CellRangeList k;

        private ValidationType type;

        private ValidationOperator2 validationOperator;

        public IMEModeType o;

        public bool p;

        public bool q;

        public bool r;

        public bool s;

        public ValidationAlertStyle2 t;

        public string u;

        public string v;

        public string w;

        public string x;

        public ValidationValue ai_;

        public ValidationValue aj_;

        private string sqref;

        public HighlightStyle HighlightStyle;

        public HighlightStyle z { get => HighlightStyle; set => HighlightStyle = value; }

        public CellRangeList Ranges { get => k; set => k = value; }

        public CellRangeList Range { get => k; set => k = value; }

        public ValidationType Type { get => type; set => type = value; }

        public ValidationOperator2 Operator { get => validationOperator; set => validationOperator = value; }

        public IMEModeType ImeMode { get => o; set => o = value; }

        public bool AllowBlank { get => p; set => p = value; }

        public bool ShowErrorMessage { get => q; set => q = value; }

        public bool ShowInputMessage { get => r; set => r = value; }

        public bool ShowDropDown { get => s; set => s = value; }

        public ValidationAlertStyle2 ErrorStyle { get => t; set => t = value; }

        public string ErrorTitle { get => u; set => u = value; }

        public string ErrorMessage { get => v; set => v = value; }

        public string PromptTitle { get => w; set => w = value; }

        public string Prompt { get => x; set => x = value; }

        public ValidationValue Formula1 => ai_;

        public ValidationValue Formula2 => aj_;

        /// <summary>The cells as the file writes them (A1:B2 C3); set by a reader before the ranges are known.</summary>
        public string Sqref
        {
            get => sqref ?? (k == null ? null : string.Join(" ", k.Select(range => range.ToString())));
            set => sqref = value;
        }

        public string y => Sqref;

        /// <summary>The rule's cells as the calculation reads them (the ranges it applies to).</summary>
        CalcOperand IValueRow.Range
        {
            get
            {
                CalcOperand region = new CalcOperand();
                if (k != null)
                {
                    foreach (CellRange5 range in k)
                    {
                        region.o(range);
                    }
                }
                return region;
            }
        }

        /// <summary>
        /// The rule's criteria for the calculation: a formula gives its parsed form (none when it
        /// parses to nothing), a value its display value.
        /// </summary>
        public IEnumerable<object> GetValues(IWorksheet3 sheet)
        {
            foreach (ValidationValue formula in new[] { ai_, aj_ })
            {
                if (formula == null)
                {
                    continue;
                }
                if (formula.IsFormula)
                {
                    object parsed = formula.GetParsedFormula(sheet.Formulas);
                    if (parsed != null)
                    {
                        yield return parsed;
                    }
                }
                else
                {
                    yield return formula.DisplayValue;
                }
            }
        }

        private ValidationValue Get(FormulaIndex index) => index == FormulaIndex.Formula1 ? ai_ : aj_;

        /// <summary>
        /// Sets a formula or value (a text starting with "=" is a formula); null removes it. It is
        /// anchored at the rule's first cell.
        /// </summary>
        public void f(FormulaIndex index, object value)
        {
            ValidationValue formula = null;
            if (value != null)
            {
                formula = new ValidationValue(value, FormatContext.Invariant, type);
                if (k != null && k.Count > 0)
                {
                    formula.Row = k.FirstRow;
                    formula.Column = k.FirstColumn;
                }
            }
            if (index == FormulaIndex.Formula1)
                ai_ = formula;
            else
                aj_ = formula;
        }

        public void SetFormula(FormulaIndex index, object value) => f(index, value);

        /// <summary>The formula as text relative to the cell (row, column); a value as it is.</summary>
        public object c(FormulaIndex index, Worksheet3 sheet, int row, int column, bool absolute)
        {
            return Get(index)?.GetFormulaText(sheet, row, column, absolute);
        }

        /// <summary>
        /// The formula as the sheet reads it, as one shared text (so that equal formulas compare
        /// equal by reference); null when there is none.
        /// </summary>
        public object d(FormulaIndex index, Worksheet3 sheet)
        {
            ValidationValue formula = Get(index);
            if (formula == null)
                return null;
            object text = k != null && k.Count > 0 ? formula.GetFormulaText(sheet, k.FirstRow, k.FirstColumn, false) : formula.GetText(OutputFormat.General, null, sheet);
            return text == null ? null : string.Intern(text.ToString());
        }

        /// <summary>The formula or value as text in the given form.</summary>
        public string e(FormulaIndex index, OutputFormat format, FormatContext culture, Worksheet3 sheet)
        {
            return Get(index)?.GetText(format, culture, sheet);
        }

        /// <summary>Sets the two formulas from a sequence of values (the first two it has).</summary>
        public void m(IEnumerable<object> values, IFormulaService formulas)
        {
            int i = 0;
            foreach (object value in values)
            {
                if (i > 1)
                    break;
                var index = i == 0 ? FormulaIndex.Formula1 : FormulaIndex.Formula2;
                if (value is string text && !text.StartsWith("=", System.StringComparison.Ordinal) || value == null)
                {
                    f(index, value);
                }
                else
                {
                    f(index, string.Empty);
                    Get(index).SetFormula(value, formulas);
                }
                i++;
            }
        }

        /// <summary>A copy with its own cell list and formulas.</summary>
        public DataValidationRule n()
        {
            var copy = (DataValidationRule)MemberwiseClone();
            copy.k = k == null ? null : CellRangeList.FromGrid(k.ToGrid());
            if (ai_ != null)
                copy.f(FormulaIndex.Formula1, ai_.DisplayValue);
            if (aj_ != null)
                copy.f(FormulaIndex.Formula2, aj_.DisplayValue);
            return copy;
        }

        public DataValidationRule Clone() => n();

        /// <summary>The formulas of the rule that the sheet cannot parse (their texts).</summary>
        public List<string> a(Worksheet2 sheet)
        {
            var errors = new List<string>();
            foreach (ValidationValue formula in new[] { ai_, aj_ })
            {
                string error = formula?.IsFormula == true ? formula.GetFormulaError(sheet) : null;
                if (error != null)
                    errors.Add(error);
            }
            return errors;
        }

        /// <summary>Equal settings and formula texts (the cells aside).</summary>
        public override bool Equals(object obj)
        {
            if (!(obj is DataValidationRule other))
                return false;
            return type == other.type && validationOperator == other.validationOperator && o == other.o && p == other.p && q == other.q && r == other.r && s == other.s
                && t == other.t && u == other.u && v == other.v && w == other.w && x == other.x
                && Equals(ai_?.DisplayValue, other.ai_?.DisplayValue) && Equals(aj_?.DisplayValue, other.aj_?.DisplayValue);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(type, validationOperator, t, u, v, ai_?.DisplayValue);
        }
    }
}
