/*
 * Exposes a data bar's border. The rule's ax flag is shown as Solid or None, and its bc color goes
 * through a ColorFormatAdapter whose callback writes the color back and refreshes the bar. The
 * rule is captured at construction, so a new rule needs a new instance of this class.
 */
namespace GrapeCity.Documents.Excel
{
  internal class DataBarBorder : IDataBarBorder
  {
    private readonly ColorFormatAdapter _color;
    private readonly DataBarFormat _axis;
    private readonly DataBarCondition _bar;

    public DataBarBorder(DataBarCondition bar)
    {
      _bar = bar;
      _axis = bar.rule as DataBarFormat;
      _color = new ColorFormatAdapter(_axis.bc, new ColorSetter(SetBorderColor), bar.workbook);
    }

    public IFormatColor Color 
    {
      get
      {
        return _color;
      }
    }

    public DataBarBorderType Type 
    {
      get
      {
        DataBarBorderType type = DataBarBorderType.None;
        // Any rule with ax set reads as Solid; there is no other border style to report.
        if (_axis.ax)
        {
          type = DataBarBorderType.Solid;
        }
        return type;
      }
      set
      {
        switch (value)
        {
          case DataBarBorderType.None:
            _axis.ax = false;
            break;
          case DataBarBorderType.Solid:
            _axis.ax = true;
            break;
          default:
            // Only None and Solid are valid; any other value throws before the rule changes.
            throw new System.ArgumentOutOfRangeException(nameof(value), value, "Invalid DataBarBorderType value.");
        }
        _bar.Refresh();
      }
    }

    private void SetBorderColor(ThemeColor2 color)
    {
      _axis.bc = color;
      _bar.Refresh();
    }
  }
}
