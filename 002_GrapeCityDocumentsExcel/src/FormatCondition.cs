/*
 * Exposes one conditional-format rule through the public condition interface, translating between
 * public enums and values and the internal rule object held in rule. Each property first checks
 * the rule's concrete kind, through Type or a type test, then reads or writes the matching
 * internal field; setters that change the rule call Refresh afterward. Border, font and interior
 * wrappers are created lazily and cached, and they are dropped when the rule is deleted or
 * replaced from JSON. Formula values written through Formula1 and Formula2 are screened by
 * TryGetFormulaRange and IsRangeFormat, then normalized, before being stored.
 */
namespace GrapeCity.Documents.Excel
{
	using System;
	using System.Collections.Generic;

	internal class FormatCondition : FormatConditionBase, IFormatCondition
	{
		/// <summary>
		/// Cached wrappers: each stays null until its property is first read, and OnDeleted and
		/// FromJson reset it to null so the next read builds a new one.
		/// </summary>
		private BordersImpl _borders;
		private RangeFont _font;
		private InteriorImpl _interior;

		public FormatCondition(ConditionalFormat2 rule, RangeImpl range, ConditionKind scope) : base(rule, range, scope)
		{
		}

		public IBorders Borders
		{
			get
			{
				// Built once on first access; later reads return the same instance until the field
				// is cleared.
				if (_borders == null)
				{
					_borders = new BordersImpl(this, null);
				}
				return _borders;
			}
		}

		public IFont Font
		{
			get
			{
				if (_font == null)
				{
					// Unlike the other two wrappers, the font also receives the owning workbook.
					_font = new RangeFont(this, workbook.ParentWorkbook);
				}
				return _font;
			}
		}

		public IInterior Interior
		{
			get
			{
				if (_interior == null)
				{
					_interior = new InteriorImpl((IFormatTarget)this);
				}
				return _interior;
			}
		}

		public object Formula1
		{
			get
			{
				object value = null;
				// Any type without a case here returns null. For CellValue only the first formula
				// is read; the second, used by Between and NotBetween, is exposed through
				// Formula2.
				switch (Type)
				{
					case FormatConditionType.CellValue:
						value = ((CellValueRule)rule).Formulas[0].DisplayValue;
						break;
					case FormatConditionType.TextString:
						value = ((TextRule)rule).Formula.DisplayValue;
						break;
					case FormatConditionType.TimePeriod:
						value = ((DateOccurringRule)rule).Formula.DisplayValue;
						break;
					case FormatConditionType.Expression:
					case FormatConditionType.BlanksCondition:
					case FormatConditionType.NoBlanksCondition:
					case FormatConditionType.ErrorsCondition:
					case FormatConditionType.NoErrorsCondition:
						value = ((BlankOrErrorRule)rule).Formula.DisplayValue;
						break;
				}
				return value;
			}
			set
			{
				object formula = value;
				FormatConditionType type = Type;
				// Only CellValue and Expression values are screened. A string such as "=B2:C4"
				// parses to a reference, so the setter throws ArgumentException carrying the
				// value; a formula that evaluates to a table reference throws the same way.
				if (type == FormatConditionType.CellValue || type == FormatConditionType.Expression)
				{
					if (TryGetFormulaRange(formula, this) || IsRangeFormat(formula, AppliesTo.Row, AppliesTo.Column))
						throw new ArgumentException(Resources.LocalizedMessages.ExceptionInvalidArgument + formula?.ToString());
				}
				// Normalization runs after screening, so the range checks see the value exactly as
				// the caller passed it.
				formula = ValueNormalizer.NormalizeValue(formula);
				// A type with no case here stores nothing, yet Refresh still runs below.
				switch (type)
				{
					case FormatConditionType.CellValue:
						((CellValueRule)rule).Formulas[0].SetValue(formula, FormatContext.e);
						break;
					case FormatConditionType.TextString:
						((TextRule)rule).Formula.SetValue(formula, FormatContext.e);
						break;
					case FormatConditionType.TimePeriod:
						((DateOccurringRule)rule).Formula.SetValue(formula, FormatContext.e);
						break;
					case FormatConditionType.Expression:
					case FormatConditionType.BlanksCondition:
					case FormatConditionType.NoBlanksCondition:
					case FormatConditionType.ErrorsCondition:
					case FormatConditionType.NoErrorsCondition:
						((BlankOrErrorRule)rule).Formula.SetValue(formula, FormatContext.e);
						break;
				}
				Refresh();
			}
		}

