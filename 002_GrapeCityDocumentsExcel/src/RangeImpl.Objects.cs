using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The objects the range's cells carry: data validation (the sheet's validation rules),
    /// hyperlinks, threaded comments, in-cell controls, conditional formats and rich text (the
    /// cell's text runs, Worksheet2.GetRowGroups / SetRowGroups).
    /// </summary>
    internal partial class RangeImpl
    {
        // ---- validation ----

        /// <summary>The validation of the range's cells (its rule is read and changed through the sheet).</summary>
        public IValidation Validation => new RangeValidation(this);

        /// <summary>Whether a validation rule covers any cell of the areas.</summary>
        public bool HasValidation
        {
            get
            {
                foreach (DataValidationRule rule in this.sheet.GetAllDataValidation())
                {
                    foreach (CellRange5 ruleArea in rule.Ranges)
                    {
                        foreach (CellRange5 area in this.areas)
                        {
                            if (ruleArea.Intersects(area))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>Whether every cell of the areas is under one and the same validation rule.</summary>
        public bool ValidationIsSame
        {
            get
            {
                DataValidationRule first = this.sheet.GetDataValidationForSingle(new[] { new CellRange5(this.Row, this.Column, 1, 1) });
                if (first == null)
                {
                    return false;
                }
                foreach (CellRange5 area in this.areas)
                {
                    bool covered = false;
                    foreach (CellRange5 ruleArea in first.Ranges)
                    {
                        if (ruleArea.ContainsRange(area))
                        {
                            covered = true;
                            break;
                        }
                    }
                    if (!covered)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // ---- hyperlinks ----

        /// <summary>The hyperlinks of the range's cells.</summary>
        public IHyperlinks Hyperlinks => new HyperlinksImpl(this.sheet, this);

        /// <summary>Removes the hyperlinks of the range's cells (their texts and formats stay).</summary>
        public void ClearHyperlinks()
        {
            this.Hyperlinks.Delete();
            this.j();
        }

        // ---- threaded comments ----

        /// <summary>The threaded comment on the first cell (null when it has none).</summary>
        public ICommentThreaded CommentThreaded
        {
            get
            {
                foreach (CommentThread thread in this.Core.Sparklines.bn)
                {
                    if (thread.Anchor.ContainsCell(this.Column, this.Row))
                    {
                        return new ThreadedComment(this.sheet, thread);
                    }
                }
                return null;
            }
        }

        /// <summary>Starts a threaded comment on the first cell (refused where a note is).</summary>
        public ICommentThreaded AddCommentThreaded(string text, string author = null)
        {
            ICommentThreaded comment = ((ThreadedCommentCollection)this.sheet.CommentsThreaded).AddThreadedComment(new CellRange5(this.Row, this.Column, 1, 1), text, author);
            this.j();
            return comment;
        }

        /// <summary>Removes the threaded comments on the cells of the areas.</summary>
        public void ClearCommentsThreaded()
        {
            foreach (CellRange5 area in this.areas)
            {
                this.Core.Sparklines.RemoveComment(area);
            }
            this.j();
        }

        // ---- in-cell controls and conditional formats ----

        /// <summary>Removes the in-cell controls (check boxes) of the cells of the areas; their values stay.</summary>
        public void RemoveControls()
        {
            CellFormat4 format = new CellFormat4();
            format.CellControl = CellControlType.None;
            format.appliedFlags = StyleParts.CellControl;
            this.Core.SetRangesOutline(this.areas, format, true);
            this.j();
        }

        /// <summary>The conditional formats of the range.</summary>
        public IFormatConditions FormatConditions => new ConditionKind(this);

        // ---- rich text ----

        /// <summary>The first cell's text runs (null when its text is plain).</summary>
        internal List<RichTextRun> GetRuns()
        {
            return ((Worksheet2)this.Core).GetRowGroups(this.Row, this.Column);
        }

        /// <summary>Gives the first cell the runs (its text becomes their texts joined).</summary>
        internal void SetRuns(List<RichTextRun> runs)
        {
            ((Worksheet2)this.Core).SetRowGroups(this.Row, this.Column, runs);
            this.j();
        }

        /// <summary>The first cell's runs, or one run of its plain text when it has none.</summary>
        internal List<RichTextRun> GetOrMakeRuns()
        {
            List<RichTextRun> runs = this.GetRuns();
            if (runs != null && runs.Count > 0)
            {
                return runs;
            }
            object value = this.Core.GetCellValue(this.Row, this.Column, false, false);
            string text = value == null ? string.Empty : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return new List<RichTextRun> { new RichTextRun { Text = text } };
        }

        public bool IsRichText
        {
            get
            {
                List<RichTextRun> runs = this.GetRuns();
                return runs != null && runs.Count > 0;
            }
        }

        /// <summary>The first cell's text as runs (made of its plain text when it has none yet).</summary>
        public IRichText RichText => new RangeRichText(this);

        /// <summary>
        /// The characters from startIndex (length of them) of the first cell's text as one run:
        /// the cell's runs are split at both ends, so the font set on it changes only those
        /// characters.
        /// </summary>
        public ITextRun Characters(int startIndex, int length)
        {
            List<RichTextRun> runs = this.GetOrMakeRuns();
            int total = runs.Sum(r => (r.Text ?? string.Empty).Length);
            if (startIndex < 0 || length < 0 || startIndex + length > total)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            }
            int first = RangeRichText.SplitAt(runs, startIndex);
            int end = RangeRichText.SplitAt(runs, startIndex + length);
            this.SetRuns(runs);
            return new RangeTextRun(this, first, end - first);
        }
    }

    /// <summary>
    /// The data validation of a range: the rule that covers the range's first cell, read through
    /// the sheet; a change writes the rule again for the range's cells only (the cells around
    /// keep the rule they had).
    /// </summary>
    internal sealed class RangeValidation : IValidation
    {
        private readonly RangeImpl range;

        public RangeValidation(RangeImpl range)
        {
            this.range = range;
        }

        private WorksheetImpl Sheet => this.range.OwnerSheet;

        private DataValidationRule Rule => this.Sheet.GetDataValidationForSingle(new[] { new CellRange5(this.range.Row, this.range.Column, 1, 1) });

        /// <summary>The rule, which must be there to be read.</summary>
        private DataValidationRule Existing
        {
            get
            {
                DataValidationRule rule = this.Rule;
                if (rule == null)
                {
                    throw new InvalidOperationException("The range has no validation.");
                }
                return rule;
            }
        }

        public void Add(ValidationType type, ValidationAlertStyle alertStyle = ValidationAlertStyle.Stop, ValidationOperator validationOperator = ValidationOperator.Between, object formula1 = null, object formula2 = null)
        {
            if (type == ValidationType.Custom && formula1 == null)
            {
                throw new ArgumentException(nameof(formula1));
            }
            this.Sheet.AddDataValidation(type, (ValidationAlertStyle2)(int)alertStyle, (ValidationOperator2)(int)validationOperator, formula1, formula2, this.range.CellRanges);
            this.range.j();
        }

        public void Delete()
        {
            this.Sheet.DeleteDataValidation(this.range.CellRanges);
            this.range.j();
        }

        /// <summary>
        /// Writes the rule again for the range's cells with the change made: the rule's kind and
        /// formulas through the sheet, its messages and switches copied over.
        /// </summary>
        private void Change(Action<DataValidationRule> change)
        {
            DataValidationRule rule = this.Rule;
            if (rule == null)
            {
                return;
            }
            DataValidationRule copy = rule.Clone();
            change(copy);
            Worksheet3 owner = (Worksheet3)this.Sheet.SheetDataAccess;
            object formula1 = copy.d(FormulaIndex.Formula1, owner);
            object formula2 = copy.d(FormulaIndex.Formula2, owner);
            this.Sheet.DeleteDataValidation(this.range.CellRanges);
            this.Sheet.AddDataValidation(copy.Type, copy.ErrorStyle, copy.Operator, formula1, formula2, this.range.CellRanges);
            DataValidationRule written = this.Rule;
            if (written != null)
            {
                written.ImeMode = copy.ImeMode;
                written.AllowBlank = copy.AllowBlank;
                written.ShowErrorMessage = copy.ShowErrorMessage;
                written.ShowInputMessage = copy.ShowInputMessage;
                written.ShowDropDown = copy.ShowDropDown;
                written.ErrorTitle = copy.ErrorTitle;
                written.ErrorMessage = copy.ErrorMessage;
                written.PromptTitle = copy.PromptTitle;
                written.Prompt = copy.Prompt;
            }
            this.range.j();
        }

        public ValidationAlertStyle AlertStyle
        {
            get { return (ValidationAlertStyle)(int)this.Existing.ErrorStyle; }
            set { this.Change(r => r.ErrorStyle = (ValidationAlertStyle2)(int)value); }
        }

        public string ErrorMessage
        {
            get { return this.Existing.ErrorMessage; }
            set { this.Change(r => r.ErrorMessage = value); }
        }

        public string ErrorTitle
        {
            get { return this.Rule?.ErrorTitle; }
            set { this.Change(r => r.ErrorTitle = value); }
        }

        /// <summary>The first formula as it reads for the range's first cell ("" when there is none).</summary>
        public object Formula1
        {
            get { return this.Existing.c(FormulaIndex.Formula1, (Worksheet3)this.Sheet.SheetDataAccess, this.range.Row, this.range.Column, false) ?? string.Empty; }
            set { this.Change(r => r.SetFormula(FormulaIndex.Formula1, value)); }
        }

        /// <summary>The second formula (only Between and NotBetween have one; "" otherwise).</summary>
        public object Formula2
        {
            get
            {
                DataValidationRule rule = this.Existing;
                if (rule.Operator != ValidationOperator2.Between && rule.Operator != ValidationOperator2.NotBetween)
                {
                    return string.Empty;
                }
                return rule.c(FormulaIndex.Formula2, (Worksheet3)this.Sheet.SheetDataAccess, this.range.Row, this.range.Column, false) ?? string.Empty;
            }
            set { this.Change(r => r.SetFormula(FormulaIndex.Formula2, value)); }
        }

        public bool IgnoreBlank
        {
            get { return this.Existing.AllowBlank; }
            set { this.Change(r => r.AllowBlank = value); }
        }

        public string InputMessage
        {
            get { return this.Existing.Prompt; }
            set { this.Change(r => r.Prompt = value); }
        }

        public string InputTitle
        {
            get { return this.Existing.PromptTitle; }
            set { this.Change(r => r.PromptTitle = value); }
        }

        public ValidationOperator Operator
        {
            get { return (ValidationOperator)(int)this.Existing.Operator; }
            set { this.Change(r => r.Operator = (ValidationOperator2)(int)value); }
        }

        public bool ShowError
        {
            get { return this.Existing.ShowErrorMessage; }
            set { this.Change(r => r.ShowErrorMessage = value); }
        }

        public bool ShowInputMessage
        {
            get { return this.Existing.ShowInputMessage; }
            set { this.Change(r => r.ShowInputMessage = value); }
        }

        public ValidationType Type
        {
            get { return this.Existing.Type; }
            set { this.Change(r => r.Type = value); }
        }

        /// <summary>Whether every cell of the range holds a value the rule accepts.</summary>
        public bool Value
        {
            get
            {
                DataValidationRule rule = this.Existing;
                WorksheetImpl sheet = this.Sheet;
                foreach (CellRange5 whole in this.range.CellRanges)
                {
                    CellRange5 area = sheet.SheetDataAccess.GetUsedRange(UsedRangeType.Data, whole);
                    if (area.IsEmpty)
                    {
                        continue;
                    }
                    for (int r = area.Row; r < area.Row + area.RowCount; r++)
                    {
                        for (int c = area.Column; c < area.Column + area.ColumnCount; c++)
                        {
                            if (!this.Accepts(rule, r, c, sheet.SheetDataAccess.GetCellValue(r, c, false, false)))
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>A rule formula's value for the cell: a formula evaluated at the cell, a value as it is.</summary>
        private object FormulaValue(DataValidationRule rule, FormulaIndex index, int row, int column)
        {
            object formula = rule.c(index, (Worksheet3)this.Sheet.SheetDataAccess, row, column, false);
            string text = formula as string;
            if (text == null)
            {
                return formula;
            }
            if (text.StartsWith("=", StringComparison.Ordinal))
            {
                text = text.Substring(1);
            }
            if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number))
            {
                return number;
            }
            if (rule.Type == ValidationType.List && text.IndexOf('"') < 0 && text.IndexOf('!') < 0 && text.IndexOf(':') < 0 && text.IndexOf('(') < 0)
            {
                return text;
            }
            return this.Sheet.EvaluateFormula(text, row, column);
        }

        private static double? AsNumber(object value)
        {
            if (value is double d)
            {
                return d;
            }
            if (value is int i)
            {
                return i;
            }
            if (value is DateTime date)
            {
                return date.ToOADate();
            }
            if (value is bool b)
            {
                return b ? 1d : 0d;
            }
            if (value is string s && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double parsed))
            {
                return parsed;
            }
            return null;
        }

        /// <summary>Whether the rule accepts the cell's value (a blank cell when the rule allows blanks).</summary>
        private bool Accepts(DataValidationRule rule, int row, int column, object value)
        {
            if (value == null || value is string empty && empty.Length == 0)
            {
                return rule.AllowBlank || rule.Type == ValidationType.None;
            }
            switch (rule.Type)
            {
                case ValidationType.None:
                    return true;
                case ValidationType.Custom:
                    object result = this.FormulaValue(rule, FormulaIndex.Formula1, row, column);
                    double? flag = AsNumber(result);
                    return flag.HasValue && flag.Value != 0d;
                case ValidationType.List:
                    string cellText = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                    object list = this.FormulaValue(rule, FormulaIndex.Formula1, row, column);
                    IEnumerable<object> items = list is object[,] array ? array.Cast<object>()
                        : list is string literal ? literal.Split(',').Select(x => (object)x.Trim())
                        : new[] { list };
                    return items.Any(item => string.Equals(Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture), cellText, StringComparison.OrdinalIgnoreCase));
            }
            double? number = rule.Type == ValidationType.TextLength
                ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).Length
                : AsNumber(value);
            if (number == null || rule.Type == ValidationType.Whole && number.Value != Math.Floor(number.Value))
            {
                return false;
            }
            double? low = AsNumber(this.FormulaValue(rule, FormulaIndex.Formula1, row, column));
            double? high = AsNumber(this.FormulaValue(rule, FormulaIndex.Formula2, row, column));
            if (low == null)
            {
                return false;
            }
            double x = number.Value;
            switch (rule.Operator)
            {
                case ValidationOperator2.Between:
                    return high != null && x >= Math.Min(low.Value, high.Value) && x <= Math.Max(low.Value, high.Value);
                case ValidationOperator2.NotBetween:
                    return high != null && (x < Math.Min(low.Value, high.Value) || x > Math.Max(low.Value, high.Value));
                case ValidationOperator2.Equal:
                    return x == low.Value;
                case ValidationOperator2.NotEqual:
                    return x != low.Value;
                case ValidationOperator2.GreaterThan:
                    return x > low.Value;
                case ValidationOperator2.LessThan:
                    return x < low.Value;
                case ValidationOperator2.GreaterThanOrEqual:
                    return x >= low.Value;
                default:
                    return x <= low.Value;
            }
        }

        public IMEModeType IMEMode
        {
            get { return this.Existing.ImeMode; }
            set { this.Change(r => r.ImeMode = value); }
        }

        /// <summary>Whether a list validation shows its drop-down in the cell (the stored flag means the opposite, as in the sheet part).</summary>
        public bool InCellDropdown
        {
            get { return !this.Existing.ShowDropDown; }
            set { this.Change(r => r.ShowDropDown = !value); }
        }
    }

    /// <summary>The text runs of a range's first cell.</summary>
    internal sealed class RangeRichText : IRichText
    {
        private readonly RangeImpl range;

        public RangeRichText(RangeImpl range)
        {
            this.range = range;
        }

        /// <summary>
        /// Splits the runs so that one starts at the character position; the index of that run
        /// (the run count when the position is the text's end).
        /// </summary>
        internal static int SplitAt(List<RichTextRun> runs, int position)
        {
            int offset = 0;
            for (int i = 0; i < runs.Count; i++)
            {
                string text = runs[i].Text ?? string.Empty;
                if (position == offset)
                {
                    return i;
                }
                if (position < offset + text.Length)
                {
                    RichTextRun tail = runs[i].Clone();
                    runs[i].Text = text.Substring(0, position - offset);
                    tail.Text = text.Substring(position - offset);
                    runs.Insert(i + 1, tail);
                    return i + 1;
                }
                offset += text.Length;
            }
            return runs.Count;
        }

        /// <summary>Adds a run with the text at the end (in the font of the last run); the new run.</summary>
        public ITextRun Add(string text)
        {
            List<RichTextRun> runs = this.range.IsRichText ? this.range.GetRuns() : new List<RichTextRun>();
            RichTextRun run = runs.Count > 0 ? runs[runs.Count - 1].Clone() : new RichTextRun();
            run.Text = text;
            runs.Add(run);
            this.range.SetRuns(runs);
            return new RangeTextRun(this.range, runs.Count - 1, 1);
        }

        public int Count => this.range.GetRuns()?.Count ?? 0;

        public string PlainText
        {
            get
            {
                List<RichTextRun> runs = this.range.GetRuns();
                if (runs == null)
                {
                    return this.range.Text;
                }
                StringBuilder text = new StringBuilder();
                foreach (RichTextRun run in runs)
                {
                    text.Append(run.Text);
                }
                return text.ToString();
            }
        }

        public IEnumerator<ITextRun> GetEnumerator()
        {
            int count = this.Count;
            for (int i = 0; i < count; i++)
            {
                yield return new RangeTextRun(this.range, i, 1);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// Consecutive runs of a range's first cell seen as one run: its font (the first run's, set on
    /// all of them), its text, and runs put before or after it.
    /// </summary>
    internal sealed class RangeTextRun : ITextRun, IFormatTarget
    {
        private readonly RangeImpl range;

        private readonly int index;

        private readonly int count;

        public RangeTextRun(RangeImpl range, int index, int count)
        {
            this.range = range;
            this.index = index;
            this.count = count;
        }

        public IFont Font => new RangeFont(this, this.range.OwnerSheet.ParentWorkbook);

        public string Text
        {
            get
            {
                List<RichTextRun> runs = this.range.GetOrMakeRuns();
                StringBuilder text = new StringBuilder();
                for (int i = this.index; i < Math.Min(runs.Count, this.index + this.count); i++)
                {
                    text.Append(runs[i].Text);
                }
                return text.ToString();
            }
            set
            {
                List<RichTextRun> runs = this.range.GetOrMakeRuns();
                if (this.index >= runs.Count)
                {
                    return;
                }
                runs[this.index].Text = value;
                runs.RemoveRange(this.index + 1, Math.Max(0, Math.Min(runs.Count, this.index + this.count) - this.index - 1));
                this.range.SetRuns(runs);
            }
        }

        public void Delete()
        {
            List<RichTextRun> runs = this.range.GetOrMakeRuns();
            runs.RemoveRange(this.index, Math.Max(0, Math.Min(runs.Count, this.index + this.count) - this.index));
            this.range.SetRuns(runs);
        }

        /// <summary>A new run with the text after this one (in this run's last font).</summary>
        public ITextRun InsertAfter(string text)
        {
            List<RichTextRun> runs = this.range.GetOrMakeRuns();
            int last = Math.Min(runs.Count, this.index + this.count) - 1;
            RichTextRun run = last >= 0 ? runs[last].Clone() : new RichTextRun();
            run.Text = text;
            runs.Insert(last + 1, run);
            this.range.SetRuns(runs);
            return new RangeTextRun(this.range, last + 1, 1);
        }

        /// <summary>A new run with the text before this one (in this run's font).</summary>
        public ITextRun InsertBefore(string text)
        {
            List<RichTextRun> runs = this.range.GetOrMakeRuns();
            RichTextRun run = this.index < runs.Count ? runs[this.index].Clone() : new RichTextRun();
            run.Text = text;
            runs.Insert(this.index, run);
            this.range.SetRuns(runs);
            return new RangeTextRun(this.range, this.index, 1);
        }

        // ---- the runs as the target of their font ----

        /// <summary>The font of the first run (the cell's font where the run has none of its own).</summary>
        public CellFormat4 GetFormat()
        {
            List<RichTextRun> runs = this.range.GetOrMakeRuns();
            FontInfo2 own = this.index < runs.Count ? runs[this.index].Font : null;
            CellFormat4 cell = this.range.GetFormat();
            FontInfo2 font = own != null ? own.Clone() : (cell.Font != null ? cell.Font.Clone() : new FontInfo2());
            return new CellFormat4 { Font = font, appliedFlags = StyleParts.Font };
        }

        /// <summary>Puts the format's font parts into every run of this one.</summary>
        public void ApplyFormat(CellFormat4 format, bool update = true)
        {
            if (format == null || format.Font == null)
            {
                return;
            }
            List<RichTextRun> runs = this.range.GetOrMakeRuns();
            CellFormat4 cell = this.range.GetFormat();
            for (int i = this.index; i < Math.Min(runs.Count, this.index + this.count); i++)
            {
                FontInfo2 font = runs[i].Font != null ? runs[i].Font.Clone() : (cell.Font != null ? cell.Font.Clone() : new FontInfo2());
                font.Add(format.Font, true);
                runs[i].Font = font;
            }
            this.range.SetRuns(runs);
        }

        /// <summary>A text run has no borders of its own: the edges are its cell's.</summary>
        public void ClearEdges(BorderSides sides)
        {
            this.range.ClearEdges(sides);
        }

        public ColorValue ToColor(ThemeColor2 color)
        {
            return this.range.ToColor(color);
        }
    }
}
