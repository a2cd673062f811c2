/*
 * Lets one theme-aware color be read and edited through IFormatColor while the caller keeps
 * ownership of where it is stored. Each setter changes the adapter's own color and then passes it
 * to the ColorSetter callback, where the owner writes it into the rule and refreshes. ExcelColor
 * reads resolve through the workbook's model style.
 */
using System;
using System.Drawing;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Callback through which an adapter hands an edited color back to the object that owns it.
  /// </summary>
  internal delegate void ColorSetter(ThemeColor2 color);

  internal class ColorFormatAdapter : IFormatColor
  {
    private ThemeColor2 color;
    private readonly ColorSetter setColorAction;
    private readonly WorksheetImpl _host;

    public ColorFormatAdapter(ThemeColor2 color, ColorSetter setColor, WorksheetImpl host)
    {
      this.color = color;
      setColorAction = setColor;
      _host = host;
    }

    public ColorValue ExcelColor 
    {
      get 
      {
        return _host.ParentWorkbook.GetModelStyle(color);
      }
      set
      {
        // Any assignment replaces the kind with RGB taken from value.fl before the color is handed
        // back.
        color.Kind = ColorKind.RGB;
        color.Value = value.fl;
        setColorAction(color);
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
        // Non-index colors report -1, matching the value that selects automatic color on
        // assignment.
        if (color.Kind != ColorKind.Index)
        {
          return -1;
        }

        return color.Value;
      }
      set
      {
        // -1 selects automatic color and clears value and tint; any other number becomes a palette
        // index.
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
        setColorAction(color);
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
        setColorAction(color);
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
        // Switching to Theme keeps the current value, so an index color 5 becomes theme color 5
        // with the new tint.
        color.Kind = ColorKind.Theme;
        color.Tint = value;
        setColorAction(color);
      }
    }
  }
}