		public object Formula2
		{
			get
			{
				if (Type == FormatConditionType.CellValue)
				{
					// A second formula is reported only for Between and NotBetween; any other
					// operator or type returns null even if a second formula is stored.
					if (Operator == FormatConditionOperator.Between || Operator == FormatConditionOperator.NotBetween)
					{
						// A Between rule whose second formula has not been set yet has a single
						// entry, so null is returned instead of indexing past the end.
						if (((CellValueRule)rule).Formulas.Count <= 1)
							return null;
						return ((CellValueRule)rule).Formulas[1].DisplayValue;
					}
				}
				return null;
			}
			set
			{
				if (Type == FormatConditionType.CellValue)
				{
					// The check uses the current operator, so Operator must be set to Between or
					// NotBetween before Formula2 is assigned; otherwise the value is ignored
					// without an error and without a refresh.
					if (Operator == FormatConditionOperator.Between || Operator == FormatConditionOperator.NotBetween)
					{
						object formulaValue = value;
						// Same screening as Formula1, but a rejected value raises
						// NotSupportedException instead of ArgumentException.
						if (TryGetFormulaRange(formulaValue, this) || IsRangeFormat(formulaValue, AppliesTo.Row, AppliesTo.Column))
							throw new NotSupportedException(Resources.LocalizedMessages.ExceptionNotSupportedValue);
						formulaValue = ValueNormalizer.NormalizeValue(formulaValue);
						CellValueRule cfType = (CellValueRule)rule;
						// When the rule holds only the first formula, a new custom-type value is
						// created, anchored at the first row and column of the rule's context, and
						// appended as index 1; otherwise index 1 is overwritten.
						if (cfType.Formulas.Count <= 1)
						{
							ValidationValue formula = new ValidationValue(formulaValue, FormatContext.e, ValidationType.Custom);
							formula.Row = cfType.Context.FirstRow;
							formula.Column = cfType.Context.FirstColumn;
							cfType.Formulas.Add(formula);
						}
						else
						{
							cfType.Formulas[1].SetValue(formulaValue, FormatContext.e);
						}
						Refresh();
					}
				}
			}
		}

		public FormatConditionOperator Operator
		{
			get
			{
				FormatConditionOperator value = FormatConditionOperator.None;
				// Non-CellValue rules report None, and an internal operator with no case below
				// also leaves None.
				if (Type == FormatConditionType.CellValue)
				{
					switch (((CellValueRule)rule).Operator)
					{
						case ComparisonOperator.Between:
							value = FormatConditionOperator.Between;
							break;
						case ComparisonOperator.Equal:
							value = FormatConditionOperator.Equal;
							break;
						case ComparisonOperator.GreaterThan:
							value = FormatConditionOperator.Greater;
							break;
						case ComparisonOperator.GreaterThanOrEqual:
							value = FormatConditionOperator.GreaterEqual;
							break;
						case ComparisonOperator.LessThan:
							value = FormatConditionOperator.Less;
							break;
						case ComparisonOperator.LessThanOrEqual:
							value = FormatConditionOperator.LessEqual;
							break;
						case ComparisonOperator.NotBetween:
							value = FormatConditionOperator.NotBetween;
							break;
						case ComparisonOperator.NotEqual:
							value = FormatConditionOperator.NotEqual;
							break;
					}
				}
				return value;
			}
			set
			{
				// For other rule types the assignment is ignored and no refresh happens.
				if (Type == FormatConditionType.CellValue)
				{
					CellValueRule cf = rule as CellValueRule;
					switch (value)
					{
						case FormatConditionOperator.Between:
							cf.Operator = ComparisonOperator.Between;
							break;
						case FormatConditionOperator.NotBetween:
							cf.Operator = ComparisonOperator.NotBetween;
							break;
						case FormatConditionOperator.Equal:
							cf.Operator = ComparisonOperator.Equal;
							break;
						case FormatConditionOperator.NotEqual:
							cf.Operator = ComparisonOperator.NotEqual;
							break;
						case FormatConditionOperator.Greater:
							cf.Operator = ComparisonOperator.GreaterThan;
							break;
						case FormatConditionOperator.Less:
							cf.Operator = ComparisonOperator.LessThan;
							break;
						case FormatConditionOperator.GreaterEqual:
							cf.Operator = ComparisonOperator.GreaterThanOrEqual;
							break;
						case FormatConditionOperator.LessEqual:
							cf.Operator = ComparisonOperator.LessThanOrEqual;
							break;
						// None and any unlisted value throw before the rule is touched, so a
						// failed set leaves the operator unchanged.
						default:
							throw new ArgumentOutOfRangeException("value", value, "Invalid FormatConditionOperator value.");
					}
					Refresh();
				}
			}
		}

