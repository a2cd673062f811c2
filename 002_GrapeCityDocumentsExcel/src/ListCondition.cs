/*
 * Checks whether a cell's value is one of the items produced by a list formula. Every Evaluate
 * call evaluates the formula again and rebuilds all three item lists from the result. An array
 * result is flattened, a special value is kept as is, and any other value is read as
 * comma-separated text. SetItems sorts each text entry into numbers (dates, times and numeric
 * text) or text. The cell is then matched by kind: special values, strings against textItems and
 * doubles against numberItems.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel
{
    internal class ListCondition : IFilterEvaluator
    {
        private readonly ValidationValue formula;

        private List<string> textItems = new List<string>();

        private List<double> numberItems = new List<double>();

        private List<object> specialValues = new List<object>();

        public ListCondition(ValidationValue a)
        {
            formula = a;
        }

        public bool Evaluate(ICalcHost a, 
int b, int c, object d,
bool e)
        {
            // Reset on each call because Convert and the special-value branch append to it;
            // without this, entries from earlier evaluations would pile up.
            this.specialValues = new List<object>();

            object val;
            try
            {
                // Passing true keeps an array result whole rather than reducing it to its top-left
                // element, so every item of a range or array constant is seen.
                val = formula.Evaluate(a, b, c, 
true, e: true);
            }
            catch (InvalidFormulaException ex)
            {
                throw new InvalidFormulaException($"The list condition's formula in {new CellRange5(b, c, 1, 1)} is invalid! [{ex.Message}]");
            }
            var exceptParams = a.Workbook.Culture;

            bool f;

            // f records where the items came from. When it is true (array or special result),
            // special cells are matched against specialValues directly; when it is false (comma
            // text), they are matched through their display text.
            if (val is Array array)
            {
                Convert(array, exceptParams);
                f = true;
            }
            else if (CellTextFormatter.IsSpecialValue(val))
            {
                this.specialValues.Add(val);
                this.SetItems(
new string[] { }, exceptParams);
                f = true;
            }
            else if (val != null)
            {
                var text = val.ToString();
                // Drops a surrounding pair of quotes, e.g. "\"Yes,No\"" becomes Yes,No and splits
                // into Yes and No.
                if (text.StartsWith("\"", System.StringComparison.Ordinal))
                {
                    text = text.Substring(1, text.Length - 2);
                }

                // Entries are not trimmed at the end here, and SetItems trims only leading white
                // space, so "A, B" yields A and B while "A ,B" keeps the trailing space in "A ".
                this.SetItems(text.Split(','), exceptParams);
                f = false;
            }
            else
            {
                this.SetItems(new string[] { }, exceptParams);
                f = false;
            }

            if (CellTextFormatter.IsSpecialValue(d))
            {
                if (f)
                {
                    foreach (var t in this.specialValues)
                    {
                        if (Equals(t, d))
                        {
                            return true;
                        }
                    }

                    return false;
                }

                // For comma-text lists, a special cell value matches when its text for the
                // workbook culture is one of the text items.
                var str = CellTextFormatter.GetSpecialText(d, exceptParams);
                if (str != null && 
textItems.Contains(str))
                {
                    return true;
                }

                return false;
            }

            if (d is string)
            {
                // List<string>.Contains uses ordinal, case-sensitive equality, so "yes" does not
                // match "Yes".
                return 
textItems.Contains(d.ToString());
            }

            if (d is double dd)
            {
                // Exact double equality; dates and times in the list were already turned into day
                // numbers by SetItems.
                return numberItems.Contains(dd);
            }

            // Booleans and any other value types never match.
            return false;
        }

        private void Convert(Array a, FormatContext b)
        {
            var list = new List<string>();
            Convert(a, list);
            this.SetItems(list.ToArray(), b);
        }

        /// <summary>
        /// Recursively flattens nested arrays in order. Nulls are dropped, special values go to
        /// specialValues, and every other element is added as its ToString text for SetItems to
        /// parse again.
        /// </summary>
        private void Convert(object a, List<string> b)
        {
            if (a is Array array)
            {
                foreach (var t in array)
                {
                    Convert(t, b);
                }
                return;
            }

            if (a == null)
            {
                return;
            }

            if (CellTextFormatter.IsSpecialValue(a))
            {
                this.specialValues.Add(a);
            }
            else
            {
                b.Add(a.ToString());
            }
        }

        
/// <summary>
/// Rebuilds both item lists from scratch. Each entry, after its leading white space is removed, is
/// tried in order as a date (stored as an OLE date number), then as a TimeSpan (stored as total
/// days), then as a number or error through ValueConverter. Only an entry that fails all three
/// becomes text, so text that parses as a date is never treated as a plain number or as text.
/// </summary>
private void SetItems(string[] a, FormatContext b)
        {
            textItems = new List<string>();
            numberItems = new List<double>();

            foreach (var a1 in a)
            {
                var str = a1.TrimStart();
                var flag = false;
                if (DateTime.TryParse(str, b.ch, DateTimeStyles.NoCurrentDateDefault, out DateTime dt))
                {
                    flag = true;
                    numberItems.Add(OleDateConverter.ToOaDateAdjusted(dt));
                }
                else if (TimeSpan.TryParse(str, out TimeSpan ts))
                {
                    flag = true;
                    numberItems.Add(ts.TotalDays);
                }
                if (!flag)
                {
                    var e = CalcError.None;
                    if (ValueConverter.TryParseNumberOrError(ref e, str, out var d, b))
                    {
                        numberItems.Add(d);
                    }
                    else
                    {
                        textItems.Add(str);
                    }
                }
            }
        }
    }
}
