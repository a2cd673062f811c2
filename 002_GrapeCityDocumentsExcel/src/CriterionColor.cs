/*
 * Exposes the color of one color-scale stop through IFormatColor. The stop's color is read from
 * the rule's colors list at construction and edited locally by each setter. Commit then writes it
 * back to the same list position and refreshes the owner.
 */
using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Excel
{
  internal class CriterionColor : IFormatColor
  {
    private readonly List<ThemeColor2> colors;
    private readonly int _index;
    private ThemeColor2 color;
    private readonly FormatConditionBase _owner;

    public CriterionColor(int index, FormatConditionBase owner)
    {
      _index = index;
      _owner = owner;
      colors = ((ColorScaleRule)owner.rule).colors;
      // If the list has no entry at this index, color keeps its default value.
      if (colors != null && colors.Count > index)
      {
        color = colors[index];
      }
    }

    public ColorValue ExcelColor
    {
      get
      {
        // The raw stored color is resolved through the owner's workbook, so theme and index colors
        // come back as concrete values.
        return _owner.ResolveColor(color);
      }
      set
      {
        // Any assignment replaces the kind with RGB taken from value.fl and marks all components
        // as set.
        color.Kind = ColorKind.RGB;
        color.Value = value.fl;
        color.Flags = ColorComponents.All;
        Commit();
      }
    }

    Color IFormatColor.Color
    {
      get
      {
        return (Color)ExcelColor;
      }
      set
      {
        ExcelColor = (ColorValue)value;
      }
    }

    public int ColorIndex
    {
      get
      {
        // Non-index colors report -1, the same number that selects automatic color on assignment.
        if (color.Kind != ColorKind.Index)
        {
          return -1;
        }

        return color.Value;
      }
      set
      {
        // -1 means automatic: the kind becomes Auto and the value and tint are zeroed. Any other
        // number is stored as a palette index.
        if (value == -1)
        {
          color.Kind = ColorKind.Auto;
          color.Value = 0;
          color.Tint = 0.0;
        }
        else
        {
          color.Kind = ColorKind.Index;
          color.Value = value;
        }
        color.Flags = ColorComponents.All;
        Commit();
      }
    }

    public ThemeColor ThemeColor
    {
      get
      {
        if (color.Kind != ColorKind.Theme)
        {
          return ThemeColor.Light1;
        }
        return (ThemeColor)color.Value;
      }
      set
      {
        color.Kind = ColorKind.Theme;
        color.Value = (int)value;
        color.Flags = ColorComponents.All;
        Commit();
      }
    }

    public double TintAndShade
    {
      get
      {
        if (color.Kind != ColorKind.Theme)
        {
          return 0.0;
        }
        return color.Tint;
      }
      set
      {
        // This forces the kind to Theme but keeps the stored value. After ColorIndex = 5, a
        // TintAndShade of 0.5 leaves Value 5, which ThemeColor then reads as theme color 5.
        color.Kind = ColorKind.Theme;
        color.Tint = value;
        color.Flags = ColorComponents.All;
        Commit();
      }
    }

    /// <summary>
    /// Every setter ends here: it stores the edited color at this stop's position in the rule's
    /// list and refreshes the owner.
    /// </summary>
    private void Commit()
    {
      colors[_index] = color;
      _owner.Refresh();
    }
  }
}
