/*
 * Declares the contract for a set of data validation rules. Rules are added, modified, queried,
 * cleared and copied by collections of CellRange. Through IUsedRangeProvider, the same object also
 * reports a used range.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal interface IDataValidation : IUsedRangeProvider
    {
        IWorksheet2 Cells { get; }

        bool IsEnabled { get; set; }

        int ErrorStyle { get; set; }

        int ValidationType { get; set; }

        IList<DataValidation3> Formulas { get; }

        /// <summary>
        /// AddValidation and ModifyValidation take identical parameters, so a caller can switch
        /// between them without reshaping its arguments; ranges is an IEnumerable, so one call can
        /// cover several disjoint areas.
        /// </summary>
        void AddValidation(ValidationType type, ValidationAlertLevel alertLevel, ConditionalOperator op, object formula1, object formula2, IEnumerable<CellRange> ranges);

        void ModifyValidation(ValidationType type, ValidationAlertLevel alertLevel, ConditionalOperator op, object formula1, object formula2, IEnumerable<CellRange> ranges);

        void RemoveValidation(IEnumerable<CellRange> ranges);

        DataValidation3 GetValidationRule(IEnumerable<CellRange> ranges);

        /// <summary>
        /// Returns a single DataValidation3, like GetValidationRule, despite the plural name.
        /// </summary>
        DataValidation3 GetValidationRules(IEnumerable<CellRange> ranges);

        void SetMinimum(int index, int count);

        void SetMaximum(int index, int count);

        void SetOperatorRange(int index, int count);

        void SetTolerance(int index, int count);

        /// <summary>
        /// ApplyRule and ApplyRuleToCells share one signature with row and column offsets and a
        /// source object, while ApplyRuleToRanges takes explicit source and target ranges instead
        /// of offsets.
        /// </summary>
        void ApplyRule(PasteContext context, CellRange range, int rowOffset, int columnOffset, IDataValidation source);

        void ApplyRuleToRanges(PasteContext context, CellRange source, CellRange target, IDataValidation validation);

        void ApplyRuleToCells(PasteContext context, CellRange range, int rowOffset, int columnOffset, IDataValidation source);

        bool IsRuleMatch(int row, int column, int rowCount, int columnCount, bool flag);

        bool IsRuleBlocked(int row, int column, int rowCount, int columnCount, bool flag);

        void ClearRules(IEnumerable<CellRange> ranges);

        bool HasRule(IEnumerable<CellRange> ranges);

        bool HasAnyRule(IEnumerable<CellRange> ranges);

        ValidationOwner GetOwnerSheet(IWorksheet2 sheet);
    }
}
