/*
 * Holds one comment's settings as read from JSON, before they are applied to a sheet. Each
 * nullable field stays null when its key is absent, so applying code can tell an unset value from
 * one that was given.
 */
using GrapeCity.Documents.Excel.Drawing;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal class CommentRecord
  {
    public Worksheet2 Sheet;
    public string Text;
    /// <summary>
    /// Holds x and y; ReadComments seeds it with 10 and -18, and a JSON location replaces both
    /// entries.
    /// </summary>
    public Dictionary<string, object> Location;
    public int? CommentState;
    public int? DisplayMode;
    public double? Width;
    public double? Height;
    public string FontFamily;
    public string FontStyle;
    public double? FontSize;
    public string FontWeight;
    public int? TextDecoration;
    public ColorValue? ForeColor;
    public ColorValue? BackColor;
    public double? Opacity;
    public bool? Locked;
    public bool? LockText;
    public bool? DynamicMove;
    public bool? DynamicSize;
    public int? HorizontalAlign;
    public bool? AutoSize;
    public int? BorderWidth;
    public string BorderStyle;
    public ColorValue? BorderColor;
    public Dictionary<string, object> Padding;
    public int? ZIndex;
    public bool? ShowShadow;
    public double? IndicatorSize;
    public string IndicatorColor;
    public bool? IgnoreDefaultLocation;
    public int? RowIndex;
    public int? ColIndex;
  }
}