		/// <summary>
		/// Once rule is null, type tests such as those in Text, TextOperator and DateOperator are
		/// false, so those getters fall back to their defaults and their setters do nothing.
		/// </summary>
		public override void OnDeleted()
		{
			rule = null;
			scope = null;
			_borders = null;
			_font = null;
			_interior = null;
		}

		public TimePeriods DateOperator
		{
			get
			{
				// Today is the fallback both for non-date rules and for periods with no case
				// below.
				var value = TimePeriods.Today;
				if (rule is DateOccurringRule)
				{
					switch (((DateOccurringRule)rule).Period)
					{
						case DateRange2.Today:
							value = TimePeriods.Today;
							break;
						case DateRange2.Yesterday:
							value = TimePeriods.Yesterday;
							break;
						case DateRange2.Last7Days:
							value = TimePeriods.Last7Days;
							break;
						case DateRange2.ThisWeek:
							value = TimePeriods.ThisWeek;
							break;
						case DateRange2.LastWeek:
							value = TimePeriods.LastWeek;
							break;
						case DateRange2.LastMonth:
							value = TimePeriods.LastMonth;
							break;
						case DateRange2.Tomorrow:
							value = TimePeriods.Tomorrow;
							break;
						case DateRange2.NextWeek:
							value = TimePeriods.NextWeek;
							break;
						case DateRange2.NextMonth:
							value = TimePeriods.NextMonth;
							break;
						case DateRange2.ThisMonth:
							value = TimePeriods.ThisMonth;
							break;
					}
				}
				return value;
			}
			set
			{
				// Non-date rules ignore the assignment. For date rules, a value with no case
				// leaves Period unchanged, but Refresh still runs.
				if (rule is DateOccurringRule)
				{
					var trigger = rule as DateOccurringRule;
					switch (value)
					{
						case TimePeriods.Today:
							trigger.Period = DateRange2.Today;
							break;
						case TimePeriods.Yesterday:
							trigger.Period = DateRange2.Yesterday;
							break;
						case TimePeriods.Last7Days:
							trigger.Period = DateRange2.Last7Days;
							break;
						case TimePeriods.ThisWeek:
							trigger.Period = DateRange2.ThisWeek;
							break;
						case TimePeriods.LastWeek:
							trigger.Period = DateRange2.LastWeek;
							break;
						case TimePeriods.LastMonth:
							trigger.Period = DateRange2.LastMonth;
							break;
						case TimePeriods.Tomorrow:
							trigger.Period = DateRange2.Tomorrow;
							break;
						case TimePeriods.NextWeek:
							trigger.Period = DateRange2.NextWeek;
							break;
						case TimePeriods.NextMonth:
							trigger.Period = DateRange2.NextMonth;
							break;
						case TimePeriods.ThisMonth:
							trigger.Period = DateRange2.ThisMonth;
							break;
					}
					Refresh();
				}
			}
		}

		public string Text
		{
			get
			{
				// Null when the rule is not a text rule; the setter likewise ignores such rules.
				string value = null;
				if (rule is TextRule)
				{
					value = ((TextRule)rule).Text;
				}
				return value;
			}
			set
			{
				if (rule is TextRule)
				{
					((TextRule)rule).Text = value;
					Refresh();
				}
			}
		}

		public ContainsOperator TextOperator
		{
			get
			{
				// Contains is returned for non-text rules and for kinds with no case below.
				var value = ContainsOperator.Contains;
				if (rule is TextRule)
				{
					switch (((TextRule)rule).Kind)
					{
						case TextRuleOperator.ContainsText:
							value = ContainsOperator.Contains;
							break;
						case TextRuleOperator.NotContains:
							value = ContainsOperator.DoesNotContain;
							break;
						case TextRuleOperator.BeginsWith:
							value = ContainsOperator.BeginsWith;
							break;
						case TextRuleOperator.EndsWith:
							value = ContainsOperator.EndsWith;
							break;
					}
				}
				return value;
			}
			set
			{
				if (rule is TextRule)
				{
					TextRule cf = rule as TextRule;
					// Both r and Kind are assigned for each operator so the two stay in step; an
					// unlisted value changes neither but still triggers Refresh.
					switch (value)
					{
						case ContainsOperator.Contains:
							cf.r = ConditionalRuleType.ContainsText;
							cf.Kind = TextRuleOperator.ContainsText;
							break;
						case ContainsOperator.DoesNotContain:
							cf.r = ConditionalRuleType.NotContainsText;
							cf.Kind = TextRuleOperator.NotContains;
							break;
						case ContainsOperator.BeginsWith:
							cf.r = ConditionalRuleType.BeginsWith;
							cf.Kind = TextRuleOperator.BeginsWith;
							break;
						case ContainsOperator.EndsWith:
							cf.r = ConditionalRuleType.EndsWith;
							cf.Kind = TextRuleOperator.EndsWith;
							break;
					}
					Refresh();
				}
			}
		}

