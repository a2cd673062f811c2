/*
 * Adapts one rule threshold to IConditionValue by mapping its CfvoType kind to and from
 * ConditionValueTypes, and it controls which types accept a value. Changes go straight into the
 * shared threshold object and refresh the owning condition. A type must be set before any value
 * that depends on it, because the value setter checks the current type.
 */
namespace GrapeCity.Documents.Excel
{
  internal class ConditionValue : IConditionValue
  {
    private readonly ThresholdValue _cfco;
    private readonly FormatConditionBase _owner;

    public ConditionValue(ThresholdValue cfco, FormatConditionBase owner)
    {
      _cfco = cfco;
      _owner = owner;
    }

    public ConditionValueTypes Type 
    {
      get
      {
        ConditionValueTypes type = ConditionValueTypes.None;

        // Kinds that have no case here read as None.
        switch (_cfco.Kind)
        {
          case CfvoType.None:
            type = ConditionValueTypes.None;
            break;
          case CfvoType.Min:
            type = ConditionValueTypes.LowestValue;
            break;
          case CfvoType.Max:
            type = ConditionValueTypes.HighestValue;
            break;
          case CfvoType.Num:
            type = ConditionValueTypes.Number;
            break;
          case CfvoType.Percent:
            type = ConditionValueTypes.Percent;
            break;
          case CfvoType.Formula:
            type = ConditionValueTypes.Formula;
            break;
          case CfvoType.Percentile:
            type = ConditionValueTypes.Percentile;
            break;
          case CfvoType.AutoMin:
            type = ConditionValueTypes.AutomaticMin;
            break;
          case CfvoType.AutoMax:
            type = ConditionValueTypes.AutomaticMax;
            break;
        }

        return type;
      }
      set
      {
        // Assigning the current type is a no-op and raises no change notification.
        if (Type != value)
        {
          switch (value)
          {
            case ConditionValueTypes.None:
              _cfco.Kind = CfvoType.None;
              break;
            case ConditionValueTypes.Number:
              _cfco.Kind = CfvoType.Num;
              break;
            case ConditionValueTypes.LowestValue:
              _cfco.Kind = CfvoType.Min;
              break;
            case ConditionValueTypes.HighestValue:
              _cfco.Kind = CfvoType.Max;
              break;
            case ConditionValueTypes.Percent:
              _cfco.Kind = CfvoType.Percent;
              break;
            case ConditionValueTypes.Formula:
              _cfco.Kind = CfvoType.Formula;
              break;
            case ConditionValueTypes.Percentile:
              _cfco.Kind = CfvoType.Percentile;
              break;
            case ConditionValueTypes.AutomaticMin:
              _cfco.Kind = CfvoType.AutoMin;
              break;
            case ConditionValueTypes.AutomaticMax:
              _cfco.Kind = CfvoType.AutoMax;
              break;
          }

          _owner.Refresh();
        }
      }
    }

    public object Value 
    {
      get
      {
        // Numeric values come back as double, so a stored int 50 reads as 50.0; text and formulas
        // are returned unchanged.
        if (ValidationValue.IsNumeric(_cfco.Value))
        {
          return System.Convert.ToDouble(_cfco.Value);
        }

        return _cfco.Value;
      }
      set
      {
        // Null is ignored, and so is any value while the type is None, LowestValue, HighestValue,
        // AutomaticMin or AutomaticMax. Setting Type to Number and then Value to 10 stores 10, but
        // the reverse order drops the 10.
        if (value != null)
        {
          var type = Type;
          if (type == ConditionValueTypes.Number || type == ConditionValueTypes.Percent || type == ConditionValueTypes.Percentile
            || type == ConditionValueTypes.Formula)
          {
            _cfco.Value = value;
            _owner.Refresh();
          }
        }
      }
    }
  }
}
