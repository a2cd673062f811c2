/*
 * Shared base for the conditional-format wrappers. It holds the rule, the target range, the
 * worksheet and the rules collection, and implements priority, stop-if-true, applies-to, number
 * format, deletion and the rule's differential style. Each property setter ends in Refresh, which
 * updates the rule and then raises the workbook's Changed event. InitializeStyle creates the
 * differential style lazily the first time MergeStyle, CloneStyle or ApplyStyleTo runs.
 * Construction also sets y on the rule when the whole target range lies inside a pivot table's
 * data body.
 */
using System;

namespace GrapeCity.Documents.Excel
{
  internal partial class FormatConditionBase : IFormatTarget
  {
    public ConditionalFormat2 rule;
    public RangeImpl range;
    public ConditionKind scope;
    public WorksheetImpl workbook;
    public IConditionalFormats rules;
    /// <summary>
    /// Differential style for the rule, taken from the style sheet on first use; it is null until
    /// then.
    /// </summary>
    private CellFormat4 _dxf;

    public FormatConditionBase(ConditionalFormat2 rule, RangeImpl range, ConditionKind scope)
    {
      this.rule = rule;
      this.range = range;
      this.scope = scope;
      workbook = this.range.br_;
      rules = workbook.SheetDataAccess.PivotTables;

      CheckForExistingPivotTable(range);
    }

    /// <summary>
    /// A pivot table matches only when every area of the range lies inside its data body range, and
    /// the first match sets y on the rule and stops the search. Example: range A1:B2 inside a data
    /// body of A1:D10 matches, while A1:E2 does not.
    /// </summary>
    private void CheckForExistingPivotTable(RangeImpl owner)
    {
      foreach (IPivotTable pt in owner.br_.PivotTables)
      {
        bool foundPt = true;
        foreach (CellRange5 area in owner.bo_)
        {
          var ptRange = pt.DataBodyRange;
          // A pivot table without a data body range cannot contain any area.
          if (ptRange != null)
          {
            if (new CellRange5(ptRange.Row, ptRange.Column, ptRange.RowCount, ptRange.ColumnCount).ContainsRange(area))
            {
              continue;
            }
          }
          foundPt = false;
          break;
        }
        if (foundPt)
        {
          rule.y = true;
          return;
        }
      }
    }

    public IRange AppliesTo
    {
      get
      {
        return RangeFactory.CreateFromItems(workbook, rule.bu, SelectionScope.Cell);
      }
      set
      {
        // The value must be a RangeImpl; any other IRange fails the cast with
        // InvalidCastException.
        rule.bu = new CellRangeList(((RangeImpl)value).bn_);
      }
    }

    public FormatConditionType Type
    {
      get 
      {
        return ToFormatConditionType(rule.r);
      }
    }

    public string NumberFormat
    {
      get 
      {
        return CloneStyle().FormatCode;
      }
      set
      {
        // Only FormatCode is flagged, so MergeStyle changes the number format and leaves border,
        // font and fill alone.
        var style = new CellFormat4();
        style.FormatCode = value;
        style.appliedFlags = StyleParts.FormatCode;
        MergeStyle(style, true);
      }
    }

    public int Priority
    {
      get 
      {
        return rule.a;
      }
      set
      {
        rule.a = value;
        Refresh();
      }
    }

    public bool StopIfTrue
    {
      get 
      {
        return rule.t;
      }
      set
      {
        rule.t = value;
        Refresh();
      }
    }

    public ICultureProvider WorkbookModel 
    {
      get
      {
        return workbook.ParentWorkbook;
      }
    }

    public virtual void Delete()
    {
      // After v is called on rule.c with this range as a grid, the rule leaves the collection when
      // c.j is set and is otherwise only flagged through u. Either way, this wrapper is removed
      // from scope.d before OnDeleted runs.
      rule.c.v(new CellRangeList(range.bn_).ToGrid());
      if (rule.c.j)
      {
        rules.Rules.Remove(rule);
      }
      else
      {
        rule.u = true;
      }

      scope.d.Remove(this);
      OnDeleted();
    }

    public virtual void OnDeleted()
    {
    }

    public void SetFirstPriority()
    {
      Priority = 1;
    }

    public void SetLastPriority()
    {
      // With five rules in the collection, this sets priority 5.
      Priority = rules.Rules.Count;
    }

    public void Refresh()
    {
      // Every setter in these wrappers calls this after it changes the rule, so the rule is
      // updated before the workbook event fires.
      rule.da();
      workbook.ParentWorkbook.RaiseChanged();
    }

    private void InitializeStyle()
    {
      StyleSheet xf = ((SheetModel)workbook.SheetDataAccess.Charts).ty;
      // An index in the range [0, MaxRow) reuses the stored style. Anything else, such as -1,
      // creates an empty style, registers it and records its index in rule.s.
      if (rule.s >= 0 && rule.s < xf.MaxRow)
      {
        _dxf = xf.GetStyleAt(rule.s);
        return;
      }

      _dxf = new CellFormat4();
      rule.s = xf.IndexOfFormat(_dxf);
    }

