/*
 * Exposes a data-bar conditional format rule through IDataBar by mapping DataBarFormat fields to
 * axis, fill, direction, border, negative-bar and min/max point settings. Most extended settings
 * depend on the rule's bx flag. When bx is false, reads return fixed defaults, BarBorder and
 * NegativeBarFormat return null, and setters do nothing. Color properties hand out
 * ColorFormatAdapter objects whose callbacks write the edited color into the rule and refresh. The
 * border, point and negative-bar helpers are cached, and FromJson clears them when it replaces the
 * rule.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
  internal class DataBarCondition : FormatConditionBase, IDataBar
  {
    private DataBarBorder barBorder;
    private ConditionValue maxPointValue;
    private ConditionValue minPointValue;
    private NegativeBarStyle negBarFormat;

    public DataBarCondition(ConditionalFormat2 rule, RangeImpl range, ConditionKind scope) : base(rule, range, scope)
    {
    }

    public IFormatColor AxisColor 
    {
      // A new adapter is built from the current bd value on every read. Changes made through it
      // reach the rule only by way of SetAxisColor.
      get
      {
        return new ColorFormatAdapter((rule as DataBarFormat).bd, new ColorSetter(SetAxisColor), workbook);
      }
    }

    private void SetAxisColor(ThemeColor2 color)
    {
      ((DataBarFormat)rule).bd = color;
      Refresh();
    }

    public DataBarAxisPosition AxisPosition
    {
      get
      {
        DataBarAxisPosition axisPos = DataBarAxisPosition.None;
        // Without bx the position reads as None, whatever bb holds.
        if ((rule as DataBarFormat).bx)
        {
          switch ((rule as DataBarFormat).bb)
          {
            case CenterMode.Automatic:
              axisPos = DataBarAxisPosition.Automatic;
              break;
            case CenterMode.None:
              axisPos = DataBarAxisPosition.None;
              break;
            case CenterMode.Middle:
              axisPos = DataBarAxisPosition.Midpoint;
              break;
          }
        }
        return axisPos;
      }
      set
      {
        // With bx false the assignment is ignored and no refresh happens. With bx true, an
        // unlisted value keeps bb but still refreshes.
        if (((DataBarFormat)rule).bx)
        {
          switch (value)
          {
            case DataBarAxisPosition.Automatic:
              ((DataBarFormat)rule).bb = CenterMode.Automatic;
              break;
            case DataBarAxisPosition.Midpoint:
              ((DataBarFormat)rule).bb = CenterMode.Middle;
              break;
            case DataBarAxisPosition.None:
              ((DataBarFormat)rule).bb = CenterMode.None;
              break;
          }

          Refresh();
        }
      }
    }

    public IDataBarBorder BarBorder
    {
      get
      {
        // Returns null without bx; otherwise it returns one cached DataBarBorder bound to the rule
        // as it was when the border was created.
        if (((DataBarFormat)rule).bx)
        {
          if (barBorder == null)
          {
            barBorder = new DataBarBorder(this);
          }
          return barBorder;
        }
        return null;
      }
    }

    public IFormatColor BarColor
    {
      get
      {
        return new ColorFormatAdapter(((DataBarFormat)rule).ar, new ColorSetter(SetColor), workbook);
      }
    }

    private void SetColor(ThemeColor2 color)
    {
      ((DataBarFormat)rule).ar = color;
      Refresh();
    }

    public DataBarFillType BarFillType
    {
      get
      {
        // au true means gradient and false means solid; without bx the fill always reads as
        // Gradient and writes are ignored.
        DataBarFillType fillType = DataBarFillType.Gradient;
        if ((rule as DataBarFormat).bx)
        {
          if ((rule as DataBarFormat).au)
          {
            fillType = DataBarFillType.Gradient;
          }
          else
          {
            fillType = DataBarFillType.Solid;
          }
        }
        return fillType;
      }
      set
      {
        if ((rule as DataBarFormat).bx)
        {
          switch (value)
          {
            case DataBarFillType.Solid:
              (rule as DataBarFormat).au = false;
              break;
            case DataBarFillType.Gradient:
              (rule as DataBarFormat).au = true;
              break;
          }
          Refresh();
        }
      }
    }

    public DataBarDirection Direction
    {
      get
      {
        DataBarDirection direction = DataBarDirection.Context;
        // Without bx the direction reads as Context and writes are ignored.
        if ((rule as DataBarFormat).bx)
        {
          switch ((rule as DataBarFormat).ay)
          {
            case ReadingDirection.Context:
              direction = DataBarDirection.Context;
              break;
            case ReadingDirection.RightToLeft:
              direction = DataBarDirection.RightToLeft;
              break;
            case ReadingDirection.LeftToRight:
              direction = DataBarDirection.LeftToRight;
              break;
          }
        }
        return direction;
      }
      set
      {
        if ((rule as DataBarFormat).bx)
        {
          switch (value)
          {
            case DataBarDirection.Context:
              (rule as DataBarFormat).ay = ReadingDirection.Context;
              break;
            case DataBarDirection.LeftToRight:
              (rule as DataBarFormat).ay = ReadingDirection.LeftToRight;
              break;
            case DataBarDirection.RightToLeft:
              (rule as DataBarFormat).ay = ReadingDirection.RightToLeft;
              break;
          }
          Refresh();
        }
      }
    }

    public IConditionValue MaxPoint
    {
      get
      {
        // The maximum threshold is element 1 of ikb and the minimum is element 0. Each wrapper is
        // created once and edits its threshold in place.
        if (maxPointValue == null)
        {
          maxPointValue = new ConditionValue(((DataBarFormat)rule).ikb[1], this);
        }
        return maxPointValue;
      }
    }

    public IConditionValue MinPoint
    {
      get
      {
        if (minPointValue == null)
        {
          minPointValue = new ConditionValue(((DataBarFormat)rule).ikb[0], this);
        }
        return minPointValue;
      }
    }

    public INegativeBarFormat NegativeBarFormat
    {
      get
      {
        // Returns null without bx; otherwise it returns one cached NegativeBarStyle that reads and
        // writes the rule's negative-bar fields.
        if ((rule as DataBarFormat).bx)
        {
          if (negBarFormat == null)
          {
            negBarFormat = new NegativeBarStyle(this);
          }
          return negBarFormat;
        }
        return null;
      }
    }

    public int PercentMax
    {
      get
      {
        // Without bx the read returns 100 and a write is ignored, even an out-of-range one such as
        // 150. With bx, values 0 through 100 are stored and anything else throws.
        if ((rule as DataBarFormat).bx)
        {
          return ((DataBarFormat)rule).aw;
        }
        return 100;
      }
      set
      {
        if ((rule as DataBarFormat).bx)
        {
          if (value >= 0 && value <= 100)
          {
            (rule as DataBarFormat).aw = value;
            Refresh();
          }
          else
          {
            throw new ArgumentOutOfRangeException(nameof(value), value, "PercentMax must be between 0 and 100.");
          }
        }
      }
    }

    public int PercentMin
    {
      get
      {
        if ((rule as DataBarFormat).bx)
        {
          return ((DataBarFormat)rule).av;
        }
        // Without bx this also reads 100, not 0.
        return 100;
      }
      set
      {
        if ((rule as DataBarFormat).bx)
        {
          if (value >= 0 && value <= 100)
          {
            (rule as DataBarFormat).av = value;
            Refresh();
          }
          else
          {
            throw new ArgumentOutOfRangeException(nameof(value), value, "PercentMin must be between 0 and 100.");
          }
        }
      }
    }

    public bool ShowValue 
    {
      get
      {
        // Unlike most other bar settings, ShowValue does not depend on bx.
        return ((DataBarFormat)rule).@as;
      }
      set
      {
        ((DataBarFormat)rule).@as = value;
        Refresh();
      }
    }
    public void FromJson(string json)
    {
      var cond = new ConditionalFormatReader().ReadRule(workbook.SheetDataAccess as Worksheet2, json);

      // JSON that describes any other rule type is rejected with InvalidOperationException before
      // the list is changed.
      if (cond.r != ConditionalRuleType.DataBar)
      {
        throw new InvalidOperationException(string.Format(LocalizedMessages.ImageWatermarkEvaluationLicenseText, FormatConditionType.Databar));
      }

      // The parsed rule replaces the old one at the same index and takes this condition's ranges.
      var index = rules.Rules.IndexOf(rule);
      rules.Rules.Remove(rule);
      cond.bu = new CellRangeList(range.bo_);
      rules.Rules.Insert(index, cond);
      rule = cond as DataBarFormat;
      // All cached helpers refer to the old rule, so they are cleared and rebuilt lazily from the
      // new one.
      barBorder = null;
      maxPointValue = null;
      minPointValue = null;
      negBarFormat = null;
    }

    public string ToJson()
    {
      JsonWriter2 stringWriter = JsonWriterFactory.CreateStringWriter();
      ConditionalFormatReader.WriteRule(workbook.SheetDataAccess as Worksheet2, rule, stringWriter);
      return stringWriter.ToString();
    }
  }
}
