/*
 * Exposes the negative-value styling of a data bar: its fill and border colors, each of which is
 * either its own color or the same as the positive bar. The rule's az flag chooses SameAsPositive
 * for the fill and ba does so for the border. While a flag is set, the matching Color or
 * BorderColor property returns null. Color adapters are cached and write back through callbacks
 * that store the color in the rule and refresh the bar.
 */
namespace GrapeCity.Documents.Excel
{
  internal class NegativeBarStyle : INegativeBarFormat
  {
    private readonly DataBarFormat _axis;
    private ColorFormatAdapter axisColor;
    private ColorFormatAdapter color;
    private readonly DataBarCondition _bar;

    public NegativeBarStyle(DataBarCondition bar)
    {
      _bar = bar;
      _axis = bar.rule as DataBarFormat;
    }

    public IFormatColor BorderColor 
    {
      get
      {
        // An adapter exists only while the border uses its own color; once created, it is reused
        // for later reads.
        if (!_axis.ba)
        {
          if (axisColor == null)
          {
            axisColor = new ColorFormatAdapter(_axis.be, new ColorSetter(SetAxisColor), _bar.workbook);
          }
          return axisColor;
        }
        return null;
      }
    }

    private void SetAxisColor(ThemeColor2 color)
    {
      _axis.be = color;
      _bar.Refresh();
    }

    public DataBarNegativeColorType BorderColorType 
    {
      get
      {
        if (_axis.ba)
        {
          return DataBarNegativeColorType.SameAsPositive;
        }
        return DataBarNegativeColorType.Color;
      }
      set
      {
        // Assigning the current type does nothing. Switching to SameAsPositive also clears all
        // components of the stored border color.
        if (BorderColorType != value)
        {
          switch (value)
          {
            case DataBarNegativeColorType.Color:
              _axis.ba = false;
              break;
            case DataBarNegativeColorType.SameAsPositive:
              _axis.ba = true;
              _axis.be.Flags = ColorComponents.None;
              break;
          }
          _bar.Refresh();
        }
      }
    }

    public IFormatColor Color
    {
      get
      {
        if (!_axis.az)
        {
          if (this.color == null)
          {
            color = new ColorFormatAdapter(_axis.bf, new ColorSetter(SetColor), _bar.workbook);
          }
          return color;
        }
        return null;
      }
    }

    private void SetColor(ThemeColor2 color)
    {
      _axis.bf = color;
      _bar.Refresh();
    }

    public DataBarNegativeColorType ColorType 
    {
      get
      {
        if (_axis.az)
        {
          return DataBarNegativeColorType.SameAsPositive;
        }
        return DataBarNegativeColorType.Color;
      }
      set
      {
        // Assigning the current type does nothing. Switching to SameAsPositive also clears all
        // components of the stored fill color.
        if (ColorType != value)
        {
          switch (value)
          {
            case DataBarNegativeColorType.Color:
              _axis.az = false;
              break;
            case DataBarNegativeColorType.SameAsPositive:
              _axis.az = true;
              _axis.bf.Flags = ColorComponents.None;
              break;
          }
          _bar.Refresh();
        }
      }
    }
  }
}