    public static FormatConditionType ToFormatConditionType(ConditionalRuleType cfType)
    {
      // Unlisted rule types fall back to CellValue. The four text-match types share TextString,
      // and duplicate and unique values share UniqueValues.
      FormatConditionType cellFormatType = FormatConditionType.CellValue;
      switch (cfType)
      {
        case ConditionalRuleType.AboveAverage:
          cellFormatType = FormatConditionType.AboveAverageCondition;
          break;
        case ConditionalRuleType.BeginsWith:
        case ConditionalRuleType.ContainsText:
        case ConditionalRuleType.EndsWith:
        case ConditionalRuleType.NotContainsText:
          cellFormatType = FormatConditionType.TextString;
          break;
        case ConditionalRuleType.CellIs:
          cellFormatType = FormatConditionType.CellValue;
          break;
        case ConditionalRuleType.ColorScale:
          cellFormatType = FormatConditionType.ColorScale;
          break;
        case ConditionalRuleType.ContainsBlanks:
          cellFormatType = FormatConditionType.BlanksCondition;
          break;
        case ConditionalRuleType.ContainsErrors:
          cellFormatType = FormatConditionType.ErrorsCondition;
          break;
        case ConditionalRuleType.DataBar:
          cellFormatType = FormatConditionType.Databar;
          break;
        case ConditionalRuleType.DuplicateValues:
        case ConditionalRuleType.UniqueValues:
          cellFormatType = FormatConditionType.UniqueValues;
          break;
        case ConditionalRuleType.Expression:
          cellFormatType = FormatConditionType.Expression;
          break;
        case ConditionalRuleType.IconSet:
          cellFormatType = FormatConditionType.IconSets;
          break;
        case ConditionalRuleType.NotContainsBlanks:
          cellFormatType = FormatConditionType.NoBlanksCondition;
          break;
        case ConditionalRuleType.NotContainsErrors:
          cellFormatType = FormatConditionType.NoErrorsCondition;
          break;
        case ConditionalRuleType.TimePeriod:
          cellFormatType = FormatConditionType.TimePeriod;
          break;
        case ConditionalRuleType.Top10:
          cellFormatType = FormatConditionType.Top10;
          break;
      }
      return cellFormatType;
    }

    public void MergeStyle(CellFormat4 fx, bool accumulate = true)
    {
      if (_dxf == null)
      {
        InitializeStyle();
      }

      fx.Trim();

      // Each flagged part is copied in when the differential style lacks it; otherwise it is
      // combined through Add, which receives accumulate.
      if ((fx.appliedFlags & StyleParts.Border) != 0)
      {
        if (_dxf.Border == null)
        {
          _dxf.Border = fx.Border.b();
        }
        else
        {
          _dxf.Border.Add(fx.Border, accumulate);
        }
      }

      if ((fx.appliedFlags & StyleParts.Font) != 0)
      {
        if (_dxf.Font == null)
        {
          _dxf.Font = fx.Font.Clone();
        }
        else
        {
          _dxf.Font.Add(fx.Font, accumulate);
        }
      }

      if ((fx.appliedFlags & StyleParts.Fill) != 0)
      {
        if (_dxf.Fill == null)
        {
          _dxf.Fill = fx.Fill;
        }
        else
        {
          _dxf.Fill.Add(fx.Fill, accumulate);
        }
      }

      if ((fx.appliedFlags & StyleParts.FormatCode) != 0)
      {
        _dxf.FormatCode = fx.FormatCode;
      }

      // Flags only gain bits here, so a part that has been set stays marked as applied.
      _dxf.appliedFlags |= fx.appliedFlags;

      if ((_dxf.appliedFlags & StyleParts.Font) == StyleParts.Font && _dxf.Font != null)
      {
        // When the merged font has Bold or Italic set in ncr, both flags are set.
        if ((_dxf.Font.ncr & FontProperties.Bold) == FontProperties.Bold ||
          (_dxf.Font.ncr & FontProperties.Italic) == FontProperties.Italic)
          _dxf.Font.ncr |= FontProperties.Bold | FontProperties.Italic;
      }

      Refresh();
    }

    public CellFormat4 CloneStyle()
    {
      if (_dxf == null)
      {
        InitializeStyle();
      }

      return _dxf.Clone();
    }

    public void ApplyStyleTo(BorderSides sides)
    {
      if (_dxf == null)
      {
        InitializeStyle();
      }
      // Passes the lazily created style and the sides to the model's ClearBorderSides; no Refresh
      // follows here.
      workbook.ParentWorkbook.Model.Events.ClearBorderSides(sides, _dxf);
    }

    public ColorValue ResolveColor(ThemeColor2 color)
    {
      return workbook.ParentWorkbook.GetModelStyle(color);
    }
  }
}