		/// <summary>
		/// True only for a string starting with "=" whose remainder parses, relative to the
		/// top-left cell of AppliesTo, to a reference operand, e.g. "=B2:C4". Non-strings, text
		/// without "=", and a null range return false without parsing. Any parse exception is
		/// rethrown as InvalidFormulaException naming that single cell.
		/// </summary>
		private bool TryGetFormulaRange(object value, FormatCondition condition)
		{
			if (value is string && value.ToString().StartsWith("=", StringComparison.Ordinal) && range != null)
			{
				IFormulaContext context = range.br_.bv_.Formulas;
				bool isRange;
				try
				{
					isRange = ((IFormulaService)context).Parse(value.ToString().Substring(1), condition.AppliesTo.Row, condition.AppliesTo.Column)?.Kind == OperandKind.Reference;
				}
				catch (Exception ex)
				{
					throw new InvalidFormulaException($"The condition's formula in {new CellRange5(condition.AppliesTo.Row, condition.AppliesTo.Column, 1, 1).ToString()} is invalid! [{ex.Message}]");
				}
				if (isRange)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Evaluates the formula at the given row and column and returns true when the result is a
		/// non-null table reference. Only InvalidFormulaException is wrapped with the cell
		/// position; other exceptions pass through unchanged.
		/// </summary>
		private bool IsRangeFormat(object value, int row, int col)
		{
			if (value is string && value.ToString().StartsWith("=", StringComparison.Ordinal))
			{
				IFormulaContext context = range.br_.bv_.Formulas;
				string formula = value.ToString();
				object result;
				try
				{
					result = (ITableReference)((IFormulaService)context).Evaluate(formula.StartsWith("=", StringComparison.Ordinal) ? formula.Substring(1) : formula, row, col, null, false, FormulaKind.General, true, false);
				}
				catch (InvalidFormulaException ex)
				{
					throw new InvalidFormulaException($"The condition format's formula in {new CellRange5(row, col, 1, 1).ToString()} is invalid! [{ex.Message}]");
				}
				if (result != null)
					return true;
			}
			return false;
		}

		/// <inheritdoc />
		public void FromJson(string json)
		{
			// The JSON is read and checked before the rules list is touched, so an unreadable or
			// rejected rule leaves the list and the current rule intact.
			ConditionalFormat2 deserializeRule = new ConditionalFormatReader().ReadRule(workbook.bv_ as Worksheet2, json);

			// Color scale, unique, top-ten, duplicate, data bar and icon set rules are refused
			// with InvalidOperationException; none of this class's properties handle those kinds.
			if (deserializeRule.r == ConditionalRuleType.ColorScale ||
			    deserializeRule.r == ConditionalRuleType.UniqueValues ||
			    deserializeRule.r == ConditionalRuleType.Top10 ||
			    deserializeRule.r == ConditionalRuleType.DuplicateValues ||
			    deserializeRule.r == ConditionalRuleType.DataBar ||
			    deserializeRule.r == ConditionalRuleType.IconSet)
			{
				throw new InvalidOperationException(string.Format(Resources.LocalizedMessages.ImageWatermarkEvaluationLicenseText, "IFormatCondition"));
			}

			// The new rule goes in at the old rule's index, so its position among the other rules
			// is kept.
			int index = rules.bv.IndexOf(rule);
			rules.bv.Remove(rule);

			// The deserialized rule is given this condition's current cell ranges, replacing
			// whatever context the reader set.
			deserializeRule.Context = new CellRangeList((IEnumerable<CellRange5>)range.bo_);

			// 重新注入引用
			rules.bv.Insert(index, deserializeRule);
			// From here on, every property reads and writes the new rule.
			rule = deserializeRule;

			// 清除引用对象
			_borders = null;
			_font = null;
			_interior = null;
		}

		/// <inheritdoc />
		public string ToJson()
		{
			// Serializes the current rule with the worksheet as context and returns the
			// accumulated text.
			JsonWriter2 textBuilder = JsonWriterFactory.CreateStringWriter();
			ConditionalFormatReader.WriteRule(workbook.bv_ as Worksheet2, rule, textBuilder);
			return textBuilder.ToString();
		}
	}
}
