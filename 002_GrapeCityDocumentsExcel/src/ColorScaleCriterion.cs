/*
 * Represents one stop of a color scale. Its color is handled through CriterionColor and its
 * threshold type and value through ConditionValue, and both read the owner's ColorScaleRule at the
 * same index. The Type and Value setters forward to ConditionValue and then refresh the owner.
 */
using System;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel
{
  internal class ColorScaleCriterion : IColorScaleCriterion
  {
    private readonly int _index;
    private readonly CriterionColor _formatColor;
    private readonly ConditionValue _colorScaleValue;
    private readonly FormatConditionBase _owner;

    public ColorScaleCriterion(int index, FormatConditionBase owner)
    {
      _index = index;
      _owner = owner;

      var cf = owner.rule as ColorScaleRule;

      _formatColor = new CriterionColor(index, owner);

      ThresholdValue cfColorScale = null;
      // When the rule holds no criterion at this index, a null threshold is handed to
      // ConditionValue.
      if (cf.criteria != null && cf.criteria.Count > index)
      {
        cfColorScale = cf.criteria[index];
      }
      _colorScaleValue = new ConditionValue(cfColorScale, owner);
    }

    public IFormatColor FormatColor
    {
      get 
      {
        return _formatColor;
      }
    }

    public int Index
    {
      get
      {
        return _index;
      }
    }

    public ConditionValueTypes Type
    {
      set
      {
        // ConditionValue refreshes only on a real change; the Refresh below runs on every
        // assignment.
        _colorScaleValue.Type = value;
        _owner.Refresh();
      }
      get
      {
        return _colorScaleValue.Type;
      }
    }

    public object Value
    {
      set
      {
        _colorScaleValue.Value = value;
        _owner.Refresh();
      }
      get
      {
        return _colorScaleValue.Value;
      }
    }
  }
}
