/*
 * Reads and edits the data validation rule on the sheet range behind a TableBodyRange, looking the
 * rule up again through GetValidation on every access. Messages, titles and flags are edited in
 * place through BeginChangeValidation, and only when a rule exists and the value differs. Type,
 * operator, alert style and the two formulas go through ModifyValidation, which receives all five
 * parts, so each of those setters re-reads the other four first. Formulas starting with "=" are
 * parsed and rejected when they hold errors or when IsAutoChangeFormula returns true for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
#nullable enable

    class Validation: IValidation
    {
        /// <summary>
        /// The wrapped range: its Sheet owns the rules and its Range selects the rule. Its Row and
        /// Column give the top-left cell used to resolve relative formulas and to check Value.
        /// </summary>
        readonly TableBodyRange _range;

        public Validation(TableBodyRange range)
        {
            _range = range;
        }

        public void Add(
            ValidationType type,
            ValidationAlertStyle alertStyle = ValidationAlertStyle.Stop,
            ValidationOperator validationOperator = ValidationOperator.Between,
            object? formula1 = null,
            object? formula2 = null
            )
        {
            // Type None skips every check and goes straight to AddValidation.
            if (type != ValidationType.None)
            {
                // formula1 is checked for every other type, and the offending formula is appended
                // to the exception message; a null or non-string formula1 passes both checks.
                if (IsErrorFormula(formula1) || IsAutoChangeFormula(type, formula1))
                    throw new ArgumentException(ResourceStrings.ExceptionNotSupportedValue2 + formula1);
                switch (type)
                {
                    case ValidationType.List:
                        break;
                    case ValidationType.Custom:
                        break;
                    default:
                        // formula2 is checked only for types other than List and Custom, and only
                        // with Between or NotBetween, the two operators that read a second
                        // formula.
                        if (validationOperator == ValidationOperator.Between || validationOperator == ValidationOperator.NotBetween)
                        {
                            if (IsErrorFormula(formula2) || IsAutoChangeFormula(type, formula2))
                                throw new ArgumentException(ResourceStrings.ExceptionNotSupportedValue2 + formula2);
                        }
                        break;
                }
                // This runs after the formula checks, which a null formula1 passes, so a Custom
                // rule without a formula ends here with ArgumentException.
                if (type == ValidationType.Custom && formula1 == null)
                    throw new ArgumentException(ResourceStrings.ExceptionDataValidationNoFormula2);
            }

            // Alert style and operator are translated into the sheet's own enum types before the
            // rule is stored.
            _range.Sheet.AddValidation(type, GetErrorStyle(alertStyle),
                this.GetValidationOperator(validationOperator), formula1, formula2, _range.Range);
        }

        public void Delete()
        {
            _range.Sheet.DeleteValidation(_range.Range);
        }
        public ValidationAlertStyle AlertStyle
        {
            // Getters that use ! require a rule on the range and throw NullReferenceException
            // without one. ErrorTitle, InputTitle and Value tolerate a missing rule.
            get => ToValidationAlertStyle(_range.Sheet.GetValidation(_range.Range)!.ErrorStyle);
            // Type, Operator, Formula1 and Formula2 are each re-read from the current rule, so
            // only the alert style changes.
            set => _range.Sheet.ModifyValidation(Type, GetErrorStyle(value),
                this.GetValidationOperator(this.Operator), this.Formula1, this.Formula2, _range.Range);
        }

        public string? ErrorMessage
        {
            get => _range.Sheet.GetValidation(_range.Range)!.ErrorMessage;
            set
            {
                // Nothing is written when the range has no rule or the message is already equal;
                // BeginChangeValidation hands back the rule to edit in place. The other message
                // and flag setters follow the same pattern.
                var validationReadOnly = _range.Sheet.GetValidation(_range.Range);
                if (validationReadOnly != null && validationReadOnly.ErrorMessage != value)
                {
                    var validation = _range.Sheet.BeginChangeValidation(_range.Range);
                    validation.ErrorMessage = value;
                }

            }
        }

        public string? ErrorTitle
        {
            get
            {
                DataValidation3? validation = null;
                // Any exception from the lookup is swallowed and reported as no title; a missing
                // rule also yields null.
                try
                {
                    validation = _range.Sheet.GetValidation(_range.Range);
                }
                catch (Exception)
                {
                    return null;
                }
                return validation?.ErrorTitle;
            }
            set
            {
                var validationReadOnly = _range.Sheet.GetValidation(_range.Range);
                if (validationReadOnly != null && validationReadOnly.ErrorTitle != value)
                {
                    var validation = _range.Sheet.BeginChangeValidation(_range.Range);
                    validation.ErrorTitle = value;
                }
            }
        }

        public object Formula1
        {
            // The formula is rendered relative to the range's top-left cell, and a missing formula
            // reads as an empty string.
            get => _range.Sheet.GetValidation(_range.Range)!.GetFormula(DataValidationFormulaPart.Formula1, _range.Sheet.Worksheet as IWorksheet2, _range.Row, _range.Column, false) ?? string.Empty;
            set
            {
                var formula = value;
                var validationType = this.Type;
                // Checked against the rule's current type. A rejected formula throws
                // NotSupportedException, not the ArgumentException that Add throws.
                if (IsErrorFormula(formula) || IsAutoChangeFormula(validationType, formula))
                    throw new NotSupportedException(ResourceStrings.ExceptionNotSupportedValue2);
                _range.Sheet.ModifyValidation(validationType, GetErrorStyle(this.AlertStyle),
                    this.GetValidationOperator(this.Operator), formula, this.Formula2, _range.Range);
            }
        }

        public object Formula2
        {
            get
            {
                // Only the two-operand operators carry a second formula; every other operator
                // reads as an empty string.
                switch (this.Operator)
                {
                    case ValidationOperator.Between:
                    case ValidationOperator.NotBetween:
                        return _range.Sheet.GetValidation(_range.Range)!.GetFormula(DataValidationFormulaPart.Formula2, _range.Sheet.Worksheet as IWorksheet2, _range.Row, _range.Column, false) ?? string.Empty;
                    default:
                        return string.Empty;
                }
            }
            set
            {
                var formula = value;
                var validationType = this.Type;
                var valOperator = this.Operator;
                // For List and Custom types, and for single-operand operators, the formula is
                // stored unchecked.
                if (validationType != ValidationType.List && validationType != ValidationType.Custom)
                {
                    if (valOperator == ValidationOperator.Between || valOperator == ValidationOperator.NotBetween)
                    {
                        if (IsErrorFormula(formula) || IsAutoChangeFormula(validationType, formula))
                            throw new NotSupportedException(ResourceStrings.ExceptionNotSupportedValue2);
                    }
                }
                _range.Sheet.ModifyValidation(validationType, GetErrorStyle(this.AlertStyle),
                    this.GetValidationOperator(valOperator), this.Formula1, formula, _range.Range);
            }
        }

        public bool IgnoreBlank
        {
            get => _range.Sheet.GetValidation(_range.Range)!.IgnoreBlanks;
            set
            {
                var validationReadOnly = _range.Sheet.GetValidation(_range.Range);
                if (validationReadOnly != null && validationReadOnly.IgnoreBlanks != value)
                {
                    var validation = _range.Sheet.BeginChangeValidation(_range.Range);
                    validation.IgnoreBlanks = value;
                }
            }
        }

        public string? InputMessage
        {
            get => _range.Sheet.GetValidation(_range.Range)!.InputMessage;
            set
            {
                var validationReadOnly = _range.Sheet.GetValidation(_range.Range);
                if (validationReadOnly != null && validationReadOnly.InputMessage != value)
                {
                    var validation = _range.Sheet.BeginChangeValidation(_range.Range);
                    validation.InputMessage = value;
                }
            }
        }

        public string? InputTitle
        {
            get
            {
                DataValidation3? validation = null;
                try
                {
                    validation = _range.Sheet.GetValidation(_range.Range);
                }
                catch (Exception)
                {
                    return null;
                }
                return validation?.InputTitle;
            }
            set
            {
                var validationReadOnly = _range.Sheet.GetValidation(_range.Range);
                if (validationReadOnly != null && validationReadOnly.InputTitle != value)
                {
                    var validation = _range.Sheet.BeginChangeValidation(_range.Range);
                    validation.InputTitle = value;
                }
            }
        }

        public ValidationOperator Operator
        {
            get
            {
                var validation = _range.Sheet.GetValidation(_range.Range)!;
                return this.GetValidationOperator2(validation.Operator);
            }
            set
            {
                // The Formula2 passed on is read under the old operator, so switching from Equal
                // to Between passes an empty second formula.
                _range.Sheet.ModifyValidation(this.Type, GetErrorStyle(this.AlertStyle),
                    this.GetValidationOperator(value), this.Formula1, this.Formula2, _range.Range);
            }
        }

        public bool ShowError
        {
            get => _range.Sheet.GetValidation(_range.Range)!.ShowErrorMessage;
            set
            {
                var validationReadOnly = _range.Sheet.GetValidation(_range.Range);
                if (validationReadOnly != null && validationReadOnly.ShowErrorMessage != value)
                {
                    var validation = _range.Sheet.BeginChangeValidation(_range.Range);
                    validation.ShowErrorMessage = value;
                }
            }
        }

        public bool ShowInputMessage
        {
            get => _range.Sheet.GetValidation(_range.Range)!.ShowInputMessage;
            set
            {
                var validationReadOnly = _range.Sheet.GetValidation(_range.Range);
                if (validationReadOnly != null && validationReadOnly.ShowInputMessage != value)
                {
                    var validation = _range.Sheet.BeginChangeValidation(_range.Range);
                    validation.ShowInputMessage = value;
                }
            }
        }

        public ValidationType Type
        {
            get => _range.Sheet.GetValidation(_range.Range)!.Type;
            set
            {
                // Setting None does nothing; removing a rule goes through Delete.
                if (value != ValidationType.None)
                    _range.Sheet.ModifyValidation(value, GetErrorStyle(this.AlertStyle),
                        this.GetValidationOperator(this.Operator), this.Formula1, this.Formula2, _range.Range);
            }
        }

        public bool Value
        {
            get
            {
                DataValidation3? validation = null;
                try
                {
                    validation = _range.Sheet.GetValidation(_range.Range);
                }
                catch (Exception)
                {
                    //吃掉异常，返回合法
                    return true;
                }
                // No rule on the range means the cell counts as valid.
                if (validation == null)
                    return true;
                // Only the value of the range's top-left cell is tested, even when the range
                // covers more cells.
                var value = _range.Sheet.GetValue(_range.Row, _range.Column, false);
                return validation.IsValid(_range.Sheet.Worksheet as Worksheet, _range.Row, _range.Column, value);
            }
        }

        public IMEModeType IMEMode
        {
            get => _range.Sheet.GetValidation(_range.Range)!.IMEMode;
            set
            {
                var validationReadOnly = _range.Sheet.GetValidation(_range.Range);
                if (validationReadOnly != null && validationReadOnly.IMEMode != value)
                {
                    var validation = _range.Sheet.BeginChangeValidation(_range.Range);
                    validation.IMEMode = value;
                }
            }
        }

        public bool InCellDropdown
        {
            // The stored flag suppresses the dropdown, so getter and setter both invert it:
            // InCellDropdown true stores SuppressDropDown false.
            get => !_range.Sheet.GetValidation(_range.Range)!.SuppressDropDown;
            set
            {
                var validationReadOnly = _range.Sheet.GetValidation(_range.Range);
                if (validationReadOnly != null && validationReadOnly.SuppressDropDown != !value)
                {
                    var validation = _range.Sheet.BeginChangeValidation(_range.Range);
                    validation.SuppressDropDown = !value;
                }
            }
        }

        public void FromJson(string json)
        {
            // The parsed rule is retargeted to this range before it is added, and the range's
            // existing rule is deleted first so the new one takes its place.
            DataValidation3 validation = ValidationJson.FromJson(json);
            validation.Ranges = new CellRange2((IEnumerable<CellRange>)_range.Range);
            _range.Sheet.DeleteValidation(_range.Range);
            _range.Sheet.GetValidations().Add(validation);
        }

        public string ToJson()
        {
            // Passes on whatever GetValidation returns, including null when the range has no rule.
            return ValidationJson.ToJson(_range.Sheet.GetValidation(_range.Range));
        }

        /// <summary>
        /// Maps each alert level to the style of the same name, and unrecognised levels fall back
        /// to Stop. GetErrorStyle is the inverse, with the same fallback.
        /// </summary>
        private static ValidationAlertStyle ToValidationAlertStyle(ValidationAlertLevel level)
        {
            switch (level)
            {
                case ValidationAlertLevel.Stop:
                    return ValidationAlertStyle.Stop;
                case ValidationAlertLevel.Warning:
                    return ValidationAlertStyle.Warning;
                case ValidationAlertLevel.Information:
                    return ValidationAlertStyle.Information;
                default:
                    return ValidationAlertStyle.Stop;
            }
        }

        private static ValidationAlertLevel GetErrorStyle(ValidationAlertStyle style)
        {
            switch (style)
            {
                case ValidationAlertStyle.Stop:
                    return ValidationAlertLevel.Stop;
                case ValidationAlertStyle.Warning:
                    return ValidationAlertLevel.Warning;
                case ValidationAlertStyle.Information:
                    return ValidationAlertLevel.Information;
                default:
                    return ValidationAlertLevel.Stop;
            }
        }

        /// <summary>
        /// Inverse of GetValidationOperator, though the comparison names differ: GreaterThan maps
        /// to Greater and LessThanOrEqual to LessEqual. Any unlisted value reads as Between.
        /// </summary>
        private ValidationOperator GetValidationOperator2(ConditionalOperator conditionalOperator)
        {
            switch (conditionalOperator)
            {
                case ConditionalOperator.Between:
                    return ValidationOperator.Between;
                case ConditionalOperator.NotBetween:
                    return ValidationOperator.NotBetween;
                case ConditionalOperator.Equal:
                    return ValidationOperator.Equal;
                case ConditionalOperator.NotEqual:
                    return ValidationOperator.NotEqual;
                case ConditionalOperator.GreaterThan:
                    return ValidationOperator.Greater;
                case ConditionalOperator.LessThan:
                    return ValidationOperator.Less;
                case ConditionalOperator.GreaterThanOrEqual:
                    return ValidationOperator.GreaterEqual;
                case ConditionalOperator.LessThanOrEqual:
                    return ValidationOperator.LessEqual;
                default:
                    return ValidationOperator.Between;
            }
        }

        /// <summary>
        /// Translates the public operator into the sheet's ConditionalOperator, and any unlisted
        /// value is stored as Between.
        /// </summary>
        private ConditionalOperator GetValidationOperator(ValidationOperator validationOperator)
        {
            switch (validationOperator)
            {
                case ValidationOperator.Between:
                    return ConditionalOperator.Between;
                case ValidationOperator.NotBetween:
                    return ConditionalOperator.NotBetween;
                case ValidationOperator.Equal:
                    return ConditionalOperator.Equal;
                case ValidationOperator.NotEqual:
                    return ConditionalOperator.NotEqual;
                case ValidationOperator.Greater:
                    return ConditionalOperator.GreaterThan;
                case ValidationOperator.Less:
                    return ConditionalOperator.LessThan;
                case ValidationOperator.GreaterEqual:
                    return ConditionalOperator.GreaterThanOrEqual;
                case ValidationOperator.LessEqual:
                    return ConditionalOperator.LessThanOrEqual;
                default:
                    return ConditionalOperator.Between;
            }
        }

        internal static bool HasFormulaError(CalcContext context, string formula, int row, int column)
        {
            // One leading "=" is stripped before parsing, so "=A1*2" and "A1*2" parse alike,
            // relative to the given row and column.
            var parsed = (FormulaBase)((FormulaFactory)context).Parse(formula.StartsWith("=", StringComparison.Ordinal) ? formula.Substring(1) : formula,
                row, column, null, false, FormulaKind.General, true, false);
            // A null parse result counts as no error.
            return parsed != null && parsed.HasError;
        }

        private bool IsErrorFormula(object? formula)
        {
            // Only strings starting with "=" are parsed; numbers, dates and plain text never count
            // as errors.
            if (formula is string && formula.ToString()!.StartsWith("=", StringComparison.Ordinal))
            {
                bool hasError;
                try
                {
                    hasError = HasFormulaError(_range.Sheet.Worksheet.CalcContext, formula.ToString()!, _range.Row, _range.Column);
                }
                catch (Exception ex)
                {
                    // Parser exceptions are rethrown as InvalidFormulaException, naming the single
                    // top-left cell and carrying the original message.
                    throw new InvalidFormulaException($"The validation's formula in {new CellRange(_range.Row, _range.Column, 1, 1)} is invalid! [{ex.Message}]");
                }
                return hasError;
            }
            return false;
        }

        private bool IsAutoChangeFormula(ValidationType type, object? formula)
        {
            if (formula is string text && text.StartsWith("=", StringComparison.Ordinal))
            {
                CalcContext context = _range.Sheet.Worksheet.CalcContext;
                object parsed;
                try
                {
                    parsed = ((FormulaFactory)context).Parse(text.StartsWith("=", StringComparison.Ordinal) ? text.Substring(1) : text,
                        _range.Row, _range.Column, null, false, FormulaKind.General, true, false);
                }
                catch (Exception ex)
                {
                    throw new InvalidFormulaException($"The condition's formula in {_range} is invalid! [{ex.Message}]");
                }
                // A List source must evaluate to a scalar value, an error, or a single area one
                // cell thick. =$A$1:$A$5 and =$A$1:$E$1 are accepted, while =$A$1:$B$5, a
                // non-scalar array or a multi-area result is rejected.
                if (type == ValidationType.List)
                {
                    CalcReferenceResult result = ((FormulaFactory)context).Evaluate(parsed, _range.Row, _range.Column, true);
                    if (result == null)
                        return true;
                    if (result.ValueType == CellValueType.Error)
                        return false;
                    if (result.Kind != ResultKind.Reference)
                        return result.Kind != ResultKind.Value || !result.IsScalar;
                    IEnumerable<CellResult> references = result.References;
                    if (references.Count() != 1)
                        return true;
                    CellResult first = references.ElementAt(0);
                    return first.Row != first.LastRow && first.Column != first.LastColumn;
                }
                // Other types defer to the workbook calc engine's IsAutoChangeFormula on the
                // parsed formula.
                return _range.Sheet.Workbook._bookData.Calc.IsAutoChangeFormula(parsed);
            }
            // Non-string values, and text without a leading "=", are never treated as
            // auto-changing.
            return false;
        }
    }
}
