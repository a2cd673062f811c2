/*
 * Exposes an above- or below-average conditional format rule through IAboveAverage by translating
 * between the public AboveBelow and NumStdDev settings and the three AverageRule fields Reversed,
 * Inclusive and Threshold. Every setter writes into the shared rule object and then calls the base
 * Refresh, so the workbook raises its change event. The border, font and interior wrappers are
 * created on first access. FromJson swaps a freshly parsed rule into the same position of the
 * rules list and drops those wrappers, so the next access binds them to the new rule.
 */
using System;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
  internal class AboveAverageCondition2 : FormatConditionBase, IAboveAverage
  {
    private BordersImpl border;
    private RangeFont font;
    private InteriorImpl interior;

    public AboveAverageCondition2(ConditionalFormat2 rule, RangeImpl range, ConditionKind scope)
      : base(rule, range, scope)
    {
    }

    /// <summary>
    /// Threshold 0 selects one of the four average variants, chosen by Reversed (above) and
    /// Inclusive (or equal). Any other threshold gives a standard-deviation variant and ignores
    /// Inclusive. Example: Reversed true, Inclusive false and Threshold 2 give AboveStdDev.
    /// </summary>
    public AboveBelow AboveBelow
    {
      get
      {
        var average = (AverageRule)rule;
        bool abv = average.Reversed;
        bool eq = average.Inclusive;

        if (average.Threshold == 0)
        {
          if (abv)
          {
            if (eq)
            {
              return AboveBelow.EqualAboveAverage;
            }

            return AboveBelow.AboveAverage;
          }

          if (eq)
          {
            return AboveBelow.EqualBelowAverage;
          }

          return AboveBelow.BelowAverage;
        }

        if (abv)
        {
          return AboveBelow.AboveStdDev;
        }

        return AboveBelow.BelowStdDev;
      }
      set
      {
        var average = (AverageRule)rule;
        // Both standard-deviation cases reset Threshold to 1, so a NumStdDev of 3 is lost when
        // AboveBelow is reassigned. A value outside the six cases changes nothing but still
        // refreshes.
        switch (value)
        {
          case AboveBelow.AboveAverage:
            average.Reversed = true; average.Inclusive = false; average.Threshold = 0;
            break;
          case AboveBelow.BelowAverage:
            average.Reversed = false; average.Inclusive = false; average.Threshold = 0;
            break;
          case AboveBelow.EqualAboveAverage:
            average.Reversed = true; average.Inclusive = true; average.Threshold = 0;
            break;
          case AboveBelow.EqualBelowAverage:
            average.Reversed = false; average.Inclusive = true; average.Threshold = 0;
            break;
          case AboveBelow.AboveStdDev:
            average.Reversed = true; average.Inclusive = false; average.Threshold = 1;
            break;
          case AboveBelow.BelowStdDev:
            average.Reversed = false; average.Inclusive = false; average.Threshold = 1;
            break;
        }

        Refresh();
      }
    }

    public IBorders Borders 
    {
      get 
      {
        if (border == null)
        {
          border = new BordersImpl(this, null);
        }
        return border;
      }
    }

    public IFont Font
    {
      get
      {
        if (font == null)
        {
          font = new RangeFont(this, workbook.ParentWorkbook);
        }
        return font;
      }
    }

    public IInterior Interior 
    {
      get 
      {
        if (interior == null)
        {
          interior = new InteriorImpl((IFormatTarget)this);
        }
        return interior;
      }
    }

    public int NumStdDev
    {
      get
      {
        return ((AverageRule)rule).Threshold;
      }
      set
      {
        // Only 1, 2 and 3 are accepted; 0 or 4 throws before the rule is touched.
        if (value <= 0 || value > 3)
        {
          throw new ArgumentOutOfRangeException(nameof(value), value, "StdDev must be between 1 and 3.");
        }
        ((AverageRule)rule).Threshold = value;
        Refresh();
      }
    }

    public void FromJson(string json)
    {
      ConditionalFormat2 cond = new ConditionalFormatReader().ReadRule(workbook.SheetDataAccess as Worksheet2, json);

      // JSON that describes any other rule type is rejected with InvalidOperationException before
      // the list is changed.
      if (cond.r != ConditionalRuleType.AboveAverage)
      {
        throw new InvalidOperationException(string.Format(LocalizedMessages.ImageWatermarkEvaluationLicenseText, FormatConditionType.AboveAverageCondition));
      }

      // The parsed rule takes the old rule's slot, which keeps its place in the list, and it
      // inherits this condition's ranges from range.bo_.
      var index = rules.Rules.IndexOf(rule);
      rules.Rules.Remove(rule);
      cond.bu = new CellRangeList(range.bo_);
      rules.Rules.Insert(index, cond);
      rule = cond as AverageRule;
      // The cached wrappers were built against the old rule, so they are discarded and rebuilt on
      // next access.
      border = null;
      font = null;
      interior = null;
    }

    public string ToJson()
    {
      JsonWriter2 stringWriter = JsonWriterFactory.CreateStringWriter();
      ConditionalFormatReader.WriteRule(workbook.SheetDataAccess as Worksheet2, rule, stringWriter);
      return stringWriter.ToString();
    }
  }
}
