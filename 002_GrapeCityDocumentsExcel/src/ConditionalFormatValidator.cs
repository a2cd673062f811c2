using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The check a sheet reader makes of a data validation's (g) or a conditional format's (j)
    /// formulas before it keeps the rule, by the open options' InvalidFormulaHandling: a formula
    /// the sheet cannot parse throws (Throw), or is reported through the callback and the rule is
    /// kept as it is (Preserve), dropped (Discard), or kept without that formula
    /// (DiscardFormulaOnly). The answer is whether the rule is kept.
    /// </summary>
    internal static class ConditionalFormatValidator
    {
        public static bool g(Worksheet2 sheet, DataValidationRule item, InvalidFormulaHandling handling, Action<Exception, InvalidFormulaHandling> report)
        {
            bool keep = true;
            foreach (FormulaIndex index in new[] { FormulaIndex.Formula1, FormulaIndex.Formula2 })
            {
                ValidationValue formula = index == FormulaIndex.Formula1 ? item.Formula1 : item.Formula2;
                string text = formula != null && formula.IsFormula ? formula.GetFormulaError(sheet) : null;
                if (text != null && !Handle(text, handling, report))
                {
                    if (handling == InvalidFormulaHandling.Discard)
                    {
                        keep = false;
                    }
                    else
                    {
                        item.f(index, null);
                    }
                }
            }
            return keep;
        }

        /// <summary>
        /// A conditional format's own formulas are the cell value rule's (the other kinds build
        /// theirs from the rule's settings).
        /// </summary>
        public static bool j(Worksheet2 sheet, ConditionalFormat2 item, InvalidFormulaHandling handling, Action<Exception, InvalidFormulaHandling> report)
        {
            if (!(item is CellValueRule rule) || rule.Formulas == null)
            {
                return true;
            }
            for (int i = rule.Formulas.Count - 1; i >= 0; i--)
            {
                ValidationValue formula = rule.Formulas[i];
                string text = formula != null && formula.IsFormula ? formula.GetFormulaError(sheet) : null;
                if (text != null && !Handle(text, handling, report))
                {
                    if (handling == InvalidFormulaHandling.Discard)
                    {
                        return false;
                    }
                    rule.Formulas.RemoveAt(i);
                }
            }
            return true;
        }

        /// <summary>Throws, or reports the formula and says whether it stays (Preserve).</summary>
        private static bool Handle(string text, InvalidFormulaHandling handling, Action<Exception, InvalidFormulaHandling> report)
        {
            InvalidFormulaException error = new InvalidFormulaException("Invalid formula: " + text);
            if (handling == InvalidFormulaHandling.Throw)
            {
                throw error;
            }
            report?.Invoke(error, handling);
            return handling == InvalidFormulaHandling.Preserve;
        }
    }
}
